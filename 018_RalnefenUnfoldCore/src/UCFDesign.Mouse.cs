using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Point = System.Drawing.Point;

using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

using UnfoldFileFormat;
using UnfoldSettings;

namespace RalnefenUnfoldCore
{
    /// <summary>
    /// The design viewport's mouse inside the current mode: the object, edge, corner, face or hole
    /// under the mouse is picked and the mode's 001 operation runs on it with the panel's values.
    /// Each change is redrawn and goes into the undo list; a click on empty space changes nothing.
    /// </summary>
    public partial class UCFDesign
    {
        /// <summary>Pixels within which an edge, a corner or a clicked point counts as picked.</summary>
        private const int PickPixels = 8;

        /// <summary>Corners clicked in create or profile mode, in the plane of the design (XY).</summary>
        private readonly List<Point3D> _lClickedPoints = new List<Point3D>();

        /// <summary>The mode the clicked points and the first measure pick belong to.</summary>
        private ModeType _eClickedMode = ModeType.Nothing;

        /// <summary>First pick of a measure: its point and the normal of its face.</summary>
        private Point3D _measureFirstPoint;
        private Vector3D _measureFirstNormal;

        /// <summary>PickPixels as a length in the world at the view's scale.</summary>
        private double PickTolerance
        {
            get { return PickPixels / Math.Max(_viewport.ActiveViewport.Camera.ZoomFactor, 1e-9); }
        }

        private bool _bHoleMouseLocked;

        /// <summary>The viewport's mouse drives the current mode.</summary>
        private void HookMouse()
        {
            _viewport.MouseDown += ViewportMouseDown;
            _viewport.MouseMove += ViewportMouseMove;
            _viewport.MouseUp += ViewportMouseUp;
        }

        private void ViewportMouseMove(object sender, MouseEventArgs e)
        {
            if (_eCurrentMode == ModeType.HoleCreateMode && !_bHoleMouseLocked)
                SendHolePosition(e.Location);
        }

