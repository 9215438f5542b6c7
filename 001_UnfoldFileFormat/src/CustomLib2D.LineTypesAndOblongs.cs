/*
 * Merges two closed edge loops into one outer contour plus separate chamfer and countersink
 * contours, and supplies small geometry helpers used alongside it. CreateLargestContour first
 * finds an edge that both loops share, rotates (or reverses) the loops so they start at that edge,
 * and then walks the two loops in step. Where they part, it splices the second loop's detour into
 * a running outline whenever that enlarges the enclosed area, and records the edges it leaves out
 * as tagged contours. The other methods restyle entities from the LineTypesManager table, measure
 * arc sweeps, fit a circle to a curve from its end tangents, split circles into arcs for export,
 * and build oblong slot outlines.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using UnfoldSettings;

namespace UnfoldFileFormat
{
    public static partial class CustomLib2D
    {

        /// <summary>
        /// Creates the largest contour from edge lists specified
        /// </summary>
        /// <param name="lEdges1Orig">The first edge list</param>
        /// <param name="lEdges2Orig">The second edge list</param>
        public static int CreateLargestContour(List<ICurve> lEdges1Orig, List<ICurve> lEdges2Orig, out List<CustomICurve> lOutContours, bool bAnalyse = false)
        {
            
            // Returns 1 on null input or when the contour guard below trips, and 0 otherwise.
            // lOutContours is created fresh before any check, so callers get an empty list on
            // failure. On success the outer contour (Default) is added first and the collected
            // chamfer or countersink contours follow it.
            lOutContours = new List<CustomICurve>();
            if(lEdges1Orig == null || lEdges2Orig == null)
            {
                return 1;
            }
            
            
            // Reused as the pair of enclosed areas, first in the no-match fallback and then before
            // and after each candidate splice.
            double dS1;
            double dS2;
            //------------
            List<CustomICurve> lContours = new List<CustomICurve>();
            //------------
            int iOffset1 = -1;
            // The pair marks one edge in each loop that lie on top of each other, and becomes the
            // common starting point for both walks. bReverse records that the match ran in
            // opposite directions, so the second loop must be traversed backwards.
            int iOffset2 = -1;
            bool bReverse = false;
            //gaseste eventual un capat identic
            for (int i = 0; i < lEdges1Orig.Count; i++)
            {
                for (int j = 0; j < lEdges2Orig.Count; j++)
                {
                    // A same-direction match needs both start points and both end points within
                    // _dTolerance of each other.
                    if (lEdges1Orig[i].StartPoint.DistanceTo(lEdges2Orig[j].StartPoint) < _dTolerance && lEdges1Orig[i].EndPoint.DistanceTo(lEdges2Orig[j].EndPoint) < _dTolerance)
                    {
                        iOffset1 = i;
                        iOffset2 = j;
                        break;
                    }
                }
                if(iOffset1 > -1)
                {
                    break;
                }
            }
          
            //daca nu gaseste, gaseste unul care se poate intoarce
            if(iOffset1 == -1)
            {
                for (int i = 0; i < lEdges1Orig.Count; i++)
                {
                    for (int j = 0; j < lEdges2Orig.Count; j++)
                    {
                        // Only tried when no same-direction match exists: start of one edge
                        // against end of the other and vice versa.
                        if (lEdges1Orig[i].StartPoint.DistanceTo(lEdges2Orig[j].EndPoint) < _dTolerance && lEdges1Orig[i].EndPoint.DistanceTo(lEdges2Orig[j].StartPoint) < _dTolerance)
                        {
                            iOffset1 = i;
                            iOffset2 = j;
                            bReverse = true;
                            break;
                        }

                    }
                    if (iOffset1 > -1)
                    {
                        break;
                    }
                }
            }
            //gaseste linii identice
            if(iOffset1 == -1)
            {
                bool bIdenticalLinesFound = false;
                for(int j = 0; j < lEdges2Orig.Count; j++)
                {
                    // The direction is normalised on a clone so that vDistance keeps its length,
                    // since Normalize changes the vector in place.
                    Vector3D vDistance = new Vector3D(lEdges2Orig[j].StartPoint, lEdges2Orig[j].EndPoint);
                    Vector3D v = (vDistance as Vector2D).Clone() as Vector3D;
                    v.Normalize();
                    for(int i = 0; i < lEdges1Orig.Count; i++)
                    {
                        // Two edges count as the same line when they intersect within 0.0001 and
                        // their unit directions agree within _dTolerance.
                        if(Intersection(lEdges1Orig[i],lEdges2Orig[j],0.0001) != null)
                        {
                            Vector3D vDistance1 = new Vector3D(lEdges1Orig[i].StartPoint, lEdges1Orig[i].EndPoint);
                            Vector3D v1 = (vDistance1 as Vector2D).Clone() as Vector3D;
                            v1.Normalize();
                            if(CustomLib3D.DistanceTo(v1,v) < _dTolerance)
                            {
                                iOffset1 = i;
                                iOffset2 = j;
                                bIdenticalLinesFound = true;
                            }
                        }
                        if(bIdenticalLinesFound)
                        {
                            break;
                        }
                    }
                }
                //daca inca nu a gasit, calculeaza suprafata fiecarei curve si adauga contururile corespunzatoare
                if (!bIdenticalLinesFound)
                {
                    // With no shared edge at all, the loops are only ranked by enclosed area.
                    // Example: dS1 = 50 and dS2 = 30 makes loop 1 Default and loop 2
                    // ChamferExterior. Equal areas fall to the else branch, which makes loop 2
                    // Default and loop 1 ChamferInterior.
                    dS1 = CustomLib3D.ComputeArea(CustomLib3D.CreatePlanarSurface(CreateCompositeCurve(lEdges1Orig)));
                    dS2 = CustomLib3D.ComputeArea(CustomLib3D.CreatePlanarSurface(CreateCompositeCurve(lEdges2Orig)));
                    if (dS1 > dS2)
                    {
                        lOutContours.Add(new CustomICurve(lEdges1Orig, ContourType.Default, false));
                        lOutContours.Add(new CustomICurve(lEdges2Orig, ContourType.ChamferExterior, false));
                    }
                    else
                    {
                        lOutContours.Add(new CustomICurve(lEdges2Orig, ContourType.Default, false));
                        lOutContours.Add(new CustomICurve(lEdges1Orig, ContourType.ChamferInterior, false));
                    }
                    return 0;
                }
            }
            //creaza lista au offsetare
            List<ICurve> lList1 = new List<ICurve>();
            // Rotates loop 1 so the matched edge comes first while keeping the cyclic order.
            // Example: with 4 edges and iOffset1 = 2, the order becomes 2, 3, 0, 1.
            if (iOffset1 != 0)
            {
                //adauga de la 0 la n
                for (int i = iOffset1; i < lEdges1Orig.Count; i++)
                {
                    lList1.Add(lEdges1Orig[i]);
                }
                //adauga de la n->0
                for (int i = 0; i < iOffset1; i++)
                {
                    lList1.Add(lEdges1Orig[i]);
                }
            }
            else
            {
                // No copy is made here, so lList1 and lEdges1Orig are then the same list object.
                lList1 = lEdges1Orig;
            }


            //creaza lista noua de pe pozitiile corecte
            List<ICurve> lList2 = new List<ICurve>();

            // Walks loop 2 backwards from the matched edge and reverses every edge, so both loops
            // run the same way. Example: with 4 edges and iOffset2 = 1, the order is 1, 0, 3, 2.
            // Clones are reversed, so the curves in lEdges2Orig keep their direction.
            if (bReverse)
            {
                //adauga de la iOffset la 0
                for (int i = iOffset2; i >= 0; i--)
                {
                    Entity cloneEntity = (lEdges2Orig[i] as Entity).Clone() as Entity;
                    ICurve cloneCurveEntity = cloneEntity as ICurve;
                    cloneCurveEntity.Reverse();
                    lList2.Add(cloneCurveEntity);

                }
                //adauga de la n->iOffset+1
                for (int i = lEdges2Orig.Count - 1; i > iOffset2; i--)
                {
                    Entity cloneEntity = (lEdges2Orig[i] as Entity).Clone() as Entity;
                    ICurve cloneCurveEntity = cloneEntity as ICurve;
                    cloneCurveEntity.Reverse();
                    lList2.Add(cloneCurveEntity);
                }

            }
            else
            {
                if (iOffset2 != 0)
                {
                    //adauga de la 0 la n
                    for (int i = iOffset2; i < lEdges2Orig.Count; i++)
                    {
                        lList2.Add(lEdges2Orig[i]);
                    }
                    //adauga de la n->0
                    for (int i = 0; i < iOffset2; i++)
                    {
                        lList2.Add(lEdges2Orig[i]);
                    }
                }
                else
                {
                    lList2 = lEdges2Orig;
                }
            }

            //aici incepe treaba cea mai complicata. Trebuie sa compuna lSum (o lista noua cu edge-uri) facand diferenta intre liste. Sa caute cel mai apropiat edge de capat
            List<ICurve> lSum = new List<ICurve>();
            // lSum is a new list seeded with loop 1. Later splices replace lSum and leave lList1
            // untouched, which the index lookups below depend on.
            foreach (ICurve curve in lList1)
            {
                lSum.Add(curve);
            }


            // iIdx1 and iIdx2 are cursors that advance through both loops together. lIdx1Remove
            // and lIdx2Remove collect, for one divergence, the loop 1 edges to drop and the loop 2
            // edges to insert. bChamferExists is set only when a countersink circle is produced at
            // the end of a pass.
            bool bChamferExists = false;
            List<int> lIdx1Remove = new List<int>();
            List<int> lIdx2Remove = new List<int>();
            int iIdx1 = 0;
            int iIdx2 = 0;
            List<ICurve> lNewSum = new List<ICurve>();

            // The loop ends when iIdx1 wraps back to 0, when a tail contour is emitted, or through
            // the guard below that returns 1.
            while (true)
            {
                bool bFoundConnectedPoint = false;
                //doua linii
                if (lList1[iIdx1].EndPoint.DistanceTo(lList2[iIdx2].EndPoint) > _dTolerance)
                {
                    // Special case: two lines that start together and point the same way, with
                    // loop 2's line longer. The search scans forward in both loops for the first
                    // pair of edges that end at the same point. Everything from the cursors up to
                    // that pair is then marked.
                    if (lList1[iIdx1].GetType().Name == "Line" && lList2[iIdx2].GetType().Name == "Line" && lList1[iIdx1].StartPoint.DistanceTo(lList2[iIdx2].StartPoint) < _dTolerance)
                    {
                        Vector3D v1 = new Vector3D(lList1[iIdx1].StartPoint, lList1[iIdx1].EndPoint);
                        Vector3D v2 = new Vector3D(lList2[iIdx2].StartPoint, lList2[iIdx2].EndPoint);

                        Vector3D v11 = (v1 as Vector2D).Clone() as Vector3D;
                        Vector3D v22 = (v2 as Vector2D).Clone() as Vector3D;
                        v11.Normalize();
                        v22.Normalize();

                        if (CustomLib3D.DistanceTo(v11, v22) < _dTolerance && v2.Length > v1.Length)
                        {
                            for (int k = iIdx2; k < lList2.Count; k++)
                            {
                                for (int l = iIdx1; l < lList1.Count; l++)
                                {

                                    if (lList1[l].EndPoint.DistanceTo(lList2[k].EndPoint) < _dTolerance)
                                    {
                                        bFoundConnectedPoint = true;
                                        for (int m = iIdx2; m <= k; m++)
                                        {
                                            lIdx2Remove.Add(m);
                                        }
                                        for (int d = iIdx1; d <= l; d++)
                                        {
                                            lIdx1Remove.Add(d);
                                        }
                                        break;
                                    }

                                }
                                if (bFoundConnectedPoint)
                                {
                                    break;
                                }
                            }
                        }

                    }
                    if (!bFoundConnectedPoint)
                    {
                        // Otherwise look anywhere in loop 2 for an edge that ends where the
                        // current loop 1 edge ends. The skipped loop 2 edges between the cursor
                        // and that edge are marked only when that edge lies ahead of the cursor.
                        for (int k = 0; k < lList2.Count; k++)
                        {
                            if (lList1[iIdx1].EndPoint.DistanceTo(lList2[k].EndPoint) < _dTolerance)
                            {
                                bFoundConnectedPoint = true;
                                lIdx1Remove.Add(iIdx1);
                                if (k > iIdx2)
                                {
                                    for (int m = iIdx2; m < lList2.Count && m < k; m++)
                                    {
                                        lIdx2Remove.Add(m);
                                    }
                                }
                                // The cursors are stepped back by one (wrapping to the last index)
                                // because the increment at the bottom of the loop moves them
                                // forward again. The next pass therefore compares lList1[iIdx1]
                                // with lList2[k]. If iIdx1 was 0, the wrap and increment bring it
                                // back to 0, which ends the loop.
                                iIdx1 = iIdx1 - 1 < 0 ? lList1.Count - 1 : iIdx1 - 1;
                                iIdx2 = k - 1 < 0 ? lList2.Count - 1 : k - 1;
                                break;
                            }
                        }
                    }
                    if (!bFoundConnectedPoint)
                    {
                        // Mirror search: look in loop 1 for an edge that ends where the current
                        // loop 2 edge ends, and mark the loop 1 edges skipped before it.
                        for (int k = 0; k < lList1.Count; k++)
                        {
                            if (lList2[iIdx2].EndPoint.DistanceTo(lList1[k].EndPoint) < _dTolerance)
                            {
                                bFoundConnectedPoint = true;
                                lIdx2Remove.Add(iIdx2);
                                if (k > iIdx1)
                                {
                                    for (int m = iIdx1; m < lList1.Count && m < k; m++)
                                    {
                                        lIdx1Remove.Add(m);
                                    }
                                }
                                iIdx1 = k - 1 < 0 ? lList1.Count - 1 : k - 1;
                                iIdx2 = iIdx2 - 1 < 0 ? lList2.Count - 1 : iIdx2 - 1;
                                break;
                            }
                        }
                        //nu a gasit nimic off. face schimb direct
                        if (!bFoundConnectedPoint)
                        {
                            // Both current edges are marked so that the one from loop 2 simply
                            // takes the place of the one from loop 1.
                            lIdx1Remove.Add(iIdx1);
                            lIdx2Remove.Add(iIdx2);
                        }
                    }
                }

                // Builds the candidate outline lNewSum. It takes the lSum edges before the first
                // marked index, then the marked loop 2 edges in the order they were collected,
                // then the lSum edges after the last marked index that are not marked themselves.
                // The indexes were collected from lList1 and are applied to positions in lSum.
                if (lIdx1Remove.Count > 0)
                {
                    dS1 = CustomLib3D.ComputeArea(CustomLib3D.CreatePlanarSurface(CreateCompositeCurve(lSum)));
                    lNewSum.Clear();
                    for (int l = 0; l < lSum.Count; l++)
                    {
                        if (lIdx1Remove.Contains(l))
                        {
                            break;
                        }
                        lNewSum.Add(lSum[l]);
                    }

                    foreach (int idx in lIdx2Remove)
                    {
                        lNewSum.Add(lList2[idx]);

                    }
                    for (int l = lIdx1Remove.Last() + 1; l < lSum.Count; l++)
                    {
                        if (!lIdx1Remove.Contains(l))
                        {
                            lNewSum.Add(lSum[l]);
                        }
                    }
                    dS2 = CustomLib3D.ComputeArea(CustomLib3D.CreatePlanarSurface(CreateCompositeCurve(lNewSum)));
                    // An area change of 1 or less counts as no change, so neither the outline nor
                    // the contours are updated for that divergence.
                    if (Math.Abs(dS1 - dS2) > 1)
                    {
                        // The splice is kept only when it enlarges the area and a real connection
                        // point was found. The dropped loop 1 edges then become interior chamfer
                        // contours.
                        if (dS2 > dS1 && bFoundConnectedPoint != false)
                        {
                            lSum = new List<ICurve>();
                            foreach (ICurve iCurve in lNewSum)
                            {
                                lSum.Add(iCurve);
                            }
                            List<ICurve> lInterior = new List<ICurve>();
                            foreach (int idx1 in lIdx1Remove)
                            {
                                bool bFoundIsIntersecting = false;
                                foreach (ICurve iCurveFromSum in lSum)
                                {
                                    // An edge that meets the new outline in exactly three
                                    // intersection points ends the current group. Consecutive
                                    // edges that do not do so are gathered into a single
                                    // ChamferInterior contour.
                                    Point3D[] p3Intersection = Intersection(lList1[idx1],iCurveFromSum,0.0001);
                                    if(p3Intersection != null)
                                    {
                                        if(p3Intersection.Count() == 3)
                                        {
                                            
                                            bFoundIsIntersecting = true;
                                           
                                            if (lInterior.Count > 0)
                                            {
                                                lContours.Add(new CustomICurve(lInterior, ContourType.ChamferInterior, false));
                                                lInterior.Clear();
                                            }
                                            break;
                                        }
                                    }

                                }
                                if (!bFoundIsIntersecting)
                                {
                                    lInterior.Add(lList1[idx1]);

                                    
                                }
                            }
                            if(lInterior.Count > 0)
                            {
                                lContours.Add(new CustomICurve(lInterior, ContourType.ChamferInterior, false));
                            }

                        }
                        else
                        {
                            // When the splice is rejected, the loop 2 edges are turned into
                            // exterior contours instead, grouped the same way as the interior
                            // ones.
                            List<ICurve> lExterior = new List<ICurve>();
                            foreach (int idx2 in lIdx2Remove)
                            {
                                bool bFoundIsIntersecting = false;
                                foreach (ICurve iCurveFromSum in lSum)
                                {
                                    Point3D[] p3Intersection = Intersection(lList2[idx2], iCurveFromSum, 0.0001);
                                    if(p3Intersection != null)
                                    {
                                        if(p3Intersection.Count() == 3)
                                        {
                                            bFoundIsIntersecting = true;
                                            if (lExterior.Count > 0)
                                            {
                                                // A group made of exactly two arcs is replaced by
                                                // the full circle of the first arc, using its plane,
                                                // centre and radius, and is tagged
                                                // CounterSinkingExterior.
                                                if (lExterior.Count == 2 && lExterior[0].GetType().Name == "Arc" && lExterior[1].GetType().Name == "Arc")
                                                {
                                                    Arc arcA = lExterior.First() as Arc;
                                                    Circle circleA = new Circle(arcA.Plane, arcA.Center, arcA.Radius);
                                                    lContours.Add(new CustomICurve(new List<ICurve> { circleA }, ContourType.CounterSinkingExterior, false));
                                                    lExterior.Clear();
                                                    break;
                                                }
                                                else
                                                {
                                                    lContours.Add(new CustomICurve(lExterior, ContourType.ChamferExterior, false));
                                                    lExterior.Clear();
                                                    break;
                                                }
                                            }
                                        }
                                        
                                    }

                                }
                                if (!bFoundIsIntersecting)
                                {
                                    lExterior.Add(lList2[idx2]);
                                }
                            }
                            if (lExterior.Count > 0)
                            {
                                // && binds tighter than ||. The test is therefore true for either
                                // of two groups of more than one edge: a closed group whose first
                                // edge is an arc, or a group whose first two edges are arcs joined
                                // end to start.
                                if (lExterior.Count > 1 && lExterior.First().StartPoint.DistanceTo(lExterior.Last().EndPoint) < _dTolerance && lExterior.First().GetType().Name == "Arc" ||
                                    lExterior.Count > 1 && lExterior[0].EndPoint.DistanceTo(lExterior[1].StartPoint) < _dTolerance && lExterior[0].GetType().Name == "Arc" && lExterior[1].GetType().Name == "Arc")
                                {
                                    Arc arcA = lExterior.First() as Arc;
                                    Circle circleA = new Circle(arcA.Plane, arcA.Center, arcA.Radius);
                                    lContours.Add(new CustomICurve(new List<ICurve> { circleA }, ContourType.CounterSinkingExterior, false));
                                    // Only this path sets bChamferExists, which later makes the
                                    // original loop 1, not lSum, the outer contour.
                                    bChamferExists = true;
                                }
                                else
                                {
                                    lContours.Add(new CustomICurve(lExterior, ContourType.ChamferExterior, false));

                                }

                            }
                        }
                    }

                    //treaba ultimei partii din contur
                    int iLastIdx1Remove = -1;
                    // The index after the last marked edge wraps to 0 when the marked run reached
                    // the end of its loop. The value stays -1 when nothing was marked in that
                    // loop.
                    if (lIdx1Remove.Count > 0)
                    {
                        iLastIdx1Remove = lIdx1Remove.Last() + 1 < lList1.Count ? lIdx1Remove.Last() + 1 : 0;
                    }

                    int iLastIdx2Remove = -1;
                    if (lIdx2Remove.Count > 0)
                    {
                        iLastIdx2Remove = lIdx2Remove.Last() + 1 < lList2.Count ? lIdx2Remove.Last() + 1 : 0;
                    }
                    // If only loop 1 wrapped, the remaining loop 2 edges form a trailing
                    // ChamferExterior contour. If only loop 2 wrapped, the remaining loop 1 edges
                    // form a ChamferInterior contour. Either way the walk stops.
                    if(iLastIdx1Remove == 0 || iLastIdx2Remove == 0)
                    {
                        if(iLastIdx1Remove == 0 && iLastIdx2Remove != 0)
                        {
                            List<ICurve> lSecondPart = new List<ICurve>();
                            for (int k = iLastIdx2Remove; k < lList2.Count; k++)
                            {
                                lSecondPart.Add(lList2[k]);
                            }
                            lContours.Add(new CustomICurve(lSecondPart, ContourType.ChamferExterior, false));
                            break;
                        }
                        else
                        {
                            if(iLastIdx1Remove != 0 && iLastIdx2Remove == 0)
                            {
                                List<ICurve> lFirstPart = new List<ICurve>();
                                for(int k = iLastIdx1Remove; k < lList1.Count; k++)
                                {
                                    lFirstPart.Add(lList1[k]);
                                }
                                lContours.Add(new CustomICurve(lFirstPart, ContourType.ChamferInterior, false));
                            }
                        }
                        break;
                    }
                  
                    // Emptied so that the next divergence starts with fresh index lists.
                    lIdx1Remove.Clear();
                    lIdx2Remove.Clear();
                }
                // Both cursors advance in step and wrap to 0. Reaching 0 on loop 1 means its walk
                // is complete.
                iIdx1 = iIdx1 + 1 < lList1.Count ? iIdx1 + 1 : 0;
                iIdx2 = iIdx2 + 1 < lList2.Count ? iIdx2 + 1 : 0;
                if (iIdx1 == 0)
                {
                    break;
                }
                // Returns 1 once there are more than twice as many contours as the two loops have
                // edges together, which bounds the work a walk can produce.
                if(lContours.Count > 2*(lEdges1Orig.Count() + lEdges2Orig.Count()))
                {
                    return 1;
                }
                
            }


            //add result rectangle
            if (bChamferExists)
            {
                // When a countersink circle was found, the unmodified first loop is used as the
                // outer contour.
                lOutContours.Add(new CustomICurve(lEdges1Orig, ContourType.Default, false)); 
            }
            else
            {
                lOutContours.Add(new CustomICurve(lSum, ContourType.Default, false));
            }
            lOutContours.AddRange(lContours);
            return 0;
        }

       
       

        /// <summary>
        /// Restyles the entity with the LineTypesManager entry selected by the enum value. Line
        /// weight is always set per entity to 0.5. Null entities are left alone.
        /// </summary>
        public static void ChangeLineType(ref Entity entity, eLineType eLType)
        {
            if (entity != null)
            {
                // The enum value is used directly as an index into _lineTypes, so every value
                // passed in must have a table entry.
                LineType oLineType = LineTypesManager._lineTypes[(int)eLType];
                if (eLType == eLineType.Hatching)
                {
                    // Hatching takes its colour and pattern from the fixed table entry at index 3,
                    // not from the entry for eLType.
                    LineType oLineTypeBlack = LineTypesManager._lineTypes[3];
                    entity.ColorMethod = colorMethodType.byEntity;
                    entity.LineTypeMethod = colorMethodType.byEntity;
                    entity.Color = oLineTypeBlack.Color;
                    entity.LineTypeName = oLineTypeBlack.LinePattern.PatternName;
                    entity.LineWeightMethod = colorMethodType.byEntity;
                    entity.LineWeight = 0.5f;

                }
                else
                {
                    // Surface sets colour and line type to follow the layer. The colour and
                    // pattern are still stored on the entity, but they only take effect under
                    // byEntity.
                    if (eLType == eLineType.Surface)
                    {
                        entity.ColorMethod = colorMethodType.byLayer;
                        entity.LineTypeMethod = colorMethodType.byLayer;
                    }
                    else
                    {
                        entity.ColorMethod = colorMethodType.byEntity;
                        entity.LineTypeMethod = colorMethodType.byEntity;
                    }
                    entity.Color = oLineType.Color;
                    entity.LineTypeName = oLineType.LinePattern.PatternName;
                    entity.LineWeightMethod = colorMethodType.byEntity;
                    entity.LineWeight = 0.5f;
                }
            }
        }

        /// <summary>
        /// Same styling for composite curves, except that Hatching here uses the table entry for
        /// eLType itself.
        /// </summary>
        public static void ChangeLineType(ref CompositeCurve entity, eLineType eLType)
        {
            if (entity != null)
            {
                LineType oLineType = LineTypesManager._lineTypes[(int)eLType];
                if (eLType == eLineType.Hatching)
                {
                    entity.ColorMethod = colorMethodType.byEntity;
                    entity.LineTypeMethod = colorMethodType.byEntity;
                    entity.Color = oLineType.Color;
                    entity.LineTypeName = oLineType.LinePattern.PatternName;
                    entity.LineWeightMethod = colorMethodType.byEntity;
                    entity.LineWeight = 0.5f;
                

                }
                else
                {
                    if (eLType == eLineType.Surface)
                    {
                        entity.ColorMethod = colorMethodType.byLayer;
                        entity.LineTypeMethod = colorMethodType.byLayer;
                    }
                    else
                    {
                        entity.ColorMethod = colorMethodType.byEntity;
                        entity.LineTypeMethod = colorMethodType.byEntity;
                    }
                    entity.Color = oLineType.Color;
                    entity.LineTypeName = oLineType.LinePattern.PatternName;
                    entity.LineWeightMethod = colorMethodType.byEntity;
                    entity.LineWeight = 0.5f;
                }
            }
        }


        /// <summary>
        /// Measures the sweep as two halves that meet at the arc midpoint. Example: for a 270
        /// degree arc each half spans 135 degrees, giving 3π/2.
        /// </summary>
        public static double AngleInRadians(Arc arc)
        {
            Vector3D v1 = new Vector3D(arc.Center, arc.StartPoint);
            Vector3D v2 = new Vector3D(arc.Center, arc.MidPoint);
            Vector3D v3 = new Vector3D(arc.Center, arc.EndPoint);

            double dResult = CustomLib3D.AngleBetween(v1, v2) + CustomLib3D.AngleBetween(v2, v3);
            return dResult;
        }

        public static double AngleInDegrees(Arc arc)
        {
            // Converts radians to degrees. Example: π/2 gives 90.
            return (AngleInRadians(arc) * 180) / Math.PI;
        }

        /// <summary>
        /// Fits a circle tangent to the curve at both of its ends, placed in refPlane. Returns null
        /// when the curve is null, when the two tangent lines do not meet in a single point (for
        /// example, parallel tangents), or when the ends are not equally far from that point within
        /// dTolerance.
        /// </summary>
        public static Circle GetApproximateCircle(ICurve curve, Plane refPlane, double dTolerance)
        {
            Circle circle = null;
            if(curve != null)
            {
                // Project yields the curve parameter at each end point, and the tangent is
                // evaluated at that parameter.
                curve.Project(curve.StartPoint, out double dt1);
                Vector3D v1 = curve.TangentAt(dt1);

                curve.Project(curve.EndPoint, out dt1);
                Vector3D v2 = curve.TangentAt(dt1);
                // The tangents are extended 100000 times their length in both directions, so the
                // crossing is found with bounded segments.
                Point3D[] p3 = IntersectWith(new Segment3D(curve.StartPoint - 100000 * v1, curve.StartPoint + 100000 * v1), new Segment3D(curve.EndPoint - 100000 * v2, curve.EndPoint + 100000 * v2), false, dTolerance);
                if(p3 != null)
                {
                    if(p3.Count() == 1)
                    {
                        // The two tangent lengths from the crossing point to the curve ends must
                        // match, as they do for a circle tangent at both ends.
                        double dMinRad = new Segment3D(curve.StartPoint, p3[0]).Length;
                        double dMaxRad = new Segment3D(curve.EndPoint, p3[0]).Length;
                        if(Math.Abs(dMinRad - dMaxRad) < dTolerance)
                        {
                            Vector3D v_A = new Vector3D(p3[0], curve.StartPoint);
                            Vector3D v_B = new Vector3D(p3[0], curve.EndPoint);
                            // The centre lies on the line from the crossing point to the chord
                            // midpoint, at the tangent length divided by the cosine of half the
                            // angle at the crossing. Example: for a quarter arc of radius 1 from
                            // (1,0) to (0,1), the crossing is (1,1). The tangent length is 1 and
                            // the half angle is 45 degrees, so the distance is √2 toward
                            // (0.5,0.5), giving centre (0,0) and radius 1.
                            double dAngChimp = CustomLib3D.AngleBetween(v_A,v_B) / 2;
                            double dTemp = dMinRad / Math.Cos(dAngChimp);
                            Vector3D v_center = new Vector3D(p3[0], new Segment3D(curve.StartPoint, curve.EndPoint).MidPoint);
                            v_center.Length = dTemp;
                            Point3D p3Center = p3[0] + v_center;
                            
                            circle = new Circle(refPlane, p3Center, p3Center.DistanceTo(curve.StartPoint));
                        }
                    }
                }
            }
            // Returns null unless every check above succeeded.
            return circle;
        }

        /// <summary>
        /// Returns null for a null or empty curve and a clone for any other input that does not
        /// start with a circle. When the first element is a circle, every circle in the list is
        /// split into two arcs and rejoined into a new composite curve.
        /// </summary>
        public static CompositeCurve PrepareCompositeCurveToExport(CompositeCurve cc)
        {
            CompositeCurve finalCurve = null;
            if(cc != null)
            {
                if(cc.CurveList.Count > 0)
                {
                    if(cc.CurveList[0].GetType().Name == "Circle")
                    {
                        List<ICurve> lCurves = new List<ICurve>();
                        for (int i = 0; i < cc.CurveList.Count; i++)
                        {
                            //make arc out of circle
                            if(cc.CurveList[i].GetType().Name == "Circle")
                            {
                                //create 2 equal arcs
                                Circle circle = cc.CurveList[i] as Circle;
                                // The first arc runs from the start point through the
                                // quarter-domain point to the mid-domain point. The second runs
                                // from there through the three-quarter point back to the start.
                                // The start point is cloned so each arc gets its own point
                                // instance.
                                Arc arc1 = new Arc(((circle.StartPoint as Point2D).Clone()) as Point3D, circle.PointAt(circle.Domain.t0 + circle.Domain.Length / 4), circle.PointAt(circle.Domain.Mid),false);
                                Arc arc2 = new Arc(circle.PointAt(circle.Domain.Mid), circle.PointAt(circle.Domain.t1 - circle.Domain.Length / 4), ((circle.StartPoint as Point2D).Clone()) as Point3D,false);
                                lCurves.Add(arc1);
                                lCurves.Add(arc2);
                            }
                            else
                            {
                                lCurves.Add(cc.CurveList[i]);
                            }
                        }
                        finalCurve =CreateCompositeCurve(lCurves);
                    }
                    else
                    {
                        // Non-circle input is cloned, so the caller never gets back the same
                        // object it passed in.
                        finalCurve = (cc as Entity).Clone() as CompositeCurve;
                    }
                }
            }
            return finalCurve;
        }

        /// <summary>
        /// Builds a closed slot outline: two half-circle caps whose tips are the axis end points,
        /// joined by two straight sides, so the total length equals the axis length and the width
        /// is dWidth. vNormal must not be parallel to the axis, or the cross product is zero.
        /// </summary>
        public static CompositeCurve CreateOblong(Segment3D segAxis, double dWidth, Vector3D vNormal)
        {
            double dHalfWidth = dWidth / 2;
            Vector3D vLength = new Vector3D(segAxis.P0, segAxis.P1);
            vLength.Length = dHalfWidth;
            // The cross product gives a direction perpendicular to the axis within the plane whose
            // normal is vNormal. It is scaled to half the width.
            Vector3D vWidth = Vector3D.Cross(vLength, vNormal);
            vWidth.Length = dHalfWidth;
            //Length points
            Point3D p1 = segAxis.P0 + vLength;
            // Example: for an axis from (0,0) to (10,0) with width 4 and normal +Z, p1 = (2,0), p2
            // = (8,0), p3 = (2,-2), p4 = (2,2), p5 = (8,-2) and p6 = (8,2). The sides are 6 long.
            Point3D p2 = segAxis.P1 - vLength;
            //arcs
            Point3D p3 = p1 + vWidth;
            Point3D p4 = p1 - vWidth;
            Point3D p5 = p2 + vWidth;
            Point3D p6 = p2 - vWidth;
            // Each cap runs through its axis end point, and the four pieces are ordered end to
            // start so the composite closes: cap, side, cap, side.
            Arc arc1 = new Arc(p3,segAxis.P0,p4,false);
            Line line1 = new Line(p4, p6);
            Arc arc2 = new Arc(p6, segAxis.P1, p5, false);
            Line line2 = new Line(p5, p3);
            return CreateCompositeCurve(new List<ICurve>() { arc1, line1, arc2, line2 });

        }

    }
}
