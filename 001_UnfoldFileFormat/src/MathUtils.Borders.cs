using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnfoldFileFormat
{
    /// <summary>
    /// The MathUtils class contains a set of functions to extract borders, compute border sizes, and various other math-related functions.
    /// </summary>
    public static partial class MathUtils
    {
        /// <summary>
        /// Unused in the shown code; kept as the precision constant of this class.
        /// </summary>
        private static double dSystResPrec = 1E-06;

        /// <summary>
        /// Gets the surfaces from a list of entities. In case of a blockreference, follow recursively into the block's entities.
        /// In case of other entities (planar surface, revolved surface), add the entity directly to the list.
        /// </summary>
        /// <param name="viewport"></param>
        /// <param name="lEntities"></param>
        /// <param name="lOutEntities"></param>
        /// <param name="fullTransformation"></param>
        /// <param name="dTolerance"></param>
        public static int GetSurfaces(Model viewport, List<Entity> lEntities, ref List<Entity> lOutEntities, Transformation fullTransformation, double dTolerance)
        {
            // Records only the first block reference met at this level; it is not read after the
            // loop, so it does not change the result.
            string sBlockName = null;
            foreach (Entity eEntity in lEntities)
            {
                // Types are matched by runtime type name, so a subclass of BlockReference or Brep
                // falls through to the generic branch.
                if (eEntity.GetType().Name == "BlockReference")
                {
                    var brBlockReference = eEntity as BlockReference;
                    // The block's own full transformation replaces the incoming one for its
                    // children, so nested blocks are placed by their own lookup rather than by
                    // composing with the caller's transformation.
                    Transformation tBlockFullTransformation = GetFullTransformation(brBlockReference, viewport.Entities.ToArray(), viewport.Blocks, true);

                    // Recursion into the block definition; the indexer expects the block name to
                    // exist in viewport.Blocks.
                    GetSurfaces(viewport, viewport.Blocks[brBlockReference.BlockName].Entities.ToList(), ref lOutEntities, tBlockFullTransformation, dTolerance);

                    // All sub surfaces with the same blockreference can be used to compute the outer border
                    if (sBlockName == null)
                    {
                        sBlockName = brBlockReference.BlockName;
                    }
                }
                else if (eEntity.GetType().Name == "Brep")
                {
                    // Works on a clone so regenerating and converting does not alter the entity
                    // held by the model.
                    var brBrep = eEntity.Clone() as Brep;
                    if (brBrep != null)
                    {
                        brBrep.Regen(dTolerance);

                        // Brep faces are turned into individual surfaces, each then converted with
                        // the caller's transformation.
                        var beSurfaces = brBrep.ConvertToSurfaces(0);
                        if (beSurfaces != null)
                        {
                            foreach (Entity eSurface in beSurfaces)
                            {
                                var sSurface = (Surface)eSurface;
                                lOutEntities.AddRange(ConvertSurface(sSurface, fullTransformation));
                            }
                        }
                    }
                }
                else
                {
                    lOutEntities.AddRange(ConvertSurface(eEntity, fullTransformation));
                }
            }
            // Runs over the whole output list, including entries added by earlier calls or
            // recursive levels, so surfaces already there are recoloured as well.
            foreach (Entity eEntity in lOutEntities)
            {
                // Only entities not already coloured by layer are switched to by-layer and given
                // the highlight colour.
                if (eEntity.ColorMethod != colorMethodType.byLayer)
                {
                    eEntity.ColorMethod = colorMethodType.byLayer;
                    eEntity.Color = System.Drawing.Color.LightCyan;
                }
            }
            // Always returns 0; callers cannot detect failure from the return value.
            return 0;
        }


        /// <summary>
        /// Gets the non-generic surfaces from a list of entities, convert all non-planar, non-linearextrusion, and non-revolved surfaces to Nurbs surfaces.
        /// </summary>
        /// <param name="lEntities"></param>
        /// <param name="sLayerName"></param>
        /// <returns></returns>
        public static List<Surface> GetNonGenericSurfaces(List<Entity> lEntities, string sLayerName)
        {
            // all surfaces without child forms
            List<Surface> lNonGenericSurfaces = new List<Surface>();
            // Identity transform so converted surfaces keep their current placement.
            Transformation tIdentity = new Transformation();
            tIdentity.Identity();
            for (int i = 0; i < lEntities.Count; i++)
            {
                // Entities on other layers are skipped entirely.
                if (lEntities[i].LayerName == sLayerName)
                {
                    // Planar and cylindrical surfaces are added as they are; every other entity on
                    // the layer goes through ConvertSurface.
                    if (lEntities[i].GetType().Name == "PlanarSurface")
                    {
                        lNonGenericSurfaces.Add(lEntities[i] as PlanarSurface);
                    }
                    else if (lEntities[i].GetType().Name == "CylindricalSurface")
                    {
                        lNonGenericSurfaces.Add(lEntities[i] as CylindricalSurface);
                    }
                    else
                    {
                        var lsurfaces = ConvertSurface(lEntities[i], tIdentity);
                        // A null or empty conversion result adds nothing.
                        if ((lsurfaces != null) && (lsurfaces.Count > 0))
                        {
                            lNonGenericSurfaces.AddRange(lsurfaces);
                        }
                    }
                }
            }
            return lNonGenericSurfaces;
        }


        /// <summary>
        /// Extends a curve at both sides.
        /// </summary>
        /// <param name="inputCurve">the curve to extend.</param>
        /// <returns></returns>
        public static Curve Extend(Curve inputCurve)
        {
            // A null input curve yields null.
            Curve outputCurve = null;
            if (inputCurve != null)
            {
                Curve cvClone = inputCurve.Clone() as Curve;

                // Tangents are cloned so that setting their length does not change the source
                // curve's vectors.
                Vector3D vStart = cvClone.StartTangent.Clone() as Vector3D;
                // Each end is pushed 10000 units along its tangent, so the result is about 20000
                // units longer than the input.
                vStart.Length = 10000.0;
                Vector3D vEnd = cvClone.EndTangent.Clone() as Vector3D;
                vEnd.Length = 10000.0;

                List<Point3D> lcvPoints = new List<Point3D>();
                // extend the start of the vertex string
                lcvPoints.Add(cvClone.StartPoint - vStart);

                // add original vertices
                if (cvClone.Vertices == null)
                {
                    // Vertices are generated on demand with the user tolerance when the clone has
                    // none yet.
                    cvClone.Regen(UnfoldSettings.UserMode._dTolerance);
                }
                lcvPoints.AddRange(cvClone.Vertices);

                // extend the end of the vertex string
                lcvPoints.Add(cvClone.EndPoint + vEnd);
                // The start point, the original vertices and the end point form a degree-2 curve
                // through the extended vertex list.
                outputCurve = new Curve(2, lcvPoints);
            }            
            return outputCurve;
        }


        /// <summary>
        /// Computes the minimal border size (width) of the extruded surface.
        /// The border size is computed in function of the closest boundary relative to the border line (foldingObject.EdgeP1 -> foldingObject.EdgeP2).
        /// </summary>
        /// <param name="foldingObject">the ProcSurfaceObject object in which the Radius is computed.</param>        
        /// <returns></returns>
        public static double GetMinBorder(ProcSurfaceObject foldingObject)
        {            
            // Large sentinel returned whenever the width cannot be computed, so taking a minimum
            // with it keeps the other value.
            double dExtrusion = 10000000.0;
            if (foldingObject == null)
            {
                return dExtrusion;
            }
            // The parent of the folding object is looked up by name; no parent returns the
            // sentinel.
            int i = ProcSurfaceObjectList.getProcSurfObjIndex(foldingObject.ParentBlockName);
            if (i < 0)
            {
                return dExtrusion;
            }
            ProcSurfaceObject operandObject = ProcSurfaceObjectList.ProcSurfObj[i];

            // Vector
            Vector3D DirP1 = operandObject.DepthDirection.Clone() as Vector3D;

            //build the planes
            Plane oPlane1 = new Plane(operandObject.OrigEdgeP1, DirP1);
            // Both planes share the parent's depth direction; if they coincide, the direction is
            // negated so the epure is built on the other side.
            Plane oPlane2 = new Plane(foldingObject.OrigEdgeP1, DirP1);

            Segment3D segCommon = null;
            planeIntersectionType pInterType = Intersection(oPlane1, oPlane2, out segCommon);
            if (pInterType.Equals(planeIntersectionType.Coplanar))
            {
                DirP1.Negate();
            }
            //get the epure EXT and the direction of the translated surface, (they are build synchronously without inversion)
            Point3D pEpureOther;
            Vector3D vDirectionEXT;
            // The angle is converted from degrees to radians, e.g. 90 becomes about 1.5708.
            Point3D pEpureEXT = ComputeEpureEXT(
                    new Segment3D(foldingObject.OrigEdgeP1, foldingObject.OrigEdgeP2),
                    foldingObject.Angle * Math.PI / 180.0,
                    foldingObject.Radius,
                    DirP1,
                    out pEpureOther,
                    out vDirectionEXT);

            if (pEpureEXT == null)
            {
                return dExtrusion;
            }

            //Find the child of foldingObject
            ProcSurfaceObject childObject = null;
            // Only the first object whose parent name equals this object's name is taken as its
            // child.
            foreach (ProcSurfaceObject operObj in ProcSurfaceObjectList.ProcSurfObj)
            {
                if (operObj.ParentBlockName == foldingObject.ObjectName)
                {
                    childObject = operObj;
                    break;
                }
            }

            if (childObject == null)
            {
                return dExtrusion;
            }
            //if the child is not visible... the neighboor become it's child !
            if (childObject.IsUnVisible())
            {
                // An invisible child is replaced by the neighbour touching its edge, when one is
                // found.
                int iNeighbourIndex = ProcSurfaceObjectList.detectNeighboorAt(childObject, new Segment3D(childObject.OrigEdgeP1, childObject.OrigEdgeP2));
                if ((iNeighbourIndex > -1))
                {
                    childObject = ProcSurfaceObjectList.ProcSurfObj[iNeighbourIndex];
                }
            }

            //Compute the extrusions of childObject and operandObject, retain the smallest one.
            double dchildExtrusion = MathUtils.GetMinBorderSub(foldingObject, childObject, pEpureEXT);
            double doperandExtrusion = MathUtils.GetMinBorderSub(foldingObject, operandObject, pEpureEXT);
            // The result is the smaller of the child and parent widths.
            dExtrusion = dchildExtrusion < doperandExtrusion ? dchildExtrusion : doperandExtrusion;

            return dExtrusion;
        }


        /// <summary>
        /// Computes the border size (width) of the candidateObject surface. We search for the biggest distance between the foldingObject border line and the external contour (ExtContourAdapt) of the candidateObject surface.
        /// </summary>
        /// <param name="foldingObject">the ProcSurfaceObject object bound to the foldingline.</param>
        /// <param name="candidateObject">the ProcSurfaceObject object in which we search of extrusion value.</param>
        /// <param name="pEpureEXT">The epure EXT point lying on the border line.</param>
        /// <returns></returns>
        public static double GetMinBorderSub(ProcSurfaceObject foldingObject, ProcSurfaceObject candidateObject, Point3D pEpureEXT)
        {
            // we begin by 0 because 0 is minimal value
            double dMinBorder = 0.0;
            // Null input gives 0, which is the lowest possible width.
            if (foldingObject == null || candidateObject == null)
            {
                return dMinBorder;
            }
            //// extrusion vector
            Vector3D extrusionDirection = candidateObject.DepthDirection.Clone() as Vector3D;

            {
                // is foldingObject a child of candidateObject ?
                if (candidateObject.ParentBlockName == null || candidateObject.ParentBlockName != foldingObject.ObjectName)
                {
                    // build the planes
                    Plane planFirstSurface = new Plane(candidateObject.OrigEdgeP1, extrusionDirection);
                    Plane planSecondSurface = new Plane(foldingObject.OrigEdgeP1, extrusionDirection);
                    Segment3D segCommon = null;

                    // Plane reversal is skipped when the folding object is the candidate's parent.
                    planeIntersectionType pInterType = Intersection(planSecondSurface, planFirstSurface, out segCommon);
                    // if the surfaces are coplanes... reverse the direction of the extrusion
                    if (pInterType.Equals(planeIntersectionType.Coplanar))
                    {
                        extrusionDirection.Negate();
                    }
                }
            }

            // Always true here, so every point is shifted by the extrusion direction before
            // measuring.
            bool bOriginalDirection = true;

            //the fold line
            Vector3D foldingDirection = new Vector3D(foldingObject.OrigEdgeP1, foldingObject.OrigEdgeP2);

            //build the vertex array
            List<Point3D> lcvPoints = new List<Point3D>();
            // Contour points are taken from each edge's sampled points, or else from its start
            // point plus its mid point when that exists.
            for (int i = 0; i < candidateObject.ExtContourAdapt.Edges.Count(); i++)
            {
                {
                    if (candidateObject.ExtContourAdapt.Edges[i].Points != null)
                    {
                        lcvPoints.AddRange(candidateObject.ExtContourAdapt.Edges[i].Points);
                    }
                    else
                    {
                        lcvPoints.Add(candidateObject.ExtContourAdapt.Edges[i].P0);
                        if (candidateObject.ExtContourAdapt.Edges[i].PM != null)
                        {
                            lcvPoints.Add(candidateObject.ExtContourAdapt.Edges[i].PM);
                        }
                    }
                }
            }

            //the line plane normal to the fold line
            Segment3D segNormal = new Segment3D(pEpureEXT - foldingDirection, pEpureEXT + foldingDirection);

            Point3D projectEP1C = bOriginalDirection ? (candidateObject.OrigEdgeP1 + extrusionDirection) : candidateObject.OrigEdgeP1;
            Point3D projectionP1L = projectEP1C.ProjectTo(segNormal);

            // Starts from the shifted candidate edge start, then keeps the largest distance of any
            // contour point.
            dMinBorder = projectEP1C.DistanceTo(projectionP1L);
            foreach (Point3D pnt in lcvPoints)
            {
                Point3D projectP = bOriginalDirection ? (pnt + extrusionDirection) : pnt;
                Point3D projectionPL = projectP.ProjectTo(segNormal);

                double dExtr = projectP.DistanceTo(projectionPL);
                if (dExtr > dMinBorder)
                {
                    dMinBorder = dExtr;
                }
            }
            return dMinBorder;
        }


        /// <summary>
        /// Computes the border size (width) of the extrudedParentObject surface. We search for the smallest distance between the segment segFoldingObject and the fold edges of the external contour (ExtContourAdapt) of the extrudedParentObject surface.
        /// </summary>
        /// <param name="extrudedParentObject"></param>
        /// <param name="segFoldingObject"></param>
        /// <param name="bParentInteriorSurface"></param>
        /// <returns></returns>
        public static double GetParentMinBorder(ProcSurfaceObject extrudedParentObject, Segment3D segFoldingObject, bool bParentInteriorSurface)
        {            
            // Sentinel for null input or a degenerate fold segment; note that a valid call can
            // instead return 100000.
            double dMinBorder = 10000000.0;
            if (extrudedParentObject == null || segFoldingObject == null)
            {
                return dMinBorder;
            }
            
            Vector3D foldingDirection = new Vector3D(segFoldingObject.P0, segFoldingObject.P1);
            if (foldingDirection.IsZero)
            {
                return dMinBorder;
            }

            double dMaximalDistance = 100000;
            Point3D pCommon;

            // Distances not above the library tolerance are ignored, so edges lying on the fold
            // line do not count.
            double dUnityGap = CustomLib3D._dTolerance;
            for (int i = 0; i < extrudedParentObject.ExtContourAdapt.Edges.Count(); i++)
            {
                // Only fold-type edges of the parent contour are measured.
                if (extrudedParentObject.ExtContourAdapt.Edges[i].IEdgeType != (int)EdgeType.Line)
                {
                    continue;
                }

                // For a non-interior parent the edge is moved across by the depth direction onto
                // the opposite face.
                Segment3D segCur = bParentInteriorSurface ?
                    new Segment3D(extrudedParentObject.ExtContourAdapt.Edges[i].P0, extrudedParentObject.ExtContourAdapt.Edges[i].P1) :
                    new Segment3D(extrudedParentObject.ExtContourAdapt.Edges[i].P0 + extrudedParentObject.DepthDirection, extrudedParentObject.ExtContourAdapt.Edges[i].P1 + extrudedParentObject.DepthDirection);                                                

                //the line plane normal to the fold line
                Plane planNormal = new Plane(segCur.MidPoint.ProjectTo(segFoldingObject), foldingDirection);
                segCur.IntersectWith(planNormal, out pCommon);
                if (pCommon != null)
                {
                    double dSegDist = pCommon.DistanceTo(pCommon.ProjectTo(segFoldingObject));
                    // Only edges longer than half the fold segment count, e.g. a 40 long fold
                    // needs an edge over 20.
                    if (dSegDist < dMaximalDistance && dSegDist > dUnityGap && segCur.Length > 0.5*segFoldingObject.Length)
                    {
                        dMaximalDistance = dSegDist;
                    }
                }
            }
            // Returns 100000 when no edge qualifies.
            return dMaximalDistance;
        }


        /// <summary>
        /// Gets the suggested radius from the list of radii in UserSettings
        /// </summary>
        /// <param name="dMinBorder">MinBorder</param>
        /// <param name="dSheetThickness">Sheet thickness</param>
        /// <returns></returns>
        public static double GetSuggestedRadius(double dMinBorder, double dSheetThickness)
        {
            double dSuggestedRadius = 0.0;
            UnfoldSettings.Settings vSettings = UnfoldSettings.SettingsManager._settings;

            // The radius is chosen from the table entries returned for the current Ep setting.
            var veLineSettings = UnfoldSettings.SettingsManager.GetVESettings(false, vSettings.Ep, true);
            if (veLineSettings.Count() > 0)
            {
                double dDeltaRadius = 1000000;
                double dDeltaBorder = 1000000;
                double dDiffRadius, dDiffBorder;
                int iIndex = 0;
                for (int i = 0; i < veLineSettings.Count(); i++)
                {
                    dDiffRadius = Math.Abs(veLineSettings[i]._dIR - dSheetThickness);
                    dDiffBorder = Math.Abs(veLineSettings[i]._dMF - dMinBorder);
                    // An entry is taken only when it is closer on both radius and border at once,
                    // so a row better on just one criterion is skipped; index 0 is the default.
                    if ((dDiffRadius < dDeltaRadius) && (dDiffBorder < dDeltaBorder))
                    {
                        dDeltaRadius = dDiffRadius;
                        dDeltaBorder = dDiffBorder;
                        iIndex = i;
                    }
                }
                dSuggestedRadius = veLineSettings[iIndex]._dIR;
            }
            // Returns 0 when the table is empty.
            return dSuggestedRadius;
        }


        /// <summary>
        /// Gets the middle point from an ICurve curve
        /// </summary>
        /// <param name="curve"></param>
        /// <returns></returns>
        static Point3D GetMiddle(ICurve curve)
        {
            Point3D middle = null;
            if (curve != null)
            {
                double dStart;
                // The curve parameters of both end points are averaged, giving the parameter
                // midpoint rather than the arc-length midpoint.
                curve.Project(curve.StartPoint, out dStart);
                double dEnd;
                curve.Project(curve.EndPoint, out dEnd);
                double dMiddle = (dStart + dEnd) / 2;
                middle = curve.PointAt(dMiddle);
            }
            return middle;
        }


        /// <summary>
        /// Gets the offset value for linear dimension in fucntion of fold type a (curvature).
        /// </summary>
        /// <param name="decalage"></param>
        /// <param name="dAngle"></param>
        /// <param name="dRadius"></param>
        /// <param name="sheetThickness"></param>
        /// <param name="iCota_startFace"></param>
        public static void GetOffset(ref double decalage, double dAngle, double dRadius, double sheetThickness, int iCota_startFace)
        {
            // Both branches below are identical, so the 90 degree split does not change the
            // result.
            double dTg;
            if (Math.Abs(dAngle) <= 90.0)
            {
                // Face code 3 uses the radius plus thickness; codes other than 2, 3, 4, 6 and 7
                // leave decalage unchanged.
                if (iCota_startFace == 3)
                {
                    decalage = dRadius + sheetThickness;
                }
                else if (iCota_startFace == 6)
                {
                    // Half-angle cosine scaling, e.g. angle 90, radius 2, thickness 1 gives 3 ×
                    // 0.7071 ≈ 2.12.
                    dTg = Math.Abs(Math.Cos(dAngle / 2.0 * Math.PI / 180.0));
                    if (Math.Abs(dTg) > 1E-10)
                    {
                        decalage = (dRadius + sheetThickness) * dTg;
                    }
                    else
                    {
                        decalage = 0;
                    }
                }
                else if (iCota_startFace == 7)
                {
                    dTg = Math.Abs(Math.Cos(dAngle / 2.0 * Math.PI / 180.0));
                    if (Math.Abs(dTg) > 1E-10)
                    {
                        decalage = dRadius * dTg;
                    }
                    else
                    {
                        decalage = 0;
                    }
                }
                else if (iCota_startFace == 2)
                {
                    // Half-angle tangent division, e.g. angle 90, radius 2, thickness 1 gives 3 /
                    // 1 = 3; a zero tangent gives 0 instead of dividing by it.
                    dTg = Math.Abs(Math.Tan(dAngle / 2.0 * Math.PI / 180.0));
                    if (Math.Abs(dTg) > 1E-10)
                    {
                        decalage = (dRadius + sheetThickness) / dTg;
                    }
                    else
                    {
                        decalage = 0;
                    }
                }
                else if (iCota_startFace == 4)
                {
                    // Inner radius over the half-angle tangent, e.g. angle 60, radius 2 gives 2 /
                    // 0.577 ≈ 3.46.
                    dTg = Math.Abs(Math.Tan(dAngle / 2.0 * Math.PI / 180.0));
                    if (Math.Abs(dTg) > 1E-10)
                    {
                        decalage = dRadius / dTg;
                    }
                    else
                    {
                        decalage = 0;
                    }
                }
            }
            else
            {
                if (iCota_startFace == 3)
                {
                    decalage = dRadius + sheetThickness;
                }
                else if (iCota_startFace == 6)
                {
                    dTg = Math.Abs(Math.Cos(dAngle / 2.0 * Math.PI / 180.0));
                    if (Math.Abs(dTg) > 1E-10)
                    {
                        decalage = (dRadius + sheetThickness) * dTg;
                    }
                    else
                    {
                        decalage = 0;
                    }
                }
                else if (iCota_startFace == 7)
                {
                    dTg = Math.Abs(Math.Cos(dAngle / 2.0 * Math.PI / 180.0));
                    if (Math.Abs(dTg) > 1E-10)
                    {
                        decalage = dRadius * dTg;
                    }
                    else
                    {
                        decalage = 0;
                    }
                }
                else if (iCota_startFace == 2)
                {
                    dTg = Math.Abs(Math.Tan(dAngle / 2.0 * Math.PI / 180.0));
                    if (Math.Abs(dTg) > 1E-10)
                    {
                        decalage = (dRadius + sheetThickness) / dTg;
                    }
                    else
                    {
                        decalage = 0;
                    }
                }
                else if (iCota_startFace == 4)
                {
                    dTg = Math.Abs(Math.Tan(dAngle / 2.0 * Math.PI / 180.0));
                    if (Math.Abs(dTg) > 1E-10)
                    {
                        decalage = dRadius / dTg;
                    }
                    else
                    {
                        decalage = 0;
                    }
                }
            }
        }
    }
}
