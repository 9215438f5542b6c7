/*
 * Builds and uses the neighbour lists that link the objects held in the shared procSurfObj
 * collection, so that bent or extruded surfaces can be adapted where they meet.
 * detectNeighboorsForExtrudeObject compares one object's original edge with every other object's
 * edge and parent geometry. It records a DetectionType in both objects' SNeighbourList.
 * ComputeBisectorAdaptationForFoldingObject reads those entries for a folding object, moves a
 * corner of its adapted contour to a computed intersection, and prunes the list.
 * ComputeAdaptationForBisectorChildrenFoldingObject trims a child object's contour against the
 * BissectorInt neighbours of its parent, the same DetectionType the bisector method writes. All
 * three look objects up by name and compare distances against the shared tolerance.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnfoldFileFormat
{
    public partial class ProcSurfaceObjectList
    {
        /// <summary>
        /// Fills obj1.SNeighbourList by testing each other object's edge against obj1's edge. Each
        /// match also gets a reciprocal entry in the other object's list. Touching endpoints give
        /// StandardCorner, endpoints offset by the parent's depth give UpDown, folding parents that
        /// share edge points give Extend variants, and a surface hit near the ancestor gives
        /// Adaptation4. At the end, obj1 takes over the parent's classification for folding
        /// neighbours.
        /// </summary>
        public static int detectNeighboorsForExtrudeObject(ProcSurfaceObject obj1)
        {
            // Nothing reassigns ret, so the method returns -1 on every path; callers get its
            // effect through the neighbour lists it fills.
            int ret = -1;
            if (obj1 == null)
            {
                return ret;
            }
            // indexObj1 and indexParentObj1 are excluded from the scan below, so obj1 is never
            // compared with itself or its own parent.
            int indexObj1 = getProcSurfObjIndex(obj1.ObjectName);
            string parentObj1 = obj1.ParentBlockName;
            int indexParentObj1 = getProcSurfParentIndex(obj1.ObjectName);            
            // Looking up the parent index of the parent's name reaches one level further up the
            // ParentBlockName chain.
            int indexParentObj1of2 = getProcSurfParentIndex(parentObj1);
            // The list is replaced before any later early return, so an object with no parent or
            // with adaptation disabled ends up with an empty neighbour list, not a stale one.
            obj1.SNeighbourList = new List<NeighboorDetection>();
            // indexParentObj1 is used unchecked as an index further down, so the method must stop
            // here when the lookup gives -1.
            if (indexParentObj1 < 0)  //folding surface non trovata
            {
                return ret;
            }     
           
            string parentObjName = null;
            int indexParentObjParent = -1;
            string nameParentObjParent = null;
            int indexParentObjParent2 = -1;
            // Walks further up the chain: the name above the grandparent, its object index (used
            // for getEndSurfaceFolding) and the name found through its parent index, which later
            // identifies a specific candidate in the scan.
            if (indexParentObj1of2 > -1) //se obj1 ha ParentBlockName esiste parentObjNameof2 diverso da null
            {
                parentObjName = procSurfObj[indexParentObj1of2].ParentBlockName;
                if (parentObjName != null)
                {
                    indexParentObjParent = getProcSurfObjIndex(parentObjName);
                    indexParentObjParent2 = getProcSurfParentIndex(parentObjName);
                    if (indexParentObjParent2 > -1)
                    {
                        nameParentObjParent = procSurfObj[indexParentObjParent2].ObjectName;
                    }
                }
            }


            // The ancestor names are resolved before this check, but nothing is compared for an
            // object whose neighbour adaptation is switched off.
            if (!obj1.EnableNeighbourAdaptation)
            {
                return ret;
            }
            // The planar surface is taken from the adapted outer contour, so any earlier
            // adaptation of that contour is already included.
            devDept.Eyeshot.Entities.Surface obj1surface = obj1.GetPlanarSurfaceFromExtContourAdapt();

            devDept.Eyeshot.Entities.Surface tempobj2Surface = null;
            ICurve[] curves = null;

            // Only objects bent past 90 degrees that hang from a parent are rotated back about
            // their own original edge; a zero depth direction on either side stops the detection.
            if(obj1.Angle>90 && obj1.ParentBlockName!=null)
            {
                Vector3D direction = getProcSurfObjDepthDirection(obj1.ParentBlockName);
                direction.Normalize();
                Vector3D dirDepth = ((Vector2D)obj1.DepthDirection).Clone() as Vector3D;
                dirDepth.Normalize();
                // A zero vector cannot be normalised into a usable direction, so the method gives
                // up and leaves obj1's list empty.
                if (direction.IsZero || dirDepth.IsZero)
                {
                    return ret;
                }
                // For Angle = 120 this gives -(30) * PI / 180 ≈ -0.5236 rad, turning the surface
                // back by 30 degrees about the axis OrigEdgeP1 to OrigEdgeP2.
                double radsuperficie = -(obj1.Angle - 90) * System.Math.PI / 180;
                Transformation trans = new Rotation(radsuperficie, obj1.OrigEdgeP1, obj1.OrigEdgeP2);
                obj1surface.TransformBy(trans);
            }



            // Each remaining object is a candidate; the tests run in a fixed order, and at most
            // one classification is applied per candidate.
            for (int i = 0; i < procSurfObj.Count(); i++) //per tutte le superfici
            {
                #region CONDIZIONI
                if (i != indexObj1 && i != indexParentObj1)
                {
                    // The candidate's original edge is treated as a finite segment, and obj1's
                    // edge endpoints are projected onto it as segment parameters.
                    Segment3D lineobj2 = new Segment3D(procSurfObj[i].OrigEdgeP1, procSurfObj[i].OrigEdgeP2);
                    double offsetSegmentP1obj1 = lineobj2.ClosestPointTo(obj1.OrigEdgeP1);
                    double offsetSegmentP2obj1 = lineobj2.ClosestPointTo(obj1.OrigEdgeP2);

                    // An endpoint counts as touching when its projection lands within tolerance of
                    // the endpoint itself, meaning obj1's endpoint lies on the candidate's edge.
                    bool condPart1Ext = lineobj2.PointAt(offsetSegmentP1obj1).DistanceTo(obj1.OrigEdgeP1) < tolerance;
                    bool condPart2Ext = lineobj2.PointAt(offsetSegmentP2obj1).DistanceTo(obj1.OrigEdgeP2) < tolerance;
                    int indexParentObj2 = getProcSurfParentIndex(procSurfObj[i].ObjectName);

                    // The same projection is compared with obj1's endpoint moved by plus or minus
                    // the parent's DepthDirection, catching candidates that sit one depth step
                    // above or below obj1's edge.
                    bool condPart1Dep = lineobj2.PointAt(offsetSegmentP1obj1).DistanceTo(obj1.OrigEdgeP1+procSurfObj[indexParentObj1].DepthDirection)<tolerance ||
                     lineobj2.PointAt(offsetSegmentP1obj1).DistanceTo(obj1.OrigEdgeP1 - procSurfObj[indexParentObj1].DepthDirection) < tolerance;
                    bool condPart2Dep = lineobj2.PointAt(offsetSegmentP2obj1).DistanceTo(obj1.OrigEdgeP2 + procSurfObj[indexParentObj1].DepthDirection) < tolerance ||
                    lineobj2.PointAt(offsetSegmentP2obj1).DistanceTo(obj1.OrigEdgeP2 - procSurfObj[indexParentObj1].DepthDirection) < tolerance;


                    // Direct contact is checked first, so a candidate that both touches and lies
                    // at depth offset is classified StandardCorner, not UpDown.
                    if (condPart1Ext || condPart2Ext)  //STANDARD_CORNER
                    {
                        // Entries are unique by neighbour name. If a pairing already exists from
                        // an earlier call, its first classification is kept.
                        if (obj1.SNeighbourList.Where(x => x.NeighboorName.Equals(procSurfObj[i].ObjectName)).Count() == 0)
                        {
                            obj1.SNeighbourList.Add(new NeighboorDetection(procSurfObj[i].ObjectName, DetectionType.StandardCorner));
                        }

                        // The reciprocal entry goes into the candidate's list, so later calls for
                        // the candidate see obj1 even though its own list is rebuilt when it is
                        // processed.
                        if (procSurfObj[i].SNeighbourList.Where(x => x.NeighboorName.Equals(obj1.ObjectName)).Count() == 0)
                        {
                            procSurfObj[i].SNeighbourList.Add(new NeighboorDetection(obj1.ObjectName, DetectionType.StandardCorner));
                        }
                    }
                    else if (condPart1Dep || condPart2Dep) //UP_DOWN
                    {
                        if (obj1.SNeighbourList.Where(x => x.NeighboorName.Equals(procSurfObj[i].ObjectName)).Count() == 0)
                        {
                            obj1.SNeighbourList.Add(new NeighboorDetection(procSurfObj[i].ObjectName, DetectionType.UpDown));
                        }

                        if (procSurfObj[i].SNeighbourList.Where(x => x.NeighboorName.Equals(obj1.ObjectName)).Count() == 0)
                        {
                            procSurfObj[i].SNeighbourList.Add(new NeighboorDetection(obj1.ObjectName, DetectionType.UpDown));
                        }

                    }
                    else
                    {
                        // Both flags are reset for each candidate; isFoldingExtend also blocks the
                        // surface intersection test further down.
                        bool isFoldingExtend = false;
                        bool isFoldingExtendTrimmer = false;

                        // The folding tests apply only when the candidate has a parent and both
                        // parents are folding objects.
                        if (indexParentObj2 > -1 && procSurfObj[indexParentObj1].FoldingObject && procSurfObj[indexParentObj2].FoldingObject)
                        {
                            // True when the first selected parent-edge point of obj1's parent
                            // coincides, within tolerance, with any of the four edge points of the
                            // candidate's parent; the next condition does the same for the second
                            // point.
                            bool condP1FoldingP1 = procSurfObj[indexParentObj1].parentEdgeSelectedP1.DistanceTo(procSurfObj[indexParentObj2].OrigEdgeP1) < tolerance ||
                                                procSurfObj[indexParentObj1].parentEdgeSelectedP1.DistanceTo(procSurfObj[indexParentObj2].OrigEdgeP2) < tolerance ||
                                                procSurfObj[indexParentObj1].parentEdgeSelectedP1.DistanceTo(procSurfObj[indexParentObj2].parentEdgeSelectedP1) < tolerance ||
                                                procSurfObj[indexParentObj1].parentEdgeSelectedP1.DistanceTo(procSurfObj[indexParentObj2].parentEdgeSelectedP2) < tolerance;
                            bool condP2FoldingP1 = procSurfObj[indexParentObj1].parentEdgeSelectedP2.DistanceTo(procSurfObj[indexParentObj2].OrigEdgeP1) < tolerance ||
                                                procSurfObj[indexParentObj1].parentEdgeSelectedP2.DistanceTo(procSurfObj[indexParentObj2].OrigEdgeP2) < tolerance ||
                                                procSurfObj[indexParentObj1].parentEdgeSelectedP2.DistanceTo(procSurfObj[indexParentObj2].parentEdgeSelectedP1) < tolerance ||
                                                procSurfObj[indexParentObj1].parentEdgeSelectedP2.DistanceTo(procSurfObj[indexParentObj2].parentEdgeSelectedP2) < tolerance;

                            // When the candidate is the object found through the ancestor walk,
                            // the shared-point test is replaced. Instead, obj1's parent's original
                            // edge points are compared with the end edge returned by
                            // getEndSurfaceFolding on the ancestor.
                            if (nameParentObjParent != null && nameParentObjParent == procSurfObj[i].ObjectName)
                            {
                                Point3D edgeObjSurfT1;
                                Point3D edgeObjSurfT2;
                                procSurfObj[indexParentObjParent].getEndSurfaceFolding(out edgeObjSurfT1, out edgeObjSurfT2);

                                // If either end point comes back null, the conditions computed
                                // from the parent edges above stay in force.
                                if(edgeObjSurfT1!=null && edgeObjSurfT2!=null)
                                {
                                    condP1FoldingP1 = procSurfObj[indexParentObj1].OrigEdgeP1.DistanceTo(edgeObjSurfT1) < tolerance || procSurfObj[indexParentObj1].OrigEdgeP1.DistanceTo(edgeObjSurfT2) < tolerance;
                                    condP2FoldingP1 = procSurfObj[indexParentObj1].OrigEdgeP2.DistanceTo(edgeObjSurfT1) < tolerance || procSurfObj[indexParentObj1].OrigEdgeP2.DistanceTo(edgeObjSurfT2) < tolerance;
                                }                               
                            }


                            // A shared point makes this an extension pairing; the kind of
                            // extension depends on whether the candidate is the last folding
                            // level.
                            if (condP1FoldingP1 || condP2FoldingP1)
                            {
                                
                                isFoldingExtend = true;

                                // isLastFolding starts true, so if obj1's parent has no folding
                                // ancestor the pairing is treated as the last level.
                                int indexFolding0 = getProcSurfParentIndex(obj1.ParentBlockName);
                                bool isLastFolding = true;
                                if (indexFolding0 > -1)
                                {
                                    int indexFolding2 = getProcSurfParentIndex(procSurfObj[i].ParentBlockName);
                                    // Same folding ancestor on both sides means not last.
                                    // Otherwise the nested scan looks for a grandchild below the
                                    // candidate: any object whose parent is a child of the
                                    // candidate.
                                    if (indexFolding0 != indexFolding2)
                                    {
                                        foreach (ProcSurfaceObject procSurfObjecti in ProcSurfObj)
                                        {
                                            if (procSurfObjecti.ParentBlockName == procSurfObj[i].ObjectName)
                                            {
                                                foreach (ProcSurfaceObject procSurfObjectj in ProcSurfObj)
                                                {
                                                    if (procSurfObjectj.ParentBlockName == procSurfObjecti.ObjectName)
                                                    {
                                                        // One grandchild is enough, so both loops stop as
                                                        // soon as it is found.
                                                        isLastFolding = false;
                                                        break;
                                                    }
                                                }
                                                if (!isLastFolding)
                                                    break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        isLastFolding = false;
                                    }
                                }

                                // Last level gives Extend on obj1 and ExtendDT on the candidate;
                                // deeper chains give Extend2 and ExtendDT2.
                                if (isLastFolding)
                                {
                                    if (obj1.SNeighbourList.Where(x => x.NeighboorName.Equals(procSurfObj[i].ObjectName)).Count() == 0)
                                    {
                                        obj1.SNeighbourList.Add(new NeighboorDetection(procSurfObj[i].ObjectName, DetectionType.Extend));
                                    }
                                    if (procSurfObj[i].SNeighbourList.Where(x => x.NeighboorName.Equals(obj1.ObjectName)).Count() == 0)
                                    {
                                        procSurfObj[i].SNeighbourList.Add(new NeighboorDetection(obj1.ObjectName, DetectionType.ExtendDT));
                                    }
                                }
                                else
                                {
                                    if (obj1.SNeighbourList.Where(x => x.NeighboorName.Equals(procSurfObj[i].ObjectName)).Count() == 0)
                                    {
                                        obj1.SNeighbourList.Add(new NeighboorDetection(procSurfObj[i].ObjectName, DetectionType.Extend2));
                                    }
                                    
                                    if (procSurfObj[i].SNeighbourList.Where(x => x.NeighboorName.Equals(obj1.ObjectName)).Count() == 0)
                                    {
                                        procSurfObj[i].SNeighbourList.Add(new NeighboorDetection(obj1.ObjectName, DetectionType.ExtendDT2));
                                    }
                                } 
                                
                                
                            }



                        }


                        // The surface test runs only when no folding extension was found and
                        // neither object is itself a folding object.
                        if (!isFoldingExtend && !obj1.FoldingObject && !procSurfObj[i].FoldingObject)
                        {
                            // The candidate's surface gets the same over-90-degree rotation about
                            // its own edge that obj1's surface received.
                            tempobj2Surface = procSurfObj[i].GetPlanarSurfaceFromExtContourAdapt();
                            if (procSurfObj[i].Angle > 90 && procSurfObj[i].ParentBlockName != null)
                            {
                                double radsuperficie = -(procSurfObj[i].Angle - 90) * System.Math.PI / 180;
                                Transformation trans = new Rotation(radsuperficie, procSurfObj[i].OrigEdgeP1, procSurfObj[i].OrigEdgeP2);
                                tempobj2Surface.TransformBy(trans);
                            }


                            // Only the candidate identified by the ancestor walk is tested against
                            // the bend region, and only when its surface was built.
                            if (indexParentObjParent2 > -1 && tempobj2Surface != null && procSurfObj[indexParentObjParent2].ObjectName.Equals(procSurfObj[i].ObjectName))
                            {
                                // The rectangle covers obj1's bend zone. Its width is Radius +
                                // SheetThickness along obj1.Direction, and it is extended the same
                                // amount past each end of the edge. With edge length 100, Radius 2
                                // and thickness 1.5 it is 107 long and 3.5 wide.
                                Vector3D direction = ((Vector2D)obj1.Direction).Clone() as Vector3D;
                                direction.Length = obj1.Radius + obj1.SheetThickness;
                                Vector3D directionEdge = new Vector3D(obj1.OrigEdgeP1, obj1.OrigEdgeP2);
                                directionEdge.Length = obj1.Radius + (obj1.SheetThickness);
                                Point3D edgeToMoveCone = (obj1.OrigEdgeP1 - directionEdge);
                                Point3D edgeToMoveConeP2 = (obj1.OrigEdgeP2 + directionEdge);

                                Point3D ptgrip1Moved = edgeToMoveCone + direction;
                                Point3D ptgrip2Moved = edgeToMoveConeP2 + direction;

                                // The four lines run corner to corner in order, so the composite
                                // curve is a closed outline for the planar surface.
                                CompositeCurve coneprofile = CustomLib2D.CreateCompositeCurve(new List<ICurve>()
                                {
                                 new Line(edgeToMoveCone,ptgrip1Moved),new Line(ptgrip1Moved,ptgrip2Moved),new Line(ptgrip2Moved,edgeToMoveConeP2),new Line(edgeToMoveConeP2,edgeToMoveCone)
                                });
                                devDept.Eyeshot.Entities.Surface cono = CustomLib3D.CreatePlanarSurface(coneprofile);
                                if (cono != null)
                                {
                                    // curves is filled by reference with the intersection curves
                                    // between the rectangle and the candidate's surface.
                                    object failType = cono.IntersectWith(tempobj2Surface, tolerance, ref curves);
                                    // A hit requires both a NoFailure status and at least one
                                    // curve; if the rectangle surface could not be built, the flag
                                    // stays false.
                                    isFoldingExtendTrimmer = failType.Equals(ssiFailureType.NoFailure) && curves.Count() > 0;
                                }

                                // A hit marks obj1 as Adaptation4 and the candidate as
                                // Adaptation4Trimer.
                                if (isFoldingExtendTrimmer)
                                {
                                    if (obj1.SNeighbourList.Where(x => x.NeighboorName.Equals(procSurfObj[i].ObjectName)).Count() == 0)
                                    {
                                        obj1.SNeighbourList.Add(new NeighboorDetection(procSurfObj[i].ObjectName, DetectionType.Adaptation4));
                                    }

                                    if (procSurfObj[i].SNeighbourList.Where(x => x.NeighboorName.Equals(obj1.ObjectName)).Count() == 0)
                                    {
                                        procSurfObj[i].SNeighbourList.Add(new NeighboorDetection(obj1.ObjectName, DetectionType.Adaptation4Trimer));
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion
            }

            // When obj1's parent is a folding object, the parent's own classification of its
            // folding neighbours is applied to obj1's entries.
            if(procSurfObj[indexParentObj1].FoldingObject)
            {
                //tutti gli adiacenti al lato estruso sono FoldingObject e a loro sono state disabilitate le microregole. L'adattamento va fatto all'interno del folding object scelto
                for (int j = 0; j < procSurfObj[indexParentObj1].SNeighbourList.Count(); j++)
                {
                    // The index is looked up by name from the parent's list and used directly to
                    // read FoldingObject.
                    int index2round = getProcSurfObjIndex(procSurfObj[indexParentObj1].SNeighbourList[j].NeighboorName);
                    if (procSurfObj[indexParentObj1].SNeighbourList[j].DetectionType != DetectionType.UpDown && procSurfObj[index2round].FoldingObject)
                    {
                        // With CornerAdjustment set on the parent, obj1's entries keep the types
                        // found in the scan above.
                        if (procSurfObj[indexParentObj1].CornerAdjustment)
                        {
                        }
                        else
                        {
                            // Every entry in obj1's list with the same name receives the parent's
                            // DetectionType, replacing StandardCorner, Extend or similar from the
                            // scan.
                            foreach (NeighboorDetection neighboor in obj1.SNeighbourList)
                            {
                                if (neighboor.NeighboorName.Equals(procSurfObj[indexParentObj1].SNeighbourList[j].NeighboorName))
                                {
                                    neighboor.DetectionType = procSurfObj[indexParentObj1].SNeighbourList[j].DetectionType;                                                                        
                                }
                            }


                        }

                    }
                }
            }        
          
  
            return ret;
        }

      
        /// <summary>
        /// Adapts a folding object against each folding neighbour whose edge end meets one of its
        /// own edge ends. It works on a copy of the neighbour list so entries can be dropped while
        /// the original is iterated. It returns 1 when any neighbour was handled and 0 otherwise.
        /// </summary>
        private static int ComputeBisectorAdaptationForFoldingObject(ProcSurfaceObject obj1)
        {
            int ret = 0;
            int indexProcSurfObj = getProcSurfObjIndex(obj1.ObjectName);
            int indexParentObj = getProcSurfParentIndex(obj1.ObjectName);         
            Point3D edgeObjSurfT1 = procSurfObj[indexProcSurfObj].OrigEdgeP1;
            Point3D edgeObjSurfT2 = procSurfObj[indexProcSurfObj].OrigEdgeP2;
            // The copy holds the same NeighboorDetection instances, so DetectionType changes made
            // through the loop variable are also seen in the list that replaces SNeighbourList.
            List<NeighboorDetection> newListNeigh = new List<NeighboorDetection>();
            foreach(NeighboorDetection otherd in obj1.SNeighbourList)
            {
                newListNeigh.Add(otherd);
            }

            //faccio distinzione tra bisettrici convesse (tipo A) e concave (tipo B)           
            foreach (NeighboorDetection neighboor in obj1.SNeighbourList)
            {
                string nameObjected = neighboor.NeighboorName;
                int indexObjected = getProcSurfObjIndex(nameObjected);
                // Unresolved names give -1 and are skipped, so they stay in the new list
                // unchanged.
                if (indexObjected > -1 && indexObjected < procSurfObj.Count()) //controllo che index sia all'interno di procSurfObj
                {
                    ProcSurfaceObject objSelezionato = procSurfObj[indexObjected];
                    // Only folding neighbours are considered; other entries pass through
                    // untouched.
                    if (objSelezionato != null && objSelezionato.FoldingObject)
                    {
                        Vector3D directionObjSelezionato = ((Vector2D)objSelezionato.DepthDirection).Clone() as Vector3D;                        
                        Point3D edgeObjSelezionatoT1 = objSelezionato.OrigEdgeP1;
                        Point3D edgeObjSelezionatoT2 = objSelezionato.OrigEdgeP2;
                        Point3D t1Inters = null;
                        Point3D t0Inters = null;


                        // dirToCheck runs from edge start to end with length SheetThickness *
                        // Overlap / 100. For thickness 2 and Overlap 50 it is 1, so a neighbour
                        // endpoint 1 unit inside obj1's edge end counts as meeting that end.
                        Vector3D dirToCheck = new Vector3D(edgeObjSurfT1, edgeObjSurfT2);
                        dirToCheck.Length = (obj1.SheetThickness * obj1.Overlap) / 100;

                        // The four checks run in order, and the first match fixes t0Inters, the
                        // end of obj1's edge, and t1Inters, the end of the neighbour's edge.
                        if ((edgeObjSurfT1 + dirToCheck).DistanceTo(edgeObjSelezionatoT1) < tolerance)
                        {
                            t0Inters = edgeObjSurfT1;
                            t1Inters = edgeObjSelezionatoT1;
                        }
                        else if ((edgeObjSurfT1 + dirToCheck).DistanceTo(edgeObjSelezionatoT2) < tolerance)
                        {
                            t0Inters = edgeObjSurfT1;
                            t1Inters = edgeObjSelezionatoT2;
                        }
                        else if ((edgeObjSurfT2 - dirToCheck).DistanceTo(edgeObjSelezionatoT1) < tolerance)
                        {
                            t0Inters = edgeObjSurfT2;
                            t1Inters = edgeObjSelezionatoT1;
                        }
                        else if ((edgeObjSurfT2 - dirToCheck).DistanceTo(edgeObjSelezionatoT2) < tolerance)
                        {
                            t0Inters = edgeObjSurfT2;
                            t1Inters = edgeObjSelezionatoT2;
                        }
                        else
                        {
                            //modo comodo senza la regola di output
                            Vector3D dirDepth = ((Vector2D)procSurfObj[indexParentObj].DepthDirection).Clone() as Vector3D;
                            // Without an overlap match, the neighbour's edge is intersected with
                            // the plane through obj1's first edge point whose normal is the
                            // parent's depth direction.
                            Plane parentPlane = new Plane(edgeObjSurfT1, dirDepth);
                            Segment3D edgeObjSelezionatoSegment = new Segment3D(edgeObjSelezionatoT1, edgeObjSelezionatoT2);
                            edgeObjSelezionatoSegment.IntersectWith(parentPlane, out t1Inters);
                            // A miss is retried only when the neighbour already lists obj1 as
                            // BissectorInt, using a longer segment.
                            if (t1Inters == null)
                            {
                                foreach (NeighboorDetection neighboorSel in objSelezionato.SNeighbourList) //il surface intersecato potrebbe essere uno degli adiacenti.
                                {
                                    if (neighboorSel.NeighboorName.Equals(obj1.ObjectName) && neighboorSel.DetectionType.Equals(DetectionType.BissectorInt))
                                    {
                                        Vector3D dir2Edge = new Vector3D(edgeObjSelezionatoT2, edgeObjSelezionatoT1);
                                        // dir2Edge spans the full edge, so the new segment runs
                                        // one edge length past each end. An edge from (0,0,0) to
                                        // (10,0,0) becomes the segment from (-10,0,0) to (20,0,0).
                                        edgeObjSelezionatoSegment = new Segment3D(edgeObjSelezionatoT1 + dir2Edge, edgeObjSelezionatoT2 - dir2Edge);
                                        edgeObjSelezionatoSegment.IntersectWith(parentPlane, out t1Inters);
                                        break;
                                    }
                                }
                            }
                            // The plane point itself is not kept. It only picks the end of obj1's
                            // edge nearer to it, and then the end of the neighbour's edge nearer
                            // to that end.
                            if (t1Inters != null)
                            {
                                if (edgeObjSurfT1.DistanceTo(t1Inters) < edgeObjSurfT2.DistanceTo(t1Inters))
                                {
                                    t0Inters = edgeObjSurfT1;
                                }
                                else
                                {
                                    t0Inters = edgeObjSurfT2;
                                }

                                if (edgeObjSelezionatoT1.DistanceTo(t0Inters) < edgeObjSelezionatoT2.DistanceTo(t0Inters))
                                {
                                    t1Inters = edgeObjSelezionatoT1;
                                }
                                else
                                {
                                    t1Inters = edgeObjSelezionatoT2;
                                }
                            }

                        }



                        // Neighbours with no meeting end are left as they are.
                        if (t0Inters != null)
                        {
                            // A BissectorExt neighbour that meets obj1 is removed from the list,
                            // with no change to the geometry.
                            if (neighboor.DetectionType == DetectionType.BissectorExt)
                            {
                                newListNeigh.Remove(neighboor);
                                ret = 1;
                            }
                            else
                            {                             
                                // With CornerAdjustment, the contour is not moved. The entry for
                                // the neighbour's parent is dropped, and the neighbour becomes
                                // BissectorInt only if both depth directions match within
                                // tolerance.
                                if (obj1.CornerAdjustment)
                                {
                                    // Only the first entry with that name is removed; the break
                                    // also ends the enumeration right after the list is changed.
                                    foreach(NeighboorDetection otherd in newListNeigh)
                                    {
                                        if (otherd.NeighboorName.Equals(objSelezionato.ParentBlockName))
                                        {
                                            newListNeigh.Remove(otherd);
                                            break;
                                        }
                                    }
                                    // The geometric adaptation below needs parallel depth
                                    // directions; otherwise the entry keeps its type.
                                    if (CustomLib3D.DistanceTo(obj1.DepthDirection, objSelezionato.DepthDirection) < tolerance)
                                    {
                                        neighboor.DetectionType = DetectionType.BissectorInt;
                                        ret = 1;
                                    }
                                    
                                }
                                else if(CustomLib3D.DistanceTo(obj1.DepthDirection, objSelezionato.DepthDirection) < tolerance)
                                {
                                    Point3D t1P, t1S, t0P, t0S;
                                    Transformation xformToParentPlane;
                                    // getEndSurfaceFolding is called with swapped out parameters
                                    // so that t0P is always the end-surface point on the side of
                                    // t0Inters. The transform it returns is kept for mapping back.
                                    if (t0Inters.DistanceTo(obj1.OrigEdgeP1) < t0Inters.DistanceTo(obj1.OrigEdgeP2))
                                    {
                                        xformToParentPlane = obj1.getEndSurfaceFolding(out t0P, out t1P);
                                    }
                                    else
                                    {
                                        xformToParentPlane = obj1.getEndSurfaceFolding(out t1P, out t0P);
                                    }

                                    Transformation xformToFace;
                                    // Same ordering for the neighbour: t0S is the end-surface
                                    // point on the side of t1Inters.
                                    if (t1Inters.DistanceTo(objSelezionato.OrigEdgeP1) < t1Inters.DistanceTo(objSelezionato.OrigEdgeP2))
                                    {
                                        xformToFace = objSelezionato.getEndSurfaceFolding(out t0S, out t1S);
                                    }
                                    else
                                    {
                                        xformToFace = objSelezionato.getEndSurfaceFolding(out t1S, out t0S);
                                    }

                                    // The plane passes through the neighbour's end point, with the
                                    // depth direction of the neighbour's parent as its normal.
                                    Vector3D directionFolding = ((Vector2D)getProcSurfObjDepthDirection(objSelezionato.ParentBlockName)).Clone() as Vector3D;
                                    Plane planeFolding = new Plane(t0S, directionFolding);

                                    Vector3D dirToCreateLine = new Vector3D(t1P, t0P);
                                    // The line through obj1's end-surface points is extended one
                                    // full length past each end, so a plane crossing just beyond
                                    // the segment is still found.
                                    Segment3D lineToIntersect = new Segment3D(t0P+dirToCreateLine, t1P-dirToCreateLine);
                                    Point3D newPointToInsert=null;
                                    lineToIntersect.IntersectWith(planeFolding, out newPointToInsert);

                                    // A crossing is mapped back with the inverted end-surface
                                    // transform to get the new corner of obj1's adapted contour.
                                    if (newPointToInsert != null)
                                    {
                                        xformToParentPlane.Invert();
                                        Point3D intersectionPoint = newPointToInsert;
                                        // A copy is transformed, so intersectionPoint keeps its
                                        // original coordinates for the second mapping.
                                        newPointToInsert = ((Point2D)intersectionPoint).Clone() as Point3D;
                                        ((Point2D)newPointToInsert).TransformBy(xformToParentPlane);
                                        xformToFace.Invert();
                                        Point3D newPointToInsert2 = ((Point2D)intersectionPoint).Clone() as Point3D;
                                        ((Point2D)newPointToInsert2).TransformBy(xformToFace);
                                        // Both the corner at the edge and the corner one Direction
                                        // further along are moved, so the side of the contour
                                        // keeps its offset.
                                        obj1.ExtContourAdapt.Replace(t0Inters, newPointToInsert);
                                        obj1.ExtContourAdapt.Replace(t0Inters + obj1.Direction, newPointToInsert + obj1.Direction);
                                        // The new point is also inserted into the parent's adapted
                                        // contour on obj1's original edge, and the parent is then
                                        // queued for redrawing.
                                        procSurfObj[indexParentObj].ExtContourAdapt.Insert(new Segment3D(obj1.OrigEdgeP1, obj1.OrigEdgeP2), newPointToInsert);
                                        AddToDrawingList(obj1.ParentBlockName);
                                        //Aggiornare anche gli edge di inizio e fine superficie in modo tale da estendere il folding se distance < tolerance
                                        if (t0Inters.Equals(edgeObjSurfT1))
                                        {
                                            // The comparison uses edgeObjSurfT1, captured before
                                            // any change, so the correct original edge end is
                                            // moved to the new point.
                                            obj1.OrigEdgeP1 = ((Point2D)newPointToInsert).Clone() as Point3D;                                           
                                        }
                                        else
                                        {
                                            obj1.OrigEdgeP2 = ((Point2D)newPointToInsert).Clone() as Point3D;                                            
                                        }
                                        // Adapting this way also drops the first entry named after
                                        // the neighbour's parent.
                                        foreach(NeighboorDetection otherd in newListNeigh)
                                        {
                                            if (otherd.NeighboorName.Equals(objSelezionato.ParentBlockName))
                                            {
                                                newListNeigh.Remove(otherd);
                                                break;
                                            }
                                        }
                                        // Through the shared instance, this BissectorInt mark
                                        // appears in the list assigned below.
                                        neighboor.DetectionType = DetectionType.BissectorInt;
                                        ret = 1;                                                                                
                                    }
                                    else if(newPointToInsert!=null)
                                    {
                                        ret = 1;
                                    }


                                }
                                                                
                            }
                        }
                    }
                }
            }
            // Clearing the old list does not affect newListNeigh, which is a separate list holding
            // the same entries.
            obj1.SNeighbourList.Clear();
            obj1.SNeighbourList = newListNeigh;
            return ret;
        }        

        /// <summary>
        /// Trims a child's adapted contour against each BissectorInt neighbour of its parent and
        /// rebuilds ExtContourAdapt and the edge end points from the trimmed surface. Returns 1 as
        /// soon as the parent has any BissectorExt neighbour, and 0 otherwise.
        /// </summary>
        private static int ComputeAdaptationForBisectorChildrenFoldingObject(ProcSurfaceObject obj1)
        {          
            int ret = 0;
            string parentObjName = getParentObjectName(obj1.ObjectName);
            int indexProcSurfObj = getProcSurfObjIndex(obj1.ObjectName);
            int indexParentObj = getProcSurfParentIndex(obj1.ObjectName);

            // Any external bisector on the parent blocks the adaptation completely, before any
            // geometry is touched.
            if (procSurfObj[indexParentObj].SNeighbourList.Any(x => x.DetectionType == DetectionType.BissectorExt))
            {
                return 1;
            }

            // Each BissectorInt neighbour triggers one trim; each pass rebuilds the surface from
            // the contour left by the pass before.
            foreach (NeighboorDetection neighboor in procSurfObj[indexParentObj].SNeighbourList)
            {
                //Controllo se la superficie ha bisettrici esterne, se è cosi non posso eseguire l'adattamento su di lei                                             
                if (neighboor.DetectionType == DetectionType.BissectorExt)
                {
                    ret = 1;
                    break;
                }               
                else if(neighboor.DetectionType == DetectionType.BissectorInt)
                {

                    // The surface gets the same over-90-degree rotation about its original edge as
                    // in the detection method.
                    devDept.Eyeshot.Entities.Surface objSurface = procSurfObj[indexProcSurfObj].GetPlanarSurfaceFromExtContourAdapt();
                    if (procSurfObj[indexProcSurfObj].Angle > 90 && procSurfObj[indexProcSurfObj].ParentBlockName != null)
                    {
                        Vector3D direction = getProcSurfObjDepthDirection(procSurfObj[indexProcSurfObj].ParentBlockName);
                        direction.Normalize();
                        Vector3D dirDepth = ((Vector2D)procSurfObj[indexProcSurfObj].DepthDirection).Clone() as Vector3D;
                        dirDepth.Normalize();
                        double radsuperficie = -(procSurfObj[indexProcSurfObj].Angle - 90) * System.Math.PI / 180;
                        Transformation trans = new Rotation(radsuperficie, procSurfObj[indexProcSurfObj].OrigEdgeP1, procSurfObj[indexProcSurfObj].OrigEdgeP2);
                        objSurface.TransformBy(trans);
                    }


                    // Surface.Trim takes a list, and its result is read back from
                    // toAddOnSurface[0].
                    IList<devDept.Eyeshot.Entities.Surface> toAddOnSurface = new List<devDept.Eyeshot.Entities.Surface>();
                    toAddOnSurface.Add(objSurface);
                    // Unknown neighbour names are skipped without trimming.
                    int indexSelezionato = getProcSurfObjIndex(neighboor.NeighboorName);
                    if (indexSelezionato >= 0)
                    {
                        ProcSurfaceObject objSelezionato = procSurfObj[indexSelezionato];
                        Vector3D directionObjSelezionato = ((Vector2D)objSelezionato.Direction).Clone() as Vector3D;
                        directionObjSelezionato.Negate();
                        // The cutting plane sits at the neighbour's edge moved by its Direction,
                        // with the reversed Direction as its normal.
                        Plane planeSelezionato = new Plane(objSelezionato.OrigEdgeP1 + objSelezionato.Direction, directionObjSelezionato);
                        //Applico il trim su objsurface per determinare il nuovo ContourAdapt dell'oggetto
                        devDept.Eyeshot.ssiFailureType trimStatus;
                        // A NullReferenceException from the trim is treated as the
                        // InputRefObjNotFound status, which skips the rebuild for this neighbour.
                        try
                        {
                            trimStatus = devDept.Eyeshot.Entities.Surface.Trim(toAddOnSurface, planeSelezionato, tolerance);
                        }
                        catch (NullReferenceException)
                        {
                            // Every other status, failures included, still leads to the contour
                            // being rebuilt from the extracted edges.
                            trimStatus = ssiFailureType.InputRefObjNotFound;
                        }
                        if (!trimStatus.Equals(ssiFailureType.InputRefObjNotFound))
                        {
                            //applico il nuovo contour adapt
                            ICurve[] curvesToSet = toAddOnSurface[0].ExtractEdges();

                            // The contour is disposed here and then refilled edge by edge from the
                            // trimmed surface.
                            obj1.ExtContourAdapt.Dispose();
                            int indexContourStart = 0;
                            Point3D startPointCorner1 = null;
                            // 10000 is the starting best distance, so a start point at distance
                            // 10000 or more from an edge end is never chosen.
                            double oldDist1 = 10000;
                            Point3D startPointCorner2 = null;
                            double oldDist2 = 10000;
                           
                            // For each original edge end, the curve start point nearest to it is
                            // picked; these become the new edge ends.
                            for (int j = 0; j < curvesToSet.Count(); j++)
                            {
                                double dist1 = curvesToSet[j].StartPoint.DistanceTo(obj1.OrigEdgeP1);
                                double dist2 = curvesToSet[j].StartPoint.DistanceTo(obj1.OrigEdgeP2);
                                if (dist1 < oldDist1)
                                {
                                    startPointCorner1 = curvesToSet[j].StartPoint;
                                    oldDist1 = dist1;
                                }
                                if (dist2 < oldDist2)
                                {
                                    startPointCorner2 = curvesToSet[j].StartPoint;
                                    oldDist2 = dist2;
                                }
                            }

                            obj1.OrigEdgeP1 = startPointCorner1.Clone() as Point3D;
                            obj1.OrigEdgeP2 = startPointCorner2.Clone() as Point3D;
                            //Devo considerare le curve in sequenza dal punto estratto (startPointCorner1) fino alla fine
                            for (int i = 0; i < curvesToSet.Count(); i++)
                            {
                                ICurve edge = curvesToSet[i];
                                // The contour start is the curve whose end lands on the new
                                // OrigEdgeP1; if none does, it stays 0.
                                if (edge.EndPoint.DistanceTo(obj1.OrigEdgeP1) < tolerance)
                                {
                                    indexContourStart = i;
                                    break;
                                }
                            }
                            // The curves are walked backwards, wrapping from the start index down
                            // to 0 and then from the last index down to just past the start, with
                            // each edge reversed. For four curves and start index 2 the order is
                            // 2, 1, 0, 3, so the contour begins at OrigEdgeP1.
                            for (int i = indexContourStart; i >= 0; i--)
                            {
                                ICurve edge = curvesToSet[i];
                                // Lines and curves are stored as kind 0 without a midpoint, arcs
                                // as kind 1 with their midpoint; any other curve type is left out
                                // of the contour.
                                if (edge.GetType().Name.Equals("Line") || edge.GetType().Name.Equals("Curve"))
                                {
                                    obj1.ExtContourAdapt.AddEdge(new CustomEdge(0, edge.EndPoint, edge.StartPoint, null));
                                }
                                else if (edge.GetType().Name.Equals("Arc"))
                                {
                                    devDept.Eyeshot.Entities.Arc linearc = edge as devDept.Eyeshot.Entities.Arc;
                                    obj1.ExtContourAdapt.AddEdge(new CustomEdge(1, edge.EndPoint, edge.StartPoint, linearc.MidPoint));
                                }
                            }
                            // Second half of the wrap-around, covering the curves after the start
                            // index.
                            for (int i = curvesToSet.Count() - 1; i > indexContourStart; i--)
                            {
                                ICurve edge = curvesToSet[i];
                                if (edge.GetType().Name.Equals("Line") || edge.GetType().Name.Equals("Curve"))
                                {
                                    obj1.ExtContourAdapt.AddEdge(new CustomEdge(0, edge.EndPoint, edge.StartPoint, null));
                                }
                                else if (edge.GetType().Name.Equals("Arc"))
                                {
                                    devDept.Eyeshot.Entities.Arc linearc = edge as devDept.Eyeshot.Entities.Arc;
                                    obj1.ExtContourAdapt.AddEdge(new CustomEdge(1, edge.EndPoint, edge.StartPoint, linearc.MidPoint));
                                }
                            }
                        }

                    }

                }
                
            }            
            // Stays 0 when the parent has no external bisector, whether or not any trim happened.
            return ret;

        }
    }
}
