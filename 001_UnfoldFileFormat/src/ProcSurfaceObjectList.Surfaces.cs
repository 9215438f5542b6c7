/*
 * Static helpers of the partial class that work on the shared procSurfObj list and on the
 * singleViewportLayout blocks, where each block is looked up by an object's name and holds that
 * object's surfaces. The lookup methods take an object name and an edge P1–P2, which defaults to
 * the object's stored original edge. They return 0 when they find the block surface that carries
 * that edge or lies in a matching plane, and -1 otherwise; GetVerticesFromSurface turns a
 * surface's edge loop into a vertex list that starts on that edge. Other methods check and draw
 * surface normals, create, rename and delete list entries, and build a nested block holding a Brep
 * for export. Drawing follows a fixed order: names are queued with AddToRefreshList, then
 * RefreshAndDrawObjects rebuilds each queued object, adds it to Display's drawing list and asks
 * Display to draw.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System.Collections.Generic;
using System.Windows.Forms;
using System;
using log4net;
using UnfoldSettings;
using System.Linq;
using System.Drawing;
using System.Globalization;
using Entities = devDept.Eyeshot.Entities;

namespace UnfoldFileFormat
{
        public partial class ProcSurfaceObjectList
        {

            /// <summary>
            /// Finds the block surface that borders edge P1–P2, returns its vertices through the
            /// ref list and adds a clone of that face to listSurf. For a folding object it works in
            /// two passes: it finds the bent surface that has both that line edge and an arc edge,
            /// then takes that surface's opposite edge as the new P1–P2 and finds the flat face
            /// that shares it. Returns 0 on a match and -1 when the object or its block is missing.
            /// </summary>
            public static int GetVertices(string sObjectName, ref IList<Point3D> vertices, Point3D P1, Point3D P2, ref IList<Entities.Surface> listSurf)
            {
                int iReturn = -1;
                // The folding branch checks for null after its first pass to tell whether any bent
                // surface was matched, so the ref list is cleared first.
                vertices = null;

                int iIndex = getProcSurfObjIndex(sObjectName);
                if (iIndex < 0 || !singleViewportLayout.Blocks.Contains(sObjectName))
                {
                    return iReturn;
                }

                // A null point falls back to the object's stored original edge. Reassigning the
                // parameter here does not change the caller's variable.
                if (P1 == null)
                {
                    P1 = procSurfObj[iIndex].OrigEdgeP1;
                }
                if (P2 == null)
                {
                    P2 = procSurfObj[iIndex].OrigEdgeP2;
                }

                Block entBlock = singleViewportLayout.Blocks[sObjectName];
                if (procSurfObj[iIndex].FoldingObject)     
                {
                    foreach (Entities.Entity ent in entBlock.Entities)
                    {
                        if (ent != null)
                        {
                            Entities.Surface surf = ent as Entities.Surface;
                            Entities.ICurve[] edges = surf.ExtractEdges();
                            bool foundLineEdge = false;
                            bool foundArcEdge = false;
                            foreach(Entities.ICurve edge in edges)
                            {
                                // The curve kind is tested by its runtime type name, so only
                                // curves whose class is named exactly Line or Arc take part. Any
                                // other curve kind is ignored.
                                if (edge.GetType().Name.Equals("Line"))
                                {
                                    // The edge is accepted in either direction, so the test does
                                    // not depend on the surface's winding.
                                    if (edge.EndPoint.Equals(P1) && edge.StartPoint.Equals(P2) || edge.EndPoint.Equals(P2) && edge.StartPoint.Equals(P1))
                                    {
                                        foundLineEdge = true;
                                        continue;
                                    }
                                }
                                else if (edge.GetType().Name.Equals("Arc"))
                                {
                                    foundArcEdge = true;
                                    continue;
                                }
                            }
                           
                            // A surface qualifies only if it has both the shared line edge and at
                            // least one arc edge. This picks the bent strip and not a flat face
                            // that touches the same edge.
                            if(foundLineEdge)
                            {
                                if (foundArcEdge) // it is the arc surface
                                {
                                    vertices = GetVerticesFromSurface(surf, P1, P2);
                                    iReturn = 0;
                                    break;
                                }
                            }
                        }
                    }

                    if (vertices != null)
                    {
                        // The bent surface must have exactly four corners. Example: for a loop
                        // P1→P2, P2→C, C→D, D→P1, GetVerticesFromSurface gives [P1, P2, C, D], so
                        // the edge opposite the bend start becomes P1 = C and P2 = D for the
                        // second pass.
                        if (vertices.Count == 4)
                        {
                            P1 = vertices[2];
                            P2 = vertices[3];
                        }
                        else
                        {
                            return -1;
                        }
                    }
                    else
                    {
                        return -1;
                    }


                    // Second pass: it looks for the flat face that continues past the bend. A face
                    // qualifies only if it has a line edge equal to the new P1–P2 and no arc edge
                    // at all, because any arc clears the flag and stops the edge scan.
                    foreach (Entities.Entity ent in entBlock.Entities)
                    {
                        if (ent != null)
                        {
                            Entities.Surface surf = ent as Entities.Surface;
                            Entities.ICurve[] edges = surf.ExtractEdges();

                            // verifica se superficie eh plana ou dobrada
                            bool bPlanarSurf = false;
                            foreach (Entities.ICurve edge in edges)
                            {
                                if (edge.GetType().Name.Equals("Line"))
                                {
                                    if (edge.EndPoint.Equals(P1) && edge.StartPoint.Equals(P2) || edge.EndPoint.Equals(P2) && edge.StartPoint.Equals(P1))
                                    {
                                        bPlanarSurf = true;
                                        continue;
                                    }
                                }
                                else if (edge.GetType().Name.Equals("Arc"))
                                {
                                    bPlanarSurf = false;
                                    break;
                                }
                            }

                            if(bPlanarSurf)
                            {

                                // verifica se a ordem dos extremos está invertida
                                bool bInOrder = false;
                                // bInOrder is true when some edge of the face runs from P2 to P1.
                                // It decides which endpoint of the far edge is appended first.
                                foreach (Entities.ICurve edge in edges)
                                {
                                    if (edge.StartPoint.Equals(P2) && edge.EndPoint.Equals(P1))
                                    {
                                        bInOrder = true;
                                    }
                                }

                                foreach (Entities.ICurve edge in edges)
                                {
                                    // The far edge is the first edge that touches neither P1 nor
                                    // P2, which on a four-sided face is the side opposite the
                                    // shared edge. Its two endpoints extend the four vertices from
                                    // the first pass to six.
                                    if (!edge.StartPoint.Equals(P1) && !edge.StartPoint.Equals(P2) && !edge.EndPoint.Equals(P1) && !edge.EndPoint.Equals(P2))
                                    {
                                        if (bInOrder)
                                        {
                                            vertices.Add(edge.StartPoint);
                                            vertices.Add(edge.EndPoint);
                                        }
                                        else
                                        {
                                            vertices.Add(edge.EndPoint);
                                            vertices.Add(edge.StartPoint);
                                        }
                                        break;
                                    }
                                }

                                // iReturn was already set to 0 by the first pass. If no flat face
                                // matches, the method still returns 0, and the list holds the four
                                // vertices of the bent surface while listSurf stays unchanged.
                                listSurf.Add(ent.Clone() as Entities.Surface);
                                iReturn = 0;
                                break;
                            }
                        }
                    }
                }
                else // if current object is not a folding object
                {
                    foreach (Entities.Entity ent in entBlock.Entities)
                    {
                        if (ent != null)
                        {
                            Entities.Surface surf = ent as Entities.Surface;
                            Entities.ICurve[] edges = surf.ExtractEdges();
                            bool foundEdge = false;
                            foreach (Entities.ICurve edge in edges)
                            {
                                // Edges no longer than the Ep setting plus tolerance are skipped
                                // before the match test. Example: with Ep = 2 and tolerance =
                                // 0.01, an edge of length 2 is never matched, even when its ends
                                // are P1 and P2.
                                if (edge.Length() > SettingsManager._settings.Ep + tolerance)
                                {
                                    if (edge.GetType().Name.Equals("Line"))
                                    {
                                        if (edge.EndPoint.Equals(P1) && edge.StartPoint.Equals(P2) || edge.EndPoint.Equals(P2) && edge.StartPoint.Equals(P1))
                                        {
                                            foundEdge = true;
                                            break;
                                        }
                                    }
                                }
                            }

                            if (foundEdge)
                            {
                                // In this branch the first face with the matching edge supplies
                                // the vertices, starting at P1–P2, and its clone is the only
                                // surface added.
                                vertices = GetVerticesFromSurface(surf, P1, P2);
                                listSurf.Add(ent.Clone() as Entities.Surface);
                                iReturn = 0;
                                break;
                            }
                        }
                    }
                }

                return iReturn;
            }


           /// <summary>
           /// Fills foldedVertices with the P0 point of each edge of the object's adapted outer
           /// contour. It then adds to listSurf the first block surface whose plane the
           /// intersection routine reports as coplanar with a plane through P1 that has the
           /// object's depth direction as its normal. The surface itself is added, not a clone.
           /// Returns 0 on the first such surface and -1 when there is none or the object or block
           /// is missing.
           /// </summary>
           public static int GetSurfacesNew(string sObjectName, Point3D P1, Point3D P2, ref IList<Entities.Surface> listSurf, 
               ref IList<Point3D> foldedVertices)
            {
                int iIndex = getProcSurfObjIndex(sObjectName);
                if (iIndex < 0 || !singleViewportLayout.Blocks.Contains(sObjectName))
                {
                    return -1;
                }

                if (P1 == null)
                {
                    P1 = procSurfObj[iIndex].OrigEdgeP1;
                }
                if (P2 == null)
                {
                    P2 = procSurfObj[iIndex].OrigEdgeP2;
                }

                // The ref list is replaced by a new one and filled before the surface search. The
                // caller therefore gets the contour points even when the method returns -1.
                foldedVertices = new List<Point3D>();

                foreach (CustomEdge ce in procSurfObj[iIndex].ExtContourAdapt.Edges)
                {
                    foldedVertices.Add(ce.P0);
                }

                Block entBlock = singleViewportLayout.Blocks[sObjectName];

                Plane plSegment = new Plane(P1, procSurfObj[iIndex].DepthDirection);

                foreach (Entities.Entity ent in entBlock.Entities)
                {
                    if (ent != null)
                    {
                        Entities.Surface surf = ent as Entities.Surface;
                        Entities.ICurve[] edges = surf.ExtractEdges();
                        // The surface plane is built from the start point of the first edge and
                        // the normal at parameters (0, 0). For a surface that is not flat, this is
                        // only the plane at that one point.
                        Plane pl = new Plane(edges[0].StartPoint, surf.Normal(0, 0));

                        // calcula a interseção da superficie com o plano que gira em torno do segmento
                        Segment3D intersecctionLine;
                        // Only the returned classification is checked; the first surface reported
                        // as coplanar ends the search.
                        planeIntersectionType ret = MathUtils.Intersection(plSegment, pl, out intersecctionLine);

                        if (ret == planeIntersectionType.Coplanar) // a lò "dobrada" => superficie procurada
                        {
                            listSurf.Add(surf);
                            return 0;
                        }
                    }
                }
                return -1;
            }



            /// <summary>
            /// Uses the same coplanar-plane test as GetSurfacesNew but does not collect contour
            /// points. The point defaults are applied before the block-existence check, and the
            /// first matching surface is added as is. Returns 0 on a match and -1 otherwise.
            /// </summary>
            public static int GetSurfaces(string sObjectName, Point3D P1, Point3D P2, ref IList<Entities.Surface> listSurf)
            {
                int iIndex = getProcSurfObjIndex(sObjectName);
                if (iIndex < 0)
                {
                    return -1;
                }

                if (P1 == null)
                {
                    P1 = procSurfObj[iIndex].OrigEdgeP1;
                }
                if (P2 == null)
                {
                    P2 = procSurfObj[iIndex].OrigEdgeP2;
                }

                if (!singleViewportLayout.Blocks.Contains(sObjectName))
                {
                    return -1;
                }

                Block entBlock = singleViewportLayout.Blocks[sObjectName];


                foreach (Entities.Entity ent in entBlock.Entities)
                {
                    if (ent != null)
                    {
                        Entities.Surface surf = ent as Entities.Surface;
                        Entities.ICurve[] edges = surf.ExtractEdges();
                        Plane plSegment = new Plane(P1, procSurfObj[iIndex].DepthDirection);
                        Plane pl = new Plane(edges[0].StartPoint, surf.Normal(0, 0));

                        Segment3D intersecctionLine;
                        planeIntersectionType ret = MathUtils.Intersection(plSegment, pl, out intersecctionLine);
                        if (ret == planeIntersectionType.Coplanar)
                        {
                            listSurf.Add(surf);
                            return 0;
                        }
                    }
                }
                return -1;
            }


            /// <summary>
            /// Clones the first entry of listSurf as a planar surface, then applies tRotate
            /// followed by tTranslation to the clone. listSurf must hold at least one entry because
            /// index 0 is read directly. iReturn never changes from -1, so every path returns -1.
            /// </summary>
            public static int CheckSurfaces(string sObjectName, Point3D P1, Point3D P2, ref IList<Entities.Surface> listSurf,
                ref Transformation tRotate, ref Transformation tTranslation)
            {
                int iReturn = -1;
                int iIndex = getProcSurfObjIndex(sObjectName);
                if (iIndex < 0)
                {
                    return iReturn;
                }

                if (P1 == null)
                {
                    P1 = procSurfObj[iIndex].OrigEdgeP1;
                }
                if (P2 == null)
                {
                    P2 = procSurfObj[iIndex].OrigEdgeP2;
                }

                Entities.PlanarSurface pSurface = listSurf[0].Clone() as Entities.PlanarSurface;
                // The rotation is applied before the translation. Swapping the two calls generally
                // puts the surface in a different place.
                pSurface.TransformBy(tRotate);
                pSurface.TransformBy(tTranslation);

                return iReturn;               
            }


            /// <summary>
            /// Uses the same two-pass search as GetVertices, but adds the surfaces themselves
            /// rather than clones. In the folding case it adds both the bent surface and then the
            /// flat face, so a full match appends two entries in that order. It does not return
            /// vertices.
            /// </summary>
            public static int GetSurfacesOld(string sObjectName, Point3D P1, Point3D P2, ref IList<Entities.Surface> listSurf)
            {
                int iReturn = -1;
                IList<Point3D> vertices = null;

                int iIndex = getProcSurfObjIndex(sObjectName);
                if (iIndex < 0 || !singleViewportLayout.Blocks.Contains(sObjectName))
                {
                    return iReturn;
                }

                if (P1 == null)
                {
                    P1 = procSurfObj[iIndex].OrigEdgeP1;
                }
                if (P2 == null)
                {
                    P2 = procSurfObj[iIndex].OrigEdgeP2;
                }


                Block entBlock = singleViewportLayout.Blocks[sObjectName];
                if (procSurfObj[iIndex].FoldingObject)     
                {
                    foreach (Entities.Entity ent in entBlock.Entities)
                    {
                        if (ent != null)
                        {
                            Entities.Surface surf = ent as Entities.Surface;
                            Entities.ICurve[] edges = surf.ExtractEdges();
                            bool foundLineEdge = false;
                            bool foundArcEdge = false;
                            foreach(Entities.ICurve edge in edges)
                            {
                                if (edge.GetType().Name.Equals("Line"))
                                {
                                    if (edge.EndPoint.Equals(P1) && edge.StartPoint.Equals(P2) || edge.EndPoint.Equals(P2) && edge.StartPoint.Equals(P1))
                                    {
                                        foundLineEdge = true;
                                        continue;
                                    }
                                }
                                else if (edge.GetType().Name.Equals("Arc"))
                                {
                                    foundArcEdge = true;
                                    continue;
                                }
                            }
                           
                            if(foundLineEdge)
                            {
                                if (foundArcEdge) // it is the arc surface
                                {
                                    vertices = GetVerticesFromSurface(surf, P1, P2);
                                    listSurf.Add(surf);
                                    iReturn = 0;
                                    break;
                                }
                            }
                        }
                    }

                    // As in GetVertices, the bent surface must yield exactly four corners. Corners
                    // 2 and 3 then become the edge searched for in the second pass.
                    if (vertices != null)
                    {
                        if (vertices.Count == 4)
                        {
                            P1 = vertices[2];
                            P2 = vertices[3];
                        }
                        else
                        {
                            return -1;
                        }
                    }
                    else
                    {
                        return -1;
                    }


                    bool bFoundFirstSurf = false;

                    foreach (Entities.Entity ent in entBlock.Entities)
                    {
                        if (ent != null)
                        {
                            Entities.Surface surf = ent as Entities.Surface;
                            Entities.ICurve[] edges = surf.ExtractEdges();

                            // verifica se superficie eh plana ou dobrada
                            bool bPlanarSurf = false;
                            foreach (Entities.ICurve edge in edges)
                            {
                                if (edge.GetType().Name.Equals("Line"))
                                {
                                    if (bFoundFirstSurf)
                                    {
                                        Segment3D sEdge = new Segment3D(edge.StartPoint, edge.EndPoint);
                                        Point3D P1pr = P1.ProjectTo(sEdge);
                                        Point3D P2pr = P2.ProjectTo(sEdge);
                                        if (P1pr.DistanceTo(P1) < tolerance && P2pr.DistanceTo(P2) < tolerance)
                                        {
                                            bPlanarSurf = true;
                                        }
                                    }
                                    else if (edge.EndPoint.Equals(P2) && edge.StartPoint.Equals(P1) || edge.EndPoint.Equals(P1) && edge.StartPoint.Equals(P2))
                                    {
                                        bPlanarSurf = true;
                                    }
                                }
                                else if (edge.GetType().Name.Equals("Arc"))
                                {
                                    bPlanarSurf = false;
                                    break;
                                }
                            }

                            if(bPlanarSurf)
                            {
                                // On a full match in the folding case, listSurf has gained the
                                // bent surface followed by this flat face.
                                listSurf.Add(surf);
                                iReturn = 0;
                                break;
                            }
                        }
                    }
                }
                else // if current object is not a folding object
                {
                    // This branch applies the same length filter and either-direction edge match
                    // as GetVertices, and adds the first matching face.
                    foreach (Entities.Entity ent in entBlock.Entities)
                    {
                        if (ent != null)
                        {
                            Entities.Surface surf = ent as Entities.Surface;
                            Entities.ICurve[] edges = surf.ExtractEdges();
                            bool foundEdge = false;
                            foreach (Entities.ICurve edge in edges)
                            {
                                if (edge.Length() > SettingsManager._settings.Ep + tolerance)
                                {
                                    if (edge.GetType().Name.Equals("Line"))
                                    {
                                        if (edge.EndPoint.Equals(P1) && edge.StartPoint.Equals(P2) || edge.EndPoint.Equals(P2) && edge.StartPoint.Equals(P1))
                                        {
                                            foundEdge = true;
                                            break;
                                        }
                                    }
                                }
                            }

                            if (foundEdge)
                            {
                                listSurf.Add(surf);
                                iReturn = 0;
                                break;
                            }
                        }
                    }
                }

                return iReturn;
            }



            /// <summary>
            /// Returns the corner points of a surface in loop order, starting with P1 and then P2,
            /// whichever way the loop runs. The method scans for the first edge that runs P1→P2
            /// (keep the stored order) or P2→P1 (walk the loop backwards), and ix holds that edge's
            /// index.
            /// </summary>
            public static IList<Point3D> GetVerticesFromSurface(Entities.Surface surf, Point3D P1, Point3D P2)
            {
                IList<Point3D> vertices = new List<Point3D>();

                Entities.ICurve[] edges = surf.ExtractEdges();
                // If no edge joins P1 and P2, ix ends equal to the edge count and defaultOrder
                // stays true. The first loop below then adds nothing, and the second adds every
                // start point in stored order.
                bool defaultOrder = true;
                int ix = 0;
                foreach (Entities.ICurve edge in edges)
                {
                    if (edge.EndPoint.Equals(P2) && edge.StartPoint.Equals(P1))
                    {
                        defaultOrder = true;
                        break;
                    }
                    if (edge.EndPoint.Equals(P1) && edge.StartPoint.Equals(P2))
                    {
                        defaultOrder = false;
                        break;
                    }
                    ix++;
                }

                // Forward case example: edges A→C, C→P1, P1→P2, P2→A give ix = 2. The start points
                // from ix to the end are P1 and P2, then the wrap-around adds A and C, giving [P1,
                // P2, A, C].
                if (defaultOrder)
                {
                    for (int i = ix; i < edges.Count(); i++)
                    {
                        vertices.Add(edges[i].StartPoint);
                    }
                    for (int j = 0; j < ix; j++)
                    {
                        vertices.Add(edges[j].StartPoint);
                    }
                }
                else
                {
                    // Backward case example: edges A→P2, P2→P1, P1→C, C→A give ix = 1. The end
                    // points walked down from ix are P1 then P2, then from the last edge down to
                    // ix+1 they are A then C, giving [P1, P2, A, C]. This is the same order as the
                    // forward example.
                    for (int i = ix; i >= 0; i--)
                    {
                        vertices.Add(edges[i].EndPoint);
                    }
                    for (int j = edges.Count() - 1; j > ix; j--)
                    {
                        vertices.Add(edges[j].EndPoint);
                    }
                }

                return vertices;
            }


            /// <summary>
            /// Goes through every surface in the block of every listed object and returns 0 if no
            /// planar surface fails the normal test; objects without a block are skipped. Every
            /// surface must have at least three edges, because edge index 2 is read before the
            /// planar-type test.
            /// </summary>
            public static int CheckNormals()
            {
                foreach (ProcSurfaceObject procObj in procSurfObj)
                {
                    if (singleViewportLayout.Blocks.Contains(procObj.ObjectName))
                    {
                        Block entBlock = singleViewportLayout.Blocks[procObj.ObjectName];
                        foreach (Entities.Entity ent in entBlock.Entities)
                        {
                            Entities.Surface surf = ent as Entities.Surface;
                            Entities.ICurve[] edgesContourFlatArea0 = surf.ExtractEdges();
                            Segment3D longestDiagonal = new Segment3D(edgesContourFlatArea0[0].StartPoint, edgesContourFlatArea0[2].StartPoint);
                            Point3D pMidLD = longestDiagonal.MidPoint;
                            if (ent is Entities.PlanarSurface)
                            {
                                // The cross product of edge 0 reversed and edge 1 gives the normal
                                // implied by the edge winding. Any planar surface whose stored
                                // normal differs beyond tolerance makes the whole check return -1 at once.
                                Vector3D normalNow = Vector3D.Cross(new Vector3D(edgesContourFlatArea0[0].EndPoint, edgesContourFlatArea0[0].StartPoint), new Vector3D(edgesContourFlatArea0[1].StartPoint, edgesContourFlatArea0[1].EndPoint));
                                normalNow.Normalize();
                                Vector3D normalStored = surf.Normal(0, 0);
                                // Both vectors have unit length and are compared one component at
                                // a time. A flipped normal therefore fails: a winding normal of
                                // (0,0,1) against a stored (0,0,-1) differs by 2 in Z.
                                if (Math.Abs(normalNow.X - normalStored.X) > tolerance || Math.Abs(normalNow.Y - normalStored.Y) > tolerance || Math.Abs(normalNow.Z - normalStored.Z) > tolerance)
                                {
                                    return -1;
                                }
                            }
                        }
                    }
                }
                return 0;
            }


            /// <summary>
            /// Switches the normal markers on or off. If the normals layer exists, its entities and
            /// the layer are removed and the method returns. Otherwise the layer is created and
            /// each block surface gets a line along its stored normal plus a small sphere, both
            /// placed at the middle of a diagonal of its corners.
            /// </summary>
            public static void DrawNormals()
            {
                if (singleViewportLayout.Layers.Contains("normals_layer"))
                {
                    // Entities are removed from the end backwards so that each removal does not
                    // shift the indices still to be visited.
                    for (int i = singleViewportLayout.Entities.Count - 1; i >= 0; i--)
                    {
                        if (singleViewportLayout.Entities[i].LayerName == "normals_layer")
                        {
                            singleViewportLayout.Entities.RemoveAt(i);
                        }
                    }
                    singleViewportLayout.Layers.Remove("normals_layer");
                    singleViewportLayout.Invalidate();
                    return;
                }

                singleViewportLayout.Layers.Add("normals_layer");

                int count = 0;
                Color cc;
                foreach (ProcSurfaceObject procObj in procSurfObj)
                {
                    if (singleViewportLayout.Blocks.Contains(procObj.ObjectName))
                    {
                        Block entBlock = singleViewportLayout.Blocks[procObj.ObjectName];
                        foreach (Entities.Entity ent in entBlock.Entities)
                        {
                            Entities.Surface surf = ent as Entities.Surface;
                            Entities.ICurve[] edgesContourFlatArea0 = surf.ExtractEdges();
                            List<Point3D> extremes = new List<Point3D>();
                            foreach (Entities.ICurve curve in edgesContourFlatArea0)
                            {
                                extremes.Add(curve.StartPoint);
                            }
                            GetThreeNonColinearPoints(extremes);
                            // The diagonal runs from the first point in extremes to the point at
                            // half the count, for example index 2 of 4 corners. Its midpoint
                            // anchors both markers.
                            Segment3D longestDiagonal = new Segment3D(extremes[0], extremes[extremes.Count()/2]);
                            Point3D pMidLD = longestDiagonal.MidPoint;

                            // count runs across all objects, not per block, so the colours
                            // alternate red and blue from one surface to the next over the whole
                            // model.
                            if (count % 2 == 0)
                            {
                                cc = Color.Red;
                            }
                            else
                            {
                                cc = Color.Blue;
                            }

                            double factor = singleViewportLayout.ActiveViewport.Camera.Far / 30;
                            Vector3D v3d = surf.Normal(0, 0);
                            v3d.Length = factor * 0.2;
                            Entities.Line normalLine = new Entities.Line(pMidLD, pMidLD + v3d);
                            singleViewportLayout.Entities.Add(normalLine, "normals_layer", cc);

                            Entities.Mesh sphere = Entities.Mesh.CreateSphere(factor*0.05, 16, 16, Entities.Mesh.natureType.ColorSmooth);
                            sphere.Translate(new Vector3D(new Point3D(0,0,0), pMidLD));
                            singleViewportLayout.Entities.Add(sphere, "normals_layer", cc);

                            count++;
                        }
                    }
                }

                singleViewportLayout.Invalidate();
                singleViewportLayout.ShowNormals = true;
            }

            /// <summary>
            /// Removes the export layer if it is present and adds it again empty, then clears the
            /// selection and repaints the view. No entities are created or moved here.
            /// </summary>
            public static void ConvertBlocksToSolid3D()
            {
                if (singleViewportLayout.Layers.Contains("export_layer"))
                {
                    singleViewportLayout.Layers.Remove("export_layer");
                }

                singleViewportLayout.Layers.Add("export_layer");

                singleViewportLayout.Entities.ClearSelection();

                singleViewportLayout.Invalidate();
                return;
            }
            /// <summary>
            /// Deletes a list entry found through obj, which takes precedence, or else through
            /// sObjectName. Returns 0 if the entry was found and -1 otherwise. With
            /// bDeleteFamilyTree, every descendant is deleted recursively before the entry, and the
            /// parent is then updated. Without it, only direct children are disposed; the parent is
            /// told to drop this object's edge segment, and then the entry itself is removed.
            /// </summary>
            public static int DeleteProcSurfaceObject(ProcSurfaceObject obj, string sObjectName, bool bDeleteFamilyTree = false)
            {
                int iReturn = -1;
                if (obj != null)
                {
                    sObjectName = obj.ObjectName;
                    iReturn = getProcSurfObjIndex(sObjectName);
                }
                else if (sObjectName != null)
                {
                    iReturn = getProcSurfObjIndex(sObjectName);
                    if (iReturn > -1)
                    {
                        obj = procSurfObj[iReturn];
                    }
                }

                if (iReturn > -1)
                {
                    if (bDeleteFamilyTree)
                    {
                        for (int i = 0; i < procSurfObj.Count(); i++)
                        {
                            if (procSurfObj[i].ParentBlockName != null && procSurfObj[i].ParentBlockName.Equals(sObjectName))
                            {
                                DeleteProcSurfaceObject(procSurfObj[i], null, true);
                                // i is reset after a removal because removing the entry shifted
                                // the indices of the entries after it.
                                i = 0; // restart if some element was deleted
                            }
                        }

                        // finds sObjectName, so re-calculate index (in case some element was removed before sObjectName)
                        iReturn = getProcSurfObjIndex(obj.ObjectName);
                        if (iReturn > -1)
                        {
                            procSurfObj[iReturn].Dispose();
                            procSurfObj.RemoveAt(iReturn);

                            // procura o folding object do objeto pai
                            if (obj.FoldingObject) // current object is a folding object
                            {
                                // A folding object passes its original edge points to its parent's
                                // DeleteSegment, so the segment on that edge is removed from the
                                // parent.
                                int parentIndex = getProcSurfObjIndex(obj.ParentBlockName);
                                if (parentIndex > -1)
                                {
                                    ProcSurfaceObject procObjParent = procSurfObj[parentIndex];
                                    procObjParent.DeleteSegment(obj.OrigEdgeP1, obj.OrigEdgeP2);
                                }
                            }
                            else // current object is not a folding object
                            {
                                // se pai eh folding object => delete folded-in
                                int parentIndex = getProcSurfObjIndex(obj.ParentBlockName);
                                if (parentIndex > -1)
                                {
                                    // When this object hangs on a folding object, that folding
                                    // parent is disposed and removed too. The parent's
                                    // DeleteFoldInParent runs first, but only if the grandparent
                                    // is still in the list.
                                    if (procSurfObj[parentIndex].FoldingObject)
                                    {
                                        string sGrandParentName = procSurfObj[parentIndex].ParentBlockName;
                                        int grandParentIndex = getProcSurfObjIndex(sGrandParentName);
                                        if (grandParentIndex > -1)
                                        {
                                            procSurfObj[parentIndex].DeleteFoldInParent();
                                        }

                                        procSurfObj[parentIndex].Dispose();
                                        procSurfObj.RemoveAt(parentIndex);
                                    }
                                }
                            }
                        }
                    }
                    else // delete current object and its folding objects
                    {
                        // delete folding objects from current object
                        for (int i = 0; i < procSurfObj.Count(); i++)
                        {
                            // Children are found only by a direct match on ParentBlockName. They
                            // are disposed and removed here without recursing into their own
                            // children.
                            if (procSurfObj[i].ParentBlockName != null && procSurfObj[i].ParentBlockName.Equals(sObjectName))
                            {
                                procSurfObj[i].Dispose();
                                procSurfObj.RemoveAt(i);
                                i = 0; // restart if some element was deleted                            
                            }
                        }

                        // procura o folding object do objeto pai
                        int parentIndex = getProcSurfObjIndex(obj.ParentBlockName);
                        // The parent is found after the children are removed and is told to drop
                        // the segment on this object's original edge, whether or not this object
                        // is a folding object.
                        if (parentIndex > -1) // removes folding object of parent
                        {
                            ProcSurfaceObject procObjParent = procSurfObj[parentIndex];
                            procObjParent.DeleteSegment(obj.OrigEdgeP1, obj.OrigEdgeP2);
                        }

                        // iReturn is re-calculated, as the child loop above may have removed
                        // entries that stood before this object.
                        iReturn = getProcSurfObjIndex(obj.ObjectName);
                        procSurfObj[iReturn].Dispose();
                        procSurfObj.RemoveAt(iReturn);
                    }

                    return 0;
                }
                return -1;
            }


            /// <summary>
            /// Replaces an existing entry of the same name in place with a new object built from
            /// obj, disposing the old entry first. A new entry gets a fresh name, which is written
            /// into obj itself so the caller sees it, and is then copied and appended to the end of
            /// the list.
            /// </summary>
            public static void CreateOrUpdateProcSurfaceObject(ProcSurfaceObject obj)
            {
                int iReturn = getProcSurfObjIndex(obj.ObjectName);

                if (iReturn > -1) // if exists
                {
                    procSurfObj[iReturn].Dispose();
                    procSurfObj[iReturn] = new ProcSurfaceObject(obj);
                }
                else // first time
                {
                    obj.ObjectName = GetUnusedName();
                    procSurfObj.Add(new ProcSurfaceObject(obj));
                }
            }

            /// <summary>
            /// Derives the next name from the last entry only: it strips every "object" substring,
            /// parses the remainder and adds 1. Example: a last name of "object7" gives "object8".
            /// If parsing fails, k is 0 and the result is "object1"; an empty list gives "object0".
            /// </summary>
            public static string GetUnusedName()
            {
                if (procSurfObj.Count > 0)
                {
                    string s = procSurfObj.Last().ObjectName;
                    s = s.Replace("object", "");
                    Int32.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int k);
                    k++;
                    s = "object" + k;
                    return s;
                }
                else
                {
                    return "object0";
                }
            }


            /// <summary>
            /// Empties both Display's list of names to draw and the list of names waiting to be
            /// refreshed.
            /// </summary>
            public static void CleanDrawingAndRefreshList()
            {
                UnfoldFileFormat.Display._drawingObjectNamesList.Clear();
                refreshObjectNamesList.Clear();
            }


            /// <summary>
            /// RefreshObjects runs first so that every rebuilt object is already on Display's
            /// drawing list when DrawObjects runs.
            /// </summary>
            public static void RefreshAndDrawObjects(bool bPreviewMode = false)
            {
                RefreshObjects();
                UnfoldFileFormat.Display.DrawObjects(bPreviewMode);
            }

            public static void AddToDrawingList(string sObjectName)
            {
                UnfoldFileFormat.Display._drawingObjectNamesList.Add(sObjectName);
            }

            private static void RemoveFromDrawingList(string sObjectName)
            {
                UnfoldFileFormat.Display._drawingObjectNamesList.Remove(sObjectName);
            }

            /// <summary>
            /// Redraws every object for STEP export and builds one Brep from all entities now in
            /// the layout. It then nests the Brep: entList holds a single reference to the block
            /// "&lt;name&gt;_main", which holds a reference to the block "&lt;name&gt;" that
            /// contains the Brep. Both blocks take the current block's units, and the layer list
            /// holds the Brep's layer. Every path returns 0.
            /// </summary>
            public static int PrepareExport( string sFileName, out IList<Entities.Entity> entList, out LayerKeyedCollection layerList, out BlockKeyedCollection blockDict)
            {
                entList = new List<Entities.Entity>();
                layerList = new LayerKeyedCollection();
                blockDict = new BlockKeyedCollection();

                UnfoldFileFormat.Display.RedrawAllObjects(EXPORT_TYPE.STEP, false);
                CustomSolid3D cs3 = new CustomSolid3D(singleViewportLayout.Entities.ToList(), singleViewportLayout);
                devDept.Eyeshot.Entities.Brep brep = cs3.CreateBrep();
            
                // The block names come from the file name with its directory and extension
                // stripped; the outer block adds the "_main" suffix.
                devDept.Eyeshot.Entities.BlockReference blockRef = new Entities.BlockReference(StringProcess.GetFilenameWithoutDirectoryAndExtension(sFileName));
                devDept.Eyeshot.Entities.BlockReference blockRefMain = new Entities.BlockReference(blockRef.BlockName + "_main");
            
                devDept.Eyeshot.Block bl0 = new Block(blockRef.BlockName);
                bl0.Units = singleViewportLayout.CurrentBlock.Units;
                devDept.Eyeshot.Block bl1 = new Block(blockRefMain.BlockName);
                bl1.Units = singleViewportLayout.CurrentBlock.Units;
            
                bl1.Entities.Add(blockRef);
                bl0.Entities.Add(brep);
            
                blockDict.Add(bl1);
                blockDict.Add(bl0);

                entList.Add(blockRefMain);
                layerList.Add(brep.LayerName);

                return 0;
            }

            /// <summary>
            /// Queues the name of each detected neighbour so that the next refresh rebuilds those
            /// objects too.
            /// </summary>
            public static void AddToRefreshList(List<NeighboorDetection> neighbours)
            {
                foreach (NeighboorDetection n in neighbours)
                {
                    refreshObjectNamesList.Add(n.NeighboorName);
                }
            }

            public static void AddToRefreshList(string sObjectName)
            {
                refreshObjectNamesList.Add(sObjectName);
            }

            /// <summary>
            /// For each queued name that is still in the list, it rebuilds the object from a copy
            /// and swaps the copy in at the same index. Folding objects then recreate their
            /// contours. The adaptation is recomputed, the name is added to the drawing list and
            /// the object's family is adapted. Names not in the list are skipped, the queue is not
            /// cleared here, and the method always returns 0.
            /// </summary>
            static int RefreshObjects()
            {
                bool bCornerAdjustment = UnfoldSettings.SettingsManager._settings.bCornerAdjustment;

                foreach (string s in refreshObjectNamesList)
                {
                    int index = getProcSurfObjIndex(s);
                    if (index > -1)
                    {
                        // The copy is made before the original is disposed, so the copy
                        // constructor reads a live object. The copy then takes the original's
                        // slot, which keeps the indices of other entries unchanged.
                        ProcSurfaceObject procObj = new ProcSurfaceObject(procSurfObj[index]);
                        procSurfObj[index].Dispose();
                        procSurfObj[index] = procObj;

                        if (procObj.FoldingObject)
                        {
                            procObj.CreateContours();
                        }

                        ComputeAdaptation(procSurfObj[index], true, false);

                        AddToDrawingList(s);
                        AdaptFamily(s);
                    }
                }
                return 0;
            }
        }
}