        private void ViewportMouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left || !_bMouseDown)
                return;
            _bMouseDown = false;
            if (_eClickedMode != _eCurrentMode)
            {
                _lClickedPoints.Clear();
                _measureFirstPoint = null;
                _eClickedMode = _eCurrentMode;
            }
            switch (_eCurrentMode)
            {
                case ModeType.CreateMode: CreateClick(e.Location); break;
                case ModeType.ProfilMode: ProfilClick(e.Location); break;
                case ModeType.PullMode: Pull(_mouseDownPos, e.Location); break;
                case ModeType.SmoothCornerMode: CornerClick(e.Location, 1); break;
                case ModeType.ChamferMode: CornerClick(e.Location, 2); break;
                case ModeType.GrugeageMode: CornerClick(e.Location, 6); break;
                case ModeType.NotchMode: NotchClick(e.Location); break;
                case ModeType.DeleteMode: DeleteClick(e.Location); break;
                case ModeType.ProtectiveFilmMode: FilmClick(e.Location); break;
                case ModeType.TrimMode: TrimClick(e.Location); break;
                case ModeType.MeshMeasureMode: MeasureClick(e.Location); break;
                case ModeType.HoleFaceSelectionMode: HoleFaceClick(e.Location); break;
                case ModeType.HoleCreateMode:
                    SendHolePosition(e.Location);
                    _bHoleMouseLocked = true;
                    break;
            }
        }

        #region Picking
        /// <summary>
        /// The object under the mouse (the block its entity lies in), the face picked and the point
        /// of that face under the mouse (null when the face is seen edge-on); null over empty space.
        /// </summary>
        private ProcSurfaceObject PickObject(Point pt, out Surface face, out Point3D onFace)
        {
            face = null;
            onFace = null;
            SelectedItem item = ObjectSelection.GetItemUnderMouseCursor(_viewport, pt, "main_layer");
            if (item == null || item.Parents.Count == 0)
                return null;
            ProcSurfaceObject obj = ProcSurfaceObjectList.getProcSurObjByName(item.Parents.Peek().BlockName);
            face = item.Item as Surface;
            Plane plane;
            if (obj != null && face != null && face.IsPlanar(UserMode._dTolerance, out plane) && !_viewport.ScreenToPlane(pt, plane, out onFace))
                onFace = null;
            return obj;
        }

        private double PixelDistance(Point pt, Point3D p)
        {
            Point3D s = _viewport.WorldToScreen(p);
            return Math.Sqrt((s.X - pt.X) * (s.X - pt.X) + (s.Y - pt.Y) * (s.Y - pt.Y));
        }

        private double PixelDistance(Point pt, Point3D a, Point3D b)
        {
            Point3D sa = _viewport.WorldToScreen(a), sb = _viewport.WorldToScreen(b);
            double dx = sb.X - sa.X, dy = sb.Y - sa.Y, dLen2 = dx * dx + dy * dy;
            double t = dLen2 < 1e-12 ? 0 : Math.Max(0, Math.Min(1, ((pt.X - sa.X) * dx + (pt.Y - sa.Y) * dy) / dLen2));
            double px = sa.X + t * dx - pt.X, py = sa.Y + t * dy - pt.Y;
            return Math.Sqrt(px * px + py * py);
        }

        /// <summary>The straight outer edge of the object nearest the mouse (on either face), within PickPixels.</summary>
        private CustomEdge PickEdge(ProcSurfaceObject obj, Point pt)
        {
            CustomEdge best = null;
            double dBest = PickPixels;
            foreach (CustomEdge edge in obj.ExtContourAdapt.Edges.Where(ed => ed.IEdgeType == 0))
            {
                double d = Math.Min(PixelDistance(pt, edge.P0, edge.P1), PixelDistance(pt, edge.P0 + obj.DepthDirection, edge.P1 + obj.DepthDirection));
                if (d <= dBest)
                {
                    dBest = d;
                    best = edge;
                }
            }
            return best;
        }

        /// <summary>Unit vector in the object's plane, across the edge and away from the object.</summary>
        private static Vector3D Outward(ProcSurfaceObject obj, CustomEdge edge)
        {
            Vector3D vOut = Vector3D.Cross(new Vector3D(edge.P0, edge.P1), obj.DepthDirection);
            vOut.Normalize();
            // A point just beyond the edge's middle must lie outside the outline (arcs taken through their
            // middle point): the edges crossed on a ray from it, in the object's plane, are even. The
            // outline's centre would not do for an edge of a concave plate.
            Plane plane = new Plane(edge.P0, obj.DepthDirection);
            Point3D middle = new Segment3D(edge.P0, edge.P1).MidPoint;
            Point2D q = plane.Project(middle + vOut * (edge.P0.DistanceTo(edge.P1) * 1e-3));
            int iCrossings = 0;
            foreach (CustomEdge ed in obj.ExtContourAdapt.Edges)
            {
                List<Point3D> lPoints = ed.IEdgeType == 1 && ed.PM != null ? new List<Point3D>() { ed.P0, ed.PM, ed.P1 } : new List<Point3D>() { ed.P0, ed.P1 };
                for (int i = 0; i + 1 < lPoints.Count; i++)
                {
                    Point2D a = plane.Project(lPoints[i]), b = plane.Project(lPoints[i + 1]);
                    if ((a.Y > q.Y) != (b.Y > q.Y) && q.X < a.X + (q.Y - a.Y) * (b.X - a.X) / (b.Y - a.Y))
                        iCrossings++;
                }
            }
            if (iCrossings % 2 == 1)
                vOut.Negate();
            return vOut;
        }

        /// <summary>
        /// An edge is free when no child object stands on it and it is not the edge the object stands on.
        /// A fold stands along the edge, set back from it by up to its sheet's thickness.
        /// </summary>
        private static bool IsFreeEdge(ProcSurfaceObject obj, CustomEdge edge)
        {
            Segment3D segment = new Segment3D(edge.P0, edge.P1);
            double dReach = 2 * obj.DepthDirection.Length + UserMode._dTolerance;
            Func<ProcSurfaceObject, bool> standsOn = o =>
            {
                Point3D middle = new Segment3D(o.OrigEdgeP1, o.OrigEdgeP2).MidPoint;
                return Vector3D.AreParallel(new Vector3D(o.OrigEdgeP1, o.OrigEdgeP2), new Vector3D(edge.P0, edge.P1), 1e-3) &&
                    Math.Min(middle.DistanceTo(segment), (middle - obj.DepthDirection).DistanceTo(segment)) <= dReach;
            };
            if (obj.ParentBlockName != null && standsOn(obj))
                return false;
            return !ProcSurfaceObjectList.ProcSurfObj.Any(child => child.ParentBlockName == obj.ObjectName && standsOn(child));
        }

        /// <summary>The point of the design plane (XY) under the mouse, on the grid step.</summary>
        private Point3D PlanePoint(Point pt)
        {
            Point3D p;
            if (!_viewport.ScreenToPlane(pt, Plane.XY, out p))
                return null;
            double dStep = UserMode.GetGridStep();
            if (dStep > 0)
                p = new Point3D(Math.Round(p.X / dStep) * dStep, Math.Round(p.Y / dStep) * dStep, 0);
            return p;
        }

        /// <summary>A change made: into the undo list (unless the operation put it there) and drawn.</summary>
        private void ModeChanged(string sObjectName, ActionType eAction)
        {
            if (sObjectName != null)
                ProcSurfaceObjectList.AddObjectToActionsList(sObjectName, eAction);
            ViewportManager.BSceneChanges = true;
            _viewport.Entities.Regen();
            _viewport.Invalidate();
            UpdateToolbarIcons();
        }
        #endregion

        #region Create and profile
        /// <summary>
        /// Each click adds a corner; a click back on the first corner closes the outline and makes the
        /// plate.
        /// </summary>
        private void CreateClick(Point pt)
        {
            Point3D p = PlanePoint(pt);
            if (p == null)
                return;
            if (_lClickedPoints.Count >= 3 && PixelDistance(pt, _lClickedPoints[0]) <= PickPixels)
            {
                List<ICurve> lSides = new List<ICurve>();
                for (int i = 0; i < _lClickedPoints.Count; i++)
                    lSides.Add(new Line(_lClickedPoints[i], _lClickedPoints[(i + 1) % _lClickedPoints.Count]));
                _lClickedPoints.Clear();
                string sPlate = ProcSurfaceObjectList.addProcSurfObj(Outline(lSides, Vector3D.AxisZ), new List<ICurve>(), Vector3D.AxisZ);
                if (sPlate == null)
                    return;
                // addProcSurfObj put the plate into the undo list.
                ProcSurfaceObjectList.AddToDrawingList(sPlate);
                ProcSurfaceObjectList.RefreshAndDrawObjects();
                ModeChanged(null, ActionType.Create);
            }
            else if (_lClickedPoints.Count == 0 || !_lClickedPoints.Last().Equals(p))
                _lClickedPoints.Add(p);
        }

        /// <summary>
        /// The outline of a plate turned as 001's DXF loader turns it (counter-clockwise in the plane whose
        /// normal is against the depth), the way 001 cuts a plate back under the folds made on it.
        /// </summary>
        private static CompositeCurve Outline(List<ICurve> lSides, Vector3D vDepth)
        {
            CompositeCurve outline = new CompositeCurve(lSides);
            if (MathUtils.IsPlanarCurveOrientedClockwise(outline, new Plane(outline.StartPoint, -1 * vDepth)))
                outline.Reverse();
            return outline;
        }

        /// <summary>
        /// Each click adds a point of the profile line; a click back on the last point ends it. The
        /// first segment becomes a plate as wide as the panel's width, each further segment a fold
        /// (the turn of the line) and a flange of the segment's length.
        /// </summary>
        private void ProfilClick(Point pt)
        {
            Point3D p = PlanePoint(pt);
            if (p == null)
                return;
            if (_lClickedPoints.Count < 2 || PixelDistance(pt, _lClickedPoints.Last()) > PickPixels)
            {
                if (_lClickedPoints.Count == 0 || !_lClickedPoints.Last().Equals(p))
                    _lClickedPoints.Add(p);
                return;
            }

            List<Point3D> lPoints = new List<Point3D>(_lClickedPoints);
            _lClickedPoints.Clear();
            Vector3D vWidth = Vector3D.AxisZ * -UserMode.ProfilModeSet.Width;
            Point3D a = lPoints[0], b = lPoints[1];
            List<ICurve> lSides = new List<ICurve>() { new Line(a, b), new Line(b, b + vWidth), new Line(b + vWidth, a + vWidth), new Line(a + vWidth, a) };
            // The sheet's depth goes against the way the line turns: a fold made on the base face (the
            // clicked line) turns away from the depth, so the first fold turns the way the line does (a later
            // turn towards a flange's depth side is folded on its offset face, see AddFoldAndFlange).
            Vector3D vDepth = Vector3D.Cross(new Vector3D(a, b), Vector3D.AxisZ);
            vDepth.Normalize();
            if (lPoints.Count > 2 && Vector3D.Dot(vDepth, new Vector3D(b, lPoints[2])) > 0)
                vDepth.Negate();
            string sBase = ProcSurfaceObjectList.addProcSurfObj(Outline(lSides, vDepth), new List<ICurve>(), vDepth);
            if (sBase == null)
                return;
            string sLast = sBase;
            for (int i = 2; i < lPoints.Count && sLast != null; i++)
            {
                Vector3D vPrevious = new Vector3D(lPoints[i - 2], lPoints[i - 1]), vNext = new Vector3D(lPoints[i - 1], lPoints[i]);
                double dTurn = Vector3D.AngleBetween(vPrevious, vNext) * 180 / Math.PI;
                Point3D p1 = lPoints[i - 1], p2 = lPoints[i - 1] + vWidth;
                sLast = AddFoldAndFlange(sLast, ref p1, ref p2, vPrevious, dTurn, vNext.Length, Vector3D.Dot(ProcSurfaceObjectList.getProcSurObjByName(sLast).DepthDirection, vNext) > 0);
            }
            // The folds and flanges join the plate's creation in the undo list: one undo takes the profile back.
            ProcSurfaceObjectList.AddToDrawingList(sBase);
            ProcSurfaceObjectList.RefreshAndDrawObjects();
            ModeChanged(sBase, ActionType.Extrude);
        }

        /// <summary>
        /// A fold turning by dAngle degrees on the edge p1-p2 of sParent's base face, going along vOut, and a
        /// flange dLength long after it; the flange's name or null. With bTowardsDepth the fold goes on the
        /// offset face's edge, its depth (from its inner face into the sheet) against the parent's.
        /// </summary>
        private static string AddFoldAndFlange(string sParent, ref Point3D p1, ref Point3D p2, Vector3D vOut, double dAngle, double dLength, bool bTowardsDepth = false)
        {
            ProcSurfaceObject parent = ProcSurfaceObjectList.getProcSurObjByName(sParent);
            Vector3D vOutUnit = vOut.Clone() as Vector3D;
            vOutUnit.Normalize();
            Vector3D vDepth = parent.DepthDirection.Clone() as Vector3D;
            vDepth.Normalize();
            if (bTowardsDepth)
            {
                p1 = p1 + parent.DepthDirection;
                p2 = p2 + parent.DepthDirection;
            }
            // 001 takes the fold's angle as the included angle (GetCylindricalRadAngle: 180 - angle).
            string sFold = ProcSurfaceObjectList.addProcSurfObj(ref p1, ref p2, vOutUnit, bTowardsDepth ? -1 * vDepth : vDepth, 180 - dAngle, 0, sParent, true);
            if (sFold == null || dLength <= UserMode._dTolerance)
                return null;
            // The flange goes on from the fold's end edge, turned by the fold's angle the way 001 turns the
            // fold: away from the depth side for a fold on the parent's base face (IsInteriorParentOriented,
            // its axis on that side), else towards it. Its depth goes from the bend's inner face (where its
            // start edge lies) into the sheet, away from the fold's axis.
            double dRad = dAngle * Math.PI / 180;
            double dSide = ProcSurfaceObjectList.getProcSurObjByName(sFold).IsInteriorParentOriented() ? -1 : 1;
            Vector3D vFlange = vOutUnit * Math.Cos(dRad) + vDepth * (dSide * Math.Sin(dRad));
            Vector3D vFlangeDepth = vDepth * (-dSide * Math.Cos(dRad)) + vOutUnit * Math.Sin(dRad);
            vFlange.Length = dLength;
            return ProcSurfaceObjectList.addProcSurfObj(ref p1, ref p2, vFlange, vFlangeDepth, 0, 1, sFold, true);
        }
        #endregion

        #region Pull, corners, notch
        /// <summary>
        /// On a free edge of a flat object: a 90 degree fold and a flange as long as the drag (on the
        /// view plane), or the panel's width for a click.
        /// </summary>
        private void Pull(Point downPt, Point upPt)
        {
            Surface face;
            Point3D onFace;
            ProcSurfaceObject obj = PickObject(downPt, out face, out onFace);
            if (obj == null || obj.FoldingObject)
                return;
            CustomEdge edge = PickEdge(obj, downPt);
            if (edge == null || !IsFreeEdge(obj, edge))
                return;
            double dLength = _viewport.ScreenToWorld(downPt).DistanceTo(_viewport.ScreenToWorld(upPt));
            if (Math.Abs(downPt.X - upPt.X) + Math.Abs(downPt.Y - upPt.Y) <= 2)
                dLength = UserMode.ProfilModeSet.Width;
            Point3D p1 = edge.P0.Clone() as Point3D, p2 = edge.P1.Clone() as Point3D;
            int iCount = ProcSurfaceObjectList.ProcSurfObj.Count;
            string sFlange = AddFoldAndFlange(obj.ObjectName, ref p1, ref p2, Outward(obj, edge), 90, dLength);
            if (ProcSurfaceObjectList.ProcSurfObj.Count == iCount)
                return;
            ProcSurfaceObjectList.RefreshAndDrawObjects();
            ModeChanged(sFlange ?? obj.ObjectName, sFlange != null ? ActionType.Create : ActionType.Edit);
        }

        /// <summary>
        /// Corner modes on the corner nearest the mouse of the picked face: iMode 1 rounds it with the
        /// corner radius, 2 chamfers it (both sides the corner radius), 6 notches it (notch width and
        /// depth).
        /// </summary>
        private void CornerClick(Point pt, int iMode)
        {
            Surface face;
            Point3D onFace;
            ProcSurfaceObject obj = PickObject(pt, out face, out onFace);
            if (obj == null || onFace == null || obj.FoldingObject)
                return;
            Point3D corner = ProcSurfaceObjectList.FindClosestCorner(onFace, face, obj.ObjectName);
            if (corner == null || PixelDistance(pt, corner) > PickPixels)
                return;
            Settings settings = SettingsManager._settings;
            double dValue0 = iMode == 6 ? settings.dNotchWidth : settings.dCornerAdjustmentRadius;
            double dValue1 = iMode == 6 ? settings.dNotchDepth : iMode == 2 ? settings.dCornerAdjustmentRadius : 0;
            if (iMode == 1)
            {
                bool bNoSolution;
                double dRadius;
                if (ProcSurfaceObjectList.GetCornerCurveAndAdaptRadius(obj.ObjectName, corner, dValue0, out bNoSolution, out dRadius) == null || bNoSolution)
                    return;
                dValue0 = dRadius > 0 ? dRadius : dValue0;
            }
            if (ProcSurfaceObjectList.AlterObject(obj.ObjectName, corner, null, dValue0, dValue1, iMode, null) == 0)
                ModeChanged(obj.ObjectName, ActionType.Edit);
        }

        /// <summary>
        /// As pull, on the picked free edge: the fold made in notch mode cuts, through 001's
        /// AddNotchAndFold, the notch of the settings' width and depth into the sheet it stands on.
        /// </summary>
        private void NotchClick(Point pt)
        {
            Pull(pt, pt);
        }
        #endregion

        #region Delete, film, trim
        /// <summary>The hole whose edge is under the mouse is removed; otherwise the picked object and what stands on it.</summary>
        private void DeleteClick(Point pt)
        {
            Surface face;
            Point3D onFace;
            ProcSurfaceObject obj = PickObject(pt, out face, out onFace);
            if (obj == null)
                return;
            ICurve hole = null;
            if (onFace != null)
                ProcSurfaceObjectList.getProcSurfObjectByEntityNearestHole(obj.ObjectName, onFace, PickTolerance, out hole);
            if (hole != null)
            {
                if (ProcSurfaceObjectList.RemoveHole(obj.ObjectName, hole))
                    ModeChanged(obj.ObjectName, ActionType.Edit);
            }
            else if (ProcSurfaceObjectList.deleteTree(obj.ObjectName))
            {
                foreach (string sBlock in _viewport.Blocks.Cast<Block>().Select(b => b.Name).Where(n => n != _viewport.RootBlock.Name && ProcSurfaceObjectList.getProcSurObjByName(n) == null).ToList())
                {
                    _viewport.Blocks.Remove(sBlock);
                    _viewport.Entities.RemoveAll(ent => ent is BlockReference && ((BlockReference)ent).BlockName == sBlock);
                }
                ModeChanged(null, ActionType.Delete);
            }
        }

        private void FilmClick(Point pt)
        {
            Surface face;
            Point3D onFace;
            ProcSurfaceObject obj = PickObject(pt, out face, out onFace);
            if (obj != null && ProtectiveFilmMode.SetOnFace(obj, face))
                ModeChanged(obj.ObjectName, ActionType.Edit);
        }

        /// <summary>
        /// With the plane mode of the trim panel: the first click takes the plane of the picked face, the
        /// next one cuts the picked flat object (or, with all objects, every other flat object) by it.
        /// </summary>
        private void TrimClick(Point pt)
        {
            Surface face;
            Point3D onFace;
            ProcSurfaceObject obj = PickObject(pt, out face, out onFace);
            Plane plane;
            if (!TrimMode.IsEnable || obj == null || face == null || !face.IsPlanar(UserMode._dTolerance, out plane))
                return;
            if (TrimMode.Plane == null)
            {
                TrimMode.SetPlane(plane, obj.ObjectName);
                return;
            }
            List<string> lTrimmed = new List<string>();
            IEnumerable<ProcSurfaceObject> lTargets = TrimMode.IsSceneMode ? ProcSurfaceObjectList.ProcSurfObj.Where(o => o.ObjectName != TrimMode.PlaneObjectName).ToList() : new List<ProcSurfaceObject>() { obj };
            foreach (ProcSurfaceObject target in lTargets)
            {
                if (!target.FoldingObject && ProcSurfaceObjectList.ComputeTrim(target.ObjectName, new List<Plane>() { TrimMode.Plane }) == 0)
                {
                    target.UpdateContours();
                    target.createSurfaceObject(EXPORT_TYPE.NONE, false, true);
                    lTrimmed.Add(target.ObjectName);
                }
            }
            TrimMode.SetPlane(null, null);
            if (lTrimmed.Count > 0)
                ModeChanged(lTrimmed.Last(), ActionType.Edit);
        }
        #endregion

        #region Measure
        /// <summary>
        /// Two picks give a measure, drawn on the design and shown in the status bar: the distance
        /// between the points (snap points within reach are taken instead) or the angle between the faces.
        /// </summary>
        private void MeasureClick(Point pt)
        {
            Surface face;
            Point3D onFace;
            ProcSurfaceObject obj = PickObject(pt, out face, out onFace);
            if (obj == null || onFace == null)
                return;
            // 001's snap points of the object on the face clicked.
            IList<EditablePoint> lSnapPoints = new List<EditablePoint>();
            IList<DrawingPoint> lDrawingPoints = new List<DrawingPoint>();
            ProcSurfaceObjectList.GetScenePoints(obj.ObjectName, onFace, ref lSnapPoints, ref lDrawingPoints, 0);
            Point3D point = lSnapPoints.Select(sp => sp.Point).OrderBy(p => PixelDistance(pt, p)).FirstOrDefault(p => PixelDistance(pt, p) <= PickPixels) ?? onFace;
            if (_measureFirstPoint == null)
            {
                _measureFirstPoint = point;
                _measureFirstNormal = face.Plane.AxisZ;
                return;
            }

            if (!SettingsManager.MeshMeasureDKeep)
                ResetMeasures();
            string sText;
            if (_iMeasureMode == 1)
            {
                double dAngle = Vector3D.AngleBetween(_measureFirstNormal, face.Plane.AxisZ) * 180 / Math.PI;
                sText = StringProcess.GetString(Math.Round(Math.Min(dAngle, 180 - dAngle), 3)) + "°";
            }
            else
                sText = StringProcess.GetString(Math.Round(_measureFirstPoint.DistanceTo(point), 3));
            Line line = new Line(_measureFirstPoint, point);
            Text text = new Text(line.MidPoint, sText, 5);
            foreach (Entity measure in new Entity[] { line, text })
            {
                _viewport.Entities.Add(measure, "0", Color.Yellow);
                _lMeasures.Add(measure);
            }
            _measureFirstPoint = null;
            _measureFirstNormal = null;
            _viewport.Invalidate();
            OnStatusBar(new StatusBarEventArgs() { position = sText, iComputing = 0 });
        }
        #endregion

        #region Holes
        /// <summary>The picked flat object gets the holes: the hole panel opens on it.</summary>
        private void HoleFaceClick(Point pt)
        {
            Surface face;
            Point3D onFace;
            ProcSurfaceObject obj = PickObject(pt, out face, out onFace);
            if (obj == null || obj.FoldingObject)
                return;
            _bHoleMouseLocked = false;
            _holeObserver?.SendMessage("HOLE_FACE_SELECTED", new object[] { obj.ObjectName });
        }

        /// <summary>
        /// The position under the mouse in the hole's face plane (as AddHolesButton places it, through
        /// the hole view) becomes the hole's position and is sent to the hole panel.
        /// </summary>
        private void SendHolePosition(Point pt)
        {
            ProcSurfaceObject obj = _sHoleObjectName == null ? null : ProcSurfaceObjectList.getProcSurObjByName(_sHoleObjectName);
            if (obj == null)
                return;
            Plane plane = ProcSurfaceObjectList.GetPlane(obj.ExtContourAdapt.Edges.Select(e => e.P0).ToList());
            Point3D p;
            if (!_viewport.ScreenToPlane(pt, plane, out p) && !_viewport.ScreenToPlane(pt, new Plane(plane.Origin + obj.DepthDirection, plane.AxisX, plane.AxisY), out p))
                return;
            Point2D uv = plane.Project(p);
            double dView = _dHoleViewAngle * Math.PI / 180, dA = uv.X / _dHoleViewSignX, dB = uv.Y / _dHoleViewSignY;
            double dX = Math.Round(dA * Math.Cos(dView) + dB * Math.Sin(dView), 3), dY = Math.Round(-dA * Math.Sin(dView) + dB * Math.Cos(dView), 3);
            SetHoleParameter(HoleParameterType.MovePointX, dX);
            SetHoleParameter(HoleParameterType.MovePointY, dY);
            _holeObserver?.SendMessage("HOLE_POS_CHANGED", new object[] { dX, dY });
        }
        #endregion
    }
}
