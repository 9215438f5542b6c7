/*
 * Wraps one Eyeshot surface face with its outer loop, hole loops, vertices, bounding box, area and
 * the analytic data (plane, or axis, center, radius, generatrix, swept angle) used to classify and
 * compare it. Faces enter either as an existing entity, which Init splits, dispatches into loops
 * and types, or as loops plus an AnalyticSurf descriptor, and both routes finish in InitSub.
 * TransformBy, ScaleNonUniform and ReverseContour edit the loops and only raise a regen flag;
 * Regen rebuilds surface, vertices, box and area from the loops, and several getters run it
 * lazily. Static helpers split surfaces into planar and cylindrical pieces by grouping edge curves
 * by normal.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace UnfoldFileFormat
{
    /// <summary>
    /// An instance whose ExtEdges is null counts as empty: constructors leave it so when the input
    /// cannot be analysed, and Regen makes it so when no surface can be rebuilt. The inversion
    /// methods need a surface and GetFullCylinderContours needs an outer loop, while many other
    /// members test ExtEdges or the surface first and fall back to null, empty lists, zero or
    /// false.
    /// </summary>
    public class CustomEntity
    {

        #region Members
        /// <summary>
        /// Tolerance shared by every instance for vector, length and point comparisons. Several
        /// call sites scale it: 10 × 0.001 = 0.01 for the line overlap in
        /// IntersectWith(CustomEntity) and for spline conversion, and 5× and 10× for the cylinder
        /// weld step. Other checks use UnfoldSettings.UserMode._dTolerance instead, so keep the two
        /// apart when tuning.
        /// </summary>
        private static double _dTolerance = 0.001;
        /// <summary>
        /// Wrapped Eyeshot surface. It is rebuilt rather than transformed: TransformBy and the
        /// other loop edits leave it stale until Regen runs, and Init, InvertNormals and
        /// InvertOrientation replace it.
        /// </summary>
        Surface _ent;
        private double _dArea;
        /// <summary>
        /// Outer loop of the face. A null value marks an empty instance: InitSub and Regen clear it
        /// when no surface can be kept, and most methods test it before doing anything.
        /// </summary>
        private CompositeCurve _extEdges;
        /// <summary>
        /// Hole loops. BasicInit makes this an empty list so loops over it need no null check. The
        /// Dispatch helpers and the inversion methods replace the list object itself, so outside
        /// code should not keep an old reference.
        /// </summary>
        private List<CompositeCurve> _intLCCEdges;
        /// <summary>
        /// Vertices produced by CustomLib3D.GetVertices from the outer loop and holes, with the
        /// full-cylinder test passed along. Only InitSub and Regen refresh them, so read them
        /// through the Vertices property to get lazily regenerated data.
        /// </summary>
        private List<Point3D> _lpVertices;
        /// <summary>
        /// Type flags. The Init paths set at most one of planar, cylindrical and conical, based on
        /// the kind of surface actually built; toroidal is set only in the AnalyticSurf path. Regen
        /// uses these flags to choose how to rebuild, and it empties a face that has none of the
        /// first three set.
        /// </summary>
        private bool _bIsPlanar;
        private bool _bIsCylindrical;
        private bool _bIsConical;
        private bool _bIsToroidal;
        /// <summary>
        /// Visibility flag. The IsVisible setter and Regen copy it onto the surface, while InitSub
        /// forces the surface visible without touching this field.
        /// </summary>
        private bool _bVisible;
        /// <summary>
        /// Bounding box built from this instance by CustomBoundingBox. InitSub drops it when either
        /// corner is null. ComputeArea and the IntersectWith overloads depend on it being present.
        /// </summary>
        private CustomBoundingBox _boundingBox;
        /// <summary>
        /// Pending-rebuild flag. It is raised when the loops changed but _ent, vertices, box and
        /// area still describe the old geometry, and it is cleared first thing in Regen.
        /// </summary>
        private bool _bNeedRegen;
        private bool _bCheckContours;
        /// <summary>
        /// Display settings, either copied from the source entity or defaulted to byLayer and
        /// LightCyan. Regen always reapplies byLayer to the rebuilt surface.
        /// </summary>
        private colorMethodType _colorMethod;
        private Color _color;

        // Datas strored to facilite the sheet generation
        private Plane _PlanarPlane;

        /// <summary>
        /// Generatrix curve of a cylinder or cone. ComputeArea multiplies its length by radius and
        /// swept angle, and SameAxis compares generatrices only when both are Lines.
        /// </summary>
        private ICurve _generatrix;
        /// <summary>
        /// Point on the axis of a cylinder or cone. Regen centers its rebuild axis segment here
        /// (half the axis vector each way), and AnalyseAngle measures from it.
        /// </summary>
        private Point3D _pCenter;
        /// <summary>
        /// Axis direction. AnalyseAngle uses it to recognise axial Line edges, and it also builds
        /// the rebuild and comparison axes. Most comparisons accept it in either sense.
        /// </summary>
        private Vector3D _vAxis;
        private double _dRadius;
        /// <summary>
        /// Swept angle in radians from AnalyseAngle: 2π for a closed tube, and -1 only when
        /// AnalyseAngle found no outer loop. IsFullCylinder and ComputeArea read it.
        /// </summary>
        private double _dAngleRad;
        /// <summary>
        /// Cone half angle, copied from the ConicalSurface and passed back to ConicalSurf when
        /// Regen rebuilds a cone.
        /// </summary>
        private double _dHalfAngle;
        /// <summary>
        /// Cone tip, copied only when the surface provides one.
        /// </summary>
        private Point3D _pTip;
        #endregion
        #region Properties
        public bool CheckContours
        {
            get { return _bCheckContours;}
            set { _bCheckContours = value;}
        }
        public Point3D Tip
        {
            get { return _pTip; }
            set { _pTip = value; }
        }
        public double HalfAngle
        {
            get { return _dHalfAngle; }
            set { _dHalfAngle = value; }
        }
        public colorMethodType ColorMethod
        {
            get { return _colorMethod; }
            set { _colorMethod = value; }
        }
        public Color Color
        {
            get { return _color; }
            set 
            {
                // Changing the color also recolors the wrapped surface when there is one.
                _color = value;
                if (_ent != null)
                {
                    _ent.Color = _color;
                }
            }
        }
        public Vector3D Axis
        {
            get { return _vAxis; }
            set
            {
                _vAxis = value;
            }
        }
        public Point3D Center
        {
            get {return _pCenter; }
            set {_pCenter = value;}
        }
        public ICurve Generatrix
        {
            get { return _generatrix; }
            set { _generatrix = value; }
        }
        public double Radius
        {
            get { return _dRadius; }
            set { _dRadius = value; }
        }
        public double AngleRad
        {
            get { return _dAngleRad; }
            set { _dAngleRad = value; }
        }
        public Plane PlanarPlane
        {
            get { return _PlanarPlane; }
            set { _PlanarPlane = value; }
        }
        public CustomBoundingBox BoundingBox
        {
            get 
            {
                // A pending regen runs before the box is returned, so it matches the current
                // loops. The result can still be null, for example after InitSub found a missing
                // corner and no Regen has run since.
                if (_bNeedRegen)
                    Regen();
                return _boundingBox; 
            }
            set { _boundingBox = value; }
        }
        /// <summary>
        /// Gives a reference plane for an oriented bounding box. It returns null when there is no
        /// surface or outer loop, or when the face has no stored plane and is not a cylinder or
        /// cone with axis and generatrix. Faces with a stored plane start from it; if the outer
        /// loop contains a Line, the frame is turned so X runs along the longest Line while origin
        /// and normal stay. Cylinders and cones get a cross-section plane at the generatrix start
        /// whose normal is the axis.
        /// </summary>
        public void GetOBBPlane(out Plane refPlane)
        {
            refPlane = null;
            if (_ent != null && _extEdges != null)
            {
                if (PlanarPlane != null)
                {
                    refPlane = PlanarPlane;
                    // Choose the biggest line geom
                    devDept.Eyeshot.Entities.Line maxLine = null;
                    foreach (ICurve geom in ExtEdges.CurveList)
                    {
                        // Matching is by exact runtime type name, so only curves of class Line
                        // qualify; arcs and splines are ignored.
                        if (geom.GetType().Name == "Line")
                        {
                            if (maxLine == null)
                            {
                                maxLine = geom as devDept.Eyeshot.Entities.Line;
                            }
                            else if (geom.Length() > maxLine.Length())
                            {
                                maxLine = geom as devDept.Eyeshot.Entities.Line;
                            }
                        }
                    }
                    // Found an axisX
                    Vector3D vAxisX;
                    Vector3D vAxisY;
                    if (maxLine != null)
                    {
                        // Create a new plane
                        vAxisX = new Vector3D(maxLine.StartPoint, maxLine.EndPoint);
                        vAxisX.Normalize();
                        // Y = Z × X gives a right-handed frame with the original normal, provided
                        // X lies in the face plane as the edges of a planar loop do.
                        vAxisY = Vector3D.Cross(refPlane.AxisZ, vAxisX);
                        refPlane = new Plane(refPlane.Origin, vAxisX, vAxisY);
                    }
                }
                else if (IsCylindrical || IsConical)
                {
                    if (Axis != null && Generatrix != null)
                    {
                        refPlane = new Plane(Generatrix.StartPoint, this.Axis);
                    }
                }
            }
        }
        // bVisible
        public bool IsVisible
        {
            get { return _bVisible; }
            set
            {
                // The setter also shows or hides the wrapped surface.
                _bVisible = value;
                if (_ent != null)
                {
                    _ent.Visible = _bVisible;
                }
            }
        }
        // Area
        public double Area
        {
            get { return _dArea; }
            set { _dArea = value; }
        }

        // CCExtEdges
        public CompositeCurve ExtEdges
        {
            get { return _extEdges; }
            set { _extEdges = value; }
        }
        // LLCCIntEdges
        public List<CompositeCurve> IntLCCEdges
        {
            get { return _intLCCEdges; }
            set { _intLCCEdges = value; }
        }
        // BIsPlanar
        public bool IsPlanar
        {
            get { return _bIsPlanar; }
            set { _bIsPlanar = value; }
        }
        // BIsCylindrical
        public bool IsCylindrical
        {
            get { return _bIsCylindrical; }
            set { _bIsCylindrical = value; }
        }
        // BIsConical
        public bool IsConical
        {
            get { return _bIsConical; }
            set { _bIsConical = value; }
        }
        // BIsToroidal
        public bool IsToroidal
        {
            get { return _bIsToroidal; }
            set { _bIsToroidal = value; }
        }
        // LpVertices
        public List<Point3D> Vertices
        {
            get 
            {
                // A pending Regen runs first. There is no setter, so only BasicInit, InitSub,
                // Regen and the copy constructor replace the list.
                if (_bNeedRegen)
                    Regen();
                return _lpVertices; 
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Analyses an existing entity: BasicInit resets every field, then Init types the face and
        /// fills loops, analytic data, vertices, box and area. Non-surfaces, toroidal or spherical
        /// surfaces, and surfaces from which no outer loop can be read all leave an empty instance
        /// with ExtEdges null, so callers should check that before use.
        /// </summary>
        public CustomEntity(Entity ent, bool bAnalyse = false, bool bCheckNormals = false, bool bSimplify = true, bool bComputeArea = true)
        {
            BasicInit();
            Init(ent, bAnalyse, bCheckNormals, bSimplify, bComputeArea); 
        }

        /// <summary>
        /// Deep copy: the surface, both loop sets, bounding box, plane, vertices and, for cylinders
        /// and cones, the analytic data are cloned. The copy can therefore be transformed, as
        /// AreSame does, without moving the source. A null argument gives a BasicInit default
        /// instance.
        /// </summary>
        public CustomEntity(CustomEntity cEnt)
        {
            BasicInit();
            if (cEnt != null)
            {
                // The surface is copied even when a regen is pending. The pending flag is copied
                // below as well, so the copy rebuilds on its own first lazy access.
                if (cEnt._ent != null)
                {
                    _ent = cEnt._ent.Clone() as Surface;
                }
                if (cEnt._extEdges != null)
                {
                    _extEdges = cEnt._extEdges.Clone() as CompositeCurve;
                }
                if (cEnt._intLCCEdges != null && cEnt._intLCCEdges.Count > 0)
                {
                    foreach(CompositeCurve cc in cEnt._intLCCEdges)
                    {
                        _intLCCEdges.Add(cc.Clone() as CompositeCurve);
                    }
                }
                _bNeedRegen = cEnt._bNeedRegen;
                _bCheckContours = cEnt._bCheckContours;
                _bIsPlanar = cEnt._bIsPlanar;
                _bIsCylindrical = cEnt._bIsCylindrical;
                _bIsConical = cEnt._bIsConical;
                _bIsToroidal = cEnt._bIsToroidal;
                _bVisible = cEnt._bVisible;
                if (cEnt._boundingBox != null)
                {
                    _boundingBox = cEnt._boundingBox.Clone();
                }
                _colorMethod = cEnt._colorMethod;
                _color = cEnt._color;
                if (cEnt._PlanarPlane != null)
                {
                    _PlanarPlane = cEnt._PlanarPlane.Clone() as Plane;
                }
                // Analytic data is copied only for cylinders and cones; for other faces these
                // fields keep BasicInit's nulls and zeros.
                if (_bIsCylindrical || _bIsConical)
                {
                    if (cEnt._generatrix != null)
                    {
                        _generatrix = (cEnt._generatrix as Entity).Clone() as ICurve;
                    }
                    _pCenter = cEnt._pCenter.Clone() as Point3D;
                    _vAxis = cEnt._vAxis.Clone() as Vector3D;
                    _dRadius = cEnt._dRadius;
                    _dAngleRad = cEnt._dAngleRad;
                    _dHalfAngle = cEnt.HalfAngle;
                    if(cEnt._pTip != null)
                    {
                        _pTip = cEnt._pTip.Clone() as Point3D;
                    }
                }
                // Reading the Vertices property runs Regen on the source when its flag is set, so
                // the source may be rebuilt at this point. The vertices copied are then the
                // regenerated ones, while this copy keeps the flag value read earlier.
                if (cEnt.Vertices != null)
                {
                    _lpVertices = new List<Point3D>();
                    foreach (Point3D p in cEnt._lpVertices)
                    {
                        _lpVertices.Add(p.Clone() as Point3D);
                    }
                }
                _dArea = cEnt._dArea;
            }
        }
        /// <summary>
        /// Rebuilds a face from the given loops and an analytic surface descriptor through the
        /// AnalyticSurf Init overload. The loops are cloned, so later edits here do not touch the
        /// caller's curves.
        /// </summary>
        public CustomEntity(CompositeCurve ccEXT, List<CompositeCurve> lccINT, AnalyticSurf analyticSurf, bool bAnalyse = false)
        {
            BasicInit();
            Init(ccEXT, lccINT, analyticSurf, bAnalyse);
        }

        /// <summary>
        /// Stores clones of the loops only. No surface is built, no type flag is set, and no
        /// vertices, box or area are computed, so methods that need the surface return null or do
        /// nothing. An empty or null outer loop leaves the instance empty.
        /// </summary>
        public CustomEntity(CompositeCurve ccEXT, List<CompositeCurve> lccINT)
        {
            BasicInit();
            if (ccEXT != null && ccEXT.CurveList.Count > 0)
            {
                // Clone exterior edge
                _extEdges = ccEXT.Clone() as CompositeCurve;
                // Set internal object
                if (lccINT != null && lccINT.Count > 0)
                {
                    foreach (CompositeCurve cc in lccINT)
                    {
                        _intLCCEdges.Add(cc.Clone() as CompositeCurve);
                    }
                }
            }
        }

        /// <summary>
        /// Puts every field in its default state: visible, byLayer, LightCyan, no loops, no
        /// analytic data. Each constructor calls it first, which lets the Init overloads and the
        /// copy constructor add to _intLCCEdges and _lpVertices without creating them.
        /// </summary>
        private void BasicInit()
        {
            _bNeedRegen = false;
            _bCheckContours = false;
            _ent = null;
            _extEdges = null;
            _intLCCEdges = new List<CompositeCurve>();
            _lpVertices = new List<Point3D>();
            _bIsPlanar = false;
            _bIsCylindrical = false;
            _bIsConical = false;
            _bIsToroidal = false;
            _bVisible = true;
            _boundingBox = null;
            _colorMethod = colorMethodType.byLayer;
            _color = Color.LightCyan;
            _PlanarPlane = null;
            _generatrix = null;
            _pCenter = null;
            _vAxis = null;
            _dRadius = 0;
            _dAngleRad = 0;
            _dHalfAngle = 0;
        }

        /// <summary>
        /// Typing path for an existing entity. Display properties are copied first. Generic
        /// Surface, RevolvedSurface and TabulatedSurface are split by ConvertSurface and only the
        /// first piece is analysed; toroidal and spherical surfaces leave the instance empty.
        /// Planar faces get loops and an oriented plane; other faces get loops and, for cones and
        /// cylinders, analytic data and swept angle. InitSub finishes. Offset, Trim and the
        /// inversion methods re-run this on an existing instance without BasicInit.
        /// </summary>
        private void Init(Entity ent, bool bAnalyse = false, bool bCheckNormals = false, bool bSimplify = true, bool bComputeArea = true)
        {
            if (ent != null)
            {
                _bVisible = ent.Visible;
                _colorMethod = ent.ColorMethod;
                _color = ent.Color;
                Surface surface = ent as Surface;
                if (surface != null)
                {
                    // Matching is by exact type name, so typed subclasses such as PlanarSurface or
                    // CylindricalSurface skip the split and are analysed as they are.
                    if (ent.GetType().Name == "Surface" || ent.GetType().Name == "RevolvedSurface" || ent.GetType().Name == "TabulatedSurface")
                    {
                        List<Surface> lSurfaces = ConvertSurface(surface);
                        // ConvertSurface gives null when no outer loop exists or both degrees
                        // exceed 5, and it may also give an empty list. Either way nothing has
                        // been stored yet, so the instance stays empty.
                        if (lSurfaces == null || lSurfaces.Count == 0)
                            return;
                        // Only take the first one
                        surface = lSurfaces[0];
                    }
                    else if(ent.GetType().Name == "ToroidalSurface" || ent.GetType().Name == "SphericalSurface")
                    {
                        return;
                    }
                    // Planarity must be set before GetOrientedPlane is called below, because
                    // GetOrientedPlaneSub1 only builds a plane when _bIsPlanar is already true.
                    _bIsPlanar = MathUtils.IsPlanar(surface);
                    if (_bIsPlanar)
                    {
                        DispatchInteriorExteriorEdgesForPlanarSurface(surface, out _extEdges, out _intLCCEdges, bSimplify);
                        // The oriented plane is derived only once loops exist, since both
                        // GetOrientedPlaneSub1 and the loop-based fallback read the outer loop.
                        if (_extEdges != null)
                            _PlanarPlane = GetOrientedPlane(surface);
                    }
                    else
                    {
                        // Determine the nature of the surface
                        CylindricalSurface newCyl;
                        bool isCylinder;
                        // A weld tolerance of 0.1 enables the seam merge that
                        // DispatchInteriorExteriorEdgesForNonPlanarSurface applies to full
                        // cylinders.
                        DispatchInteriorExteriorEdgesForNonPlanarSurface(surface, out _extEdges, out _intLCCEdges, out isCylinder, 0.1, out newCyl);
                        if (newCyl != null)
                        {
                            surface = newCyl;
                        }
                        // Check output
                        if (ExtEdges != null && ExtEdges.CurveList.Count > 0)
                        {
                            // The surface type is tested by exact name. A non-planar surface that
                            // is neither a cone nor a cylinder keeps its loops but gets no type
                            // flag, which Regen later treats as an empty face.
                            if (surface.GetType().Name == "ConicalSurface")
                            {
                                _bIsConical = true;
                                ConicalSurface ccyl = surface as ConicalSurface;
                                _generatrix = (ccyl.Generatrix as Entity).Clone() as ICurve;
                                _pCenter = ccyl.Center.Clone() as Point3D;
                                _vAxis = ccyl.Axis.Clone() as Vector3D;
                                _dRadius = ccyl.Radius;
                                _dHalfAngle = ccyl.HalfAngle;
                                // AnalyseAngle
                                Segment3D startSeg;
                                Segment3D endSeg;
                                // AnalyseAngle reads _extEdges, _pCenter, _vAxis and _generatrix,
                                // so it runs after they are set. On a fresh instance the bounding
                                // box does not exist until InitSub, so for loops with closed
                                // curved edges it sets 2π but leaves both segments null; only the
                                // angle is kept here.
                                AnalyseAngle(out _dAngleRad, out startSeg, out endSeg);
                                // Tip
                                if(ccyl.Tip != null)
                                {
                                    _pTip = ccyl.Tip.Clone() as Point3D;
                                }
                            }
                            else if(surface.GetType().Name == "CylindricalSurface")
                            {
                                CylindricalSurface cyl = surface as CylindricalSurface;
                                _bIsCylindrical = true;
                                _generatrix = (cyl.Generatrix as Entity).Clone() as ICurve;
                                _pCenter = cyl.Center.Clone() as Point3D;
                                _vAxis = cyl.Axis.Clone() as Vector3D;
                                _dRadius = cyl.Radius;
                                // AnalyseAngle
                                Segment3D startSeg;
                                Segment3D endSeg;
                                AnalyseAngle(out _dAngleRad, out startSeg, out endSeg, bAnalyse);
                            }
                        }
                    }
                    // Check Output
                    if (surface != null)
                    {
                        // The surface is stored even if loop extraction failed. InitSub then
                        // clears both surface and loop when either is missing.
                        _ent = surface;
                        InitSub(bAnalyse, bComputeArea);
                    }
                }
            }
        }

        /// <summary>
        /// Common final step. Without an outer loop or surface the instance is emptied. Otherwise
        /// the surface is forced visible and byLayer, vertices are read from the loops, and a
        /// bounding box is built. The area is computed last because ComputeArea reads _boundingBox
        /// for faces under one unit.
        /// </summary>
        private void InitSub(bool bAnalyse = false, bool bComputeArea = true)
        {
            if (_extEdges == null || _ent == null)
            {
                _extEdges = null;
                _ent = null;
            }
            else
            {
                _ent.Visible = true;
                _ent.ColorMethod = colorMethodType.byLayer;

                // Retrieve vertices
                _lpVertices = CustomLib3D.GetVertices(_extEdges.CurveList, UnfoldSettings.UserMode._dTolerance, IsFullCylinder(), _intLCCEdges);

                // ComputeBoundingBox
                _boundingBox = new CustomBoundingBox(this); 
                // A box with a missing corner is dropped. Non-curved faces then skip the small-box
                // shortcut in ComputeArea and use the planar area computation.
                if(_boundingBox._pA == null || _boundingBox._pB == null)
                {
                    // Clear Bbox
                    _boundingBox = null;
                }
                // Compute Area
                if (bComputeArea)
                {
                    // Callers that only need the loops can skip this through bComputeArea; the
                    // field then keeps its previous value.
                    _dArea = ComputeArea();
                }
            }
        }
        /// <summary>
        /// A face is full when it is cylindrical and its swept angle is within one degree (π/180 ≈
        /// 0.01745 rad) of 2π. For example, 6.27 rad differs by about 0.013 and counts; 6.20
        /// differs by about 0.083 and does not. The non-short-circuit &amp; evaluates both sides,
        /// which is harmless here since both are field reads.
        /// </summary>
        public bool IsFullCylinder()
        {
            return IsCylindrical & Math.Abs(AngleRad - (2.0 * Math.PI)) < 1.0 * Math.PI / 180.0;
        }
        /// <summary>
        /// Rebuild path from loops plus a descriptor. Unknown descriptor types are rejected by
        /// exact type name before anything is stored. The loops are cloned, display defaults
        /// applied, and a surface is built per descriptor. Flags and analytic data then come from
        /// the kind of surface actually built, not from the descriptor, so a tabulated or revolved
        /// descriptor can end up planar or cylindrical.
        /// </summary>
        private void Init(CompositeCurve ccEXT, List<CompositeCurve> lccINT, AnalyticSurf analyticSurf, bool bAnalyse = false)
        {
            if (ccEXT != null && ccEXT.CurveList.Count > 0 && analyticSurf != null)
            {
                if (analyticSurf.GetType().Name != "PlanarSurf" &&
                    analyticSurf.GetType().Name != "CylindricalSurf" &&
                    analyticSurf.GetType().Name != "ConicalSurf" &&
                    analyticSurf.GetType().Name != "TabulatedSurf" &&
                    analyticSurf.GetType().Name != "RevolvedSurf" &&
                    analyticSurf.GetType().Name != "NurbsSurf" &&
                    analyticSurf.GetType().Name != "ToroidalSurf")
                {
                    // Bad type, shouldn't occured
                    return;
                }
                // Clone exterior edge
                _extEdges = ccEXT.Clone() as CompositeCurve;
                // Set internal object
                if (lccINT != null && lccINT.Count > 0)
                {
                    foreach (CompositeCurve cc in lccINT)
                    {
                        _intLCCEdges.Add(cc.Clone() as CompositeCurve);
                    }
                }
                // Default value
                _bVisible = true;
                _colorMethod = colorMethodType.byLayer;
                _color = Color.LightCyan;
                // Type
                if (analyticSurf.GetType().Name == "PlanarSurf")
                {
                    PlanarSurf planarSurf = analyticSurf as PlanarSurf;
                    // The outer loop goes first in the list and the holes after it; the other
                    // builders below receive the same order.
                    List<ICurve> lics = new List<ICurve>() { _extEdges };
                    lics.AddRange(_intLCCEdges);
                    _ent = CustomLib3D.CreatePlanarSurface(lics, planarSurf.Plane);
                }
                else if (analyticSurf.GetType().Name == "CylindricalSurf")
                {
                    CylindricalSurf cylSurf = analyticSurf as CylindricalSurf;
                    List<CompositeCurve> lccs = new List<CompositeCurve>() { _extEdges };
                    lccs.AddRange(_intLCCEdges);
                    _ent = CustomLib3D.CreateCylindricalSurface(cylSurf, lccs, false);
                }
                else if (analyticSurf.GetType().Name == "ConicalSurf")
                {
                    ConicalSurf conicalSurf = analyticSurf as ConicalSurf;
                    List<ICurve> lics = new List<ICurve>() { _extEdges };
                    lics.AddRange(_intLCCEdges);
                    // A cone is accepted only when GetSurface returns exactly one ConicalSurface.
                    // Otherwise _ent stays null, the check below skips InitSub, and the cloned
                    // loops remain without a surface.
                    Surface[] ss = conicalSurf.GetSurface(lics.ToArray(), false);
                    if (ss != null && ss.Count() == 1 && ss[0].GetType().Name == "ConicalSurface")
                    {
                        _ent = ss[0] as Surface;
                    }
                }
                else if (analyticSurf.GetType().Name == "RevolvedSurf")
                {
                    // The descriptor's geometry is not passed on here: the surface is inferred
                    // from the loops alone, with null given as the source surface.
                    _ent = CustomLib3D.ConvertGenericSurfaceToPlanarOrCylindricalSurface(null, _extEdges, _intLCCEdges);
                }
                else if (analyticSurf.GetType().Name == "TabulatedSurf")
                {
                    TabulatedSurf tabulatedSurf = analyticSurf as TabulatedSurf;
                    List<CompositeCurve> lccs = new List<CompositeCurve>() { _extEdges };
                    lccs.AddRange(_intLCCEdges);
                    _ent = CustomLib3D.ConvertTabulatedToCylindricalOrPlanarSurface(tabulatedSurf, lccs);
                }
                else if (analyticSurf.GetType().Name == "NurbsSurf")
                {
                    NurbsSurf nurbsSurf = analyticSurf as NurbsSurf;
                    // Conversion is tried only when at least one degree is below 4. Degrees 3 by 5
                    // are converted; 4 by 4 leave _ent null, so InitSub is skipped and the cloned
                    // loops stay without a surface.
                    if (nurbsSurf.DegreeU < 4 || nurbsSurf.DegreeV < 4)
                    {
                        _ent = CustomLib3D.ConvertGenericSurfaceToPlanarOrCylindricalSurface(null, _extEdges, _intLCCEdges);
                    }
                }
                else if (analyticSurf.GetType().Name == "ToroidalSurf")
                {
                    // Toroidal faces try the descriptor with its normal domain, then with the
                    // domain inverted, and finally fall back to a planar surface on the
                    // descriptor's plane built from the same loops.
                    ToroidalSurf toroidal = analyticSurf as ToroidalSurf;
                    List<ICurve> lics = new List<ICurve>() { _extEdges };
                    lics.AddRange(_intLCCEdges);
                    Surface[] ss = toroidal.GetSurface(lics.ToArray(), false);
                    if (ss != null && ss.Count() == 1 && ss[0].GetType().Name == "ToroidalSurface")
                    {
                        _ent = ss[0] as Surface;
                    }
                    else
                    {
                        // Try to invert domain
                        ss = toroidal.GetSurface(lics.ToArray(), true);
                        if (ss != null && ss.Count() == 1 && ss[0].GetType().Name == "ToroidalSurface")
                        {
                            _ent = ss[0] as Surface;
                        }
                        else
                        {
                            // Set as a simple planar surface
                            _ent = CustomLib3D.CreatePlanarSurface(lics, toroidal.Plane);
                        }
                    }
                    // The return skips the output check below. A toroidal face therefore gets its
                    // flag and surface but no vertices, bounding box or area from InitSub, and no
                    // stored plane even when the planar fallback was used.
                    _bIsToroidal = true;
                    return;
                }
                // Check output
                if (_ent != null)
                {
                    // From here the built surface's actual type decides the flags. Axis and center
                    // come from the surface's Plane: the axis is its Z direction and the center
                    // its origin.
                    if (_ent.GetType().Name == "PlanarSurface")
                    {
                        PlanarSurface planarSurf = _ent as PlanarSurface;
                        _bIsPlanar = true;
                        _PlanarPlane = GetOrientedPlane(planarSurf);
                    }
                    else if (_ent.GetType().Name == "CylindricalSurface")
                    {
                        CylindricalSurface cyl = _ent as CylindricalSurface;
                        _bIsCylindrical = true;
                        _vAxis = cyl.Plane.AxisZ.Clone() as Vector3D;
                        _pCenter = cyl.Plane.Origin.Clone() as Point3D;
                        _dRadius = cyl.Radius;
                        _generatrix = cyl.Generatrix;
                        // AnalyseAngle
                        Segment3D startSeg;
                        Segment3D endSeg;
                        // Runs after axis, center, radius and generatrix are set, since
                        // AnalyseAngle reads all of them.
                        AnalyseAngle(out _dAngleRad, out startSeg, out endSeg);
                    }
                    else if (_ent.GetType().Name == "ConicalSurface")
                    {
                        ConicalSurface cyl = _ent as ConicalSurface;
                        _bIsConical = true;
                        _vAxis = cyl.Plane.AxisZ.Clone() as Vector3D;
                        _pCenter = cyl.Plane.Origin.Clone() as Point3D;
                        _dRadius = cyl.Radius;
                        _generatrix = cyl.Generatrix;
                        _dHalfAngle = cyl.HalfAngle;
                        _pTip = cyl.Tip.Clone() as Point3D;
                        // AnalyseAngle
                        Segment3D startSeg;
                        Segment3D endSeg;
                        AnalyseAngle(out _dAngleRad, out startSeg, out endSeg);
                    }
                    _ent.ColorMethod = _colorMethod;
                    _ent.Color = _color;
                    // This overload forwards no bComputeArea choice, so InitSub computes the area
                    // by default.
                    InitSub(bAnalyse);
                }
            }
        }
        /// <summary>
        /// Infers the face from loops alone. When IsPlanar yields a plane, a planar surface is
        /// built on a plane oriented from the loop. Otherwise the largest-radius arc in the outer
        /// loop supplies axis, center and radius for a cylinder; splines are first converted at 10
        /// × 0.001 = 0.01. Without such an arc, or when no surface results, InitSub is not called
        /// and only the cloned loops remain.
        /// </summary>
        private void Init(CompositeCurve ccEXT, List<CompositeCurve> lccINT, bool bAnalyse = false)
        {
            if (ccEXT != null && ccEXT.CurveList.Count > 0)
            {
                // Clone exterior edge
                _extEdges = ccEXT.Clone() as CompositeCurve;
                // Set internal object
                if (lccINT != null && lccINT.Count > 0)
                {
                    foreach (CompositeCurve cc in lccINT)
                    {
                        _intLCCEdges.Add(cc.Clone() as CompositeCurve);
                    }
                }
                // Default value
                _bVisible = true;
                _colorMethod = colorMethodType.byLayer;
                _color = Color.LightCyan;
                // Determine type and oriented plane
                _extEdges.IsPlanar(_dTolerance, out _PlanarPlane);
                if (_PlanarPlane != null)
                {
                    // The plane from IsPlanar only serves as the planarity test. It is replaced by
                    // one oriented from the outer loop, since GetOrientedPlane with no surface
                    // skips GetOrientedPlaneSub1.
                    _PlanarPlane = GetOrientedPlane();
                    List<ICurve> lics = new List<ICurve>() { _extEdges };
                    lics.AddRange(_intLCCEdges);
                    _ent = CustomLib3D.CreatePlanarSurface(lics, _PlanarPlane);
                    if (_ent != null)
                    {
                        _bIsPlanar = true;
                    }
                }
                else
                {
                    Arc arc = null;
                    foreach (ICurve geom in _extEdges.CurveList)
                    {
                        ICurve newGeom = geom;
                        // Splines are converted first so that circular ones can be recognised as
                        // arcs; other curves are tested as they are.
                        if (geom.GetType().Name == "Curve")
                        {
                            newGeom = CustomLib2D.Convert(geom, 10.0 * _dTolerance);
                        }
                        if (newGeom.GetType().Name == "Arc" || newGeom.GetType().Name == "Circle")
                        {
                            // Take the bigger arc or a circle to correct
                            Arc actualArc = newGeom as Arc;
                            // Only curves for which the as-Arc cast succeeds are candidates, and
                            // the largest radius wins: arcs of radius 5 and 12 give 12.
                            if (actualArc != null)
                            {
                                if (arc == null || (arc != null && arc.Radius < actualArc.Radius))
                                {
                                    arc = actualArc;
                                }
                            }
                        }
                    }
                    if (arc != null)
                    {
                        _vAxis = arc.Plane.AxisZ.Clone() as Vector3D;
                        _pCenter = arc.Center.Clone() as Point3D;
                        _dRadius = arc.Radius;
                        // The axis segment spans one axis vector either side of the arc center,
                        // along the arc plane's normal.
                        Segment3D segmentAxis = new Segment3D(_pCenter - 1 * _vAxis, _pCenter + 1 * _vAxis);
                        _ent = CustomLib3D.CreateCylindricalSurface(segmentAxis, _dRadius, new List<CompositeCurve>() { _extEdges }, null, true);
                        // Only a CylindricalSurface result sets the flag and generatrix; any other
                        // surface is kept untyped.
                        if (_ent != null && _ent.GetType().Name == "CylindricalSurface")
                        {
                            CylindricalSurface cyl = _ent as CylindricalSurface;
                            _bIsCylindrical = true;
                            _generatrix = cyl.Generatrix;
                        }
                    }
                }
                // Check output
                if (_ent != null)
                {
                    InitSub(bAnalyse);
                }
            }
        }
        /// <summary>
        /// Builds a new planar face whose outer loop is moved to meet each given plane; this
        /// instance is not changed. For each plane, its intersection line with this face's plane is
        /// found. Outer-loop edges whose chord is parallel to that line and nearest to it are
        /// selected, ties within tolerance included. Each selected edge is replaced by its
        /// projection onto the line, joined to the loop by new straight connectors. Holes are kept.
        /// Returns null for non-planar or empty faces.
        /// </summary>
        public CustomEntity ExtendPlanar(List<Plane> lPlanes)
        {
            CustomEntity nCEnt = null;
            if (_ent != null && IsPlanar && lPlanes != null && ExtEdges != null)
            {
                CompositeCurve newContours = ExtEdges.Clone() as CompositeCurve;
                foreach (Plane p in lPlanes)
                {
                    Segment3D inters;
                    // Planes that give no intersection line are skipped. Each later plane works on
                    // the contour already modified by the earlier ones.
                    Plane.Intersection(this._PlanarPlane, p, out inters);
                    if (inters != null)
                    {
                        // Search segment closest to the intersection
                        Vector3D vUserSeg = new Vector3D(inters.P0, inters.P1);
                        vUserSeg.Normalize();
                        // Starting distance of 100000: edges farther than this from the line are
                        // never selected.
                        double dDist = 100000;
                        List<int> lIndex = new List<int>();
                        for (int i = 0; i < newContours.CurveList.Count; i++)
                        {
                            Vector3D vSeg = new Vector3D(newContours.CurveList[i].StartPoint, newContours.CurveList[i].EndPoint);
                            vSeg.Normalize();
                            // Chord directions are compared in both senses, so the loop direction
                            // does not matter.
                            if (CustomLib3D.DistanceTo(vSeg, vUserSeg) < _dTolerance || CustomLib3D.DistanceTo(vSeg, -1 * vUserSeg) < _dTolerance)
                            {
                                // Distance from the edge start to its projection on the line. For
                                // a straight edge parallel to the line, any point of it would give
                                // the same value.
                                double d = newContours.CurveList[i].StartPoint.DistanceTo(newContours.CurveList[i].StartPoint.ProjectTo(inters));
                                if (d < dDist)
                                {
                                    lIndex.Clear();
                                    lIndex.Add(i);
                                    dDist = d;
                                }
                                else if (Math.Abs(d - dDist) < _dTolerance)
                                {
                                    lIndex.Add(i);
                                }
                            }
                        }
                        // Compute new contours
                        List<ICurve> lIcNewEXT = new List<ICurve>();
                        // Worked case: rectangle edges e0..e3, with a plane parallel to e2, gives
                        // lIndex = {2}. e1 and e3 touch a selected edge and are dropped. At i = 2
                        // the output gets Line(e1 start, projected e2 start), the projected e2,
                        // and Line(projected e2 end, e3 end); e0 is kept. With lIndex empty every
                        // edge is copied unchanged.
                        for (int i = 0; i < newContours.CurveList.Count; i++)
                        {
                            if (lIndex.Contains(i))
                            {
                                // Neighbour indices wrap around the closed loop: before index 0
                                // comes the last edge, and after the last edge comes 0.
                                int nBefore = (i == 0) ? newContours.CurveList.Count - 1 : i - 1; int nAfter = (i == newContours.CurveList.Count - 1) ? 0 : i + 1;
                                Point3D pStart = newContours.CurveList[i].StartPoint.ProjectTo(inters);
                                Point3D pEnd = newContours.CurveList[i].EndPoint.ProjectTo(inters);
                                if (!lIndex.Contains(nBefore))
                                {
                                    lIcNewEXT.Add(new Line(newContours.CurveList[nBefore].StartPoint, pStart));
                                }
                                Line newLine = new Line(pStart, pEnd);
                                lIcNewEXT.Add(newLine);
                                if (!lIndex.Contains(nAfter))
                                {
                                    lIcNewEXT.Add(new Line(pEnd, newContours.CurveList[nAfter].EndPoint));
                                }
                            }
                            else
                            {
                                int nBefore = (i == 0) ? newContours.CurveList.Count - 1 : i - 1; int nAfter = (i == newContours.CurveList.Count - 1) ? 0 : i + 1;
                                // An unselected edge survives only when neither neighbour was
                                // selected, because the connectors added for a selected edge take
                                // the place of its neighbours.
                                if (!lIndex.Contains(nBefore) && !lIndex.Contains(nAfter))
                                {
                                    lIcNewEXT.Add(newContours.CurveList[i]);
                                }
                            }
                        }
                        // The new edge list becomes the contour that the next plane operates on.
                        newContours = CustomLib2D.CreateCompositeCurve(lIcNewEXT);
                    }
                }
                if (newContours != null)
                {
                    List<ICurve> lic13 = new List<ICurve>();
                    lic13.Add(newContours);
                    lic13.AddRange(_intLCCEdges);
                    PlanarSurface newEnt = CustomLib3D.CreatePlanarSurface(lic13, this._PlanarPlane);
                    // The new surface inherits display settings, then a fresh CustomEntity
                    // analyses it through the entity path; a null surface gives an empty instance.
                    if (_ent != null && newEnt != null)
                    {
                        newEnt.ColorMethod = _ent.ColorMethod;
                        newEnt.Color = _ent.Color;
                        newEnt.Visible = _ent.Visible;
                    }
                    nCEnt = new CustomEntity(newEnt);
                }
            }
            return nCEnt;
        }
        /// <summary>
        /// Moves the face by dAmount along its normal. Planar faces are translated along Normal(0,
        /// 0) through TransformBy. Other faces use the surface's own Offset and, on success, are
        /// re-analysed from the new surface. Both branches then reverse the loops, which raises the
        /// regen flag. Always returns 0.
        /// </summary>
        public int Offset(double dAmount)
        {
            if (_bNeedRegen)
                Regen();
            if (_ent != null)
            {
                Surface newSurf = null;
                if (IsPlanar)
                {
                    // Move in normal direction
                    Vector3D vNz = this.Normal(0, 0).Clone() as Vector3D; vNz.Length = dAmount;
                    Translation trans = new Translation(vNz);
                    this.TransformBy(trans);
                }
                else
                {
                    try
                    {
                        // When the surface Offset raises ArgumentException or
                        // IndexOutOfRangeException, the opposite amount is tried once, and an
                        // exception from that retry propagates. Any other exception is swallowed,
                        // leaving the face unchanged apart from the loop reversal below.
                        _ent.Offset(dAmount, _dTolerance, ref newSurf);
                    }
                    catch (Exception e)
                    {
                        if (e is ArgumentException || e is IndexOutOfRangeException ) // bad inverted offset
                        {
                            _ent.Offset(-1 * dAmount, _dTolerance, ref newSurf);
                        }
                    }
                    if (newSurf != null)
                    {
                        newSurf.Visible = _ent.Visible;
                        // Re-running Init replaces surface, loops and analytic data with those of
                        // the offset surface.
                        Init(newSurf);
                    }
                }
                // Default
                ReverseContour();
            }
            return 0;
        }
        /// <summary>
        /// Flips the face. For planar faces, a plane with the same origin and negated normal is
        /// built, reversed clones of all loops are made, and a new planar surface is created with
        /// the old display settings. The new plane's X and Y come from the Plane(origin, normal)
        /// constructor, not from the earlier oriented frame. For other faces, the surface's U
        /// direction is reversed and Init re-analyses it. A surface is required.
        /// </summary>
        public void InvertOrientation()
        {
            if (_ent.GetType().Name == "PlanarSurface")
            {
                PlanarSurface surf = _ent as PlanarSurface;
                Plane newPlane = new Plane(surf.Plane.Origin, -1 * surf.Plane.AxisZ);
                CompositeCurve ccExt = _extEdges.Clone() as CompositeCurve;
                List<CompositeCurve> lccInt = new List<CompositeCurve>();
                ccExt.Reverse();
                foreach (CompositeCurve ccIn in _intLCCEdges)
                {
                    CompositeCurve ccIntTmp = ccIn.Clone() as CompositeCurve;
                    ccIntTmp.Reverse();
                    lccInt.Add(ccIntTmp);
                }
                List<ICurve> lici = new List<ICurve>();
                lici.Add(ccExt);
                lici.AddRange(lccInt);
                Surface newSurf = CustomLib3D.CreatePlanarSurface(lici, newPlane);
                newSurf.ColorMethod = _ent.ColorMethod;
                newSurf.Color = _ent.Color;
                _ent = newSurf;
                _extEdges = ccExt;
                _intLCCEdges = lccInt;
                _PlanarPlane = newPlane;
            }
            else
            {
                _ent.ReverseU();
                if (_ent != null)
                    Init(_ent);
            }
        }
        /// <summary>
        /// Same effect as InvertOrientation: planar faces get a negated-normal plane and reversed
        /// clones of all loops, and other faces get a U-reversed surface re-analysed by Init.
        /// CheckAndRepairContours calls this for cylinders whose normal points the wrong way. A
        /// surface is required.
        /// </summary>
        public void InvertNormals()
        {
            if (_ent.GetType().Name == "PlanarSurface")
            {
                PlanarSurface surf = _ent as PlanarSurface;
                Plane newPlane = new Plane(surf.Plane.Origin, -1 * surf.Plane.AxisZ);
                CompositeCurve ccExt = _extEdges.Clone() as CompositeCurve;
                List<CompositeCurve> lccInt = new List<CompositeCurve>();
                ccExt.Reverse();
                // Reversed orientation
                _extEdges = ccExt;
                foreach (CompositeCurve ccIn in _intLCCEdges)
                {
                    CompositeCurve ccIntTmp = ccIn.Clone() as CompositeCurve;
                    ccIntTmp.Reverse();
                    lccInt.Add(ccIntTmp);
                }
                _intLCCEdges = lccInt;
                List<ICurve> lici = new List<ICurve>();
                lici.Add(_extEdges);
                lici.AddRange(_intLCCEdges);
                Surface newSurf = CustomLib3D.CreatePlanarSurface(lici, newPlane);
                newSurf.ColorMethod = _ent.ColorMethod;
                newSurf.Color = _ent.Color;
                _PlanarPlane = newPlane;
                _ent = newSurf;

            }
            else
            {
                _ent.ReverseU();
                if (_ent != null)
                    Init(_ent);
            }
        }
        /// <summary>
        /// Collects the overlaps between straight edges of the two outer loops. Every Line here is
        /// tested against every Line of the candidate, with colinearity and overlap judged within
        /// 10 × 0.001 = 0.01. Curved edges and holes are ignored, an overlap found by several pairs
        /// is added once per pair, and the list is empty when either outer loop is missing.
        /// </summary>
        public List<Segment3D> IntersectWith(CustomEntity candidateEntity)
        {
            List<Segment3D> lSegs = new List<Segment3D>();
            if (ExtEdges != null && candidateEntity != null && candidateEntity.ExtEdges != null)
            {
                foreach (ICurve geom in ExtEdges.CurveList)
                {
                    if (geom.GetType().Name == "Line")
                    {
                        Segment3D seg1 = new Segment3D(geom.StartPoint, geom.EndPoint);
                        foreach (ICurve geom2 in candidateEntity.ExtEdges.CurveList)
                        {
                            if (geom2.GetType().Name == "Line")
                            {
                                Segment3D seg2 = new Segment3D(geom2.StartPoint, geom2.EndPoint);
                                double dMaxDist = 10 * _dTolerance;
                                Segment3D intersection;
                                List<Segment3D> intermediaryOverlapSegments;
                                CustomLib2D.AreColinearAndIntersected(seg1, seg2, out intersection, out intermediaryOverlapSegments, dMaxDist);
                                if (intersection != null)
                                {
                                    lSegs.Add(intersection);
                                }
                            }
                        }
                    }
                }
            }
            return lSegs;
        }

        /// <summary>
        /// Returns the curves along which two faces meet. For two planar faces, each outer loop is
        /// cut by the other's plane and at least two points are needed on each side. The points are
        /// reduced to their extreme segments, and the colinear common part becomes a Line when
        /// longer than the tolerance. A planar and a cylindrical face, in either order, go to
        /// ComputeArcIntersection; other pairs give an empty list. surf2 must not be null.
        /// </summary>
        public List<ICurve> Intersection(CustomEntity surf2)
        {
            List<ICurve> lResPoint = new List<ICurve>();
            if (IsPlanar && surf2.IsPlanar)
            {
                Point3D[] intPoint = CustomLib2D.IntersectWith(ExtEdges, surf2.PlanarPlane);
                Point3D[] intPoint2 = CustomLib2D.IntersectWith(surf2.ExtEdges, PlanarPlane);
                if (intPoint != null && intPoint.Count() > 1 && intPoint2 != null && intPoint2.Count() > 1)
                {
                    Segment3D segInt1 = CustomLib2D.MaximizeSeg(intPoint.ToList());
                    Segment3D segInt2 = CustomLib2D.MaximizeSeg(intPoint2.ToList());
                    Segment3D commonSeg;
                    List<Segment3D> overlapSeg;
                    CustomLib2D.AreColinearAndIntersected(segInt1, segInt2, out commonSeg, out overlapSeg, _dTolerance);
                    if (commonSeg != null && commonSeg.Length > _dTolerance)
                    {
                        lResPoint.Add(new Line(commonSeg.P0, commonSeg.P1));
                    }
                }
            }
            else if (IsPlanar && surf2.IsCylindrical)
            {
                lResPoint.AddRange(ComputeArcIntersection(this, surf2));
            }
            else if (surf2.IsPlanar && IsCylindrical)
            {
                lResPoint.AddRange(ComputeArcIntersection(surf2, this));
            }
            return lResPoint;
        }
        /// <summary>
        /// Contact between a planar and a cylindrical face. When AreSimilarOrOp accepts the plane
        /// normal against the cylinder axis, the cylinder's loops are projected onto the plane.
        /// Each projected curve is kept if it meets some loop of the planar face in two or more
        /// points, once per such loop. Otherwise, straight outer-loop edges of the cylinder that
        /// already lie in the plane are cut against the planar outer loop. The part of each edge
        /// covered by the hit points is returned.
        /// </summary>
        private List<ICurve> ComputeArcIntersection(CustomEntity planarSurf, CustomEntity cylindricalSurf)
        {
            List<ICurve> lResPoint = new List<ICurve>();
            if (planarSurf.IsPlanar && cylindricalSurf.IsCylindrical)
            {
                Point3D[] intPointSub;
                Plane refPlane = planarSurf.PlanarPlane;
                if (CustomLib3D.AreSimilarOrOp(planarSurf.PlanarPlane.AxisZ, cylindricalSurf.Axis))
                {
                    List<ICurve> lProjCurves = GetProjectedContours(cylindricalSurf, planarSurf.PlanarPlane);
                    foreach (ICurve curveProj in lProjCurves)
                    {
                        List<CompositeCurve> lccPlanarEdges = new List<CompositeCurve>();
                        lccPlanarEdges.Add(planarSurf.ExtEdges); lccPlanarEdges.AddRange(((CustomEntity)planarSurf)._intLCCEdges);
                        foreach (CompositeCurve curvePlan in lccPlanarEdges)
                        {
                            List<Point3D> ltPtIntersection = new List<Point3D>();
                            foreach (ICurve curvePlanSub in curvePlan.CurveList)
                            {
                                intPointSub = CustomLib2D.Intersection(curvePlanSub, curveProj);
                                if (intPointSub != null && intPointSub.Count() > 0)
                                {
                                    ltPtIntersection.AddRange(intPointSub);
                                }
                            }
                            if (ltPtIntersection.Count > 1)
                            {
                                lResPoint.Add(curveProj);
                            }
                        }
                    }
                }
                else
                {
                    //Take axis of cylinder as reference 
                    foreach (ICurve curve in cylindricalSurf.ExtEdges.CurveList)
                    {
                        if (curve.GetType().Name == "Line")
                        {
                            Point3D pA = refPlane.PointAt(refPlane.Project(curve.StartPoint));
                            Point3D pB = refPlane.PointAt(refPlane.Project(curve.EndPoint));
                            // Both ends must lie in the plane within tolerance; edges that only
                            // cross the plane are ignored.
                            if (pA.DistanceTo(curve.StartPoint) < _dTolerance && pB.DistanceTo(curve.EndPoint) < _dTolerance)
                            {
                                Line tmpLine = new Line(pA, pB);
                                List<Point3D> ltPtIntersection = new List<Point3D>();
                                foreach (ICurve curvePlan in planarSurf.ExtEdges.CurveList)
                                {
                                    intPointSub = CustomLib2D.Intersection(curvePlan, tmpLine);
                                    if (intPointSub != null && intPointSub.Count() > 0)
                                    {
                                        ltPtIntersection.AddRange(intPointSub);
                                    }
                                }
                                if (ltPtIntersection.Count > 1)
                                {
                                    Segment3D cylinderLine = new Segment3D(pA, pB);
                                    Segment3D intersect = CustomLib2D.MaximizeSeg(ltPtIntersection);
                                    Segment3D commonSeg;
                                    List<Segment3D> overlapSeg;
                                    // Colinear overlap is judged with the user tolerance, while
                                    // the length test below uses this class's tolerance.
                                    CustomLib2D.AreColinearAndIntersected(cylinderLine, intersect, out commonSeg, out overlapSeg, UnfoldSettings.UserMode._dTolerance);
                                    if (commonSeg != null && commonSeg.Length > _dTolerance)
                                    {
                                        lResPoint.Add(new Line(commonSeg.P0, commonSeg.P1));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return lResPoint;
        }
        /// <summary>
        /// Flattens the loops of cEnt onto refPlane. Lines and splines become a straight Line
        /// between their projected ends, so spline shape is not kept. Arcs, circles and elliptical
        /// arcs are kept only when AreSimilarOrOp accepts their plane normal against refPlane's.
        /// Curves whose projected ends coincide within the user tolerance are dropped. The
        /// collected list is then passed to CustomLib2D.Simplify.
        /// </summary>
        private static List<ICurve> GetProjectedContours(CustomEntity cEnt, Plane refPlane)
        {
            List<ICurve> ltResICurve = new List<ICurve>();
            if (cEnt != null && refPlane != null)
            {
                double dTol = UnfoldSettings.UserMode._dTolerance;
                List<CompositeCurve> lccExtOrigEdges = new List<CompositeCurve>();
                lccExtOrigEdges.Add(cEnt.ExtEdges); lccExtOrigEdges.AddRange(cEnt.IntLCCEdges);
                foreach (CompositeCurve ccOrightEdges in lccExtOrigEdges)
                {
                    foreach (ICurve originalCurve in ccOrightEdges.CurveList)
                    {
                        // Working clone for the arc case, which translates it without touching the
                        // source loop.
                        Entity currEnt = (originalCurve as Entity).Clone() as Entity;
                        if (originalCurve.GetType().Name == "Line" || originalCurve.GetType().Name == "Curve")
                        {
                            Point3D pStart = refPlane.PointAt(refPlane.Project(originalCurve.StartPoint));
                            Vector3D vStart = new Vector3D(originalCurve.StartPoint, pStart);
                            Point3D pEnd = refPlane.PointAt(refPlane.Project(originalCurve.EndPoint));
                            Vector3D vEnd = new Vector3D(originalCurve.EndPoint, pEnd);
                            if (pStart.DistanceTo(pEnd) >= dTol)
                            {
                                ltResICurve.Add(new Line(pStart, pEnd));
                                continue;
                            }
                        }
                        else if (originalCurve.GetType().Name == "Arc")
                        {
                            Arc arc = originalCurve as Arc;
                            // Same plane
                            if (CustomLib3D.AreSimilarOrOp(refPlane.AxisZ, arc.Plane.AxisZ))
                            {
                                Point3D pStart = refPlane.PointAt(refPlane.Project(arc.StartPoint));
                                Vector3D vStart = new Vector3D(arc.StartPoint, pStart);
                                Point3D pEnd = refPlane.PointAt(refPlane.Project(arc.EndPoint));
                                Vector3D vEnd = new Vector3D(arc.EndPoint, pEnd);
                                Point3D pIn = refPlane.PointAt(refPlane.Project(arc.MidPoint));
                                if (pStart.DistanceTo(pEnd) >= dTol)
                                {
                                    if (vStart.Length < dTol && vEnd.Length < dTol)
                                    {
                                        // The arc already lies in the plane, so a plain clone is
                                        // enough.
                                        ltResICurve.Add((originalCurve as Entity).Clone() as ICurve);
                                        continue;
                                    }
                                    else
                                    {
                                        // If the arc's plane is parallel to refPlane, every point
                                        // of the arc has the same offset, so moving the clone by
                                        // the start-point offset lands the whole arc on the plane.
                                        currEnt.Translate(vStart);
                                        ltResICurve.Add(currEnt as ICurve);
                                        continue;
                                    }
                                }
                            }
                        }
                        else if (originalCurve.GetType().Name == "Circle")
                        {
                            Circle circle = originalCurve as Circle;
                            // Same plane
                            if (CustomLib3D.AreSimilarOrOp(refPlane.AxisZ, circle.Plane.AxisZ))
                            {
                                Point3D pCenter = refPlane.PointAt(refPlane.Project(circle.Center));
                                Vector3D vCenter = new Vector3D(circle.Center, pCenter);
                                // The circle is rebuilt in refPlane around the projected center,
                                // keeping its radius.
                                Circle circleRes = new Circle(refPlane, pCenter, circle.Radius);
                                ltResICurve.Add(circleRes);
                            }
                        }
                        else if (originalCurve.GetType().Name == "EllipticalArc")
                        {
                            EllipticalArc elArc = originalCurve as EllipticalArc;
                            // Same plane
                            if (CustomLib3D.AreSimilarOrOp(refPlane.AxisZ, elArc.Plane.AxisZ))
                            {
                                Point3D pCenter = refPlane.PointAt(refPlane.Project(elArc.Center));
                                Point3D pStartEl = refPlane.PointAt(refPlane.Project(originalCurve.StartPoint));
                                Vector3D vStartEl = new Vector3D(originalCurve.StartPoint, pStartEl);
                                Point3D pEndEl = refPlane.PointAt(refPlane.Project(originalCurve.EndPoint));
                                Vector3D vEndEl = new Vector3D(originalCurve.EndPoint, pEndEl);
                                if (pStartEl.DistanceTo(pEndEl) >= dTol)
                                {
                                    // The elliptical arc is rebuilt in refPlane with the same
                                    // radii, between the projected ends and around the projected
                                    // center.
                                    ltResICurve.Add(new EllipticalArc(refPlane, pCenter, elArc.RadiusX, elArc.RadiusY, pStartEl, pEndEl, false));
                                    continue;
                                }
                            }
                        }
                    }
                }
            }
            CustomLib2D.Simplify(ref ltResICurve, false);
            return ltResICurve;
        }
        /// <summary>
        /// Points where a line through pOrigPlane along vPlaneX crosses the outer loop and, if
        /// bUseHoles, the holes of a planar face. The line reaches 10000 units each way, so edges
        /// farther away are missed. Points come unsorted and may repeat where two edges meet. The
        /// result is empty for non-planar faces or when the box field is null; the field is read
        /// directly, with no regen.
        /// </summary>
        public List<Point3D> IntersectWith(Point3D pOrigPlane, Vector3D vPlaneX, bool bUseHoles = true)
        {
            List<Point3D> lPoint = new List<Point3D>();
            if (_bIsPlanar == true && _boundingBox != null && pOrigPlane != null && vPlaneX != null)
            {
                Vector3D vPlaneXa = vPlaneX.Clone() as Vector3D;
                vPlaneXa.Length = 10000;
                Line sectLine = new Line(pOrigPlane - vPlaneXa, pOrigPlane + vPlaneXa);
                List<CompositeCurve> lccEdges = new List<CompositeCurve>();
                lccEdges.Add(ExtEdges);
                if(bUseHoles)
                {
                    lccEdges.AddRange(_intLCCEdges);
                }
                foreach(CompositeCurve cc in lccEdges)
                {
                    foreach(ICurve geom in cc.CurveList)
                    {
                        // Explicit
                        Point3D[] interf = CustomLib2D.Intersection(geom, sectLine, 0.1);
                        if(interf != null && interf.Count() > 0)
                        {
                            lPoint.AddRange(interf);
                        }
                    }
                }
            }
            return lPoint;
        }
        /// <summary>
        /// This overload is told apart by argument order, with the direction first. After any
        /// pending Regen, it returns the extreme segment spanned by all crossings of the cut line
        /// with the outer loop and every hole. For non-planar faces, or without a box, the point
        /// list handed to MaximizeSeg is empty.
        /// </summary>
        public Segment3D IntersectWith(Vector3D vPlaneX, Point3D pOrigPlane)
        {
            List<Point3D> lPoint = new List<Point3D>();
            if (_bNeedRegen)
                Regen();
            if (_bIsPlanar == true && _boundingBox != null && pOrigPlane != null && vPlaneX != null)
            {
                // A box larger than 100000 is rebuilt once more before its size is used for the
                // cut line.
                if (this._boundingBox._dBoxMax > 100000)
                    Regen();
                Vector3D vPlaneXa = vPlaneX.Clone() as Vector3D;
                // Half-length is twice the box's largest size: a box max of 50 gives a line
                // reaching 100 each way from pOrigPlane.
                vPlaneXa.Length = 2 * _boundingBox._dBoxMax;
                Line sectLine = new Line(pOrigPlane - vPlaneXa, pOrigPlane + vPlaneXa);
                List<CompositeCurve> lccEdges = new List<CompositeCurve>();
                lccEdges.Add(ExtEdges);
                lccEdges.AddRange(_intLCCEdges);
                foreach (CompositeCurve cc in lccEdges)
                {
                    foreach (ICurve geom in cc.CurveList)
                    {
                        // Explicit
                        Point3D[] interf = CustomLib2D.Intersection(geom, sectLine);
                        if (interf != null && interf.Count() > 0)
                        {
                            lPoint.AddRange(interf);
                        }
                    }
                }
            }
            return CustomLib2D.MaximizeSeg(lPoint);
        }
        /// <summary>
        /// True when the candidate shares this axis line. Axes must match within tolerance in
        /// either sense, and the candidate's center must be set. Coinciding centers return true at
        /// once. Otherwise the center-to-center direction must lie along the axis, and both
        /// generatrices must be Lines whose projections onto the center-to-center segment
        /// intersect. A non-Line generatrix gives false.
        /// </summary>
        public bool SameAxis(CustomEntity candidateEntity)
        {
            bool bRes = false;
            if (candidateEntity.Center != null && candidateEntity.Axis != null &&
                (CustomLib3D.DistanceTo(Axis, candidateEntity.Axis) < _dTolerance || CustomLib3D.DistanceTo(Axis, -1 * candidateEntity.Axis) < _dTolerance))
            {
                // Axis are collinear
                Vector3D vCenter = new Vector3D(Center, candidateEntity.Center);
                if (vCenter.Length < _dTolerance)
                {
                    bRes = true; // We have concentric circle but they don't have the same radius
                }
                else
                {
                    vCenter.Normalize();
                    if (CustomLib3D.DistanceTo(vCenter, Axis) < _dTolerance || CustomLib3D.DistanceTo(vCenter, -1 * Axis) < _dTolerance)
                    {
                        if (Generatrix.GetType().Name == "Line" && candidateEntity.Generatrix.GetType().Name == "Line")
                        {
                            // Compute intersection between the two generatrices
                            Segment3D seg3D01 = new Segment3D(Center, candidateEntity.Center);
                            Line l1 = new Line(Generatrix.StartPoint.ProjectTo(seg3D01), Generatrix.EndPoint.ProjectTo(seg3D01));
                            Line l2 = new Line(candidateEntity.Generatrix.StartPoint.ProjectTo(seg3D01), candidateEntity.Generatrix.EndPoint.ProjectTo(seg3D01));
                            Point3D[] pntIntersect = CustomLib2D.Intersection(l1, l2);
                            if (pntIntersect != null && pntIntersect.Length > 0)
                            {
                                bRes = true;
                            }
                        }
                    }
                }
            }
            return bRes;
        }
        /// <summary>
        /// Applies trans in place to both loop sets, the plane, generatrix, center, axis, tip and
        /// box corners, then raises the regen flag. The surface itself stays stale until Regen, and
        /// radius, half angle and swept angle are not changed. A null transformation, one with any
        /// zero scale factor, or an empty instance is ignored.
        /// </summary>
        public void TransformBy(Transformation trans)
        {
            if (trans != null && _extEdges != null &&
                trans != null && _extEdges != null && trans.ScaleFactorX != 0 && trans.ScaleFactorY != 0 && trans.ScaleFactorZ != 0)
            {
                _extEdges.TransformBy(trans);
                for (int i = 0; i < _intLCCEdges.Count; i++)
                {
                    _intLCCEdges[i].TransformBy(trans);
                }
                if(_PlanarPlane != null)
                {
                    _PlanarPlane.TransformBy(trans);
                }
                if (_generatrix != null)
                {
                    (_generatrix as Entity).TransformBy(trans);
                }
                if (_pCenter != null)
                {
                    _pCenter.TransformBy(trans);
                }
                if (_vAxis != null)
                {
                    _vAxis.TransformBy(trans);
                }
                if (_pTip != null)
                {
                    _pTip.TransformBy(trans);
                }
                if (_boundingBox != null && _boundingBox._pA != null && _boundingBox._pB != null)
                {
                    _boundingBox._pA.TransformBy(trans);
                    _boundingBox._pB.TransformBy(trans);
                    // The box is rebuilt from its two moved corners; Regen replaces it with a
                    // fresh one when it next runs.
                    _boundingBox = new CustomBoundingBox(_boundingBox._pA, _boundingBox._pB);
                }
                
                _bNeedRegen = true;
            }
        }

        /// <summary>
        /// Replaces both loop sets with copies scaled by dScaleY relative to segBase through
        /// CustomLib2D.ScaleNonUniform. Plane, axis, radius and generatrix are left as they are,
        /// and only the regen flag records the change.
        /// </summary>
        public void ScaleNonUniform(Segment3D segBase, double dScaleY)
        {
            if (_extEdges != null)
            {

                _extEdges = CustomLib2D.ScaleNonUniform(_extEdges, segBase, dScaleY);
                // Scaled holes are collected first and swapped in afterwards, keeping the same
                // list object.
                if (_intLCCEdges.Count > 0)
                {
                    List<CompositeCurve> lccEdges = new List<CompositeCurve>();
                    foreach (CompositeCurve cc in _intLCCEdges)
                    {
                        lccEdges.Add(CustomLib2D.ScaleNonUniform(cc, segBase, dScaleY));
                    }
                    _intLCCEdges.Clear();
                    _intLCCEdges.AddRange(lccEdges);
                }
                _bNeedRegen = true;
            }
        }
        /// <summary>
        /// Reverses the outer loop and every hole in place, so their relative orientation is kept,
        /// and raises the regen flag; empty instances are left alone.
        /// </summary>
        public void ReverseContour()
        {
            if (_extEdges != null)
            {
                _extEdges.Reverse();
                if (_intLCCEdges.Count > 0)
                {
                    foreach (CompositeCurve cc in _intLCCEdges)
                    {
                        cc.Reverse();
                    }
                }
                _bNeedRegen = true;
            }
        }
        /// <summary>
        /// Closest point on the wrapped surface, or null for an empty instance. No Regen runs here,
        /// so the surface as last built is used.
        /// </summary>
        public void ClosestPointTo(Point3D pVertex, out Point3D proj)
        {
            if (_extEdges != null)
            {
                _ent.ClosestPointTo(pVertex, out proj);
            }
            else
            {
                proj = null;
            }
        }
        /// <summary>
        /// Faces with a stored plane return its Z axis at once, whatever x and y are and without
        /// regenerating. Other faces run any pending Regen and ask the surface for its normal at
        /// parameters (x, y). Null when there is neither plane nor surface.
        /// </summary>
        public Vector3D Normal(double x, double y)
        {
            if (this.PlanarPlane != null)
            {
                return this.PlanarPlane.AxisZ;
            }
            if (_ent != null)
            {
                if (_bNeedRegen)
                    Regen();
                return _ent.Normal(x, y);
            }
            return null;
        }
        /// <summary>
        /// Normal at the parameter point nearest to point. Unlike Normal(x, y), it always asks the
        /// surface, also for planar faces, so its sign follows the surface rather than PlanarPlane.
        /// </summary>
        public Vector3D Normal(Point3D point)
        {
            if(_bNeedRegen)
                Regen();
            if (_ent != null)
            {
                Point2D pr;
                _ent.Project(point, out pr);
                return _ent.Normal(pr);
            }
            return null;
        }
        /// <summary>
        /// Maps point onto the surface by projecting it into parameter space and evaluating there.
        /// Null for a null point or missing surface. No Regen runs here.
        /// </summary>
        public Point3D Project(Point3D point)
        {
            Point3D point3D = null;
            if (point != null && _ent != null)
            {
                Point2D point2D;
                _ent.Project(point, out point2D);
                point3D = _ent.PointAt(point2D);
            }
            return point3D;
        }
        /// <summary>
        /// Flat list of the outer loop's curves followed, if requested, by every hole's curves. The
        /// curves are the loop objects themselves, so changing them changes this face without
        /// raising the regen flag.
        /// </summary>
        public List<ICurve> ExtractEdges(bool bExtractHoles = true)
        {
            List<ICurve> lcOut = new List<ICurve>();
            if (_extEdges != null)
            {
                lcOut.AddRange(_extEdges.CurveList);
                if (bExtractHoles)
                {
                    foreach (CompositeCurve cc in _intLCCEdges)
                    {
                        lcOut.AddRange(cc.CurveList);
                    }
                }
            }
            return lcOut;
        }
        /// <summary>
        /// Length of the outer loop of a planar face, counting only Line, Arc and Curve types
        /// matched by exact name. Holes and other curve types add nothing. A 10 × 5 rectangle of
        /// four lines gives 30; non-planar or empty faces give zero.
        /// </summary>
        public double ComputeBasicPerimeter()
        {
            double dPerim = 0;
            if (_bIsPlanar && _extEdges != null)
            {
                foreach (ICurve curve in _extEdges.CurveList)
                {
                    if (curve.GetType().Name == "Line")
                    {
                        devDept.Eyeshot.Entities.Line seg = curve as devDept.Eyeshot.Entities.Line;
                        dPerim += seg.Length();
                    }
                    else if (curve.GetType().Name == "Arc")
                    {
                        devDept.Eyeshot.Entities.Arc arc = curve as devDept.Eyeshot.Entities.Arc;
                        dPerim += arc.Length();
                    }
                    else if (curve.GetType().Name == "Curve")
                    {
                        devDept.Eyeshot.Entities.Curve splineCurve = curve as devDept.Eyeshot.Entities.Curve;
                        dPerim += splineCurve.Length();
                    }
                }
            }
            return dPerim;
        }
        /// <summary>
        /// Trims a planar face by trimPlane; returns -1 for non-planar faces and 0 otherwise. The
        /// trim runs on a clone, and the clone's area is compared with the current one. If it falls
        /// below 30% (e.g. 20 against 100) and retries are allowed, the outer loop is reversed, the
        /// surface regenerated, and the trim tried once more without retry. Otherwise a TrimBy
        /// result of signal or snappingDidNotWork makes this face re-analyse the trimmed clone;
        /// other results leave it unchanged.
        /// </summary>
        public int Trim(Plane trimPlane, bool bRevertContoursIfErrorDetected = true)
        {
            if (_bIsPlanar)
            {
                PlanarSurface surf = (_ent.Clone() as PlanarSurface);
                var res = surf.TrimBy(trimPlane, _dTolerance, false);
                // Wrapping the clone analyses it through the entity path, so its area is computed
                // the same way as this face's.
                CustomEntity cCheck = new CustomEntity(surf);
                double dArea = this.ComputeArea();
                double dNewArea = cCheck.ComputeArea();
                if(bRevertContoursIfErrorDetected && dNewArea < 0.3 * dArea)
                {
                    _extEdges.Reverse();
                    Regen();
                    Trim(trimPlane, false);
                }
                else if (res == devDept.Eyeshot.ssiFailureType.signal || res == devDept.Eyeshot.ssiFailureType.snappingDidNotWork)
                {
                    Init(surf);
                }
                return 0;
            }
            return -1;
        }
        /// <summary>
        /// Surface after any pending Regen; null for an empty face.
        /// </summary>
        public devDept.Eyeshot.Entities.Surface GetSurface()
        {
            if(_bNeedRegen)
                Regen();
            return _ent;
        }
        /// <summary>
        /// Splits the outer loop into two sides with the loop extraction: its outer loop becomes
        /// side A and its first inner loop side B, which is null when there is none. ExtEdges must
        /// not be null.
        /// </summary>
        public void GetFullCylinderContours(out CompositeCurve ccExtSideA, out CompositeCurve ccExtSideB)
        {
            List<CompositeCurve> lcc;
            CustomLib2D.ExtractLoops3D(this.ExtEdges.CurveList, out ccExtSideA, out lcc, false, false, false, true, false, true);
            if (lcc.Count > 0)
            {
                ccExtSideB = lcc[0];
            }
            else
            {
                ccExtSideB = null;

            }
        }
        /// <summary>
        /// Rebuilds the surface from the loops according to the type flag. Planar faces are built
        /// on PlanarPlane, and cylinders around an axis segment reaching half the axis vector
        /// either side of _pCenter with _dRadius. Toroidal or untyped faces, and any rebuild that
        /// yields no surface, lose both surface and outer loop. On success, display settings,
        /// vertices, bounding box and area are refreshed in that order; the area comes last because
        /// ComputeArea may read the box.
        /// </summary>
        public void Regen()
        {
            _bNeedRegen = false; // Prevent internally called function to run Regen() (see Normal())
            if (_extEdges == null)
                return;
            if (_bIsPlanar)
            {
                List<ICurve> lics = new List<ICurve>() { _extEdges };
                lics.AddRange(_intLCCEdges);
                _ent = CustomLib3D.CreatePlanarSurface(lics, _PlanarPlane);
            }
            else if (_bIsCylindrical)
            {
                List<CompositeCurve> lccs = new List<CompositeCurve>() { _extEdges };
                lccs.AddRange(_intLCCEdges);
                Segment3D segmentAxis = new Segment3D(_pCenter - (0.5) * _vAxis, _pCenter + (0.5) * _vAxis);
                _ent = CustomLib3D.CreateCylindricalSurface(segmentAxis, _dRadius, lccs, null, true);
            }
            else if (_bIsConical)
            {
                List<CompositeCurve> lccs = new List<CompositeCurve>() { _extEdges };
                lccs.AddRange(_intLCCEdges);
                // Conical faces are rebuilt as a cone from the radius at _pCenter and the half
                // angle; the angular origin is the direction from the axis to the contour's start.
                Segment3D segmentAxis = new Segment3D(_pCenter - (0.5) * _vAxis, _pCenter + (0.5) * _vAxis);
                Vector3D vRefDir = new Vector3D(_extEdges.StartPoint.ProjectTo(segmentAxis), _extEdges.StartPoint);
                vRefDir.Normalize();
                Surface[] ss = new ConicalSurf(_pCenter, _vAxis, vRefDir, _dRadius, _dHalfAngle).GetSurface(lccs.ToArray(), false);
                // Only a single resulting surface is accepted; otherwise the face is emptied
                // below.
                _ent = (ss != null && ss.Count() == 1) ? ss[0] : null;
            }
            else
            {
                _ent = null;
            }
            if (_ent != null)
            {
                // The color method is always reset to byLayer, while color and visibility come
                // from the fields.
                _ent.ColorMethod = colorMethodType.byLayer;
                _ent.Color = _color;
                _ent.Visible = _bVisible;
                // Vertices
                _lpVertices = CustomLib3D.GetVertices(_extEdges.CurveList, UnfoldSettings.UserMode._dTolerance, IsFullCylinder(), _intLCCEdges);
                // Bounding Box
                _boundingBox = new CustomBoundingBox(this);
                // Area
                _dArea = ComputeArea();
            }
            else
            {
                _extEdges = null;
            }
        }
        /// <summary>
        /// Splits the edges of surf into an outer loop and holes. PlanarSurface, matched by exact
        /// name, uses the planar extraction. Every other surface uses the non-planar one, where a
        /// non-zero dWeld enables the seam merge for full cylinders. A null surface gives null for
        /// both outputs.
        /// </summary>
        public static void DispatchInteriorExteriorEdges(Surface surf, out CompositeCurve extEdges, out List<CompositeCurve> intLCCEdges, double dWeld = 0)
        {
            if (surf != null)
            {
                extEdges = null;
                if (surf.GetType().Name == "PlanarSurface")
                {
                    DispatchInteriorExteriorEdgesForPlanarSurface(surf, out extEdges, out intLCCEdges);
                }
                else
                {
                    bool isCylinder;
                    CylindricalSurface newCyl;
                    DispatchInteriorExteriorEdgesForNonPlanarSurface(surf, out extEdges, out intLCCEdges, out isCylinder, dWeld, out newCyl);
                }
            }
            else
            {
                extEdges = null;
                intLCCEdges = null;
            }
        }
        /// <summary>
        /// Both outputs are assigned before extraction, so a null surface yields a null outer loop
        /// and an empty hole list. Otherwise ExtractLoops3D fills them from the surface edges, with
        /// bSimplify forwarded.
        /// </summary>
        private static void DispatchInteriorExteriorEdgesForPlanarSurface(Surface surf, out CompositeCurve extEdges, out List<CompositeCurve> intEdges, bool bSimplify = true)
        {
            extEdges = null;
            intEdges = new List<CompositeCurve>();
            // Extract edges
            if (surf != null)
            {
                List<ICurve> lcOut = surf.ExtractEdges().ToList();
                CustomLib2D.ExtractLoops3D(lcOut, out extEdges, out intEdges, false, false, true, bSimplify, false, true);
            }
        }
        /// <summary>
        /// Extracts loops like the planar variant, then reassembles cylinders that were read as
        /// separate loops. Returns -1 for a null surface and 0 otherwise. When a CylindricalSurface
        /// gives at least one hole, loops are paired with AreBaseContours against an axis segment.
        /// A pair makes the face a full cylinder: its outer loop becomes all paired curves plus the
        /// curves of unpaired open loops, and its holes become the unpaired closed loops. With
        /// dWeld non-zero, a further pass may replace that outer loop.
        /// </summary>
        private static int DispatchInteriorExteriorEdgesForNonPlanarSurface(Surface currentSurface, out CompositeCurve extEdges, out List<CompositeCurve> intEdges, out bool bIsCylinder, double dWeld, out CylindricalSurface newFulllCylinder)
        {
            int ntype = -1;
            // Extract edges
            extEdges = null;
            intEdges = new List<CompositeCurve>();
            bIsCylinder = false;
            newFulllCylinder = null;
            if (currentSurface != null)
            {
                List<ICurve> lcOut = currentSurface.ExtractEdges().ToList();
                CustomLib2D.ExtractLoops3D(lcOut, out extEdges, out intEdges, false, false, true, true, false, true);
                ntype = 0;
                // Determine if this is a full cylinder
                if (currentSurface.GetType().Name == "CylindricalSurface" && extEdges != null && intEdges.Count > 0)
                {
                    CylindricalSurface cSurf = currentSurface as CylindricalSurface;
                    List<CompositeCurve> lccAll = new List<CompositeCurve>() { extEdges };
                    lccAll.AddRange(intEdges);
                    // If all curves have the same height and are separate by 180 degree then the surface is a full cylinder
                    bool bIsFullCylinder = false;
                    List<ICurve> lpTmpRes = new List<ICurve>();
                    List<CompositeCurve> lccClosedContours = new List<CompositeCurve>();
                    List<ICurve> lpTmpResBis = new List<ICurve>();
                    List<int> lRemovedIndex = new List<int>();
                    // Greedy pairing: each loop not yet used is tried against later unused loops
                    // and takes the first match. Example: a tube read as rims A and B plus a
                    // closed slot H pairs A with B, and H, matching nothing, stays a hole.
                    for (int i = 0; i < lccAll.Count; i++)
                    {
                        if (!lRemovedIndex.Contains(i))
                        {
                            bool bOneMatch = false;
                            for (int j = i + 1; j < lccAll.Count; j++)
                            {
                                if (!lRemovedIndex.Contains(j))
                                {
                                    Segment3D generatrix = new Segment3D(cSurf.Center + cSurf.Axis, cSurf.Center - cSurf.Axis);
                                    Segment3D minSeg;
                                    if (CustomLib3D.AreBaseContours(lccAll[i], lccAll[j], generatrix, out minSeg))
                                    {
                                        lpTmpRes.AddRange(lccAll[i].CurveList);
                                        lpTmpRes.AddRange(lccAll[j].CurveList);
                                        bIsFullCylinder = true;
                                        bOneMatch = true;
                                        lRemovedIndex.Add(i);
                                        lRemovedIndex.Add(j);
                                        break;
                                    }
                                }
                            }
                            if (!bOneMatch)
                            {
                                // A loop that pairs with nothing is kept as a hole only if closed;
                                // open leftovers are merged into the outer loop.
                                if (!CustomLib2D.IsClosedCurve(lccAll[i]))
                                {
                                    lpTmpResBis.AddRange(lccAll[i].CurveList);
                                }
                                else
                                {
                                    lccClosedContours.Add(lccAll[i]);
                                }
                                lRemovedIndex.Add(i);
                            }
                        }
                    }
                    // Dipatch edges
                    if (bIsFullCylinder)
                    {
                        bIsCylinder = true;
                        lpTmpRes.AddRange(lpTmpResBis);
                        // The merged outer loop is built from the pooled curves in the order
                        // gathered, paired loops first and open leftovers after. Without any pair,
                        // the extracted loops are returned unchanged and bIsCylinder stays false.
                        extEdges = CustomLib2D.CreateCompositeCurve(lpTmpRes);
                        intEdges = lccClosedContours;
                    }
                    ntype = 0;
                }
                // The axis segment, center ± axis, is built only for cylinders and cones, and the
                // weld step below needs it.
                Segment3D axis = null;
                if (currentSurface.GetType().Name == "CylindricalSurface")
                {
                    CylindricalSurface cyl = currentSurface as CylindricalSurface;
                    axis = new Segment3D(cyl.Center - cyl.Axis, cyl.Center + cyl.Axis);
                }
                else if (currentSurface.GetType().Name == "ConicalSurface")
                {
                    ConicalSurface conSurf = currentSurface as ConicalSurface;
                    axis = new Segment3D(conSurf.Center - conSurf.Axis, conSurf.Center + conSurf.Axis);
                }
                // The weld step tries 5 × 0.001 = 0.005 first and 10 × 0.001 = 0.01 if that yields
                // nothing. It accepts the result only when exactly one loop comes back; otherwise
                // the merged outer loop stays.
                if (bIsCylinder && dWeld != 0 && axis != null)
                {
                    // Discontinuity is defined by a curve that is not parallel with the axis
                    // Discontinuity is also defined by a curve length smaller than a tolerance (especially when the cylinder is not directly on the axis
                    // Discontinuity is also defined by a constant but different z component 
                    List<CompositeCurve> lccExtSubRes;
                    bool bIsClosed;
                    CustomLib3D.DispatchInteriorExteriorEdgesForNonPlanarSurfaceSub(extEdges, out lccExtSubRes, out bIsClosed, axis, dWeld, 5 * _dTolerance);
                    if (lccExtSubRes.Count == 0)
                    {
                        CustomLib3D.DispatchInteriorExteriorEdgesForNonPlanarSurfaceSub(extEdges, out lccExtSubRes, out bIsClosed, axis, dWeld, 10 * _dTolerance);
                    }
                    if (lccExtSubRes.Count == 1)
                    {
                        extEdges = lccExtSubRes[0];
                    }
                }
            }
            return ntype;
        }

        /// <summary>
        /// Cylinders and cones use swept angle × radius × generatrix length: π × 10 × 50 ≈ 1570.8
        /// for a half cylinder of radius 10 and length 50. Other faces whose box's largest size is
        /// below 1 use the product of the two largest box sizes. Everything else goes to
        /// CustomLib3D.ComputeAreaPlanar on the plane and outer loop. Curved faces need a
        /// generatrix.
        /// </summary>
        public double ComputeArea()
        {
            double dArea = 0;
            if (IsCylindrical)
            {
                dArea = AngleRad * _dRadius * _generatrix.Length();
            }
            else if (IsConical)
            {
                dArea = AngleRad * _dRadius * _generatrix.Length();
            }
            else if (_boundingBox != null && _boundingBox._dBoxMax < 1.0)
            {
                // Compute area only with the bounding box for small entities
                List<double> d3Sizes = new List<double>() { _boundingBox._dBoxSizeX, _boundingBox._dBoxSizeY, _boundingBox._dBoxSizeZ };
                // Sorted ascending, so the two largest sizes sit at indices 1 and 2 and the
                // smallest is dropped: sizes 0.8, 0.5 and 0.001 give 0.4.
                d3Sizes.Sort();
                dArea = d3Sizes[2] * d3Sizes[1];
            }
            else
            {
                dArea = CustomLib3D.ComputeAreaPlanar(_PlanarPlane, _extEdges, null);
            }
            return dArea;
        }
        #endregion

        #region Static
        /// <summary>
        /// Splits a generic surface into planar and cylindrical pieces by grouping its outer-loop
        /// curves by surface normal. Returns null when no outer loop can be extracted or both
        /// degrees exceed 5. Curves with one normal at start, middle and end join the group sharing
        /// that normal and become planes through MathUtils.CreatePlanarSurfaces; other curves get
        /// their own groups. The result is planes plus cylinders, the input surface, one plane, or
        /// cylinders or cones built from the loops.
        /// </summary>
        public static List<Surface> ConvertSurface(Surface surface)
        {
            List<Surface> lResSurfaces = new List<Surface>();
            // DispatchInteriorExteriorEdgesForPlanarSurface
            CompositeCurve ccEXT;
            List<CompositeCurve> lccINT;
            CustomEntity.DispatchInteriorExteriorEdges(surface, out ccEXT, out lccINT); // no removing small curves
            if (ccEXT == null)
                return null;
            // Dispatch normals
            List<List<ICurve>> llcCurveNormalUP = new List<List<ICurve>>();
            List<List<ICurve>> llcCurveNormalOther = new List<List<ICurve>>();

            // Build a list only to treat curve by curve independantly of the normal
            List<ICurve> lCurveResult = new List<ICurve>();
            lCurveResult = ccEXT.CurveList;
            if (surface.DegreeU > 5 && surface.DegreeV > 5)
                return null;
            // Probably a closed curveList
            foreach (ICurve c in lCurveResult)
            {
                // A closed curve inside a loop of several curves stops the grouping and discards
                // all same-normal groups, so the planar step receives nothing. Curves already
                // placed in the varying-normal groups stay there, and later curves are not
                // examined.
                if(lCurveResult.Count > 1 && CustomLib2D.IsClosedCurve(c))
                {
                    llcCurveNormalUP.Clear();
                    break;
                }
                Point2D aInterior1;
                Point2D aInterior2;
                Point2D aInterior3;
                surface.Project(c.StartPoint, out aInterior1);
                surface.Project(c.PointAt(c.Domain.Mid), out aInterior2);
                surface.Project(c.EndPoint, out aInterior3);
                Vector3D vNormalInter1 = surface.Normal(aInterior1);
                Vector3D vNormalInter2 = surface.Normal(aInterior2);
                Vector3D vNormalInter3 = surface.Normal(aInterior3);
                // Same normal
                if (CustomLib3D.DistanceTo(vNormalInter1, vNormalInter3) < _dTolerance && CustomLib3D.DistanceTo(vNormalInter1, vNormalInter2 ) < _dTolerance)
                {
                    // MultiPlane support
                    bool bOneNormalMatch = false;
                    Vector3D vNormalCurve = vNormalInter1;
                    // Groups are keyed by the normal at the start of their first curve, compared
                    // without the opposite-sense test used elsewhere in this class.
                    foreach(List<ICurve> llcTmp in llcCurveNormalUP)
                    {
                        if(llcTmp.Count > 0)
                        {
                            Point2D aInterior;
                            surface.Project(llcTmp[0].StartPoint, out aInterior);
                            Vector3D vNormalInter = surface.Normal(aInterior);
                            if(CustomLib3D.DistanceTo(vNormalCurve, vNormalInter) < _dTolerance)
                            {
                                bOneNormalMatch = true;
                                llcTmp.Add(c);
                                break;
                            }
                        }
                    }
                    if (!bOneNormalMatch)
                    {
                        List<ICurve> newllc = new List<ICurve>();
                        newllc.Add(c);
                        llcCurveNormalUP.Add(newllc);
                    }
                }
                else // Different normal on arc
                {
                    // A curve whose normal changes along it gets a group of its own for the
                    // cylinder step.
                    List<ICurve> newllc = new List<ICurve>();
                    newllc.Add(c);
                    llcCurveNormalOther.Add(newllc);
                }
            }
            // Analyse planar parts
            
            List<List<ICurve>> llcNewMerge;                                                                     // Hold the new CurveList
            List<Plane> newPlanes;                                                                              // Hold the new Plane
            List<PlanarSurface> lResPlanSurf = MathUtils.CreatePlanarSurfaces(llcCurveNormalUP, surface, ref lccINT, out llcNewMerge, out newPlanes, _dTolerance);
            // Planes were made and CreatePlanarSurfaces handed back curve groups in llcNewMerge.
            // Those groups join the varying-normal groups for the cylinder step; if no cylinder
            // results, the input surface is returned whole.
            if (lResPlanSurf.Count > 0 && llcNewMerge.Count > 0)
            {
                llcCurveNormalOther.AddRange(llcNewMerge);
                List<CylindricalSurface> lResCylSurf = MathUtils.CreateCylindricalSurfaces(llcCurveNormalOther, surface, ref lccINT, out llcNewMerge, newPlanes, _dTolerance);
                if (lResCylSurf.Count > 0)
                {
                    lResSurfaces.AddRange(lResPlanSurf);
                    lResSurfaces.AddRange(lResCylSurf);
                }
                else
                {
                    lResSurfaces.Add(surface);
                }
            }
            else if (lResPlanSurf.Count == 1) // Init, so always called with only 1 result for lResPlanSurf
            {
                lResSurfaces.AddRange(lResPlanSurf);
            }
            else
            {
                List<List<ICurve>> llcCurveGlob = new List<List<ICurve>>();
                llcCurveGlob.AddRange(llcCurveNormalUP);
                llcCurveGlob.AddRange(llcCurveNormalOther);
                // Last attempt when the planar step gave no single plane: cylinders or cones are
                // built from the outer loop and holes, and the returned list may be empty.
                List<Surface> lresSurfaces = CustomLib3D.CreateCylindricalOrConicalSurfaces(ccEXT, lccINT, surface, ref lccINT, out llcNewMerge, newPlanes, _dTolerance);
                if (lresSurfaces.Count > 0)
                {
                    lResSurfaces.AddRange(lresSurfaces);
                }
            }

            return lResSurfaces;
        }

        /// <summary>
        /// Variant of ConvertSurface. It first rebuilds the surface's edges in place with
        /// dTolerance, uses the caller's tolerance for the normal tests, and samples normals only
        /// at curve ends. It never returns an empty list: whenever no split is found, the input
        /// surface comes back as the only element.
        /// </summary>
        public static List<Surface> Simplify(Surface surface, double dTolerance)
        {
            List<Surface> lResSurfaces = new List<Surface>();
            surface.RebuildEdges(dTolerance);
            CompositeCurve ccEXT;
            List<CompositeCurve> lccINT;
            List<ICurve> lcOut = surface.ExtractEdges().ToList();
            // The surface's own planarity test at 0.01 is passed to the loop extraction as one of
            // its flags.
            CustomLib2D.ExtractLoops3D(lcOut, out ccEXT, out lccINT, false, surface.IsPlanar(0.01, out Plane surfPlane), true, true, false, true); // no removing small curves
            if (ccEXT == null)
            {
                lResSurfaces.Add(surface);
                return lResSurfaces;
            }
            // Dispatch normals
            List<List<ICurve>> llcCurveNormalUP = new List<List<ICurve>>();
            List<List<ICurve>> llcCurveNormalOther = new List<List<ICurve>>();

            // Build a list only to treat curve by curve independantly of the normal
            List<ICurve> lCurveResult = new List<ICurve>();
            lCurveResult = ccEXT.CurveList;
            foreach (ICurve c in lCurveResult)
            {
                Point2D aInterior1;
                Point2D aInterior2;
                surface.Project(c.StartPoint, out aInterior1);
                surface.Project(c.EndPoint, out aInterior2);
                Vector3D vNormalInter1 = surface.Normal(aInterior1);
                Vector3D vNormalInter2 = surface.Normal(aInterior2);
                // Same normal
                if (CustomLib3D.DistanceTo(vNormalInter1, vNormalInter2) < dTolerance)
                {
                    // MultiPlane support
                    bool bOneNormalMatch = false;
                    Vector3D vNormalCurve = vNormalInter1;
                    foreach (List<ICurve> llcTmp in llcCurveNormalUP)
                    {
                        if (llcTmp.Count > 0)
                        {
                            Point2D aInterior;
                            surface.Project(llcTmp[0].StartPoint, out aInterior);
                            Vector3D vNormalInter = surface.Normal(aInterior);
                            if (CustomLib3D.DistanceTo(vNormalCurve, vNormalInter) < dTolerance)
                            {
                                bOneNormalMatch = true;
                                llcTmp.Add(c);
                                break;
                            }
                        }
                    }
                    if (!bOneNormalMatch)
                    {
                        List<ICurve> newllc = new List<ICurve>();
                        newllc.Add(c);
                        llcCurveNormalUP.Add(newllc);
                    }
                }
                else // Different normal on arc
                {
                    List<ICurve> newllc = new List<ICurve>();
                    newllc.Add(c);
                    llcCurveNormalOther.Add(newllc);
                }
            }
            // Analyse planar parts

            List<List<ICurve>> llcNewMerge;                                                                     // Hold the new CurveList
            List<Plane> newPlanes;                                                                              // Hold the new Plane
            List<PlanarSurface> lResPlanSurf = MathUtils.CreatePlanarSurfaces(llcCurveNormalUP, surface, ref lccINT, out llcNewMerge, out newPlanes, dTolerance);
            if (lResPlanSurf.Count > 0 && llcNewMerge.Count > 0)
            {
                llcCurveNormalOther.AddRange(llcNewMerge);
                List<CylindricalSurface> lResCylSurf = MathUtils.CreateCylindricalSurfaces(llcCurveNormalOther, surface, ref lccINT, out llcNewMerge, newPlanes, dTolerance);
                if (lResCylSurf.Count > 0)
                {
                    lResSurfaces.AddRange(lResPlanSurf);
                    lResSurfaces.AddRange(lResCylSurf);
                }
                else
                {
                    lResSurfaces.Add(surface);
                }
            }
            else if (lResPlanSurf.Count == 1)
            {
                lResSurfaces.AddRange(lResPlanSurf);
            }
            else
            {
                lResSurfaces.Add(surface);
            }
            return lResSurfaces;
        }

        /// <summary>
        /// Measures the angle a cylindrical or conical face sweeps around its axis, and returns two
        /// bounding straight segments. Closed curved edges mean a full turn of 2π, and a loop
        /// without axial Line edges also gives a full turn bounded by the generatrix. Otherwise
        /// every pair of axial Lines is scored with AnalyseAngleSub, keeping a full turn when both
        /// sides add to 2π, else the largest side. Finally each segment is lengthened over
        /// collinear axial Lines. With no outer loop the angle stays -1.
        /// </summary>
        public void AnalyseAngle(out double dRadAngle, out Segment3D startSeg, out Segment3D endSeg, bool bAnalyse = false)
        {
            dRadAngle = -1;
            startSeg = null;
            endSeg = null;
            if (_extEdges != null)
            {
                // Distinguish segment that are similar to axis ( = radius segment ) and curve.
                // If curve length is not constant and only the first curve is the same as the last curve the curve is considered a line
                // If one curve is a full 360 degree curve, stop the astralysis and assume that this is a full cylinder
                // Segment normal to the axis give direct angle
                // Else consider considere a point that is projected on the axis, build a vector from this point and the following point
                // Compute angle between each vector and the first vector
                Vector3D vAxis;
                Segment3D seg3DAxis;
                Point3D pProjAxis;
                List<Segment3D> lRadiusSeg = new List<Segment3D>();
                List<ICurve> lcCircleRef = new List<ICurve>();
                List<Vector3D> lPlanarVector = new List<Vector3D>();
                List<int> indexRef = new List<int>();
                // Axis segment from the center, one axis vector long; AnalyseAngleSub measures
                // around it.
                Segment3D axis = new Segment3D(Center, Center + Axis);
                for (int i = 0; i < _extEdges.CurveList.Count; i++)
                {
                    Entity ent = _extEdges.CurveList[i] as Entity;
                    if (ent.GetType().Name == "Line")
                    {
                        devDept.Eyeshot.Entities.Line seg = ent as devDept.Eyeshot.Entities.Line;
                        vAxis = new Vector3D(seg.StartPoint, seg.EndPoint);
                        vAxis.Normalize();
                        // A Line counts as axial when its direction matches the axis in either
                        // sense. Its loop index is kept so the curves between two axial Lines can
                        // be collected later.
                        if (CustomLib3D.DistanceTo(vAxis, _vAxis) < _dTolerance || CustomLib3D.DistanceTo(vAxis, -1 * _vAxis) < _dTolerance)
                        {
                            Segment3D seg3D = new Segment3D(seg.StartPoint, seg.EndPoint);
                            lRadiusSeg.Add(seg3D);
                            pProjAxis = _pCenter.ProjectTo(seg3D);
                            lPlanarVector.Add(new Vector3D(_pCenter, pProjAxis));
                            indexRef.Add(i);
                        }
                    }
                    else
                    {
                        // Non-line closed curves, such as full circles, mark a complete turn.
                        if(CustomLib2D.IsClosedCurve(_extEdges.CurveList[i])){
                            lcCircleRef.Add(_extEdges.CurveList[i]);
                        }
                    }
                }
                // With neither axial lines nor closed curves, the loop is split; an outer part
                // with at least one inner part is also taken as a closed reference.
                if(lcCircleRef.Count == 0 && lRadiusSeg.Count == 0)
                {
                    CompositeCurve ccEXTT;
                    List<CompositeCurve> clcIN;
                    CustomLib2D.ExtractLoops3D(_extEdges.CurveList, out ccEXTT, out clcIN, false, false, true, true, false, true);
                    if (ccEXTT != null && clcIN.Count > 0)
                    {
                        lcCircleRef.Add(ccEXTT);
                    }
                }
                if (lcCircleRef.Count > 0)
                {
                    dRadAngle = 2.0 * Math.PI;
                    // Segments need the axis and a bounding box. On a first analysis the box does
                    // not yet exist, so only the angle is set and the segments stay null.
                    if (_vAxis != null && _boundingBox != null)
                    {
                        if (lcCircleRef.Count > 1) // Case of holes, so, curves Z dir is different from the creation axis
                        {
                            // Compute the proj of the start point
                            seg3DAxis = new Segment3D(_pCenter - _vAxis, _pCenter + _vAxis);
                            // With several closed curves, the offset between the axis projections
                            // of the first and last curves' start points gives a segment from the
                            // first curve's start; it is used as both start and end.
                            Vector3D vPStart = new Vector3D(lcCircleRef[0].StartPoint.ProjectTo(seg3DAxis), lcCircleRef.Last().StartPoint.ProjectTo(seg3DAxis));
                            startSeg = new Segment3D(lcCircleRef[0].StartPoint, lcCircleRef[0].StartPoint + vPStart);
                            endSeg = new Segment3D(startSeg.P0, startSeg.P1);
                        }
                        else
                        {
                            Vector3D buildAxis = _vAxis.Clone() as Vector3D;
                            buildAxis.Length = _boundingBox._dBoxMax;
                            // With a single closed curve, a segment as long as the box's largest
                            // size runs from its start against the axis, and the end segment is
                            // the same one reversed.
                            startSeg = new Segment3D(lcCircleRef[0].StartPoint, lcCircleRef[0].StartPoint - buildAxis);
                            endSeg = new Segment3D(lcCircleRef[0].StartPoint - buildAxis, lcCircleRef[0].StartPoint);
                        }
                    }
                }
                // if no radius segment then start and the curve and stop at the last
                if (dRadAngle == -1)
                {
                    // With no axial Line, the result is a full turn bounded by the generatrix in
                    // both directions, and the return skips the extension step below.
                    if(lRadiusSeg.Count == 0)
                    {
                        dRadAngle = 2.0 * Math.PI;
                        startSeg = new Segment3D(_generatrix.StartPoint, _generatrix.EndPoint);
                        endSeg = new Segment3D(_generatrix.EndPoint, _generatrix.StartPoint);
                        return;
                    }
                    dRadAngle = 0.0;
                    // get maximum angle
                    for (int i = 0; i < lRadiusSeg.Count; i++)
                    {
                        // Worked case: the loop [L0 axial, A1 arc, L2 axial, A3 arc] gives
                        // indexRef = [0, 2]. For the pair (0, 2), the forward run is curve 1 only.
                        // The reverse run goes from index 3 up to, but excluding, indexRef.Last()
                        // = 2, which is empty, then from 0 up to 0, also empty. A half-turn arc
                        // gives π forward and 0 back, so the angle becomes π with L0 and L2 as
                        // segments.
                        for (int j = i + 1; j < lRadiusSeg.Count; j++)
                        {
                            // angle between the 2 reference segments
                            List<ICurve> lcCurSubRes = new List<ICurve>();
                            // Copy segment from the first one to the last 
                            for (int l = indexRef[i] + 1; l < indexRef[j]; l++)
                            {
                                lcCurSubRes.Add(_extEdges.CurveList[l]);
                            }
                            double dRadAngleSubRes = AnalyseAngleSub(lcCurSubRes, axis, false);
                            // angle in the reverse way
                            lcCurSubRes.Clear();
                            // Copy segment from the first one to the last 
                            for (int l = indexRef[j] + 1; l < indexRef.Last(); l++)
                            {
                                lcCurSubRes.Add(_extEdges.CurveList[l]);
                            }
                            for (int l = 0; l < indexRef[i]; l++)
                            {
                                lcCurSubRes.Add(_extEdges.CurveList[l]);
                            }
                            double dRadAngleSubResBis = AnalyseAngleSub(lcCurSubRes, axis, false);
                            double dRadAngleTotal = dRadAngleSubRes + dRadAngleSubResBis;
                            // Tolerance when computing angle (if first and last matches but small difference due to numerical error)
                            if (Math.Abs(dRadAngleTotal - (2 * Math.PI)) < _dTolerance && Math.Abs(dRadAngleSubRes - Math.PI) > 0.5)
                            {
                                // Both sides summing to 2π, with the forward side more than 0.5
                                // rad away from π, counts as a full turn. The break leaves only
                                // the inner loop, so later pairs are still scored and replace this
                                // only with a larger single side.
                                dRadAngle = 2.0 * Math.PI;
                                startSeg = lRadiusSeg[i];
                                endSeg = lRadiusSeg[j];
                                break;
                            }
                            else if (dRadAngleSubRes > dRadAngle)
                            {
                                dRadAngle = dRadAngleSubRes;
                                startSeg = lRadiusSeg[i];
                                endSeg = lRadiusSeg[j];
                            }
                        }
                    }
                }
                // Extend radius segment to encompass radius seg
                for (int i = 0; i < lRadiusSeg.Count; i++)
                {
                    // An axial Line lying on the chosen segment, with both ends within tolerance
                    // of their projections, widens the segment to the extreme points of both. The
                    // segment then covers every collinear edge piece.
                    if (startSeg != null)
                    {
                        Point3D startA = lRadiusSeg[i].P0.ProjectTo(startSeg);
                        Point3D startB = lRadiusSeg[i].P1.ProjectTo(startSeg);
                        if (startA.DistanceTo(lRadiusSeg[i].P0) < _dTolerance && startB.DistanceTo(lRadiusSeg[i].P1) < _dTolerance)
                        {
                            startSeg = CustomLib2D.MaximizeSeg(new List<Point3D>() { startSeg.P0, startSeg.P1, lRadiusSeg[i].P0, lRadiusSeg[i].P1 });
                        }
                    }
                    if (endSeg != null)
                    {
                        Point3D endA = lRadiusSeg[i].P0.ProjectTo(endSeg);
                        Point3D endB = lRadiusSeg[i].P1.ProjectTo(endSeg);
                        if (endA.DistanceTo(lRadiusSeg[i].P0) < _dTolerance && endB.DistanceTo(lRadiusSeg[i].P1) < _dTolerance)
                        {
                            endSeg = CustomLib2D.MaximizeSeg(new List<Point3D>() { endSeg.P0, endSeg.P1, lRadiusSeg[i].P0, lRadiusSeg[i].P1 });
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Angle swept by curves around axis, measured from a reference line through the first
        /// curve's start parallel to the axis. Points sampled per curve are: Line ends, nine evenly
        /// spaced points on an Arc or Circle, and the display vertices of other curves, regenerated
        /// at 0.001 when missing. Each point goes to CustomLib2D.GetAngle with the previous result
        /// and a shared direction state, and the value after the last point is returned. An empty
        /// or null list gives 0.
        /// </summary>
        public static double AnalyseAngleSub(List<ICurve> curves, Segment3D axis, bool bAnalyse = false)
        {
            List<Point3D> lpt3D = new List<Point3D>();
            double dAngle = 0.0;
            double dRadAngle = 0.0;
            if (curves != null && curves.Count > 0)
            {
                Vector3D vRef;
                Vector3D vDir = new Vector3D(axis.P0, axis.P1);
                // The reference line is built before vDir is normalised, so it has the axis
                // segment's length.
                Segment3D line = new Segment3D(curves[0].StartPoint, curves[0].StartPoint + vDir);
                vDir.Normalize();
                int dir = -1;
                for (int i = 0; i < curves.Count; i++)
                {
                    lpt3D.Clear();
                    ICurve curr = curves[i];
                    bool bClosedCurve = CustomLib2D.IsClosedCurve(curr);
                    Entity ent = curves[i] as Entity;
                    if (ent.GetType().Name == "Line")
                    {
                        devDept.Eyeshot.Entities.Line seg = ent as devDept.Eyeshot.Entities.Line;
                        lpt3D.Add(seg.StartPoint);
                        lpt3D.Add(seg.EndPoint);
                    }
                    else if (ent.GetType().Name == "Arc" || ent.GetType().Name == "Circle")
                    {
                        // Arcs and circles are both handled through the Circle type.
                        Circle arc = ent as Circle;
                        // Eight equal parameter steps; together with the two ends they give nine
                        // sample points.
                        double dStepRadius = (arc.Domain.Length) / 8.0;
                        lpt3D.Add(arc.StartPoint);
                        lpt3D.Add(arc.PointAt(arc.Domain.t0 + 1 * dStepRadius));
                        lpt3D.Add(arc.PointAt(arc.Domain.t0 + 2 * dStepRadius));
                        lpt3D.Add(arc.PointAt(arc.Domain.t0 + 3 * dStepRadius));
                        lpt3D.Add(arc.PointAt(arc.Domain.t0 + 4 * dStepRadius));
                        lpt3D.Add(arc.PointAt(arc.Domain.t0 + 5 * dStepRadius));
                        lpt3D.Add(arc.PointAt(arc.Domain.t0 + 6 * dStepRadius));
                        lpt3D.Add(arc.PointAt(arc.Domain.t0 + 7 * dStepRadius));
                        lpt3D.Add(arc.EndPoint);
                    }
                    else // EllipticalArc,NurbsCurve
                    {
                        if (ent.Vertices == null)
                        {
                            ent.Regen(_dTolerance);
                        }
                        for (int j = 0; j < ent.Vertices.Count(); j++)
                        {
                            lpt3D.Add(ent.Vertices[j]);
                        }
                    }
                    for (int j = 0; j < lpt3D.Count(); j++)
                    {
                        CustomLib2D.GetAngle(lpt3D[j], line, axis, dRadAngle,bClosedCurve, out dAngle, out vRef, ref dir);
                        dRadAngle = dAngle;
                    }
                }
            }
            return dAngle;
        }
        /// <summary>
        /// True when the outer loops are similar under CustomLib2D.AreSimilar and the holes match
        /// one for one in stored order, so the same holes listed in another order compare as
        /// different. No alignment is applied, unlike AreSame.
        /// </summary>
        public bool AreSimilar(CustomEntity candidateEntity)
        {
            bool bRes = false;
            if(candidateEntity != null &&
               candidateEntity.ExtEdges != null &&
               _extEdges != null &&
               CustomLib2D.AreSimilar(_extEdges, candidateEntity.ExtEdges, _dTolerance) &&
               _intLCCEdges != null &&
               candidateEntity._intLCCEdges != null && 
               _intLCCEdges.Count == candidateEntity._intLCCEdges.Count)
            {
                bool bIssue = false;
                for(int i=0;i<_intLCCEdges.Count;i++)
                {
                    if(!CustomLib2D.AreSimilar(_intLCCEdges[i], candidateEntity._intLCCEdges[i], _dTolerance))
                    {
                        bIssue = true;
                        break;
                    }
                }
                if(!bIssue)
                {
                    bRes = true;
                }
            }
            return bRes;
        }
        /// <summary>
        /// Prefers the plane built from the surface normal and the longest contour curve. When no
        /// surface is given or that fails, the plane comes from the outer loop alone through
        /// CustomLib3D.GetOrientedPlaneSub.
        /// </summary>
        public Plane GetOrientedPlane(Surface surf = null)
        {
            Plane plane = null;
            if (surf != null)
            {
                plane = GetOrientedPlaneSub1(surf);
            }
            if (plane == null)
            {
                plane = CustomLib3D.GetOrientedPlaneSub(ExtEdges);
            }
            return plane;
        }
        /// <summary>
        /// Planar faces only, with _bIsPlanar already set. A single-curve loop gives a plane at its
        /// start with the surface normal at (0, 0). Otherwise the first axis follows the start
        /// tangent of a long curve: the longest Line when it beats the longest other curve or
        /// exceeds 10 units, else that other curve. A Line of 8 against an arc of 12 picks the arc;
        /// 11 against 20 picks the Line. Null when the tangent is parallel to the normal.
        /// </summary>
        public Plane GetOrientedPlaneSub1(Surface surf)
        {
            Plane plane = null;
            if (_bIsPlanar && _extEdges != null && _extEdges.CurveList.Count > 0)
            {
                if (_extEdges.CurveList.Count == 1)
                {
                    Vector3D vnzPrec = surf.Normal(0, 0);
                    plane = new Plane(this.ExtEdges.CurveList[0].StartPoint, vnzPrec);
                }
                if (plane == null)
                {
                    int nLargeLineIdx = 0;// largest line shall be a straight line
                    double dLineMaxLength = 0.0;
                    int nLargeArcIdx = 0;// largest line shall be a straight line
                    double dArcMaxLength = 0.0;
                    // Seek a straight line that is the longest
                    for (int i = 0; i < ExtEdges.CurveList.Count; i++)
                    {
                        double lengthGeom = ExtEdges.CurveList[i].Length();
                        // A Line that does not beat the current longest Line falls to the else
                        // branch and can become the other-curve record.
                        if (ExtEdges.CurveList[i].GetType().Name == "Line" && lengthGeom > dLineMaxLength)
                        {
                            dLineMaxLength = lengthGeom;
                            nLargeLineIdx = i;
                        }
                        else if (lengthGeom > dArcMaxLength)
                        {
                            dArcMaxLength = lengthGeom;
                            nLargeArcIdx = i;
                        }
                    }

                    int nLargeIdx;
                    if (dLineMaxLength > dArcMaxLength || dLineMaxLength > 10)
                    {
                        nLargeIdx = nLargeLineIdx;
                    }
                    else
                    {
                        nLargeIdx = nLargeArcIdx;
                    }
                    int nSize = ExtEdges.CurveList.Count;
                    Vector3D vnz1 = ExtEdges.CurveList[nLargeIdx].StartTangent;
                    Vector3D vnz2 = surf.Normal(0, 0);
                    // Second axis = surface normal × chosen tangent, so the frame keeps the face
                    // normal as its third direction.
                    Vector3D vny = Vector3D.Cross(vnz2, vnz1);
                    if (!vny.IsZero)
                    {
                        plane = new Plane(ExtEdges.CurveList[nLargeIdx].StartPoint, vnz1, vny);
                    }
                }
            }
            return plane;
        }
        /// <summary>
        /// Makes loop directions agree with the face normal. For planar faces, the outer loop is
        /// reversed when its loop-plane normal differs from PlanarPlane's, and each hole when its
        /// normal differs from the opposite one; the regen flag records this. For cylinders, the
        /// surface normal at the outer-loop start is compared with the direction from that point to
        /// the axis. The face is inverted when the normal points inwards, or outwards when
        /// bIsInteriorCylindricalSurface is set.
        /// </summary>
        public void CheckAndRepairContours(bool bIsInteriorCylindricalSurface = false)
        {
            if (_extEdges != null)
            {
                if (_bIsPlanar && _PlanarPlane != null)
                {
                    Plane extPlane = CustomLib3D.GetOrientedPlaneSub(_extEdges);
                    if (extPlane != null)
                    {
                        // Invert external contours
                        if (CustomLib3D.DistanceTo(_PlanarPlane.AxisZ, extPlane.AxisZ) > _dTolerance)
                        {
                            _extEdges.Reverse();
                            _bNeedRegen = true;
                        }
                        // Interior
                        if (_intLCCEdges.Count > 0)
                        {
                            for (int i = 0; i < _intLCCEdges.Count; i++)
                            {
                                extPlane = CustomLib3D.GetOrientedPlaneSub(_intLCCEdges[i]);
                                if (extPlane != null && CustomLib3D.DistanceTo(-1 * _PlanarPlane.AxisZ, extPlane.AxisZ) > _dTolerance)
                                {
                                    // Invert internal contours
                                    _intLCCEdges[i].Reverse();
                                    _bNeedRegen = true;
                                }
                            }
                        }
                    }
                }
                // For cylinder we have to check the normal of a point on exterEdges
                else if ( _bIsCylindrical && _ent != null)
                {
                    Segment3D segAxis = new Segment3D(_pCenter - _vAxis, _pCenter + _vAxis);
                    Point3D pStart = _extEdges.StartPoint;
                    Point2D pBase;
                    _ent.Project(pStart, out pBase);
                    bool bInvert = false;
                    Vector3D vAxPlace = new Vector3D(pStart, pStart.ProjectTo(segAxis));
                    vAxPlace.Normalize();
                    Vector3D vNormal = _ent.Normal(pBase);
                    // Special case when the axis is on the cylinder tip : can't determine
                    // use custom control normal
                    if(bIsInteriorCylindricalSurface)
                    {
                        // Interior surfaces keep normals towards the axis, so inversion happens
                        // when the normal is nearer the outward direction. The default case below
                        // inverts when it is nearer the inward one.
                        bInvert = CustomLib3D.DistanceTo(vAxPlace, vNormal) > CustomLib3D.DistanceTo(vAxPlace, -1 * vNormal);
                    }
                    else
                    {
                        bInvert = CustomLib3D.DistanceTo(vAxPlace, vNormal) < CustomLib3D.DistanceTo(vAxPlace, -1 * vNormal);
                    }
                    if (bInvert)
                    {
                        InvertNormals();
                    }

                }
            }
        }
        /// <summary>
        /// Transformation that moves the candidate onto this face, as used by AreSame. For two
        /// planar faces, the candidate's outer loop is searched for a start index from which both
        /// loops match in step: same type and length within tolerance, and arcs also the same
        /// angle. Frames built from each first matched curve's tangent and normal at the box
        /// centers are then aligned; without a match the planes are aligned directly. Two cylinders
        /// of equal radius align their axis planes; other pairs give null.
        /// </summary>
        public Transformation GetTransformation(CustomEntity candidateEntity)
        {
            Transformation trans = null;
            if(IsPlanar && candidateEntity.IsPlanar)
            {
                double dTol = _dTolerance;
                // Find the first similar curve in the current internal edge
                ICurve curRef, curCandidate;
                bool bDoICarryOn = true;
                int indRef = -1;
                int indCandidateCurrent = 0;
                while (bDoICarryOn)
                {
                    bDoICarryOn = false;
                    // Loop trough
                    int indN = indCandidateCurrent;
                    for (int i = 0; i < ExtEdges.CurveList.Count; i++)
                    {
                        curCandidate = candidateEntity.ExtEdges.CurveList[indN];
                        curRef = ExtEdges.CurveList[i];
                        // Similar contours
                        if (curCandidate.GetType().Name == curRef.GetType().Name && Math.Abs(curCandidate.Length() - curRef.Length()) < dTol)
                        {
                            if (curRef.GetType().Name == "Arc")
                            {
                                Arc arcRef = curRef as Arc;
                                Arc arcCandidate = curCandidate as Arc;
                                if (Math.Abs(arcRef.AngleInRadians - arcCandidate.AngleInRadians) > dTol)
                                {
                                    bDoICarryOn = true;
                                }
                            }
                        }
                        else
                        {
                            bDoICarryOn = true;
                        }
                        if (bDoICarryOn == true)
                            break;
                        // The candidate index wraps to 0, so the walk can start anywhere in its
                        // closed loop.
                        indN = (indN < candidateEntity.ExtEdges.CurveList.Count - 1) ? indN + 1 : 0;
                    }
                    if (!bDoICarryOn)
                    {
                        indRef = indCandidateCurrent;
                    }
                    else
                    {
                        indCandidateCurrent++;
                        if (indCandidateCurrent == candidateEntity.ExtEdges.CurveList.Count)
                        {
                            bDoICarryOn = false;
                        }
                    }
                }
                if(indRef > -1)
                {
                    // take 1st segment as reference
                    Vector3D vZRef1 = ExtEdges.CurveList[0].StartTangent;
                    Vector3D vYRef1 = Vector3D.Cross(PlanarPlane.AxisZ, vZRef1);
                    Vector3D vZRef2 = candidateEntity.ExtEdges.CurveList[indRef].StartTangent;
                    Vector3D vYRef2 = Vector3D.Cross(candidateEntity.PlanarPlane.AxisZ, vZRef2);
                    // BBoxCenter is ok but is not the real center, but it doesn't matter for planar plane
                    Point3D bboxOrig1 = new Segment3D(this.BoundingBox._pA, this.BoundingBox._pB).MidPoint;
                    Point3D bboxOrig2 = new Segment3D(candidateEntity.BoundingBox._pA, candidateEntity.BoundingBox._pB).MidPoint;
                    Plane pOri1 = new Plane(bboxOrig1, vZRef1, vYRef1);
                    Plane pOri2 = new Plane(bboxOrig2, vZRef2, vYRef2);
                    trans = new Align3D(pOri2, pOri1);
                }
                else
                {
                    Plane pOri1 = this.PlanarPlane;
                    Plane pOri2 = candidateEntity.PlanarPlane;
                    trans = new Align3D(pOri2, pOri1);
                }
            }
            else if(IsCylindrical && candidateEntity.IsCylindrical && Math.Abs(Radius - candidateEntity.Radius) < _dTolerance)
            {
                Plane bboxOrig1 = new Plane(Center, Axis);
                Plane bboxOrig2 = new Plane(candidateEntity.Center, candidateEntity.Axis);
                trans = new Align3D(bboxOrig2, bboxOrig1);
            }
            return trans;
        }
        /// <summary>
        /// Compares this face with a candidate after moving a copy of it by align, or by
        /// GetTransformation when none is given; the candidate itself is never moved. True only
        /// when hole counts match, the outer loops pass CustomLib2D.AreSame, and the areas differ
        /// by less than the user tolerance. Every hole here must also match a distinct hole of the
        /// copy, claimed greedily first match first. Null or empty inputs and a null transformation
        /// give false.
        /// </summary>
        public bool AreSame(CustomEntity candidateEntity, Transformation align = null, bool bAnalyse = false)
        {
            bool bIsSame = false;
            if (candidateEntity != null &&
                candidateEntity.ExtEdges != null &&
                _extEdges != null &&
                _intLCCEdges != null &&
                candidateEntity._intLCCEdges != null &&
                _intLCCEdges.Count == candidateEntity._intLCCEdges.Count)
            {
                // Set transformation
                if (align == null)
                {
                    align = GetTransformation(candidateEntity);
                }
                if (align != null)
                {
                    CustomEntity candidateCopy = new CustomEntity(candidateEntity);
                    candidateCopy.TransformBy(align);
                    bool bCurveRevert;
                    if (CustomLib2D.AreSame(_extEdges, candidateCopy.ExtEdges, out bCurveRevert,bAnalyse) && Math.Abs(Area - candidateCopy.Area) < UnfoldSettings.UserMode._dTolerance)
                    {
                        double dDiffArea = Math.Abs(Area - candidateCopy.Area);
                        bool bLoopFound = true;
                        // All internal edges shall be found (no issue with AreSame orientation, as it is performed on every contours)
                        // Manage multiple loops on the sum candidate
                        List<int> lMatchedIndex = new List<int>();
                        foreach (CompositeCurve ccIn in IntLCCEdges)
                        {
                            bool bMatch = false;
                            for (int i = 0; i < candidateCopy.IntLCCEdges.Count; i++)
                            {
                                if (!lMatchedIndex.Contains(i))
                                {
                                    CompositeCurve ccIntCurveCanCopy = candidateCopy.IntLCCEdges[i];
                                    if (CustomLib2D.AreSame(ccIn, ccIntCurveCanCopy, out bCurveRevert))
                                    {
                                        lMatchedIndex.Add(i);
                                        bMatch = true;
                                        break;
                                    }
                                }
                            }
                            if (!bMatch)
                            {
                                bLoopFound = false;
                                break;
                            }
                        }
                        bIsSame = bLoopFound;
                    }
                    else if (Math.Abs(Area - candidateCopy.Area) < 1.0)
                    {
                        CustomLib2D.AreSame(_extEdges, candidateCopy.ExtEdges, out bCurveRevert, bAnalyse);
                    }
                }
            }
            return bIsSame;
        }
        /// <summary>
        /// Decides whether this planar face covers ent2, judged from its own center. Box centers
        /// are compared after projecting ent2's onto this plane. Coinciding centers return whether
        /// this area is at least ent2's minus the tolerance, also reported in bSameEntity.
        /// Otherwise both outer loops are cut by the line from this center towards ent2's, and this
        /// face covers when its farthest crossing reaches as far as ent2's. Failing that,
        /// bCheckIntersections returns true on any outer-loop crossing.
        /// </summary>
        public bool Covers(CustomEntity ent2, out bool bSameEntity, bool bCheckIntersections = false, bool bAnalyse = false)
        {
            bSameEntity = false;
            if (ent2 != null && IsPlanar && ent2.IsPlanar && BoundingBox != null && ent2.BoundingBox != null)
            {
                // Compute center of this entity and of ent2
                Point3D pEnt1 = new Segment3D(BoundingBox._pA, BoundingBox._pB).MidPoint;
                Point3D pEnt2 = new Segment3D(ent2.BoundingBox._pA, ent2.BoundingBox._pB).MidPoint;
                // Projected so that an offset along this face's normal does not count as a
                // different center.
                pEnt2 = this.PlanarPlane.PointAt(this.PlanarPlane.Project(pEnt2));
                Vector3D v = new Vector3D(pEnt1, pEnt2);
                if (v.Length < _dTolerance)
                {
                    // Same center, so the entity is considered bigger iff the area is strickly bigger than the second area
                    bSameEntity = Area - ent2.Area + _dTolerance >= 0;
                    return bSameEntity;
                }
                v.Normalize();
                // Sort each intersection point by position
                List<Point3D> pIntEnt1 = IntersectWith(pEnt1, v, false);
                List<Point3D> pIntEnt2 = ent2.IntersectWith(pEnt1, v, false);
                // Determine how long is the interesection
                double dMaxPos = -1;
                // Only crossings ahead along v, or at the center itself, count, and the farthest
                // gives the reach. Reaches of 50 and 40 mean this face covers; -1 means no
                // crossing on that side.
                foreach (Point3D ptCur in pIntEnt1)
                {
                    Vector3D vP = new Vector3D(pEnt1, ptCur);
                    double dLength = vP.Length;
                    vP.Normalize();
                    if (dLength < _dTolerance || CustomLib3D.DistanceTo(v, vP) < _dTolerance)
                    {
                        if (dLength > dMaxPos)
                        {
                            dMaxPos = dLength;
                        }
                    }
                }
                double dMaxPos2 = -1;
                foreach (Point3D ptCur in pIntEnt2)
                {
                    Vector3D vP = new Vector3D(pEnt1, ptCur);
                    double dLength = vP.Length;
                    vP.Normalize();
                    if (dLength < _dTolerance || CustomLib3D.DistanceTo(v, vP) < _dTolerance)
                    {
                        if (dLength > dMaxPos2)
                        {
                            dMaxPos2 = dLength;
                        }
                    }
                }
                // Both faces need a crossing, and the tolerance lets equal reaches count as
                // covering.
                if (dMaxPos > -1 && dMaxPos2 > -1 && dMaxPos + _dTolerance >= dMaxPos2)
                {
                    return true; // One seg is bigger that the other, so we have an entity covering
                }
                if (bCheckIntersections)
                {
                    foreach (ICurve curve1 in _extEdges.CurveList)
                    {
                        foreach (ICurve curve2 in ent2._extEdges.CurveList)
                        {
                            Point3D[] lptIntersection = CustomLib2D.Intersection(curve1, curve2, 0.0001);
                            if (lptIntersection != null && lptIntersection.Count() > 0)
                            {
                                return true; // If two arc are similar but at different angle will
                                // generate a point intersection
                            }
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Straight generatrix trimmed to the face: every stored vertex is projected onto the
        /// segment through the generatrix ends, and the two extreme projections become the new
        /// Line. The vertex field is read directly, so a pending regen is not applied. Null without
        /// generatrix or vertices.
        /// </summary>
        public Line ComputeRealGeneratrix()
        {
            Line geratrixRes = null;
            if(_generatrix != null && _lpVertices != null)
            {
                Segment3D segGen = new Segment3D(_generatrix.StartPoint, _generatrix.EndPoint);
                List<Point3D> lpPt = new List<Point3D>();
                foreach(Point3D p in _lpVertices)
                {
                    lpPt.Add(p.ProjectTo(segGen));
                }
                Segment3D segNeW = CustomLib2D.MaximizeSeg(lpPt);
                geratrixRes = new Line(segNeW.P0, segNeW.P1);
            }
            return geratrixRes;
        }
        /// <summary>
        /// Smallest radius of a cone's arcs and circles, in any loop, whose plane normal
        /// AreSimilarOrOp accepts against the axis within the 3D-modeling tolerance. Rims of radius
        /// 20 and 8 give 8. Non-conical faces give 0, and a cone with no such curve gives the
        /// starting value 100000.
        /// </summary>
        public double GetConicalTopRadius()
        {
            double dRes = 0;
            if (this.IsConical)
            {
                dRes = 100000;
                List<ICurve> lcICurves = new List<ICurve>();
                lcICurves.AddRange(ExtEdges.CurveList);
                foreach(var ccInt in IntLCCEdges)
                {
                    lcICurves.AddRange(ccInt.CurveList);
                }
                foreach (var curve in lcICurves)
                {
                    if (curve.GetType().Name == "Arc")
                    {
                        Arc arc = curve as Arc;
                        if (arc.Radius < dRes && CustomLib3D.AreSimilarOrOp(arc.Plane.AxisZ, _vAxis, UnfoldSettings.UserMode._dTolerance3DModeling))
                        {
                            dRes = arc.Radius;
                        }
                    }
                    else if (curve.GetType().Name == "Circle")
                    {
                        Circle circle = curve as Circle;
                        if (circle.Radius < dRes && CustomLib3D.AreSimilarOrOp(circle.Plane.AxisZ,_vAxis, UnfoldSettings.UserMode._dTolerance3DModeling))
                        {
                            dRes = circle.Radius;
                        }
                    }
                }
            }
            return dRes;
        }
        #endregion
    }
}
