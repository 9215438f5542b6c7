/*
 * Builds Eyeshot surface entities for one processed sheet object: cylindrical and conical bend
 * faces trimmed by its contours, side faces across the sheet thickness for cutting objects, and
 * cap and joint faces for stamped markings. For stamped markings it searches the shared
 * ProcSurfaceObjectList for the neighbouring objects whose stamped curves meet this one.
 * createConicalSurfaceFolding chains GetConicalSurfaces with DrawStampedObject. The 2D-export
 * method computes a bend rotation and adds folded contour curves directly to the shared viewport.
 * The field trans is written both by that method and by ComputeTransformationFromExtrudePart, so
 * whichever runs last sets it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;
using System.Windows.Forms;
using log4net;

using devDept.Eyeshot.Entities;
using devDept.Eyeshot;
using devDept.Geometry;
using System.Drawing;
using UnfoldSettings;
namespace UnfoldFileFormat
{
    public partial class ProcSurfaceObject
    {
        /// <summary>
        /// Returns an empty list when cylSurf is null, when there are no contours, when trimming
        /// throws one of the caught exceptions, or when trimming gives anything other than a single
        /// cylindrical surface. Otherwise it returns what getLinkedSurfaces builds from that
        /// surface and this object.
        /// </summary>
        private List<Surface> GetCylSurfaces(CylindricalSurf cylSurf, List<CompositeCurve> extContourCCRadiusInt, EXPORT_TYPE exportType, Boolean bDoNotDisplaySpecificMarking, Double dTolerance)
        {

            List<Surface> Result = new List<Surface>();
            Surface surface = null;

            if (cylSurf != null && extContourCCRadiusInt != null && extContourCCRadiusInt.Count > 0)
            {
                Surface[] surfacesOffset = null;
                try
                {
                    // Only the first composite curve is regenerated, using the caller's tolerance.
                    extContourCCRadiusInt[0].Regen(dTolerance);

                    // special case for 360 degree surfaces: it must create a single surface, so it need to build only one composite curve.
                    if (Angle == 360)
                    {
                        List<ICurve> CurveList = new List<ICurve>();
                        foreach (ICurve icurv in extContourCCRadiusInt[0].CurveList)
                        {
                            // Reverse works in place on the contour's own curves, so the caller's
                            // first contour stays reversed after this method returns. This also
                            // happens when the single-curve path below is not taken.
                            if (icurv.IsClosed)
                            {
                                icurv.Reverse();
                                CurveList.Add(icurv);
                            }
                        }

                        // A single closed curve is not enough. In that case surfacesOffset stays
                        // null and the general trim below runs on the full contour list.
                        if (CurveList.Count > 1)
                        {
                            for (int i = 1; i < extContourCCRadiusInt.Count; i++)
                            {
                                CurveList.Add(extContourCCRadiusInt[i]);
                            }
                            surfacesOffset = cylSurf.GetSurface(CurveList.ToArray());
                        }

                    }

                    if (surfacesOffset == null)
                    {
                        surfacesOffset = cylSurf.GetSurface(extContourCCRadiusInt.ToArray());
                    }
                    // The check compares the runtime type name as a string. A trim that splits
                    // into two or more pieces is rejected.
                    if (surfacesOffset.Count() == 1 && surfacesOffset[0].GetType().Name == "CylindricalSurface")
                    {
                        surface = surfacesOffset[0];
                    }
                }
                catch (IndexOutOfRangeException exC)
                {
                    // Each caught failure leaves surface null, so the method returns the empty
                    // list.
                    surfacesOffset = null;
                }
                catch (System.ArgumentException exA)
                {
                    surfacesOffset = null;
                }
                catch (System.OutOfMemoryException exMem)
                {
                    surfacesOffset = null;
                }
            }

            if (surface != null)
            {
                Result = CustomLib3D.getLinkedSurfaces(surface, this);
            }

            return Result;
        }

        /// <summary>
        /// Returns one side face per line or arc edge of extContourAdapt, swept along
        /// depthDirection. Edges of any other type add nothing. Folding objects get an empty list.
        /// </summary>
        private List<Surface> GetSheetThicknessSurfaces()
        {
            List<Surface> Result = new List<Surface>();

            if (!bFoldingObject)
            {
                // thickness of contour amde only for cutting objects

                Surface planarSurface;
                foreach (CustomEdge edge in extContourAdapt.Edges)
                {
                    planarSurface = null;
                    if (edge.IEdgeType == EdgeType.Line)
                    {
                        // The four corners are the edge ends at the base and the same ends shifted
                        // by depthDirection. They are joined in loop order P0, P0+d, P1+d, P1 so
                        // the quad closes without crossing.
                        Point3D pEdge0P0 = edge.P0.Clone() as Point3D;
                        Point3D pEdge0P1 = edge.P0 + depthDirection;
                        Point3D pEdge1P1 = edge.P1 + depthDirection;
                        Point3D pEdge1P0 = edge.P1.Clone() as Point3D;
                        List<ICurve> curveList = new List<ICurve>() { new Line(pEdge0P0, pEdge0P1), new Line(pEdge0P1, pEdge1P1), new Line(pEdge1P1, pEdge1P0), new Line(pEdge1P0, pEdge0P0) };
                        CompositeCurve cc = CustomLib2D.CreateCompositeCurve(curveList);
                        // The plane is derived from the loop itself, so the face normal follows
                        // the loop's winding.
                        Plane plane = CustomLib3D.GetOrientedPlaneSub(cc);
                        planarSurface = CustomLib3D.CreatePlanarSurface(new List<ICurve>() { cc }, plane);
                    }
                    else if (edge.IEdgeType == EdgeType.Arc)
                    {
                        List<ICurve> curveList = new List<ICurve>();

                        // Line
                        curveList.Add(new Line(edge.P0, edge.P0 + depthDirection));

                        // Upper Arc
                        curveList.Add(new Arc(edge.P0 + depthDirection, edge.PM + depthDirection, edge.P1 + depthDirection, false));

                        // Line
                        curveList.Add(new Line(edge.P1 + depthDirection, edge.P1));

                        // The lower arc runs backwards from P1 through PM to P0, so the loop ends
                        // where the first line started.
                        Arc aArc = new Arc(edge.P1, edge.PM, edge.P0, false);
                        curveList.Add(aArc);
                        CompositeCurve cc = CustomLib2D.CreateCompositeCurve(curveList);
                        // The cylinder axis passes through the arc centre parallel to
                        // depthDirection. For example, a centre at (0,0,0) with a depth of (0,0,2)
                        // gives an axis from z=0 to z=2, and the face has the arc's radius.
                        Segment3D axis = new Segment3D(aArc.Center, aArc.Center + depthDirection);


                        planarSurface = CustomLib3D.CreateCylindricalSurface(axis, aArc.Radius, new List<CompositeCurve>() { cc });

                    }

                    if (planarSurface != null)
                    {
                        Result.Add(planarSurface);
                    }
                }
            }

            return Result;
        }

        /// <summary>
        /// Returns a one-element list holding the trimmed cone, or an empty list when conicalSurf
        /// is null, trimming fails, or the result is neither one conical piece nor two joinable
        /// ones.
        /// </summary>
        private List<Surface> GetConicalSurfaces(ConicalSurf conicalSurf, List<CompositeCurve> extContourCCRadiusInt, EXPORT_TYPE exportType, Boolean bDoNotDisplaySpecificMarking, Double dTolerance)
        {

            Surface surface = null;

            if (conicalSurf != null)
            {
                Surface[] surfacesOffset = null;
                try
                {
                    // On an empty contour list the List indexer throws
                    // ArgumentOutOfRangeException. That type derives from ArgumentException, so it
                    // is caught below and the method returns an empty list.
                    extContourCCRadiusInt[0].Regen(dTolerance);

                    surfacesOffset = conicalSurf.GetSurface(extContourCCRadiusInt.ToArray(), false);
                    if (surfacesOffset.Count() == 1 && surfacesOffset[0].GetType().Name == "ConicalSurface")
                    {
                        surface = surfacesOffset[0];
                    }
                    else if (surfacesOffset.Count() == 2 && surfacesOffset[0].GetType().Name == "ConicalSurface" && surfacesOffset[1].GetType().Name == "ConicalSurface")
                    {
                        // When the trim produces two conical pieces, they are merged into a single
                        // surface.
                        surface = CustomLib3D.JoinConical(new CustomEntity(surfacesOffset[0]), new CustomEntity(surfacesOffset[1]));
                    }

                }
                catch (IndexOutOfRangeException exC)
                {
                    surfacesOffset = null;
                }
                catch (System.ArgumentException exA)
                {
                    surfacesOffset = null;
                }
            }

            // The returned list has one element when a conical surface was built, and is empty
            // otherwise.
            return surface != null ? new List<Surface>() { surface } : new List<Surface>();
        }

        /// <summary>
        /// Builds the cone from the object's axis, centre, radius and half angle, trims it with the
        /// mesh contours, and optionally appends purple stamped-marking faces. If the axis, centre
        /// or contour list is missing, it returns an empty list.
        /// </summary>
        public List<Entity> createConicalSurfaceFolding(EXPORT_TYPE exportType, Boolean bDoNotDisplaySpecificMarking)
        {
            List<Entity> entityList = new List<Entity>();

            Double dTolerance = UserMode._dTolerance;

            if (_vAxis == null || _pCenter == null || _lMeshContours == null)
            {
                return entityList;
            }

            List<CompositeCurve> extContourCCRadiusInt = new List<CompositeCurve>();
            // Contours without a composite curve are skipped rather than passed to the trim.
            foreach (CustomContour singleContour in _lMeshContours)
            {
                if (singleContour.CompositeCurve != null)
                {
                    extContourCCRadiusInt.Add(singleContour.CompositeCurve);
                }
            }

            // crea il cono

            Segment3D oAxis = new Segment3D(_pCenter - _vAxis, _pCenter + _vAxis);

            // Each vector runs from the foot of an original edge end on the axis out to that end,
            // giving the radial offset of that point.
            Vector3D v1 = new Vector3D(_origEdgeP1.ProjectTo(oAxis), _origEdgeP1);
            Vector3D v2 = new Vector3D(_origEdgeP2.ProjectTo(oAxis), _origEdgeP2);

            // The larger radial vector becomes the cone's reference direction. For example,
            // lengths 10 and 25 select v2. Equal lengths also select v2.
            Vector3D vRef = v1.Length > v2.Length ? v1 : v2;
            vRef.Normalize();

            ConicalSurf conicalSurf = new ConicalSurf(_pCenter, _vAxis,
                vRef, dRadius, _dRadHalfAngle, 0);

            List<Surface> lConeSurf = GetConicalSurfaces(conicalSurf, extContourCCRadiusInt,
                exportType, bDoNotDisplaySpecificMarking, dTolerance);

            entityList.AddRange(lConeSurf);

            // The marking faces get an entity-level colour so they stand out from the cone.
            if (!bDoNotDisplaySpecificMarking)
            {
                List<Surface> listSurfacesThickness = DrawStampedObject();
                foreach (Surface surface in listSurfacesThickness)
                {
                    surface.ColorMethod = colorMethodType.byEntity;
                    surface.Color = Color.Purple;
                    entityList.Add(surface);
                }
            }

            return entityList;

        }
        /// <summary>
        /// For each stamped curve, it creates a surface.
        /// The search is on the stamped curve (of this particular object) and the list of the complete prospective
        /// object first to find the possible parent
        /// </summary>
        /// <returns>List of common surface object</returns>
        private List<Surface> DrawStampedObject()
        {
            // Folding objects get stamped faces linked to the parent and neighbouring objects.
            // Other objects get a pair of caps around each closed stamped drawing.
            List<Surface> lResult = new List<Surface>();

            if (FoldingObject)
            {
                ProcSurfaceObjectList.getProcSurfObjIndex(sObjectName);

                // look for index of parent
                Double tol = UserMode._dTolerance;

                foreach (CustomContour singleContour in this.intContour)
                {
                    ICurve parentCurve = null, currentCurve = null, childCurve = null;
                    int index = 0, index2 = 0;

                    Vector3D depthDirectionTmp = null;
                    if (singleContour.ContourType == ContourType.StampedDrawing)
                    {

                        // This curve is taken from the contour without cloning, so the Reverse
                        // calls below change the contour itself.
                        currentCurve = singleContour.CompositeCurve.CurveList[0];

                        // When no object carries the parent block name, the index is -1 and the
                        // parent search is skipped. The child search below still runs.
                        index = ProcSurfaceObjectList.getProcSurfObjIndex(sParentBlockName);
                        Boolean bEdgeFound = false;
                        if (index > -1)
                        {
                            // The thickness offset is the parent's depth direction, negated when
                            // the parent is not interior-oriented.
                            if (IsInteriorParentOriented())
                            {
                                depthDirectionTmp = ProcSurfaceObjectList.ProcSurfObj[index].DepthDirection;
                            }
                            else
                            {
                                depthDirectionTmp = ProcSurfaceObjectList.ProcSurfObj[index].DepthDirection * -1;
                            }

                            // In the non-interior case, the current curve's ends are shifted back
                            // by the parent depth before they are compared with the parent's edge
                            // ends.
                            Vector3D vAdjust = IsInteriorParentOriented() ? new devDept.Geometry.Vector3D() : ProcSurfaceObjectList.ProcSurfObj[index].DepthDirection;

                            foreach (CustomContour c in ProcSurfaceObjectList.ProcSurfObj[index].IntContour)
                            {
                                CompositeCurve ccParentCurve;
                                if (IsInteriorParentOriented())
                                {
                                    ccParentCurve = c.CompositeCurve.Clone() as CompositeCurve;
                                }
                                else
                                {
                                    ccParentCurve = c.CompositeCurve.Clone() as CompositeCurve;
                                    // depthDirectionTmp here is the negated parent depth, so this
                                    // translation moves the clone forward by the parent depth.
                                    ccParentCurve.Translate(-1 * depthDirectionTmp);
                                }
                                if (c.ContourType == ContourType.Stamped)
                                {
                                    // The four cases orient both curves so that the matched point
                                    // becomes the parent's end and the current curve's start. A
                                    // match at P0 reverses the parent, and a match at the current
                                    // curve's end reverses the current curve.
                                    if (c.Edges[0].P0.DistanceTo(currentCurve.StartPoint - vAdjust) < tol)
                                    {
                                        parentCurve = ccParentCurve.CurveList[0];
                                        parentCurve.Reverse();
                                        bEdgeFound = true;
                                    }
                                    else if (c.Edges[0].P1.DistanceTo(currentCurve.StartPoint - vAdjust) < tol)
                                    {
                                        parentCurve = ccParentCurve.CurveList[0];
                                        bEdgeFound = true;
                                    }
                                    else if (c.Edges[0].P0.DistanceTo(currentCurve.EndPoint - vAdjust) < tol)
                                    {
                                        currentCurve.Reverse();
                                        parentCurve = ccParentCurve.CurveList[0];
                                        parentCurve.Reverse();
                                        bEdgeFound = true;
                                    }
                                    else if (c.Edges[0].P1.DistanceTo(currentCurve.EndPoint - vAdjust) < tol)
                                    {
                                        currentCurve.Reverse();
                                        parentCurve = ccParentCurve.CurveList[0];
                                        bEdgeFound = true;
                                    }
                                }
                                // The first stamped contour that matches wins, and the remaining
                                // contours of the parent are ignored.
                                if( bEdgeFound)
                                {
                                    break;
                                }

                            }
                        }


                        // The child search scans every object in the shared list. It looks for a
                        // stamped contour whose first edge touches the current curve's end, with
                        // no depth shift applied.
                        index2 = 0;
                        Int32 size2 = ProcSurfaceObjectList.ProcSurfObj.Count;
                        Boolean bChildFound = false;
                        // When a child is found, index2 stays at that object's position. If none
                        // is found, it ends at the list count but is not read, because childCurve
                        // is then null.
                        for ( ; index2 < size2; index2++)
                        {
                            foreach (CustomContour c in ProcSurfaceObjectList.ProcSurfObj[index2].IntContour)
                            {
                                if (c.ContourType == ContourType.Stamped)
                                {
                                    // The child is reversed when the match is at its P1, so it
                                    // always starts at the current curve's end.
                                    if( c.Edges[0].P0.DistanceTo(currentCurve.EndPoint) < tol )
                                    {
                                        childCurve = c.CompositeCurve.CurveList[0];
                                        bChildFound = true;
                                    } else if( c.Edges[0].P1.DistanceTo(currentCurve.EndPoint) < tol)
                                    {
                                        childCurve = c.CompositeCurve.CurveList[0];
                                        childCurve.Reverse();
                                        bChildFound = true;
                                    }
                                }
                                if (bChildFound)
                                {
                                    break;
                                }

                            }
                            if (bChildFound)
                            {
                                break;
                            }
                        }


                    }

                    // The parent curve closed by its chord gives one cap, and a copy shifted by
                    // depthDirectionTmp gives the opposite cap.
                    if (parentCurve != null)
                    {
                        CompositeCurve ccPar = CustomLib2D.CreateCompositeCurve(new List<ICurve>() 
                            { parentCurve, 
                                new Line(parentCurve.EndPoint, parentCurve.StartPoint)});
                        CompositeCurve ccParOff = ccPar.Clone() as CompositeCurve;
                        ccParOff.Translate(depthDirectionTmp);
                        lResult.Add( CustomLib3D.CreatePlanarSurface(ccPar));
                        lResult.Add(CustomLib3D.CreatePlanarSurface(ccParOff));
                    }
                    // A degenerate child curve that collapses to a point gets no caps.
                    if (childCurve != null &&  !childCurve.IsPoint )
                    {
                        CompositeCurve ccChi = CustomLib2D.CreateCompositeCurve(new List<ICurve>() 
                        { childCurve, 
                                new Line(childCurve.EndPoint, childCurve.StartPoint)});
                        CompositeCurve ccChiOff = ccChi.Clone() as CompositeCurve;
                        ccChiOff.Translate(ProcSurfaceObjectList.ProcSurfObj[index2].depthDirection);
                        lResult.Add( CustomLib3D.CreatePlanarSurface(ccChi));
                        lResult.Add(CustomLib3D.CreatePlanarSurface(ccChiOff));
                    }
                    if (parentCurve != null && childCurve != null )
                    {
                        CompositeCurve ccJoint;
                        CompositeCurve ccJointOff;

                        // The vertex order is chosen so the quad does not self-cross. For example,
                        // a parent from (0,0) to (10,0) and a child from (0,5) to (10,5) give
                        // start distances of 5 against about 11.2, so the parent end is joined to
                        // the child end.
                        if (parentCurve.StartPoint.DistanceTo(childCurve.StartPoint) < parentCurve.StartPoint.DistanceTo(childCurve.EndPoint))
                        {
                            ccJoint = CustomLib2D.CreateCompositeCurve(new List<ICurve>()
                            {    new Line(parentCurve.StartPoint, parentCurve.EndPoint),
                                new Line(parentCurve.EndPoint, childCurve.EndPoint),
                                new Line(childCurve.EndPoint, childCurve.StartPoint), 
                                new Line(childCurve.StartPoint, parentCurve.StartPoint)});
                            // In the offset quad, parent corners move by the parent offset and
                            // child corners move by the child object's depthDirection. The two
                            // offsets can differ.
                            ccJointOff = CustomLib2D.CreateCompositeCurve(new List<ICurve>()
                            {   new Line(parentCurve.StartPoint + depthDirectionTmp, parentCurve.EndPoint + depthDirectionTmp),
                                new Line(parentCurve.EndPoint + depthDirectionTmp, childCurve.EndPoint + ProcSurfaceObjectList.ProcSurfObj[index2].depthDirection),
                                new Line(childCurve.EndPoint + ProcSurfaceObjectList.ProcSurfObj[index2].depthDirection, childCurve.StartPoint + ProcSurfaceObjectList.ProcSurfObj[index2].depthDirection), 
                                new Line(childCurve.StartPoint + ProcSurfaceObjectList.ProcSurfObj[index2].depthDirection, parentCurve.StartPoint + depthDirectionTmp) });
                        }
                        else
                        {
                            ccJoint = CustomLib2D.CreateCompositeCurve(new List<ICurve>()
                            {    new Line(parentCurve.StartPoint, parentCurve.EndPoint),
                                new Line(parentCurve.EndPoint, childCurve.StartPoint),
                                new Line(childCurve.StartPoint, childCurve.EndPoint), 
                                new Line(childCurve.EndPoint, parentCurve.StartPoint)});
                            ccJointOff = CustomLib2D.CreateCompositeCurve(new List<ICurve>()
                            {   new Line(parentCurve.StartPoint + depthDirectionTmp, parentCurve.EndPoint + depthDirectionTmp),
                                new Line(parentCurve.EndPoint + depthDirectionTmp, childCurve.StartPoint + ProcSurfaceObjectList.ProcSurfObj[index2].depthDirection),
                                new Line(childCurve.StartPoint + ProcSurfaceObjectList.ProcSurfObj[index2].depthDirection, childCurve.EndPoint + ProcSurfaceObjectList.ProcSurfObj[index2].depthDirection), 
                                new Line(childCurve.EndPoint + ProcSurfaceObjectList.ProcSurfObj[index2].depthDirection, parentCurve.StartPoint + depthDirectionTmp) });
                        }


                        Surface s = CustomLib3D.CreatePlanarSurface(ccJoint);
                        // Both joint faces are made non-selectable. The cap faces above keep the
                        // default.
                        s.Selectable = false;
                        Surface sOff = CustomLib3D.CreatePlanarSurface(ccJointOff);
                        sOff.Selectable = false;

                        lResult.Add(s);
                        lResult.Add(sOff);

                    }

                }

            }
            else
            {
                // for exporting contour (WMF) only contour 2d

                foreach (CustomContour singleContour in this.intContour)
                {
                    if (singleContour.ContourType == ContourType.StampedDrawing)
                    {

                        // Only closed, non-degenerate drawings get caps, because each one becomes
                        // a planar face.
                        if (CustomLib2D.IsClosedCurve(singleContour.CompositeCurve) && !singleContour.CompositeCurve.IsPoint)
                        {
                            Vector3D depthDirectionTmp = this.depthDirection.Clone() as Vector3D;
                            // Each cap sits 0.1 outside the sheet. With a depth of length 2, the
                            // lower cap lands at -0.1 and the upper one at 2.1 along the depth.
                            depthDirectionTmp.Length = 0.1;

                            Surface mesh = CustomLib3D.CreatePlanarSurface(singleContour.CompositeCurve);
                            mesh.Selectable = false;
                            CompositeCurve cloned = singleContour.CompositeCurve.Clone() as CompositeCurve;
                            cloned.Translate(this.depthDirection + depthDirectionTmp);
                            Surface surface = CustomLib3D.CreatePlanarSurface(cloned);
                            surface.Selectable = false;

                            mesh.Translate(-1 * depthDirectionTmp);

                            lResult.Add(mesh);
                            lResult.Add(surface);
                        }


                    }

                }


            }

            return lResult;
        }

        /// <summary>
        /// Returns -1 when there are no contour curves or when Direction has no component along the
        /// parent depth, and 0 otherwise. Both out points are always left null. It also sets trans
        /// and adds curves to the shared viewport.
        /// </summary>
        public Int32 createSurfaceFoldingFor2DExport(out Point3D pNextOrigEdgeP1, out Point3D pNextOrigEdgeP2)
        {
            pNextOrigEdgeP1 = null;
            pNextOrigEdgeP2 = null;

            // The angle is the negated bend angle in radians. For example, dAngle 90 gives -π/2,
            // so the rotation below turns by +π/2.
            double dExtentionAngle = -((dAngle * Math.PI) / 180);

            CompositeCurve ccolllPoints = null;
            List<CompositeCurve> lccRadious = null;
            // Both composite curves are filled from the object's custom contours through the ref
            // parameters.
            UpdateCompositeCurvesFromCustomContours(ref ccolllPoints, ref lccRadious);

            if (ccolllPoints == null || ccolllPoints.CurveList.Count() == 0)
            {
                return -1;
            }


            // giro per mettere sotto il pezzo estruso!
            // riporto il punto opposto alla stessa distanza del depth
            // devo avere percio' tre punti
            // uno da cui estrudo, uno opposto come ora, e il terzo rispetto al piano che li contiene

            // prima estrudo il punto

            Vector3D onlyDir = ProcSurfaceObjectList.getProcSurfObjDepthDirection(sParentBlockName).Clone() as Vector3D;
            // Lengthening the direction to 100000 makes a long line through _origEdgeP1 along the
            // parent depth, used as the projection target.
            onlyDir.Length = 100000;

            Segment3D axis = new Segment3D((_origEdgeP1 + onlyDir), (_origEdgeP1 - onlyDir));
            Point3D ref0 = (_origEdgeP1 + Direction).ProjectTo(axis);
            // This is the part of Direction that lies along the parent depth line.
            Vector3D third = new Vector3D(this._origEdgeP1, ref0);

            // A zero vector means Direction is perpendicular to the parent depth, so no thickness
            // side can be chosen.
            if (third.IsZero)
            {
                return -1;
            }

            // The vector keeps its sign but takes the sheet thickness as its length, giving the
            // offset to the opposite face.
            third.Length = sheetThickness;

            IList<Point3D> coolRef3Points = new List<Point3D>();
            foreach (ICurve curve in ccolllPoints.CurveList)
            {
                coolRef3Points.Add(curve.StartPoint);
            }



            // The plane is built from the start points of the first three curves, so the contour
            // needs at least three curves.
            devDept.Eyeshot.Entities.Surface surfaceFromContours = CustomLib3D.CreatePlanarSurface(ccolllPoints, new Plane(coolRef3Points[0], coolRef3Points[1], coolRef3Points[2]));

            Segment3D segmentB = new Segment3D(this._origEdgeP1, this._origEdgeP2);

            // This cross product lies in the parent sheet plane and is perpendicular to the
            // original edge.
            Vector3D vetDepth = Vector3D.Cross(new Vector3D(this._origEdgeP1, this._origEdgeP2), ProcSurfaceObjectList.getProcSurfObjDepthDirection(sParentBlockName));
            Vector3D depthNorm = ProcSurfaceObjectList.getProcSurfObjDepthDirection(sParentBlockName).Clone() as Vector3D;
            // The bend axis is placed on the side given by the parent depth, flipped for
            // interior-oriented parents.
            if (IsInteriorParentOriented())
            {
                depthNorm.Negate();
            }

            Vector3D depthNormt = depthNorm.Clone() as Vector3D;
            double dRadiusForVisual = dRadius;
            // The bend axis is the original edge shifted by the bend radius.
            depthNormt.Length = dRadiusForVisual;

            // axis origin segment
            Segment3D axisRep = new Segment3D((_origEdgeP1 + depthNormt), (_origEdgeP2 + depthNormt));
            // The rotation is stored in the field trans, where later code reads it.
            trans = new Rotation(-dExtentionAngle, axisRep.P0, axisRep.P1);

            // rotate to pla5Vce on "vertical" plane
            vetDepth.TransformBy(trans);


            // The in-plane direction is first rotated onto the bent flange, then lengthened to
            // 10000 and laid out from the edge midpoint.
            vetDepth.Length = 10000;
            Point3D pMidPoint = segmentB.MidPoint;
            Segment3D normMidPoint = new Segment3D(pMidPoint, pMidPoint + vetDepth);

            // projection on normal vector of max extent.
            Point3D pFurthest = (pMidPoint).Clone() as Point3D;
            // The search starts at the midpoint, at distance zero, and keeps the contour vertex
            // whose projection lies farthest along that line.
            foreach (CustomEdge edge in this.extContourAdapt.Edges)
            {
                if (edge.P0.ProjectTo(normMidPoint).DistanceTo(pMidPoint) > pFurthest.ProjectTo(normMidPoint).DistanceTo(pMidPoint))
                {
                    pFurthest = edge.P0;
                }
                if (edge.P1.ProjectTo(normMidPoint).DistanceTo(pMidPoint) > pFurthest.ProjectTo(normMidPoint).DistanceTo(pMidPoint))
                {
                    pFurthest = edge.P1;
                }
            }

            // The line is trimmed to end at the farthest projected vertex, which sets how far the
            // folded surface reaches.
            normMidPoint = new Segment3D(pMidPoint, pFurthest.ProjectTo(normMidPoint));

            // crea la superficie estrusa

            List<CompositeCurve> lcoll = CreateSurfaceFoldingFromContours(extContourAdapt, segmentB, dRadiusForVisual, axisRep, normMidPoint, CustomLib3D.ISamplingResolution);

            // The result must hold at least three curves. Only the first and third are added to
            // the viewport.
            ProcSurfaceObjectList.SingleViewportLayout.Entities.Add(lcoll[0]);
            ProcSurfaceObjectList.SingleViewportLayout.Entities.Add(lcoll[2]);

            // work on highest plane

            CustomContour ctemp = new CustomContour(this.extContourAdapt);

            // The second pass works on a copy of the contour moved by the opposite of third, onto
            // the other face of the sheet.
            Vector3D third2 = third.Clone() as Vector3D;
            third2.Negate();
            ctemp.Translate(third2);


            // This time the in-plane direction uses the contour surface's normal and is not
            // rotated by trans.
            vetDepth = Vector3D.Cross(new Vector3D(this._origEdgeP1 + third2, this._origEdgeP2 + third2), surfaceFromContours.Normal(0.0d, 0.0d));

            vetDepth.Length = 10000;

            segmentB = new Segment3D((this._origEdgeP1 + third2), (this._origEdgeP2 + third2));
            pMidPoint = segmentB.MidPoint;
            normMidPoint = new Segment3D(pMidPoint, pMidPoint + vetDepth);

            pFurthest = (pMidPoint).Clone() as Point3D;
            foreach (CustomEdge edge in ctemp.Edges)
            {
                if (edge.P0.ProjectTo(normMidPoint).DistanceTo(pMidPoint) > pFurthest.ProjectTo(normMidPoint).DistanceTo(pMidPoint))
                {
                    pFurthest = edge.P0;
                }
                if (edge.P1.ProjectTo(normMidPoint).DistanceTo(pMidPoint) > pFurthest.ProjectTo(normMidPoint).DistanceTo(pMidPoint))
                {
                    pFurthest = edge.P1;
                }
            }

            normMidPoint = new Segment3D(pMidPoint, pFurthest.ProjectTo(normMidPoint));

            // The same bend axis axisRep is reused, so both faces fold about one axis.
            lcoll = CreateSurfaceFoldingFromContours(ctemp, segmentB, dRadiusForVisual, axisRep, normMidPoint, CustomLib3D.ISamplingResolution);

            ProcSurfaceObjectList.SingleViewportLayout.Entities.Add(lcoll[0]);
            ProcSurfaceObjectList.SingleViewportLayout.Entities.Add(lcoll[2]);

            return 0;
        }


        /// <summary>
        /// Only folding objects are affected. It sets trans to the inverse of a rotation about the
        /// next object's original edge.
        /// </summary>
        public void ComputeTransformationFromExtrudePart()
        {

            if (this.FoldingObject)
            {
                // The angle is π minus the bend angle in radians. For example, dAngle 90 gives
                // π/2, and dAngle 180 gives 0.
                double dExtentionAngle = Math.PI - ((dAngle * Math.PI) / 180);

                int index = ProcSurfaceObjectList.getProcSurfObjIndex(this.ObjectName);

                // The next object in the shared list supplies the depth and the edge. If this
                // object's name is not found, -1 plus one selects the first object.
                Vector3D depthNorm = ProcSurfaceObjectList.ProcSurfObj[index + 1].DepthDirection.Clone() as Vector3D;

                Vector3D depthNormt = depthNorm.Clone() as Vector3D;
                double dRadiusForVisual = dRadius;
                depthNormt.Length = dRadiusForVisual;

                // axis origin segment
                Segment3D axisRep = new Segment3D((ProcSurfaceObjectList.ProcSurfObj[index + 1]._origEdgeP1 - depthNormt),
                    (ProcSurfaceObjectList.ProcSurfObj[index + 1]._origEdgeP2 - depthNormt));
                // The axis is the next object's edge shifted against its depth by this object's
                // radius.
                trans = new Rotation(dExtentionAngle, axisRep.P0, axisRep.P1);

                // trans then holds the inverse of that rotation, replacing any value set earlier.
                trans.Invert();
            }
        }
    }

}
