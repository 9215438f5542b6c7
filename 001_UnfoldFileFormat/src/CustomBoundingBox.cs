/*
 * Builds and compares boxes aligned to three given axes. Each box is stored as two opposite
 * corners, _pA and _pB, plus the axes _vX, _vY and _vZ. Constructors that get usable input either
 * call Init with known corners or collect points and pass them to ComputeFromVertices.
 * ComputeFromVertices finds a far-apart corner pair and then calls Init. Init fills the edges,
 * extents, min, max and display text, so these stay null or zero when no corners are found. Static
 * helpers hand sheet-thickness and main-surface detection over to GeometryUtils.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace UnfoldFileFormat
{
    public class CustomBoundingBox
    {
        #region Variables Declaration
        /// <summary>
        /// Opposite corners of the box; the extents are the offsets between them measured along the
        /// axes. Both stay null when a constructor gets no usable points, and Init, GetVertices and
        /// TransformBy test for that.
        /// </summary>
        public Point3D _pA, _pB;
        /// <summary>
        /// Box axes, world X, Y and Z by default; Init stores clones of the vectors it receives.
        /// </summary>
        public Vector3D _vX, _vY, _vZ;
        /// <summary>
        /// Twelve edges built by Init: the four sides of the face through _pA, the four sides of
        /// the opposite face through _pB, and four connectors between the two faces.
        /// </summary>
        public List<Segment3D> _lEdges;
        /// <summary>
        /// The three extents, each rounded to two decimals and passed through
        /// StringProcess.GetString, joined with ", " and followed by the name of
        /// ViewportManager.Units.
        /// </summary>
        public string _sText;
        /// <summary>
        /// Smallest and largest of the three extents; AreSimilar and AreSame compare only these.
        /// </summary>
        public double _dBoxMin, _dBoxMax;
        /// <summary>
        /// Extents along each axis; they stay zero until Init runs, so Volume returns 0 for a box
        /// without corners.
        /// </summary>
        public double _dBoxSizeX, _dBoxSizeY, _dBoxSizeZ;

        static int iNbCustomBoundingBox = 0;
        #endregion

        #region public Methods

        #region Para zero
        /// <summary>
        /// Returns _vX.Clone() rescaled to the X extent, giving the full box edge along X. The Y
        /// and Z variants below work the same way with their own axis and extent.
        /// </summary>
        public Vector3D GetVXWithLength()
        {
            Vector3D vX = _vX.Clone() as Vector3D;
            vX.Length = _dBoxSizeX;
            return vX;
        }
        public Vector3D GetVYWithLength()
        {
            Vector3D vY = _vY.Clone() as Vector3D;
            vY.Length = _dBoxSizeY;
            return vY;
        }
        public Vector3D GetVZWithLength()
        {
            Vector3D vZ = _vZ.Clone() as Vector3D;
            vZ.Length = _dBoxSizeZ;
            return vZ;
        }
        #endregion

        #region Para una
        /// <summary>
        /// Uses the given corners directly, without checking them against the axes; missing axes
        /// default to world axes in Init. If either corner is null, nothing is set.
        /// </summary>
        public CustomBoundingBox(Point3D pA, Point3D pB, Vector3D vX = null, Vector3D vY=null, Vector3D vZ=null)
        {
            if (pA != null && pB != null)
            {
                _pA = pA.Clone() as Point3D;
                _pB = pB.Clone() as Point3D;
                Init(vX, vY, vZ);
            }
        }
        #endregion

        #region Para dos
        /// <summary>
        /// Copy constructor, also used by Clone. The corners are cloned and the axes go through
        /// Init again, which builds a new edge list, extents and text for the copy.
        /// </summary>
        public CustomBoundingBox(CustomBoundingBox refBB)
        {
            if(refBB != null && refBB._pA != null && refBB._pB != null)
            {
                _pA = refBB._pA.Clone() as Point3D;
                _pB = refBB._pB.Clone() as Point3D;
                Init(refBB._vX, refBB._vY ,refBB._vZ);
            }
        }
        #endregion

        #region Para tres
        /// <summary>
        /// Picks the box axes from the surface type. A planar entity uses its plane's axes. A
        /// partial cylinder, or a cone with an axis and a generatrix, uses a plane through the
        /// generatrix start normal to the axis. Anything else falls back to world axes. A full
        /// cylinder is handled on its own, from its radius and generatrix.
        /// </summary>
        public CustomBoundingBox(CustomEntity cEnt)
        {
            if (cEnt != null)
            {
                double dTol = CustomLib3D._dTolerance;
                Plane refP = null;
                if(cEnt.PlanarPlane != null)
                {
                    refP = cEnt.PlanarPlane;
                }
                else if(cEnt.IsCylindrical && cEnt.Axis != null && cEnt.Generatrix != null)
                {
                    // A cylinder counts as complete when its angle is within 0.1 rad of 2π. Its
                    // corners are then derived from the radius and the real generatrix rather than
                    // from Vertices.
                    if (Math.Abs(cEnt.AngleRad - 2 * Math.PI) < 0.1)
                    {
                        // Segment along the axis line, used only to project the generatrix start
                        // onto that line.
                        Segment3D axis = new Segment3D(cEnt.Center, cEnt.Center + cEnt.Axis);
                        Vector3D refVX = cEnt.Axis;
                        refVX.Normalize();
                        // Radial direction from the axis to the generatrix start; together with
                        // the axis and their cross product it forms the box frame.
                        Vector3D refVY = new Vector3D(cEnt.Generatrix.StartPoint.ProjectTo(axis), cEnt.Generatrix.StartPoint);
                        refVY.Normalize();
                        Vector3D refVZ = Vector3D.Cross(refVX, refVY);
                        Line refGen = cEnt.ComputeRealGeneratrix();
                        // If the real generatrix runs parallel to the axis, the corners differ by
                        // 2·Radius along refVY, by 2·Radius along refVZ, and by the generatrix
                        // span along the axis. Example: Radius 5 and a generatrix of length 20
                        // give extents 10, 10 and 20.
                        _pA = refGen.StartPoint + refVZ * cEnt.Radius;
                        _pB = refGen.EndPoint + (-2) * cEnt.Radius * refVY - (refVZ * cEnt.Radius);
                        // The axes are passed as (radial, cross, axis), so the box Z lies along
                        // the cylinder axis; the return skips the vertex-based fitting below.
                        Init(refVY, refVZ, refVX);
                        return;
                    }
                    else
                    {
                        // The Plane built from a point and the axis as its normal supplies the
                        // in-plane X and Y, with Z along the axis.
                        refP = new Plane(cEnt.Generatrix.StartPoint, cEnt.Axis);
                    }
                }
                else if (cEnt.IsConical && cEnt.Axis != null && cEnt.Generatrix != null)
                {
                    refP = new Plane(cEnt.Generatrix.StartPoint, cEnt.Axis);
                }
                if (refP != null)
                {
                    ComputeFromVertices(cEnt.Vertices, refP.AxisX, refP.AxisY, refP.AxisZ);
                }
                else
                {
                    ComputeFromVertices(cEnt.Vertices);
                }
            }
        }

        /// <summary>
        /// Builds one box around several entities in the frame of the main surface at iMainSurface,
        /// merging the corners of each member's BoundingBox. An index past the end of the list
        /// throws. A null list, a negative index, or a main surface that is neither planar,
        /// cylindrical nor conical leaves the box without corners.
        /// </summary>
        public CustomBoundingBox(List<CustomEntity> lEntities, int iMainSurface, bool bAnalysis = false)
        {
            double localTolerance = CustomLib3D._dTolerance;
            if (lEntities != null && iMainSurface >= 0)
            {
                CustomEntity refMS = lEntities[iMainSurface];
                List<Point3D> lVertices = new List<Point3D>();
                Vector3D vX = null, vY = null, vZ = null;
                if (refMS != null)
                {
                    // Planar main surface: every entity that has a box contributes, whatever its
                    // orientation.
                    if (refMS.PlanarPlane != null)
                    {
                        vX = refMS.PlanarPlane.AxisX;
                        vY = refMS.PlanarPlane.AxisY;
                        vZ = refMS.PlanarPlane.AxisZ;
                        foreach (CustomEntity cEnt in lEntities)
                        {
                            if (cEnt.BoundingBox != null)
                            {
                                lVertices.AddRange(cEnt.BoundingBox.GetVertices());
                            }
                        }
                    }
                    else if (refMS.IsCylindrical || refMS.IsConical)
                    {
                        if (refMS.Axis != null && refMS.Generatrix != null)
                        {
                            // Complete within CustomLib3D._dTolerance and already boxed: that
                            // box's axes are reused. Otherwise the axes come from a plane through
                            // the generatrix start normal to the axis.
                            if (Math.Abs(refMS.AngleRad - 2 * Math.PI) < localTolerance && refMS.BoundingBox != null)
                            {
                                vX = refMS.BoundingBox._vX;
                                vY = refMS.BoundingBox._vY;
                                vZ = refMS.BoundingBox._vZ;
                            }
                            else
                            {
                                Plane refP = new Plane(refMS.Generatrix.StartPoint, refMS.Axis);
                                vX = refP.AxisX;
                                vY = refP.AxisY;
                                vZ = refP.AxisZ;
                            }
                            foreach (CustomEntity cEnt in lEntities)
                            {
                                if (cEnt.BoundingBox != null)
                                {
                                    // Only two kinds of entity contribute: planar entities for
                                    // which AreSimilarOrOp with the main axis is false, and
                                    // cylinders or cones for which SameAxis holds. All other
                                    // entities are left out.
                                    if (cEnt.IsPlanar && !CustomLib3D.AreSimilarOrOp(cEnt.PlanarPlane.AxisZ, refMS.Axis))
                                    {
                                        lVertices.AddRange(cEnt.BoundingBox.GetVertices());
                                    }
                                    else if ((cEnt.IsCylindrical || cEnt.IsConical) && cEnt.SameAxis(refMS))
                                    {
                                        lVertices.AddRange(cEnt.BoundingBox.GetVertices());
                                    }
                                }
                            }
                        }
                    }
                }
                // With no collected vertices, DetectAB finds no pair and the box stays empty.
                ComputeFromVertices(lVertices, vX, vY, vZ);
            }
        }

        /// <summary>
        /// Box around drawing entities. With bProcessWithNonGeometryEntities, every entity
        /// contributes its Vertices, regenerated at the user tolerance when missing. Otherwise only
        /// curves recognised by exact runtime type name are used and everything else is ignored,
        /// including subclasses whose type name differs.
        /// </summary>
        public CustomBoundingBox(List<Entity> lEntities, bool bProcessWithNonGeometryEntities = false, linearUnitsType units = linearUnitsType.Millimeters, Vector3D vX = null, Vector3D vY = null, Vector3D vZ = null)
        {
            List<Point3D> lPoints = new List<Point3D>();
            double tol = UnfoldSettings.UserMode._dTolerance;
            if (bProcessWithNonGeometryEntities)
            {
                foreach (Entity ent in lEntities)
                {
                    if(ent.Vertices == null)
                    {
                        ent.Regen(tol);
                    }
                    lPoints.AddRange(ent.Vertices);
                }
            }
            else
            {
                List<ICurve> lCurves = new List<ICurve>();
                foreach (Entity ent in lEntities)
                {
                    if (ent.GetType().Name == "Line" || ent.GetType().Name == "Curve" || ent.GetType().Name == "Ellipse" || ent.GetType().Name == "EllipticalArc" || ent.GetType().Name == "LinearPath")
                    {
                        lCurves.Add(ent as ICurve);
                    }
                    else if (ent.GetType().Name == "Arc")
                    {
                        Arc par = ent as Arc;
                        // An arc whose ends meet within tolerance is closed. Like a circle, it is
                        // replaced by two halves, each defined by three distinct points. Example:
                        // domain [0, 2π] gives one arc through t = 0, π/2 and π, and one through
                        // π, 3π/2 and back to the start.
                        if (par.StartPoint.DistanceTo(par.EndPoint) < tol)
                        {
                            Arc arc = new Arc(par.StartPoint, par.PointAt(par.Domain.t0 + par.Domain.Length / 4.0), par.PointAt(par.Domain.Mid), false);
                            lCurves.Add(arc);
                            arc = new Arc(par.PointAt(par.Domain.Mid), par.PointAt(par.Domain.t1 - par.Domain.Length / 4.0), par.StartPoint, false);
                            lCurves.Add(arc);

                        }
                        else
                        {
                            lCurves.Add(ent as ICurve);
                        }
                        
                    }
                    else if (ent.GetType().Name == "Circle")
                    {
                        Circle par = ent as Circle;
                        // Circles are always split the same way as closed arcs.
                        Arc arc = new Arc(par.StartPoint, par.PointAt(par.Domain.t0 + par.Domain.Length / 4.0), par.PointAt(par.Domain.Mid), false);
                        lCurves.Add(arc);
                        arc = new Arc(par.PointAt(par.Domain.Mid), par.PointAt(par.Domain.t1 - par.Domain.Length / 4.0), par.StartPoint, false);
                        lCurves.Add(arc);
                    }
                    else if (ent.GetType().Name == "CompositeCurve")
                    {
                        CompositeCurve cc = ent as CompositeCurve;
                        // Only the composite's member curves are added, not the composite itself.
                        lCurves.AddRange(cc.CurveList);
                    }
                }
                // The points for fitting come from CustomLib3D.GetVertices on the collected curves
                // at the user tolerance.
                lPoints = CustomLib3D.GetVertices(lCurves, tol);
            }
            ComputeFromVertices(lPoints, vX, vY, vZ);
        }

        /// <summary>
        /// Same fitting as above, for curves supplied directly, with no type filtering or arc
        /// splitting.
        /// </summary>
        public CustomBoundingBox(List<ICurve> lCurves, Vector3D vX = null, Vector3D vY = null, Vector3D vZ = null)
        {
            List<Point3D> lPoints = new List<Point3D>();
            double tol = UnfoldSettings.UserMode._dTolerance;
            lPoints = CustomLib3D.GetVertices(lCurves, tol);
            ComputeFromVertices(lPoints, vX, vY, vZ);
        }

        /// <summary>
        /// Merges only the two stored corners, _pA and _pB, of each entity's box and fits them with
        /// world axes; entities without a box are skipped.
        /// </summary>
        public CustomBoundingBox(List<CustomEntity> lEntities, bool bProcessWithNonGeometryEntities = false, linearUnitsType units = linearUnitsType.Millimeters, bool bUseXYAxis = false)
        {
            List<Point3D> lPoints = new List<Point3D>();
            double tol = UnfoldSettings.UserMode._dTolerance;
            foreach (CustomEntity cEnt in lEntities)
            {
                if (cEnt.BoundingBox != null)
                {
                    lPoints.Add(cEnt.BoundingBox._pA);
                    lPoints.Add(cEnt.BoundingBox._pB);
                }
            }
            ComputeFromVertices(lPoints);
        }

        /// <summary>
        /// Fits the box to a point set. DetectAB first takes the farthest-apart pair as the
        /// diagonal. Each point is then projected onto the six planes through the current corners,
        /// normal to the axes. When a projection lies off the point and is farther from one corner
        /// than the current diagonal length, it replaces the other corner and the planes are
        /// rebuilt. Each point is visited once, in list order.
        /// </summary>
        public void ComputeFromVertices(List<Point3D> lpVertices, Vector3D vX = null, Vector3D vY = null, Vector3D vZ = null)
        {
            Point3D pA, pB;
            CustomBoundingBox.DetectAB(lpVertices, out pA, out pB);
            if (pA != null && pB != null)
            {
                List<Plane> lPlanes = new List<Plane>();
                Point3D pTest;
                double dTol = CustomLib3D._dTolerance;
                // Missing axes default to world axes, both for the fitting and for Init.
                if(vX == null)
                {
                    vX = Vector3D.AxisX;
                }
                if (vY == null)
                {
                    vY = Vector3D.AxisY;
                }
                if (vZ == null)
                {
                    vZ = Vector3D.AxisZ;
                }
                lPlanes.Add(new Plane(pA, vX));
                lPlanes.Add(new Plane(pA, vY));
                lPlanes.Add(new Plane(pA, vZ));
                lPlanes.Add(new Plane(pB, vX));
                lPlanes.Add(new Plane(pB, vY));
                lPlanes.Add(new Plane(pB, vZ));
                // Current diagonal length; it only grows, because a corner is replaced only by a
                // point farther from the remaining corner.
                double dMaxDistance = pA.DistanceTo(pB);
                double dA,dB;
                bool bTest = false;
                foreach (Point3D p in lpVertices)
                {
                    foreach(Plane pl in lPlanes)
                    {
                        pTest = pl.PointAt(pl.Project(p));
                        // A point already lying on a plane gives nothing to test for that plane.
                        if (pTest.DistanceTo(p) > dTol)
                        {
                            dA = pA.DistanceTo(pTest);
                            dB = pB.DistanceTo(pTest);
                            // Example: corners (0,0,0) and (10,0,0), point (5,8,0). Its projection
                            // on the plane x = 0 through pA is (0,8,0). That projection is 8 from
                            // pA but about 12.8 from pB, which exceeds 10, so pA becomes (0,8,0)
                            // and the diagonal length becomes 12.8.
                            if (dA > dMaxDistance)
                            {
                                pB = pTest;
                                dMaxDistance = dA;
                                bTest = true;
                                // Stops at the first improvement, because the planes must be
                                // rebuilt around the new corner before more tests are made.
                                break;
                            }
                            else if(dB > dMaxDistance)
                            {
                                pA = pTest;
                                dMaxDistance = dB;
                                bTest = true;
                                break;
                            }
                        }
                    }
                    if (bTest)
                    {
                        lPlanes.Clear();
                        lPlanes.Add(new Plane(pA, vX));
                        lPlanes.Add(new Plane(pA, vY));
                        lPlanes.Add(new Plane(pA, vZ));
                        lPlanes.Add(new Plane(pB, vX));
                        lPlanes.Add(new Plane(pB, vY));
                        lPlanes.Add(new Plane(pB, vZ));
                        bTest = false;
                    }
                }
            }
            // If no pair was found (null list, fewer than two points, or only coincident points),
            // every field is left untouched.
            if (pA != null && pB != null)
            {
                _pA = pA.Clone() as Point3D;
                _pB = pB.Clone() as Point3D;
                Init(vX, vY, vZ);
            }
        }

        /// <summary>
        /// Product of the three extents; zero for a flat box or for one that was never initialised.
        /// </summary>
        public double Volume()
        {
            return _dBoxSizeX * _dBoxSizeY * _dBoxSizeZ;
        }
        /// <summary>
        /// Checks every pair, n·(n−1)/2 distances, and keeps clones of the farthest-apart pair; on
        /// ties the first pair found is kept. Both outputs stay null for a null list, fewer than
        /// two points, or only coincident points.
        /// </summary>
        public static void DetectAB(List<Point3D> lpVertices,out Point3D pA,out Point3D pB)
        {
            pA = null;
            pB = null;
            if (lpVertices != null)
            {
                double dMaxDistance = 0.0;
                double dTest;
                Point3D p;
                Point3D p2;
                for (int k = 0; k < lpVertices.Count; k++)
                {
                    p = lpVertices[k];
                    for (int i = k + 1; i < lpVertices.Count; i++)
                    {
                        p2 = lpVertices[i];
                        dTest = p.DistanceTo(p2);
                        if (dTest > dMaxDistance)
                        {
                            dMaxDistance = dTest;
                            pA = p.Clone() as Point3D;
                            pB = p2.Clone() as Point3D;
                        }
                    }
                }
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Recomputes everything derived from the corners and axes. Each derived point is a box
        /// corner, reached by projecting _pA or _pB onto a face plane, so each extent is the offset
        /// of _pB from _pA along one axis. Example: _pA (0,0,0) and _pB (10,4,2) with world axes
        /// give pAQ (10,0,0), pAC (0,4,0) and pAS (0,0,2), hence extents 10, 4 and 2.
        /// </summary>
        void Init(Vector3D vX = null, Vector3D vY = null, Vector3D vZ = null)
        {
            if (_pA != null && _pB != null)
            {
                if (vX == null)
                {
                    _vX = Vector3D.AxisX;
                }
                else
                {
                    _vX = vX.Clone() as Vector3D;
                }
                if (vY == null)
                {
                    _vY = Vector3D.AxisY;
                }
                else
                {
                    _vY = vY.Clone() as Vector3D;
                }
                if (vZ == null)
                {
                    _vZ = Vector3D.AxisZ;
                }
                else
                {
                    _vZ = vZ.Clone() as Vector3D;
                }
                Plane pAX = new Plane(_pA, _vX);
                Plane pAY = new Plane(_pA, _vY);
                Plane pAZ = new Plane(_pA, _vZ);
                Plane pBX = new Plane(_pB, _vX);
                Plane pBY = new Plane(_pB, _vY);
                Plane pBZ = new Plane(_pB, _vZ);
                Point3D pAQ = pBX.PointAt(pBX.Project(_pA));
                Point3D pAC = pBY.PointAt(pBY.Project(_pA));
                Point3D pAS = pBZ.PointAt(pBZ.Project(_pA));

                // The same projections the other way round: in the example, pBQ (0,4,2), pBC
                // (10,0,2) and pBS (10,4,0).
                Point3D pBQ = pAX.PointAt(pAX.Project(_pB));
                Point3D pBC = pAY.PointAt(pAY.Project(_pB));
                Point3D pBS = pAZ.PointAt(pAZ.Project(_pB));

                // In the example, face A is the side y = 0 and face B is the side y = 4; the
                // connectors join the two along Y.
                _lEdges = new List<Segment3D>()
                {
                    //Face A
                    new Segment3D(_pA,pAS),
                    new Segment3D(pAS,pBC),
                    new Segment3D(pBC,pAQ),
                    new Segment3D(pAQ,_pA),
                    //Face B
                    new Segment3D(_pB,pBQ),
                    new Segment3D(pBQ,pAC),
                    new Segment3D(pAC,pBS),
                    new Segment3D(pBS,_pB),
                    //Connectors
                    new Segment3D(_pA,pAC),new Segment3D(pBQ,pAS),new Segment3D(pBS,pAQ),new Segment3D(pBC,_pB)
                };


                _dBoxSizeX = _pA.DistanceTo(pAQ);
                _dBoxSizeY = _pA.DistanceTo(pAC);
                _dBoxSizeZ = _pA.DistanceTo(pAS);
                // Smallest and largest of the three extents; 2 and 10 in the example.
                _dBoxMin = _dBoxSizeX < _dBoxSizeY ? (_dBoxSizeX < _dBoxSizeZ ? _dBoxSizeX : (_dBoxSizeZ < _dBoxSizeY ? _dBoxSizeZ : _dBoxSizeY)) : (_dBoxSizeY < _dBoxSizeZ ? _dBoxSizeY : _dBoxSizeZ);
                _dBoxMax = _dBoxSizeX > _dBoxSizeY ? (_dBoxSizeX > _dBoxSizeZ ? _dBoxSizeX : (_dBoxSizeZ > _dBoxSizeY ? _dBoxSizeZ : _dBoxSizeY)) : (_dBoxSizeY > _dBoxSizeZ ? _dBoxSizeY : _dBoxSizeZ);
                _sText = UnfoldSettings.StringProcess.GetString(Math.Round(_dBoxSizeX,2)) + ", " + UnfoldSettings.StringProcess.GetString(Math.Round(_dBoxSizeY,2))  + ", " + UnfoldSettings.StringProcess.GetString(Math.Round(_dBoxSizeZ,2)) + " " + ViewportManager.Units.ToString();
            }
        }

        /// <summary>
        /// Returns the box corners, by default in the stored axes; other axes rebuild the corners
        /// around the same diagonal. The first four corners are enough for a flat box, and the
        /// other four are added only when the stored Z extent exceeds tolerance. Example:
        /// (0,0,0)–(10,4,2) gives (0,0,0), (0,4,2), (10,4,2), (10,0,2), then (10,0,0), (0,4,0),
        /// (0,0,2), (10,4,0).
        /// </summary>
        public List<Point3D> GetVertices(Vector3D vX = null, Vector3D vY = null, Vector3D vZ = null)
        {
            List<Point3D> lpPoints = new List<Point3D>();
            if (_pA != null && _pB != null)
            {
                if(vX == null)
                {
                    vX = _vX;
                }
                if (vY == null)
                {
                    vY = _vY;
                }
                if (vZ == null)
                {
                    vZ = _vZ;
                }
                Plane pAX = new Plane(_pA, vX);
                Plane pAY = new Plane(_pA, vY);
                Plane pBX = new Plane(_pB, vX);
                Plane pBY = new Plane(_pB, vY);
                Point3D pBQ = pAX.PointAt(pAX.Project(_pB));
                Point3D pBC = pAY.PointAt(pAY.Project(_pB));
                lpPoints.Add(_pA);
                lpPoints.Add(pBQ);
                lpPoints.Add(_pB);
                lpPoints.Add(pBC);
                if (_dBoxSizeZ > CustomLib3D._dTolerance)
                {
                    Plane pAZ = new Plane(_pA, vZ);
                    Plane pBZ = new Plane(_pB, vZ);
                    Point3D pAQ = pBX.PointAt(pBX.Project(_pA));
                    Point3D pAC = pBY.PointAt(pBY.Project(_pA));
                    Point3D pAS = pBZ.PointAt(pBZ.Project(_pA));
                    Point3D pBS = pAZ.PointAt(pAZ.Project(_pB));
                    lpPoints.Add(pAQ);
                    lpPoints.Add(pAC);
                    lpPoints.Add(pAS);
                    lpPoints.Add(pBS);
                }
            }
            return lpPoints;
        }

        /// <summary>
        /// Goes through the copy constructor, so Init rebuilds the derived fields of the clone.
        /// </summary>
        public CustomBoundingBox Clone()
        {
            CustomBoundingBox result = new CustomBoundingBox(this);
            return result;
        }

        /// <summary>
        /// Delegates to GeometryUtils with 0.1 and ProcessType.LUF_FORMAT. When the list is null,
        /// it returns 0 with both indices -1 and the thickness not certified; otherwise the outputs
        /// are those of GeometryUtils.DetectSheetThickness.
        /// </summary>
        public static double DetectSheetThickness(List<CustomEntity> lSceneSurfaces, out int iMainEntity, out int iOppSurface, out bool bSheetThicknessCertified)
        {
            bSheetThicknessCertified = false;
            double dSheetThickness = 0.0;
            iMainEntity = -1;
            iOppSurface = -1;
            if(lSceneSurfaces != null)
            {
                GeometryUtils gU = new GeometryUtils(lSceneSurfaces, 0.1, ProcessType.LUF_FORMAT);
                if(gU != null)
                {
                    gU.DetectSheetThickness(out dSheetThickness, out iMainEntity, out iOppSurface, out bSheetThicknessCertified, null);
                }
            }
            return dSheetThickness;
        }
        /// <summary>
        /// Same setup as DetectSheetThickness, asking GeometryUtils for the main surface index and
        /// its opposite surface at a known thickness; the area it reports is discarded.
        /// </summary>
        public static void DetectMainSurfaces(List<CustomEntity> lSceneSurfaces, double dSheetThickness, out int iMainEntity, out int iOppSurface)
        {
            iMainEntity = -1;
            iOppSurface = -1;
            if (lSceneSurfaces != null)
            {
                GeometryUtils gU = new GeometryUtils(lSceneSurfaces, 0.1, ProcessType.LUF_FORMAT);
                if (gU != null)
                {
                    double dArea;
                    iMainEntity = gU.GetMainSurface(true, out dArea, out iOppSurface, dSheetThickness);
                }
            }
        }

        /// <summary>
        /// Returns the index of the entity whose _vCoplanar vector from DetectPlanarSimilarities
        /// against the reference is longest. It returns -1 when the reference is not planar or no
        /// vector is longer than 0. An out-of-range reference index makes the list indexer throw.
        /// </summary>
        int DetectMostDistantCoplanarEntity(int iRefMainEntity, List<CustomEntity> lEntities)
        {
            double dTol = UnfoldSettings.UserMode._dDisplayTolerance / 4.0;
            int iOppIndex = -1;
            if (lEntities[iRefMainEntity].IsPlanar)
            {
                double dMaxLength = 0.0;
                for(int i = 0; i < lEntities.Count(); i++)
                {
                    if(i != iRefMainEntity)
                    {
                        SurfaceSimilarities results;
                        FeatureDetection.DetectPlanarSimilarities(lEntities[iRefMainEntity], lEntities[i], out results);
                        if(results._vCoplanar.Length > dMaxLength)
                        {
                            dMaxLength = results._vCoplanar.Length;
                            iOppIndex = i;
                        }
                    }
                }
            }
            return iOppIndex;
        }

        /// <summary>
        /// Compares only the smallest and largest extents, each within the user tolerance; the
        /// middle extent, position and orientation are ignored. Example: boxes of 10×4×2 and 2×7×10
        /// are similar, since both have min 2 and max 10.
        /// </summary>
        public bool AreSimilar(CustomBoundingBox candidate)
        {
            bool bSimilar = false;
            if (candidate != null)
            {
                double dTol = UnfoldSettings.UserMode._dTolerance;
                if (Math.Abs(_dBoxMin - candidate._dBoxMin) < dTol && Math.Abs(_dBoxMax - candidate._dBoxMax) < dTol)
                {
                    bSimilar = true;
                }
            }
            return bSimilar;
        }
        /// <summary>
        /// Adds a position test to the AreSimilar test: the midpoints of the two diagonals must lie
        /// within tolerance. Orientation is still not compared.
        /// </summary>
        public bool AreSame(CustomBoundingBox candidate)
        {
            bool bSimilar = false;
            if (candidate != null)
            {
                double dTol = UnfoldSettings.UserMode._dTolerance;
                //Numerical test
                bool bNum = Math.Abs(_dBoxMin - candidate._dBoxMin) < dTol && Math.Abs(_dBoxMax - candidate._dBoxMax) < dTol;
                //Position test
                Segment3D sA = new Segment3D(_pA, _pB);
                Segment3D sB = new Segment3D(candidate._pA, candidate._pB);
                bool bPos = sA.MidPoint.DistanceTo(sB.MidPoint) < dTol;

                bSimilar = bNum && bPos;
            }
            return bSimilar;
        }
        /// <summary>
        /// Moves the corners and axes in place, then rebuilds the edges, extents and text through
        /// Init. A null or identity transformation, or a box without corners, leaves the box
        /// unchanged.
        /// </summary>
        public void TransformBy(Transformation trans)
        {
            if(trans != null && trans.IsIdentity() == false && _pA != null)
            {
                _pA.TransformBy(trans);
                _pB.TransformBy(trans);
                _vX.TransformBy(trans);
                _vY.TransformBy(trans);
                _vZ.TransformBy(trans);
                Init(_vX, _vY, _vZ);
            }
        }
        /// <summary>
        /// Takes the longest extent as vLength and returns the area of the face across it and the
        /// centers of the two end faces. On ties, X wins when it is not smaller than both others, Y
        /// must be strictly longest, and otherwise Z is chosen.
        /// </summary>
        public void GetFaceCenters(out Point3D pCenterA, out Point3D pCenterB, out double dTheoRectangularFaceArea, out Vector3D vLength)
        {
            if (_dBoxSizeX >= _dBoxSizeY && _dBoxSizeX >= _dBoxSizeZ)
            {
                vLength = _vX.Clone() as Vector3D;
                vLength.Length = _dBoxSizeX;
                dTheoRectangularFaceArea = _dBoxSizeY * _dBoxSizeZ;
                // For a flat box the cross face has no area, so the area of the non-degenerate
                // side containing the length is used instead. Example: extents 10, 0 and 3 give 0,
                // then 10 × 3 = 30.
                if(dTheoRectangularFaceArea < UnfoldSettings.UserMode._dTolerance)
                {
                    dTheoRectangularFaceArea = _dBoxSizeY < UnfoldSettings.UserMode._dTolerance ? _dBoxSizeX * _dBoxSizeZ : _dBoxSizeX * _dBoxSizeY;
                }
            }
            else if (_dBoxSizeY > _dBoxSizeX && _dBoxSizeY > _dBoxSizeZ)
            {
                vLength = _vY.Clone() as Vector3D;
                vLength.Length = _dBoxSizeY;
                dTheoRectangularFaceArea = _dBoxSizeX * _dBoxSizeZ;
                if (dTheoRectangularFaceArea < UnfoldSettings.UserMode._dTolerance)
                {
                    dTheoRectangularFaceArea = _dBoxSizeX < UnfoldSettings.UserMode._dTolerance ? _dBoxSizeY * _dBoxSizeZ : _dBoxSizeY * _dBoxSizeX;
                }
            }
            else
            {
                vLength = _vZ.Clone() as Vector3D;
                vLength.Length = _dBoxSizeZ;
                dTheoRectangularFaceArea = _dBoxSizeX * _dBoxSizeY;
                if (dTheoRectangularFaceArea < UnfoldSettings.UserMode._dTolerance)
                {
                    dTheoRectangularFaceArea = _dBoxSizeX < UnfoldSettings.UserMode._dTolerance ? _dBoxSizeZ * _dBoxSizeY : _dBoxSizeZ * _dBoxSizeX;
                }
            }
            Vector3D vTest = new Vector3D(_pA, _pB);
            // vLength is negated when CustomLib3D.DistanceTo rates its negation closer to the
            // pA→pB diagonal.
            if (CustomLib3D.DistanceTo(vTest, vLength) > CustomLib3D.DistanceTo(vTest, -1 * vLength))
            {
                vLength.Negate();
            }
            // The diagonal midpoint is projected onto the planes through each corner normal to
            // vLength to give the face centers, whichever sign vLength has. Example: box
            // (0,0,0)–(10,4,2) gives length 10, area 8, and centers (0,2,1) and (10,2,1).
            Point3D pMid = new Segment3D(_pA, _pB).MidPoint;
            Plane pA = new Plane(_pA, vLength);
            pCenterA = pA.PointAt(pA.Project(pMid));
            Plane pB = new Plane(_pB, vLength);
            pCenterB = pB.PointAt(pB.Project(pMid));
        }
        #endregion

        #endregion
    }
}
