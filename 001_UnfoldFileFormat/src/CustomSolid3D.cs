/*
 * Builds an Eyeshot Brep solid from a set of model entities. The constructor gathers their
 * surfaces; CreateBrep then runs Process, which converts those surfaces through GeometryUtils,
 * prepares each surface's boundary loops and turns each surface into a Brep.Face. Faces share
 * vertex and edge arrays through AddVertex and AddEdge, which merge points and curves within
 * _dTolerance, so neighbouring faces reference the same edges. CreateBrep must follow
 * construction, and nothing here clears the accumulated lists between calls.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace UnfoldFileFormat
{
    public class CustomSolid3D
    {
        /// <summary>
        /// Surfaces gathered from the input entities by the constructor; these are the input to the
        /// GeometryUtils conversion in Process.
        /// </summary>
        List<Entity> _lSurfaces;
        /// <summary>
        /// Converted surfaces, null until Process runs; entries may be null, and each position is
        /// the surface id recorded in edge Parents.
        /// </summary>
        List<CustomEntity> _lConvSurfaces;

        /// <summary>
        /// Exterior loop per converted surface at the same index, null where the surface is null.
        /// </summary>
        List<CompositeCurve> _lccEXT;
        /// <summary>
        /// Interior loops per converted surface, kept parallel to _lccEXT.
        /// </summary>
        List<List<CompositeCurve>> _llccINT;

        /// <summary>
        /// Shared topology lists handed to the Brep constructor as arrays; edges refer to vertices,
        /// and oriented edges to edges, by index in these lists.
        /// </summary>
        List<Brep.Vertex> _lVertices;
        List<Brep.Edge> _lEdges;
        List<Brep.Face> _lFaces;

        /// <summary>
        /// Distance under which two points count as one vertex and two curves can count as one
        /// edge; read from UnfoldSettings.UserMode once, at construction.
        /// </summary>
        double _dTolerance;

        public CustomSolid3D(List<Entity> lEntities, Model viewport)
        {
            _dTolerance = UnfoldSettings.UserMode._dTolerance;

            _lSurfaces = new List<Entity>();
            // Fills _lSurfaces through the ref argument, starting from a newly constructed
            // Transformation.
            MathUtils.GetSurfaces(viewport, lEntities, ref _lSurfaces, new Transformation(), _dTolerance);

            _lConvSurfaces = null;

            _lccEXT = new List<CompositeCurve>();
            _llccINT = new List<List<CompositeCurve>>();

            _lVertices = new List<Brep.Vertex>();
            _lEdges = new List<Brep.Edge>();
            _lFaces = new List<Brep.Face>();
        }

        /// <summary>
        /// Runs Process, then builds the Brep with a fixed tolerance of 0.001, which is independent
        /// of _dTolerance; an EyeshotException from the constructor is swallowed and null is
        /// returned, while other exceptions propagate.
        /// </summary>
        public Brep CreateBrep()
        {
            Brep item = null;

            // Must run first: it fills the vertex, edge and face lists read just below.
            Process();

            try
            {
                item = new Brep(_lVertices.ToArray(),
                                _lEdges.ToArray(),
                                _lFaces.ToArray(), null,
                                false, 0.001);

                if (item != null)
                {
                    item.ColorMethod = colorMethodType.byLayer;
                    item.Color = Color.LightCyan;
                }
            }
            catch (EyeshotException)
            {
            }

            return item;
        }

        /// <summary>
        /// Every exterior and interior loop is prepared in a first pass, before any face is built.
        /// A null entry in the converted list adds a null placeholder to _lccEXT and _llccINT, so
        /// the indices in those lists line up with _lConvSurfaces, which is indexed
        /// directly in the second pass.
        /// </summary>
        int Process()
        {
            // The display tolerance and EXPORT_STEP mode are passed here, not _dTolerance; the
            // resulting Entities list can hold null entries.
            GeometryUtils geoUtil = new GeometryUtils(_lSurfaces, UnfoldSettings.UserMode._dDisplayTolerance, ProcessType.EXPORT_STEP);
            _lConvSurfaces = geoUtil.Entities;

            for (int i = 0; i < _lConvSurfaces.Count; i++)
            {
                CustomEntity CurrentSurface = _lConvSurfaces[i];
                if (CurrentSurface != null)
                {
                    // The prepared loop replaces the surface's own ExtEdges, so later users of
                    // this surface see the prepared version too.
                    CurrentSurface.ExtEdges = CustomLib2D.PrepareCompositeCurveToExport(CurrentSurface.ExtEdges);
                    _lccEXT.Add(CurrentSurface.ExtEdges);

                    for (int j = 0; j < CurrentSurface.IntLCCEdges.Count; j++)
                    {
                        // Only interior loops whose first curve is a Circle are prepared; this
                        // indexing requires every interior loop to hold at least one curve.
                        if (CurrentSurface.IntLCCEdges[j].CurveList[0].GetType().Name == "Circle")
                        {
                            CurrentSurface.IntLCCEdges[j] = CustomLib2D.PrepareCompositeCurveToExport(CurrentSurface.IntLCCEdges[j]);
                        }
                    }
                    // The surface's own list is stored, so the in-place replacements above are
                    // what _llccINT exposes.
                    _llccINT.Add(CurrentSurface.IntLCCEdges);
                }
                else
                {
                    _lccEXT.Add(null);
                    _llccINT.Add(null);
                }
            }

            // Faces are built only after every loop exists, and a surface whose conversion returns
            // -1 simply adds no face.
            for (int i = 0; i < _lConvSurfaces.Count; i++)
            {
                if (_lConvSurfaces[i] != null)
                {
                    ConvertSurfaceToFace(i);
                }
            }

            return 0;
        }

        static int iCpt = 0;
        /// <summary>
        /// Returns -1, adding nothing, when the surface or exterior loop is missing; otherwise it
        /// appends one face whose loops come from GetOrientedEdges and returns 0.
        /// </summary>
        int ConvertSurfaceToFace(int iCurrentSurface)
        {
            Surface pFSurface = _lConvSurfaces[iCurrentSurface].GetSurface();
            if (pFSurface == null)
            {
                return -1;
            }

            // A surface with no tessellation yet is regenerated before it is projected onto or
            // sampled below.
            if (pFSurface.Vertices == null)
            {
                pFSurface.Regen(_dTolerance);
            }

            CompositeCurve ccEXT = _lccEXT[iCurrentSurface];
            List<CompositeCurve> llccINT = _llccINT[iCurrentSurface];


            if (ccEXT == null)
            {
                return -1;
            }

            // A zero normal at the loop's start parameter triggers a Regen of the loop at
            // _dTolerance.
            if (ccEXT.NormalAt(0.0).IsZero)
            {
                ccEXT.Regen(_dTolerance);
            }

            bool bSense;

            List<Brep.Loop> lLoops = new List<Brep.Loop>();

            // GetOrientedEdges always reports bSense as true, so every loop is built with sense
            // true.
            List<Brep.OrientedEdge> lEdges = GetOrientedEdges(ccEXT, iCurrentSurface, out bSense);
            lLoops.Add(new Brep.Loop(lEdges.ToArray(), bSense));

            // llccINT is non-null here, because a non-null exterior loop only comes from a
            // non-null surface in Process.
            foreach (CompositeCurve pccINT in llccINT)
            {
                lEdges = GetOrientedEdges(pccINT, iCurrentSurface, out bSense);
                lLoops.Add(new Brep.Loop(lEdges.ToArray(), bSense));
            }

            AnalyticSurf surf = null; 

            // Dispatch uses the exact runtime type name, so any type whose name is not listed, a
            // subclass included, falls through to the NURBS branch.
            if (pFSurface.GetType().Name == "PlanarSurface")
            {
                PlanarSurface dsPlanarSurface = pFSurface as PlanarSurface;
                // The plane's Z axis is passed as the normal and its Y axis as the second
                // direction.
                surf = new PlanarSurf(dsPlanarSurface.Plane.Origin, dsPlanarSurface.Plane.AxisZ, dsPlanarSurface.Plane.AxisY);
            }
            else if (pFSurface.GetType().Name == "CylindricalSurface")
            {
                CylindricalSurface dsCylindricalSurface = pFSurface as CylindricalSurface;
                surf = new CylindricalSurf(dsCylindricalSurface.Plane.Origin, dsCylindricalSurface.Axis, dsCylindricalSurface.Plane.AxisX, dsCylindricalSurface.Radius);

                // Both segment ends are the same point, so projecting onto this segment yields
                // that single point.
                Segment3D axis = new Segment3D(dsCylindricalSurface.Center - dsCylindricalSurface.Axis, dsCylindricalSurface.Center - dsCylindricalSurface.Axis);
                Point3D origin = ccEXT.StartPoint;
                Point2D uv;
                // uv is the parameter of the exterior loop's start point, where the surface normal
                // is sampled.
                dsCylindricalSurface.Project(origin, out uv);
                Vector3D vect = new Vector3D(origin, origin.ProjectTo(axis));
                vect.Normalize();
                Vector3D testNormale = dsCylindricalSurface.Normal(uv);
                // Face sense for a cylinder is true when CustomLib3D.DistanceTo rates vect farther
                // from the surface normal than from its negation; other surface types keep the
                // bSense of the last loop built.
                bSense = CustomLib3D.DistanceTo(vect, testNormale) > CustomLib3D.DistanceTo(vect, -1.0 * testNormale);
            }
            else if (pFSurface.GetType().Name == "ConicalSurface")
            {
                ConicalSurface dsConicalSurface = pFSurface as ConicalSurface;
                surf = new ConicalSurf(dsConicalSurface.Plane.Origin, dsConicalSurface.Axis, dsConicalSurface.Plane.AxisX,
                    dsConicalSurface.Radius, dsConicalSurface.HalfAngle);
            }
            else if (pFSurface.GetType().Name == "RevolvedSurface")
            {
                RevolvedSurface dsRevolvedSurface = pFSurface as RevolvedSurface;
                surf = new RevolvedSurf(dsRevolvedSurface.Plane.Origin, dsRevolvedSurface.Axis, dsRevolvedSurface.Plane.AxisX, dsRevolvedSurface.Generatrix);
            }
            else if (pFSurface.GetType().Name == "SphericalSurface")
            {
                SphericalSurface dsSphericalSurface = pFSurface as SphericalSurface;
                surf = new SphericalSurf(dsSphericalSurface.Plane.Origin, dsSphericalSurface.Axis, dsSphericalSurface.Plane.AxisX, dsSphericalSurface.Radius);
            }
            else if (pFSurface.GetType().Name == "TabulatedSurface")
            {
                TabulatedSurface dsTabulatedSurface = pFSurface as TabulatedSurface;
                surf = new TabulatedSurf(dsTabulatedSurface.Directrix, dsTabulatedSurface.Generatrix);
            }
            else if (pFSurface.GetType().Name == "ToroidalSurface")
            {
                ToroidalSurface dsToroidalSurface = pFSurface as ToroidalSurface;
                surf = new ToroidalSurf(dsToroidalSurface.Plane.Origin, dsToroidalSurface.Axis, dsToroidalSurface.Plane.AxisX, 
                    dsToroidalSurface.MajorRadius, dsToroidalSurface.MinorRadius);
            }
            else
            {
                // Fallback for every unmatched type: rebuilt as a NURBS surface from its degrees,
                // knot vectors and control points.
                surf = new NurbsSurf(pFSurface.DegreeU, pFSurface.KnotVectorU, pFSurface.DegreeV, pFSurface.KnotVectorV, pFSurface.ControlPoints);
            }

            if (surf == null)
            {
                return -1;
            }

            // The face uses all loops with the exterior loop first, since it was added to lLoops
            // first.
            Brep.Face face = new Brep.Face(surf, lLoops.ToArray(), bSense);
            if (face == null)
            {
                return -1;
            }

            _lFaces.Add(face);

            return 0;
        }

        /// <summary>
        /// Turns one loop into oriented edges: a generic Curve is simplified to a Line, else an
        /// Arc, within ten times _dTolerance (0.01 gives 0.1), its endpoints become shared
        /// vertices, and the edge is merged or added; an edge matched in reverse is traversed
        /// backward.
        /// </summary>
        List<Brep.OrientedEdge> GetOrientedEdges(CompositeCurve ccEXT, int iCurrentSurface, out bool bSense)
        {
            List<Brep.OrientedEdge> lEdges = new List<Brep.OrientedEdge>();
            bSense = true;

            int iIdEdge;
            bool bInvertedEdge;
            int iSenseCpt = 0;
            foreach (ICurve currentCurve in ccEXT.CurveList)
            {
                ICurve curve = currentCurve;
                // Only the exact type name Curve is simplified; lines, arcs and other types are
                // kept as they are.
                if (currentCurve.GetType().Name == "Curve")
                {
                    Line line = CustomLib2D.ConvertToLine(currentCurve, (double)(10.0 * this._dTolerance));
                    if (line != null)
                    {
                        curve = (ICurve)line;
                    }
                    else
                    {
                        Arc arc = CustomLib2D.ConvertToArc(currentCurve as Curve, (double)(10.0 * this._dTolerance));
                        if (arc != null)
                        {
                            curve = (ICurve)arc;
                        }
                    }
                }
                // Endpoints come from the simplified curve, so vertex positions match the geometry
                // stored in the edge.
                int idVertexStart = this.AddVertex(curve.StartPoint);
                int idVertexEnd = this.AddVertex(curve.EndPoint);
                iIdEdge = this.AddEdge(new Brep.Edge((ICurve)curve, idVertexStart, idVertexEnd), iCurrentSurface, out bInvertedEdge);
                // The forward flag is the negation of bInverted, so a second face reusing an edge
                // in the opposite direction runs it backward.
                lEdges.Add(new Brep.OrientedEdge(iIdEdge, !bInvertedEdge));
                if (bInvertedEdge)
                {
                    iSenseCpt++;
                }
            }

            return lEdges;
        }

        /// <summary>
        /// Linear search returning the first vertex closer than _dTolerance; e.g. with 0.01, an
        /// existing (0,0,0) and a new (0.005,0,0) return index 0, and no new vertex is added.
        /// </summary>
        int AddVertex(Point3D newVertex)
        {
            int loop = 0;

            foreach (Brep.Vertex currentVertex in _lVertices)
            {
                if (currentVertex.DistanceTo(newVertex) < _dTolerance)
                {
                    return loop;
                }
                loop = loop + 1;
            }

            _lVertices.Add(new Brep.Vertex(newVertex.X, newVertex.Y, newVertex.Z));

            return _lVertices.Count - 1;
        }

        /// <summary>
        /// An existing edge is reused only when its curve has the same type name, it has fewer than
        /// two parents and MathUtils.AreEqual matches it; the current surface is then added as a
        /// parent and its index is returned, capping each edge at two faces.
        /// </summary>
        int AddEdge(Brep.Edge newEdge, int iCurrentSurface, out bool bInverted)
        {
            bInverted = false;

            for (int i = 0; i < _lEdges.Count; i++)
            {
                Brep.Edge currentEdge = _lEdges[i];
                if (newEdge.Curve.GetType().Name == currentEdge.Curve.GetType().Name && currentEdge.Parents.Count() < 2 && MathUtils.AreEqual(newEdge.Curve,
                    currentEdge.Curve, out bInverted, _dTolerance))
                {
                    int parents = currentEdge.Parents.Count();
                    List<int> lParents = new List<int>();

                    lParents.AddRange(currentEdge.Parents);
                    if (!lParents.Contains(iCurrentSurface))
                    {
                        lParents.Add(iCurrentSurface);
                    }

                    // Parents is replaced by a new array rather than modified in place.
                    _lEdges[i].Parents = lParents.ToArray();
                    return i;
                }
            }

            // A new edge starts with the current surface as its only parent.
            newEdge.Parents = new int[] { iCurrentSurface };
            // Resets the flag, since failed AreEqual calls in the loop above may have set it.
            bInverted = false;
            _lEdges.Add(newEdge);

            return _lEdges.Count - 1;
        }

        /// <summary>
        /// Returns the current index first, then each other surface whose exterior loop Contains
        /// the curve; surfaces with null loops are skipped.
        /// </summary>
        int[] GetNeighbourSurfaceIndexes(int iCurrentSurface, ICurve currentCurve)
        {
            List<int> indexes = new List<int>();
            indexes.Add(iCurrentSurface);

            for (int i = 0; i < _lccEXT.Count; i++)
            {
                if (i != iCurrentSurface)
                {
                    if (_lccEXT[i] != null)
                    {
                        if (Contains(_lccEXT[i].CurveList, currentCurve))
                        {
                            indexes.Add(i);
                        }
                    }
                }
            }

            return indexes.ToArray();
        }

        /// <summary>
        /// Collects curves that share exactly one endpoint with currentCurve within tolerance while
        /// their other ends differ, so adjacent curves are kept and coincident ones excluded.
        /// </summary>
        List<ICurve> GetNeighbourCurve(List<ICurve> lCurves, ICurve currentCurve)
        {
            List<ICurve> curves = new List<ICurve>();

            foreach (ICurve EXTcurrentCurve in lCurves)
            {
                // On vérifie que c'est deux mêmes courbes ne correspondent pas 
                // une courbe en commun appartient forcement à deux surfaces
                if ((EXTcurrentCurve.StartPoint.DistanceTo(currentCurve.StartPoint) < _dTolerance
                    && EXTcurrentCurve.EndPoint.DistanceTo(currentCurve.EndPoint) > _dTolerance)
                    || (EXTcurrentCurve.EndPoint.DistanceTo(currentCurve.StartPoint) < _dTolerance
                    && EXTcurrentCurve.StartPoint.DistanceTo(currentCurve.EndPoint) > _dTolerance)
                    || (EXTcurrentCurve.StartPoint.DistanceTo(currentCurve.EndPoint) < _dTolerance
                    && EXTcurrentCurve.EndPoint.DistanceTo(currentCurve.StartPoint) > _dTolerance)
                    || (EXTcurrentCurve.EndPoint.DistanceTo(currentCurve.EndPoint) < _dTolerance
                    && EXTcurrentCurve.StartPoint.DistanceTo(currentCurve.StartPoint) > _dTolerance))
                {
                    curves.Add(EXTcurrentCurve);
                }
            }

            return curves;
        }

        /// <summary>
        /// Matches on type name and on both endpoints in either direction; the shape between the
        /// endpoints is not compared, so two different arcs with the same ends match.
        /// </summary>
        private bool Contains(List<ICurve> lCurves, ICurve currentCurve)
        {
            foreach (ICurve EXTcurrentCurve in lCurves)
            {
                if (EXTcurrentCurve.GetType().Name == currentCurve.GetType().Name)
                {
                    // On vérifie que c'est deux mêmes courbes
                    if ((EXTcurrentCurve.StartPoint.DistanceTo(currentCurve.StartPoint) < _dTolerance && EXTcurrentCurve.EndPoint.DistanceTo(currentCurve.EndPoint) < _dTolerance)
                        || (EXTcurrentCurve.StartPoint.DistanceTo(currentCurve.EndPoint) < _dTolerance && EXTcurrentCurve.EndPoint.DistanceTo(currentCurve.StartPoint) < _dTolerance))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True when any exterior curve of one surface has both endpoints matching a curve of the
        /// other, in either direction, without a type check; both indices must refer to non-null
        /// loops.
        /// </summary>
        private bool Intersection(int iSurfA, int iSurfB)
        {
            CompositeCurve ccA = _lccEXT[iSurfA];
            CompositeCurve ccB = _lccEXT[iSurfB];

            // les ExEdges doivent comporter les même EXEdges
            foreach (ICurve Acurrent in ccA.CurveList)
            {
                foreach (ICurve Bcurrent in ccB.CurveList)
                {
                    if (Acurrent.StartPoint.DistanceTo(Bcurrent.StartPoint) < _dTolerance && Acurrent.EndPoint.DistanceTo(Bcurrent.EndPoint) < _dTolerance
                        || Acurrent.StartPoint.DistanceTo(Bcurrent.EndPoint) < _dTolerance && Acurrent.EndPoint.DistanceTo(Bcurrent.StartPoint) < _dTolerance)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
