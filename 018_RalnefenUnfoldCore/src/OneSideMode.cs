using System;
using System.Collections.Generic;
using System.Linq;

using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

using UnfoldFileFormat;
using UnfoldSettings;

namespace RalnefenUnfoldCore
{
    /// <summary>
    /// One-side mode of the object selection: a model made of one side of the sheet only (its
    /// surfaces) is given a thickness and converted like a solid. The places where two of its
    /// faces meet are its fold locations; each holds a fold unless the user deletes it there.
    /// </summary>
    public class OneSideMode
    {
        /// <summary>
        /// 0: no fold can be edited, 1: a fold can be created, 2: a fold can be deleted.
        /// </summary>
        public static event IntEventHandler _OneSideEditFoldChanged;

        private readonly Model _viewport;
        private List<Surface> _lSelection = new List<Surface>();
        private bool _bInvertNormals;
        private bool _bEditFoldLocation;
        private List<ConstraintOneSide> _lFoldLocations = new List<ConstraintOneSide>();
        private List<Segment3D> _lFoldLines = new List<Segment3D>();
        private ConstraintOneSide _currentFoldLocation;

        public double SheetThickness { get; set; }

        /// <summary>A click in the viewport picks a fold location.</summary>
        internal bool EditFoldLocation
        {
            get { return _bEditFoldLocation; }
        }

        public OneSideMode(Model viewport)
        {
            _viewport = viewport;
            SheetThickness = SettingsManager._settings.Ep;
        }

        /// <summary>
        /// Keeps the surfaces of the selection and finds where they meet (each such place holds a
        /// fold); returns their count, or -1 without any.
        /// </summary>
        internal int ValidateSelection(List<Entity> lEntities, double dSheetThickness)
        {
            _lSelection = lEntities.OfType<Surface>().ToList();
            SheetThickness = dSheetThickness;
            _lFoldLocations = new List<ConstraintOneSide>();
            _lFoldLines = new List<Segment3D>();
            List<CustomEntity> lFaces = _lSelection.Select(s => new CustomEntity(s)).ToList();
            for (int i = 0; i < lFaces.Count; i++)
            {
                for (int j = i + 1; j < lFaces.Count; j++)
                {
                    ICurve seam = lFaces[i].ExtEdges != null && lFaces[j].ExtEdges != null ? lFaces[i].Intersection(lFaces[j]).FirstOrDefault() : null;
                    if (seam != null)
                    {
                        _lFoldLocations.Add(new ConstraintOneSide(i, j, true));
                        _lFoldLines.Add(new Segment3D(seam.StartPoint, seam.EndPoint));
                    }
                }
            }
            return _lSelection.Count > 0 ? _lSelection.Count : -1;
        }

        /// <summary>
        /// The thickness goes to the other side of the selected surfaces.
        /// </summary>
        public void InvertNormalsOnSelection()
        {
            _bInvertNormals = !_bInvertNormals;
            _viewport.Invalidate();
        }

        /// <summary>
        /// The selected surfaces offset by the sheet thickness as the creation method says:
        /// 0 (auto) on the side of the normals, 1 (middle) half on each side, 2 (opposite) on the
        /// other side; the normals inverted by the user turn the side over, and the face behind is
        /// turned over to face out of the sheet. Where a fold was
        /// deleted, the two faces are given apart, so that the conversion makes no fold there.
        /// </summary>
        internal List<Entity> GetSheetEntities()
        {
            double dSide = _bInvertNormals ? -SheetThickness : SheetThickness;
            int iMethod = SettingsManager.OneSideCreationMethod;
            double dFrom = iMethod == 1 ? -dSide / 2 : 0, dTo = iMethod == 1 ? dSide / 2 : (iMethod == 2 ? -dSide : dSide);
            List<Entity> lResult = new List<Entity>();
            for (int i = 0; i < _lSelection.Count; i++)
            {
                // A face one of whose folds is deleted is moved away from the other face there by
                // a tenth of the thickness, so that the two no longer meet. In the middle, a face
                // grows at each of its folds to the other face's far side (half the thickness
                // beyond it), so that the faces meet there as the other methods' do.
                Vector3D vApart = new Vector3D();
                List<Plane> lMeet = new List<Plane>();
                ICurve[] edges = _lSelection[i].ExtractEdges();
                Point3D pMiddle = new Point3D(edges.Average(c => c.StartPoint.X), edges.Average(c => c.StartPoint.Y), edges.Average(c => c.StartPoint.Z));
                foreach (ConstraintOneSide location in _lFoldLocations.Where(c => c._indexA == i || c._indexB == i))
                {
                    Plane other = _lSelection[location._indexA == i ? location._indexB : location._indexA].Plane;
                    if (!location._bCreateFold)
                        vApart += (other.DistanceTo(pMiddle) < 0 ? -0.1 : 0.1) * SheetThickness * other.AxisZ;
                    else if (dFrom != 0)
                        lMeet.Add(other.Offset((other.DistanceTo(pMiddle) < 0 ? 1 : -1) * Math.Abs(dFrom)));
                }
                Surface surface = lMeet.Count > 0 ? new CustomEntity(_lSelection[i]).ExtendPlanar(lMeet).GetSurface() : _lSelection[i];
                foreach (double dAmount in new[] { dFrom, dTo })
                {
                    Surface offset = null;
                    if (surface.Offset(dAmount, UserMode._dTolerance, ref offset))
                    {
                        offset.Translate(vApart);
                        // The face behind (against the normals) faces out of the sheet, as a solid's
                        // does: turned over with its contours (001's InvertOrientation), so that 001
                        // reads the outline the way round it cuts the plate back under a fold.
                        if (dAmount == Math.Min(dFrom, dTo))
                        {
                            CustomEntity back = new CustomEntity(offset);
                            back.InvertOrientation();
                            offset = back.GetSurface();
                        }
                        lResult.Add(offset);
                    }
                }
            }
            return lResult;
        }

        internal void SetEditFoldLocation(bool bEnable)
        {
            _bEditFoldLocation = bEnable;
            _currentFoldLocation = null;
            _OneSideEditFoldChanged?.Invoke(new IntEventArgs(0));
        }

        /// <summary>
        /// In fold-location editing, the fold location nearest to point (in the part's
        /// coordinates, within the sheet thickness) becomes the current one: 1 when it holds no
        /// fold, 2 when it holds one, 0 when there is none there (or no point).
        /// </summary>
        internal int SelectFoldLocation(Point3D point)
        {
            _currentFoldLocation = null;
            double dBest = SheetThickness + UserMode._dTolerance;
            for (int i = 0; _bEditFoldLocation && point != null && i < _lFoldLines.Count; i++)
            {
                double dDistance = point.DistanceTo(point.ProjectTo(_lFoldLines[i]));
                if (dDistance <= dBest)
                {
                    dBest = dDistance;
                    _currentFoldLocation = _lFoldLocations[i];
                }
            }
            int iState = _currentFoldLocation == null ? 0 : (_currentFoldLocation._bCreateFold ? 2 : 1);
            _OneSideEditFoldChanged?.Invoke(new IntEventArgs(iState));
            return iState;
        }

        /// <summary>
        /// Creates (bCreate) or deletes the fold at the current fold location.
        /// </summary>
        internal void EditFold(bool bCreate)
        {
            if (_currentFoldLocation != null)
                _currentFoldLocation._bCreateFold = bCreate;
            _currentFoldLocation = null;
            _OneSideEditFoldChanged?.Invoke(new IntEventArgs(0));
            _viewport.Invalidate();
        }
    }
}
