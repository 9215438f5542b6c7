/*
 * Holds the state of one processed sheet surface: its original edge, the direction and depth
 * vectors, bend and notch parameters, its outer, adapted, hole and mesh contours, and its
 * neighbour list. The edge constructor reads the global UserMode flags and
 * SettingsManager._settings, and it orders the edge endpoints against the two vectors. The
 * parameterless constructor uses fixed defaults, and the copy constructor rebuilds the points,
 * vectors, contours and neighbours but shares the Transformation. Hole lookups project a pick
 * point onto the sheet plane. Other helpers compare edges or query the shared
 * ProcSurfaceObjectList and the viewport block named by ObjectName.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using UnfoldSettings;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design.Serialization;
using System.Drawing;
using System.Linq;
using System.Management.Instrumentation;
using System.Security.Policy;
using System.Windows.Forms;

namespace UnfoldFileFormat
{
    public partial class ProcSurfaceObject
    {
        /// <summary>
        /// Set once per constructor from the global design mode; during a 3D import in profile mode
        /// it can also take TrimModeSet.CreationMode.
        /// </summary>
        private int _iCreationMode = 0;//0-surface 1-flantrimmed  2-neigborTrimmed
        /// <summary>
        /// Stored in the order the edge constructor picks, so that P1 to P2 follows
        /// Cross(direction, depthDirection); the setters store copies and also move the matching
        /// point of extContourOrig.
        /// </summary>
        private Point3D _origEdgeP1;
        private Point3D _origEdgeP2;

        /// <summary>
        /// Starts as a copy of the ordered original edge, so both pairs share one orientation.
        /// </summary>
        private Point3D _parentEdgeSelectedP1;
        private Point3D _parentEdgeSelectedP2;

        /// <summary>
        /// extContourOrig tracks the OrigEdgeP1/P2 setters; Dispose releases both outer contours
        /// and every hole and mesh contour.
        /// </summary>
        private CustomContour extContourOrig, extContourAdapt;
        private List<CustomContour> intContour;
        private List<CustomContour> _lMeshContours;
        private Point3D _pCenter; //center of ellipse in female profile
        private Vector3D _vAxis; //cylinder axis in female profile
        private Vector3D direction;
        private Vector3D depthDirection;

        /// <summary>
        /// The copy constructor shares this reference, so a change made through one copy's
        /// GetTransformation is seen by the other.
        /// </summary>
        private Transformation trans;
        private bool bFoldingObject; //true if the Folding option checkbox is enabled

        private int iObjectType; //0:normal; 2:panel  3:hole  4:mouse hole  5:notch  6:hole(notch)

        private double _dNotchWidth, _dNotchDepth;

        private int iNotchFoldingType; //0: Press As Bend  1: Notch Fold  2: Relief Bend
        private string sObjectName; //also Block name
        private string sParentBlockName;
        private bool bEnableOverlap;
        private bool bEnableNeighbourAdaptation;
        private Color color;
        private List<NeighboorDetection> sNeighbourList;

        private bool _bFromParentHole;

        /// <summary>
        /// In NotchMode only the start face comes from ProfilModeSet; the parameterless constructor
        /// defaults these to 2, 1, 8 and -1.
        /// </summary>
        private int iCota_startFace, iCota_endFace0, iCota_endFace1, iCota_endFace2;

        private int _iProtectiveFilm;

        /// <summary>
        /// Static, so these counters are shared by every instance rather than kept per object.
        /// </summary>
        public static int iCptComputeCornerAdjustment = 0;
        public static int iCreateSurfaceTrimedFolding = 0;

        public int Cota_startFace { get => iCota_startFace; set => iCota_startFace = value; }
        public int Cota_endFace0 { get => iCota_endFace0; set => iCota_endFace0 = value; }
        public int Cota_endFace1 { get => iCota_endFace1; set => iCota_endFace1 = value; }
        public int Cota_endFace2 { get => iCota_endFace2; set => iCota_endFace2 = value; }
        public int CreationMode { get => _iCreationMode; set => _iCreationMode = value; }

        //Material type defined by int according to  internal database codes (-> types)
        private int iMaterialType;
        public int MaterialType { get => iMaterialType; set => iMaterialType = value; }
        public Color Color { get => color; }
        public void SetColor(Color color) => this.color = color;

        private double sheetThickness;

        private double dKfactor;
        private double dRadius; //interior radius
        /// <summary>
        /// Both the edge constructor and the parameterless constructor start this at -1, apart from
        /// any positive radius.
        /// </summary>
        private double _dModifiedRadius;
        public double RadHalfAngle
        {
            get => _dRadHalfAngle;
            set => _dRadHalfAngle = value;
        }

        public double ModifiedRadius
        {
            get => _dModifiedRadius;
            set => _dModifiedRadius = value;
        }

        private double dAngle;
        private double _dRadHalfAngle;
        private double dOverlap;
        private bool bCornerAdjustment = false; //default
        private double dCornerAdjustmentRadius;

        private string sMaterialTone;//Protection Film Color

        //Constructor
        public ProcSurfaceObject(Point3D origEdgeP1, Point3D origEdgeP2,
                                                                      Vector3D direction, Vector3D depthDirection,
                                                                      double dDegreeAngle, string sParentBlockName, double dRadius, bool bFromParentHole = false)
        {
            // Creation mode rule: NotchMode gives 1; otherwise, during a 3D import, profile mode
            // with a TrimModeSet value above -1 uses that value and anything else gives 2; outside
            // an import it is 0.
            if (UnfoldSettings.UserMode.EDesignMode == ModeType.NotchMode)
            {
                _iCreationMode = 1;
            }
            else if (UnfoldSettings.UserMode.Import3D_InProgress == true)
            {
                _iCreationMode = UnfoldSettings.UserMode.EDesignMode == ModeType.ProfilMode && UnfoldSettings.UserMode.TrimModeSet.CreationMode > -1 ? UnfoldSettings.UserMode.TrimModeSet.CreationMode : 2;
            }
            else
            {
                _iCreationMode = 0;
            }
            // Cloned so that rescaling depthDirection below does not change the caller's vector.
            this.direction = direction.Clone() as Vector3D;
            this.depthDirection = depthDirection.Clone() as Vector3D;
            sObjectName = null;
            this.sParentBlockName = sParentBlockName;
            this.bEnableOverlap = false;
            this.trans = new Transformation();
            this._bFromParentHole = bFromParentHole;

            // v1 is the expected edge direction. For example, direction (1,0,0) and depth (0,0,1)
            // give v1 = (0,-1,0). An edge from (0,0,0) to (0,-1,0) is kept as it is, but given the
            // other way round its points are swapped. Any mismatch, not only the exact opposite,
            // leads to the swap.
            Vector3D v1 = Vector3D.Cross(this.direction, this.depthDirection);
            Vector3D v2 = new Vector3D(origEdgeP1, origEdgeP2);
            if (MathUtils.AreEqual(v1, v2, true))
            {
                _origEdgeP1 = CustomLib3D.Copy(origEdgeP1);
                _origEdgeP2 = CustomLib3D.Copy(origEdgeP2);
            }
            else
            {
                _origEdgeP1 = CustomLib3D.Copy(origEdgeP2);
                _origEdgeP2 = CustomLib3D.Copy(origEdgeP1);
            }

            // The selected parent edge takes the same order, since ResetOrigPoints and
            // updateProcSurfObj set OrigEdgeP1/P2 back from it.
            _parentEdgeSelectedP1 = CustomLib3D.Copy(_origEdgeP1);
            _parentEdgeSelectedP2 = CustomLib3D.Copy(_origEdgeP2);

            this.bEnableNeighbourAdaptation = UserMode.AdaptationModeEnable;
            // Temporary objects get a half-transparent green (alpha 128); all others get
            // LightCyan.
            this.color = UserMode.TemporaryObject == true ? Color.FromArgb(128, 0, 255, 0) : Color.LightCyan;
            this.sNeighbourList = null;
            this.iObjectType = 0;

            Settings sSettings = SettingsManager._settings;
            // During an import the thickness is the length of the depth vector; otherwise it comes
            // from the settings value Ep.
            this.sheetThickness = UserMode.Import3D_InProgress == true ? this.depthDirection.Length : sSettings.Ep;
            // If the list already holds a non-null first object, its thickness wins, so new
            // objects share the first object's thickness.
            if (ProcSurfaceObjectList.ProcSurfObj.Count() > 0 && ProcSurfaceObjectList.ProcSurfObj[0] != null)  sheetThickness = ProcSurfaceObjectList.ProcSurfObj[0].SheetThickness;
            // The depth vector is rescaled to the thickness. For example, an imported depth of
            // length 2 with a first object of 1.5 ends at length 1.5.
            this.depthDirection.Length = this.sheetThickness;
            // A radius of zero or below falls back to the interior radius from the settings.
            this.dRadius = dRadius > 0d ? dRadius : sSettings.dInteriorRadius;
            _dModifiedRadius = -1;
            this.dKfactor = 0;
            this.dAngle = dDegreeAngle;
            _dRadHalfAngle = 0;
            this.dOverlap = sSettings.overlap;

            // Corner adjustment is taken from the settings only when neighbour adaptation is on;
            // otherwise it stays false.
            this.bCornerAdjustment = this.bEnableNeighbourAdaptation == true ? sSettings.bCornerAdjustment : false;
            this.dCornerAdjustmentRadius = sSettings.dCornerAdjustmentRadius;

            _dNotchWidth = sSettings.dNotchWidth;
            _dNotchDepth = sSettings.dNotchDepth;

            // Creation mode 1 (notch mode) forces folding type 2, the Relief Bend in the field
            // comment; other modes use the settings value typpli.
            this.iNotchFoldingType = _iCreationMode == 1 ? 2 : sSettings.typpli;

            this.iMaterialType = sSettings.iMaterialType;
            this.sMaterialTone = sSettings.sMaterialTone;

            // Both branches load the same end faces; only the start face source differs.
            if (UserMode.EDesignMode == ModeType.NotchMode)
            {
                this.iCota_startFace = UserMode.ProfilModeSet.CurrentCotaStartFace;
                this.iCota_endFace0 = sSettings.iCota_endFace0;
                this.iCota_endFace1 = sSettings.iCota_endFace1;
                this.iCota_endFace2 = sSettings.iCota_endFace2;
            }
            else
            {
                this.iCota_startFace = sSettings.iCota_startFace;
                this.iCota_endFace0 = sSettings.iCota_endFace0;
                this.iCota_endFace1 = sSettings.iCota_endFace1;
                this.iCota_endFace2 = sSettings.iCota_endFace2;
            }
            this._iProtectiveFilm = -1;

            extContourOrig = new CustomContour();
            extContourAdapt = new CustomContour();
            intContour = new List<CustomContour>();
            _lMeshContours = new List<CustomContour>();
            _pCenter = new Point3D();
            _vAxis = new Vector3D();
        }

        /// <summary>
        /// Parameterless constructor: the creation mode is 2 for any import, without consulting
        /// TrimModeSet, and the K-factor is 0.5 instead of the 0 set by the edge constructor.
        /// </summary>
        public ProcSurfaceObject()
        {
            _iCreationMode = UserMode.EDesignMode == ModeType.NotchMode ? 1 : (UserMode.Import3D_InProgress == true ? 2 : 0);
            _parentEdgeSelectedP1 = new Point3D();
            _parentEdgeSelectedP2 = new Point3D();
            _origEdgeP1 = new Point3D();
            _origEdgeP2 = new Point3D();
            direction = new Vector3D();
            depthDirection = new Vector3D();
            bFoldingObject = false;
            iObjectType = 0;
            sObjectName = null;
            sParentBlockName = null;
            bEnableOverlap = false;
            trans = new Transformation();
            bEnableNeighbourAdaptation = true;
            sNeighbourList = null;
            color = Color.LightCyan;
            _bFromParentHole = false;

            this.iMaterialType = 1;
            this.sMaterialTone = "";
            this.sheetThickness = 0;
            this.dKfactor = 0.5;
            this.dRadius = 0;
            this._dModifiedRadius = -1;
            this.dAngle = 0;
            this._dRadHalfAngle = 0;
            this.dOverlap = 0;
            this.bCornerAdjustment = false;
            this.dCornerAdjustmentRadius = 0;
            this._dNotchWidth = 0;
            this._dNotchDepth = 0;
            this.iNotchFoldingType = 0; 
            this.iCota_startFace = 2;
            this.iCota_endFace0 = 1;
            this.iCota_endFace1 = 8;
            this.iCota_endFace2 = -1;
            this._iProtectiveFilm = -1;

            extContourOrig = new CustomContour();
            extContourAdapt = new CustomContour();
            intContour = new List<CustomContour>();
            _lMeshContours = new List<CustomContour>();
            _pCenter = new Point3D();
            _vAxis = new Vector3D();
        }

        //Copy Constructor
        public ProcSurfaceObject(ProcSurfaceObject obj)
        {
            _iCreationMode = obj._iCreationMode;
            // Reads through the properties and stores copies, so the new object does not share
            // point instances with the source.
            _parentEdgeSelectedP1 = CustomLib3D.Copy(obj.parentEdgeSelectedP1);
            _parentEdgeSelectedP2 = CustomLib3D.Copy(obj.parentEdgeSelectedP2);
            _origEdgeP1 = CustomLib3D.Copy(obj.OrigEdgeP1);
            _origEdgeP2 = CustomLib3D.Copy(obj.OrigEdgeP2);
            direction = obj.direction.Clone() as Vector3D;
            depthDirection = obj.depthDirection.Clone() as Vector3D;
            sObjectName = obj.sObjectName;
            sParentBlockName = obj.sParentBlockName;
            bEnableOverlap = obj.bEnableOverlap;
            bFoldingObject = obj.bFoldingObject;
            iObjectType = obj.iObjectType;
            iNotchFoldingType = obj.iNotchFoldingType;
            _bFromParentHole = obj._bFromParentHole;
            // Only the reference is copied, so both objects hold the same Transformation instance.
            trans = obj.trans; //not deep copy
            bEnableNeighbourAdaptation = obj.bEnableNeighbourAdaptation;
            // Color.Empty reports the name "0", so an unset color in the source becomes LightCyan
            // in the copy.
            color = obj.color.Name == "0" ? Color.LightCyan : obj.color;

            this.iMaterialType = obj.iMaterialType;
            this.sMaterialTone = obj.sMaterialTone;
            this.sheetThickness = obj.sheetThickness;
            this.dKfactor = obj.dKfactor;
            this.dRadius = obj.dRadius; //interior Radius
            this._dModifiedRadius = obj._dModifiedRadius;
            this._dRadHalfAngle = obj._dRadHalfAngle;
            this.dAngle = obj.dAngle;
            this.dOverlap = obj.dOverlap;
            this.bCornerAdjustment = obj.bCornerAdjustment;
            this.dCornerAdjustmentRadius = obj.dCornerAdjustmentRadius;
            this._dNotchWidth = obj._dNotchWidth;
            this._dNotchDepth = obj._dNotchDepth;
            this.iNotchFoldingType = obj.iNotchFoldingType;
            this.iCota_startFace = obj.iCota_startFace;
            this.iCota_endFace0 =  obj.iCota_endFace0;
            this.iCota_endFace1 = obj.iCota_endFace1;
            this.iCota_endFace2 = obj.iCota_endFace2;
            this._iProtectiveFilm = obj._iProtectiveFilm;

            // Each contour is rebuilt through the CustomContour copy constructor instead of
            // sharing the source's list entries.
            extContourOrig = new CustomContour(obj.extContourOrig);
            extContourAdapt = new CustomContour(obj.extContourAdapt);
            intContour = new List<CustomContour>();
            foreach (var x in obj.intContour)
            {
                intContour.Add(new CustomContour(x));
            }
            _lMeshContours = new List<CustomContour>();
            foreach (var x in obj._lMeshContours)
            {
                _lMeshContours.Add(new CustomContour(x));
            }
            _pCenter = CustomLib3D.Copy(obj.Center);
            _vAxis = obj._vAxis.Clone() as Vector3D;

            // The copy always gets a non-null list, even when the source's list is null; each
            // entry is rebuilt from its name and detection type.
            this.sNeighbourList = new List<NeighboorDetection>();
            if (obj.sNeighbourList != null)
                foreach (var x in obj.sNeighbourList) this.sNeighbourList.Add(new NeighboorDetection(x.NeighboorName, x.DetectionType));
        }

        /// <summary>
        /// Removes the viewport block named ObjectName, but only when not in preview mode; the
        /// contours are left alone.
        /// </summary>
        public void DisposeGeometry(bool bPreviewMode)
        {
            if (ProcSurfaceObjectList.SingleViewportLayout.Blocks.Contains(sObjectName) && bPreviewMode == false)
            {
                ProcSurfaceObjectList.SingleViewportLayout.Blocks.Remove(sObjectName);
            }
        }

        /// <summary>
        /// Releases the contours and empties the hole and mesh lists; the fields stay non-null, and
        /// the viewport block is not touched.
        /// </summary>
        public void Dispose()
        {
            if (extContourOrig != null) extContourOrig.Dispose();
            if (extContourAdapt != null) extContourAdapt.Dispose();
            if (intContour != null)
            {
                foreach (var x in intContour) x.Dispose();
                intContour.Clear();
            }
            if(_lMeshContours != null)
            {
                foreach (var x in _lMeshContours) x.Dispose();
                _lMeshContours.Clear();
            }
        }

        /// <summary>
        /// True only for the inner and outer cylindrical object types; GetVirtualChild uses it to
        /// test the next object in the list.
        /// </summary>
        public bool IsUnVisible()
        {
            return (iObjectType == (int)ENUM_OBJECT_TYPE.CYLINDRICAL_OUTER || iObjectType == (int)ENUM_OBJECT_TYPE.CYLINDRICAL_INNER);
        }

        public bool EnableNeighbourAdaptation
        {
            get => bEnableNeighbourAdaptation;
            set => bEnableNeighbourAdaptation = value;
        }

        public Point3D parentEdgeSelectedP1
        {
            get => _parentEdgeSelectedP1;
            set
            {
                // Stores a copy, so a later change to the caller's point does not move this edge.
                value = CustomLib3D.Copy(value);
                _parentEdgeSelectedP1 = value;
            }
        }

        public Point3D parentEdgeSelectedP2
        {
            get => _parentEdgeSelectedP2;
            set
            {
                value = CustomLib3D.Copy(value);
                _parentEdgeSelectedP2 = value;
            }
        }

        public Point3D OrigEdgeP1
        {
            get => _origEdgeP1;
            set
            {
                value = CustomLib3D.Copy(value);
                // The old endpoint is handed to extContourOrig.Replace before it is overwritten,
                // so the original contour follows the same move.
                if (extContourOrig != null) extContourOrig.Replace(_origEdgeP1, value);
                _origEdgeP1 = value;
            }
        }

        public Point3D OrigEdgeP2
        {
            get => _origEdgeP2;
            set
            {
                value = CustomLib3D.Copy(value);
                if (extContourOrig != null) extContourOrig.Replace(_origEdgeP2, value);
                _origEdgeP2 = value;
            }
        }

        /// <summary>
        /// Unlike the edge setters, these contour and vector setters store the given reference
        /// without copying.
        /// </summary>
        public List<CustomContour> IntContour
        {
            get => intContour;
            set => intContour = value;
        }

        public CustomContour ExtContourOrig
        {
            get => extContourOrig;
            set => extContourOrig = value;
        }

        public CustomContour ExtContourAdapt
        {
            get => extContourAdapt;
            set => extContourAdapt = value;
        }

        public List<CustomContour> MeshContours
        {
            get => _lMeshContours;
            set => _lMeshContours = value;
        }

        public Point3D Center
        {
            get => _pCenter;
            set => _pCenter = value;
        }

        public Vector3D Axis
        {
            get => _vAxis;
            set => _vAxis = value;
        }

        public Vector3D Direction
        {
            get => direction;
            set => direction = value;
        }

        public Vector3D DepthDirection
        {
            get => depthDirection;
            set => depthDirection = value;
        }

        public Transformation GetTransformation()
        {
            return trans;
        }
        /// <summary>
        /// Runs only when this object is in the list and the next entry is cylindrical. It then
        /// looks for another folding object with type NONE under the same parent that has an
        /// endpoint within tolerance of this edge segment. It returns that object's index plus one
        /// (a match at 3 returns 4), or -1.
        /// </summary>
        public int GetVirtualChild()
        {
            int iActiveIndex = ProcSurfaceObjectList.getProcSurfObjIndex(sObjectName);
            if (iActiveIndex > -1 && iActiveIndex + 1< ProcSurfaceObjectList.ProcSurfObj.Count() && ProcSurfaceObjectList.ProcSurfObj[(iActiveIndex + 1)].IsUnVisible())
            {
                double dTol = UserMode._dTolerance;
                Segment3D s = new Segment3D(_origEdgeP1, _origEdgeP2);
                for (int i = 0; i < ProcSurfaceObjectList.ProcSurfObj.Count; i++)
                {
                    var so = ProcSurfaceObjectList.ProcSurfObj[i];
                    if (so.ObjectName != sObjectName && so.sParentBlockName == sParentBlockName && so.FoldingObject == true && so.ObjectType == (int)ENUM_OBJECT_TYPE.NONE)
                    {
                        if ((so.OrigEdgeP1.ProjectTo(s).DistanceTo(so.OrigEdgeP1) < dTol) || (so.OrigEdgeP2.ProjectTo(s).DistanceTo(so.OrigEdgeP2) < dTol))
                        {
                            return i + 1;
                        }
                    }
                }
            }
            return -1;
        }

        public void GetNearestHole(Point3D currentPosition, double SearchTolerance, out ICurve HoleContour)
        {
            CompositeCurve cc = null;
            Point3D ptREf = currentPosition.Clone() as Point3D;
            // Plane through the first edge point with depthDirection as its normal. Projecting the
            // pick onto it measures hole distances in the sheet plane, whatever the depth of the
            // pick.
            Plane p = new Plane(_origEdgeP1, depthDirection);
            p.Project(ptREf, out double dX, out double dY);
            ptREf = p.PointAt(dX, dY);

            if (intContour != null)
            {
                // Takes the closest hole within SearchTolerance. HoleContour stays null when no
                // hole qualifies or intContour is null.
                CustomContour cont = intContour.Where(x => x.DistanceTo(ptREf) <= SearchTolerance).OrderBy(x => x.DistanceTo(ptREf)).FirstOrDefault();
                if (cont != null) cc = cont.CompositeCurve;
            }

            HoleContour = cc;
        }

        /// <summary>
        /// Uses the same projected nearest-hole search, then takes the hole out of intContour; it
        /// returns false when no hole is within SearchTolerance.
        /// </summary>
        public bool RemoveNearestHole(Point3D currentPosition, double SearchTolerance)
        {
            bool bRemoved = false;
            Point3D ptREf = currentPosition.Clone() as Point3D;
            Plane p = new Plane(_origEdgeP1, depthDirection);
            p.Project(ptREf, out double dX, out double dY);
            ptREf = p.PointAt(dX, dY);
            if (intContour != null)
            {
                CustomContour cont = intContour.Where(x => x.DistanceTo(ptREf) <= SearchTolerance).OrderBy(x => x.DistanceTo(ptREf)).FirstOrDefault();
                if (cont != null)
                {
                    bRemoved = intContour.Remove(cont);
                }
            }
            return bRemoved;
        }

        /// <summary>
        /// Matches by distance from the curve's start point within the global tolerance, without
        /// projecting onto the plane, and removes the closest such hole.
        /// </summary>
        public bool RemoveHole(ICurve hole)
        {
            bool bRemoved = false;
            
            double dTol = UserMode._dTolerance;
            if (intContour != null)
            {
                CustomContour cont = intContour.Where(x => x.DistanceTo(hole.StartPoint) <= dTol).OrderBy(x => x.DistanceTo(hole.StartPoint)).FirstOrDefault();
                if (cont != null)
                {
                    bRemoved = intContour.Remove(cont);
                }
            }
            return bRemoved;
        }

        public int NotchFoldingType
        {
            get => iNotchFoldingType;
            set => iNotchFoldingType = value;
        }

        public string ObjectName
        {
            get => sObjectName;
            set => sObjectName = value;
        }

        public string ParentBlockName
        {
            get => sParentBlockName;
            set => sParentBlockName = value;
        }

        public double SheetThickness
        {
            get => sheetThickness;
            set => sheetThickness = value;
        }

        public double Radius
        {
            get => dRadius;

            set => dRadius = value;
        }

        public double Angle
        {
            get => dAngle;
            set => dAngle = value;
        }

        /// <summary>
        /// Angles below 180 use their supplement. For example, 90 gives 90 (π/2), 120 gives 60
        /// (π/3), and 200 stays 200 (about 3.49 radians).
        /// </summary>
        public double GetCylindricalRadAngle()
        {
            double dDegreeAngle = (Angle < 180) ? (180.0 - Angle) : Angle;
            return dDegreeAngle * Math.PI / 180;
        }

        public bool EnableOverlap
        {
            get => bEnableOverlap;
            set => bEnableOverlap = value;
        }

        public double Overlap
        {
            get => dOverlap;
            set => dOverlap = value;
        }

        public bool CornerAdjustment
        {
            get => bCornerAdjustment;
            set => bCornerAdjustment = value;
        }

        public double CornerAdjustmentRadius
        {
            get => dCornerAdjustmentRadius;
            set => dCornerAdjustmentRadius = value;
        }

        public double NotchDepth
        {
            get => _dNotchDepth;
            set => _dNotchDepth = value;
        }

        public double NotchWidth
        {
            get => _dNotchWidth;
            set => _dNotchWidth = value;
        }

        public bool FoldingObject
        {
            get => bFoldingObject;
            set => bFoldingObject = value;
        }

        public bool FromParentHole
        {
            get => _bFromParentHole;
            set => _bFromParentHole = value;
        }

        public int ObjectType
        {
            get => iObjectType;
            set => iObjectType = value;
        }

        public List<NeighboorDetection> SNeighbourList
        {
            get => sNeighbourList;
            set => sNeighbourList = value;
        }

        public int ProtectiveFilm { get => _iProtectiveFilm; set => _iProtectiveFilm = value; }

        /// <summary>
        /// Exact match on both endpoints and the depth vector; it is order-sensitive, so a reversed
        /// edge does not match.
        /// </summary>
        public bool compareSurfObj(Point3D origEdgeP1, Point3D origEdgeP2, Vector3D depthDirection)
        {
            if (_origEdgeP1.Equals(origEdgeP1) && _origEdgeP2.Equals(origEdgeP2) && this.depthDirection.Equals(depthDirection)) return true;
            return false;
        }

        public bool compareSurfObj(Point3D origEdgeP1, Point3D origEdgeP2)
        {
            if (_origEdgeP1.Equals(origEdgeP1) && _origEdgeP2.Equals(origEdgeP2)) return true;
            return false;
        }

        /// <summary>
        /// Also accepts a collinear edge pointing the same way. For example, this edge
        /// (0,0,0)-(10,0,0) against (2,0,0)-(8,0,0) gives distances 2 &lt; 8 and 2 &lt; 8, so it is
        /// true; against the reversed (8,0,0)-(2,0,0) it is false.
        /// </summary>
        public bool compareSurfObjCol(Point3D origEdgeP1, Point3D origEdgeP2)
        {
            if (_origEdgeP1.Equals(origEdgeP1) && _origEdgeP2.Equals(origEdgeP2)) return true;
            double dSame = this._origEdgeP1.DistanceTo(origEdgeP1);
            double dSame1 = this._origEdgeP1.DistanceTo(origEdgeP2);

            double dSame2 = this._origEdgeP2.DistanceTo(origEdgeP1);
            double dSame3 = this._origEdgeP2.DistanceTo(origEdgeP2);

            Segment3D s1 = new Segment3D(this._origEdgeP1, this._origEdgeP2);
            Segment3D s2 = new Segment3D(origEdgeP1, origEdgeP2);
            if (Segment3D.AreCollinear(s1,s2) == true && dSame < dSame1 && dSame3 < dSame2) return true;
            return false;
        }

        /// <summary>
        /// Looks only in the viewport block named ObjectName and returns false when that block does
        /// not exist.
        /// </summary>
        public bool contains(Entity entity)
        {
            if (ProcSurfaceObjectList.SingleViewportLayout.Blocks.Contains(sObjectName))
            {
                foreach (var x in ProcSurfaceObjectList.SingleViewportLayout.Blocks[sObjectName].Entities)
                {
                    if ((x != null) && x.Equals(entity))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// sNeighbourList must be set before this call, since the edge and parameterless
        /// constructors leave it null. Overlap is turned off as soon as one neighbour reports it
        /// can overlap, and an empty list turns it on.
        /// </summary>
        public void CheckOverlap()
        {
            foreach (var x in sNeighbourList)
            {
                if (ProcSurfaceObjectList.getProcSurfObjCanDoOverlap(x.NeighboorName) == true)
                {
                    EnableOverlap = false;
                    return;
                }
            }
            EnableOverlap = true;
        }

    }
}
