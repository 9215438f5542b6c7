/*
 * Keeps one static, shared list of surface objects, folding or planar, that make up a part,
 * together with the model they are drawn into. Objects enter either from an edge (two points plus
 * direction vectors) or from an exterior curve and hole curves. Each new object is named and
 * appended, adapted to its parent, given contours and checked against its neighbours, then its
 * name is queued for drawing and refresh. Objects point to their parent by name through
 * ParentBlockName, and UpdateProcSurfObjAndFamily follows that link downward to re-place each
 * child from the one above it. InitProcSurfaceObject must run before any other member, because it
 * creates the list and the refresh set.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System.Collections.Generic;
using System;
using System.Linq;
using UnfoldSettings;

namespace UnfoldFileFormat
{
    public partial class ProcSurfaceObjectList
    {
        #region Class Attributes
        /// <summary>
        /// Shared by every method here and addressed both by name and by position.
        /// UpdateProcSurfObjAndFamily also reads the entry right after a given index, so the order
        /// in which objects are added is part of the data.
        /// </summary>
        static IList<ProcSurfaceObject> procSurfObj;
        /// <summary>
        /// Name of the object just created or updated. Add and update calls set it to null first,
        /// and the failure paths set it back to null, so a null return means no object came out of
        /// the call.
        /// </summary>
        static String sCurrentBlock;
        /// <summary>
        /// Set by InitProcSurfaceObject and Reset(Model). Load clears its blocks and the
        /// parameterless Reset clears it entirely.
        /// </summary>
        static Model singleViewportLayout;
        /// <summary>
        /// Fixed at 0.001 by InitProcSurfaceObject and used for point-distance tests in AdaptFamily
        /// and GetNeighBoursEdges. UpdateProcSurfObjAndFamily uses the user-settings tolerance
        /// instead.
        /// </summary>
        static double tolerance;
        static CustomContour extContourOrigTemp;
        static CustomContour extContourAdaptTemp;
        /// <summary>
        /// Created only in InitProcSurfaceObject and left alone by both Reset overloads. Being a
        /// set, it keeps each name once however often that name is added.
        /// </summary>
        static HashSet<String> refreshObjectNamesList;
        #endregion

        #region Attribute getters & setters
        public static IList<ProcSurfaceObject> ProcSurfObj { get => procSurfObj; set => procSurfObj = value; }
        public static CustomContour ExtContourOrigTemp { get =>  extContourOrigTemp; set => extContourOrigTemp = value; }
        public static CustomContour ExtContourAdaptTemp { get => extContourAdaptTemp; set => extContourAdaptTemp = value; }
        /// <summary>
        /// Linear search through getProcSurfObjIndex. Gives the first object with that name, or
        /// null when the name is null or unknown.
        /// </summary>
        public static ProcSurfaceObject getProcSurObjByName(String objName)
        {
            int index = getProcSurfObjIndex(objName);
            if (index >= 0)
                return procSurfObj[index];
            else
                return null;
        }
        public static String CurrentBlock { get => sCurrentBlock; set => sCurrentBlock = value; }
        #endregion

        /// <summary>
        /// Must be called once before anything else: it builds a fresh list and refresh set and
        /// fixes the point tolerance at 0.001.
        /// </summary>
        public static void InitProcSurfaceObject(Model vSingleViewportLayout)
        {
            ProcSurfaceObjectList.procSurfObj = new List<ProcSurfaceObject>();
            ProcSurfaceObjectList.sCurrentBlock = null;
            ProcSurfaceObjectList.singleViewportLayout = vSingleViewportLayout;
            ProcSurfaceObjectList.tolerance = 0.001;
            Actions.Initialization();
            refreshObjectNamesList = new HashSet<string>();
        }

        /// <summary>
        /// Empties the list and forgets the current block. Unlike Load, it calls no Dispose on the
        /// removed entries, and it leaves the refresh set as it is.
        /// </summary>
        public static void Reset(Model vSingleViewportLayout)
        {
            ProcSurfaceObjectList.procSurfObj.Clear();
            ProcSurfaceObjectList.sCurrentBlock = null;
            ProcSurfaceObjectList.singleViewportLayout = vSingleViewportLayout;
            Actions.Reset();
        }

        /// <summary>
        /// Replaces the list contents with new objects built from each entry of objs, so the list
        /// never holds the caller's instances. A null objs leaves the list empty, and passing false
        /// keeps the blocks already in the viewport.
        /// </summary>
        public static void Load(IList<ProcSurfaceObject> objs, bool bClearBlocks = true)
        {
            if (bClearBlocks)
            {
                ViewportManager.ClearBlocks(singleViewportLayout);
            }

            // The old entries are disposed before the list is cleared. Passing the current
            // ProcSurfObj as objs therefore ends with an empty list, because it is cleared before
            // it is read.
            foreach (ProcSurfaceObject procSurface in procSurfObj)
            {
                procSurface.Dispose();
            }
            procSurfObj.Clear();

            if (objs != null)
            {
                foreach (ProcSurfaceObject obj in objs)
                {
                    procSurfObj.Add(new ProcSurfaceObject(obj));
                }
            }
        }

        /// <summary>
        /// Clears only the viewport model, not the object list, then restores the current block's
        /// units from ViewportManager.Units.
        /// </summary>
        public static void Reset()
        {
            ProcSurfaceObjectList.singleViewportLayout.Clear();
            ProcSurfaceObjectList.singleViewportLayout.CurrentBlock.Units = ViewportManager.Units;
        }

        /// <summary>
        /// Creates a folding object when object_type is 0 and a planar one when it is 1, and
        /// returns its generated name. For any other value the object is never named or stored, and
        /// null is returned. For a folding object the ref edge points are overwritten with the
        /// fold's end edge, so the caller can start the next object from there. A fold with no end
        /// surface is deleted, and the call returns null.
        /// </summary>
        public static String addProcSurfObj(ref Point3D origEdgeP1, ref Point3D origEdgeP2, Vector3D direction, Vector3D depthDirection,
            double dDegreeAngle, int object_type, String sParentBlockName, bool bComputeKFactor, double dRadius = -1.0, bool bCheckdDepthDirection = true)
        {
            ProcSurfaceObject procSurfaceObj = null;
            sCurrentBlock = null;

            procSurfaceObj = new ProcSurfaceObject(origEdgeP1, origEdgeP2, direction, depthDirection, dDegreeAngle, sParentBlockName, dRadius);

            // Folding type object
            if (object_type == 0)
            {
                // Callers can skip recomputing the depth vector when the one they pass is already
                // correct.
                if (bCheckdDepthDirection)
                    procSurfaceObj.ComputeDepthDirectionForFoldingObject();

                procSurfaceObj.FoldingObject = true;
                procSurfaceObj.ObjectName = GetUnusedName();
                sCurrentBlock = procSurfaceObj.ObjectName;

                // Stretches Direction to Radius times the cylindrical angle. For example, Radius 2
                // and an angle value of 1.5 give a Direction of length 3.
                procSurfaceObj.Direction.Length = procSurfaceObj.Radius * procSurfaceObj.GetCylindricalRadAngle();

                // The object is stored before the parent adaptation, neighbour detection and
                // adaptation steps run, so it is already in the list when they run.
                procSurfObj.Add(procSurfaceObj);

                procSurfaceObj.AdaptParentObject(bDisableVectorFolding: false, bVerifyParentChange: false);

                procSurfaceObj.CreateContours();

                detectNeighboors(procSurfaceObj);

                ComputeAdaptation(procSurfaceObj);

                Point3D adaptP1, adaptP2;

                // On démarre le pliage à partir de endPoint (Ep2, Ep1) du parent, mais à l'envers
                if (procSurfaceObj.getEndSurfaceFolding(out adaptP1, out adaptP2) != null)
                {
                    // The ref edge is replaced only when both end points exist; otherwise the
                    // caller's edge is left unchanged.
                    if (adaptP1 != null && adaptP2 != null)
                    {
                        origEdgeP1 = adaptP1.Clone() as Point3D;
                        origEdgeP2 = adaptP2.Clone() as Point3D;

                    }
                }
                else
                {
                    // A null result from getEndSurfaceFolding means no usable fold. The object
                    // that was just added is removed, and null tells the caller that nothing was
                    // created.
                    DeleteProcSurfaceObject(procSurfaceObj, procSurfaceObj.ObjectName);
                    sCurrentBlock = null;
                    return sCurrentBlock;
                }
            }
            // Planar Type Object
            else if (object_type == 1)
            {
                // A planar object takes Direction as given, with no arc-length stretch and no
                // depth check.
                procSurfaceObj.FoldingObject = false;
                procSurfaceObj.ObjectName = GetUnusedName();
                sCurrentBlock = procSurfaceObj.ObjectName;

                procSurfObj.Add(procSurfaceObj);

                procSurfaceObj.AdaptParentObject(bDisableVectorFolding: false, bVerifyParentChange: false);

                procSurfaceObj.CreateContours();

                detectNeighboors(procSurfaceObj);

                // The overlap check happens only on the planar path, after the neighbours are
                // known.
                procSurfaceObj.CheckOverlap();

                ComputeAdaptation(procSurfaceObj);
            }

            // Both object types end the same way: the object and each of its neighbours are queued
            // for refresh, and the object itself is queued for drawing.
            AddToDrawingList(procSurfaceObj.ObjectName);
            AddToRefreshList(procSurfaceObj.ObjectName);
            AddToRefreshList(procSurfaceObj.SNeighbourList);

            return sCurrentBlock;
        }

        /// <summary>
        /// Re-places the object at iObject, then walks down its chain of children one generation at
        /// a time, re-placing each from the end edge of the one before. It adjusts measures along
        /// the way and redraws once at the end.
        /// </summary>
        public static void UpdateProcSurfObjAndFamily(int iObject)
        {
            ProcSurfaceObject procSurface;
            int iOffset;
            // This is the user-settings tolerance, not the fixed 0.001 field. It decides whether a
            // planar length change is large enough to apply.
            double fTolerance = UnfoldSettings.UserMode._dTolerance;
            
            Point3D origEdgeP1, origEdgeP2;

            ProcSurfaceObjectList.CleanDrawingAndRefreshList();

            // The measure is looked up on the entry after the selected one, except for index 0,
            // which uses itself. For example, iObject 3 reads entry 4's name and iObject 0 reads
            // entry 0's.
            MeasureChange measureChange = MeasureChangeList.GetMeasureByExtrudeObjName(ProcSurfObj[iObject == 0 ? 0 : iObject + 1].ObjectName);

            int iParentObjectIndex = ProcSurfaceObjectList.getProcSurfParentIndex(iObject);

            // The parent's contours are rebuilt and redrawn first, because the selected object's
            // edge lies on it.
            if (iParentObjectIndex > -1)
            {
                // Mise a jour du contour Cache 
                ProcSurfObj[iParentObjectIndex].CreateContours();
                AddToDrawingList(ProcSurfObj[iParentObjectIndex].ObjectName);
            }

            bool loop = true;
            iOffset = iObject;

            procSurface = procSurfObj[iOffset];

            String objName = procSurface.ObjectName;

            // In FOLDING design mode the object is re-placed on its own OrigEdge points with
            // parent adaptation disabled. In other modes it uses the parent edge the user
            // selected, and the parent is adapted.
            if (UnfoldSettings.UserMode.EDesignMode == UnfoldSettings.ModeType.FOLDING)
            {
                ProcSurfaceObjectList.updateProcSurfObj(iOffset, procSurface.OrigEdgeP1, procSurface.OrigEdgeP2, out origEdgeP1, out origEdgeP2, true);
            }
            else
            {
                ProcSurfaceObjectList.updateProcSurfObj(iOffset, procSurface.parentEdgeSelectedP1, procSurface.parentEdgeSelectedP2, out origEdgeP1, out origEdgeP2, false);
            }

            double dOldLength = 0.0;

            // Each pass scans the list for the first object whose parent is objName, handles it,
            // makes it the new objName and breaks. The loop stops on a pass that finds no child,
            // so only one child per generation is followed. For example, with A→B→C, passes handle
            // B and then C, and a third pass finds nothing.
            while (loop)
            {
                loop = false;
                // Looking for the children Folder
                for (int i = 0; i < procSurfObj.Count(); i++)
                {
                    procSurface = procSurfObj[i];

                    if (procSurface.ParentBlockName == objName)
                    {
                        loop = true;
                        // A folding child takes its edge from the parent's position instead of
                        // from the previous end edge.
                        if (procSurface.FoldingObject && procSurface.ParentBlockName != null)
                        {
                            measureChange = MeasureChangeList.GetMeasureByExtrudeObjName(ProcSurfObj[i + 1].ObjectName);

                            if (measureChange != null)
                            {
                                iParentObjectIndex = ProcSurfaceObjectList.getProcSurfObjIndex(procSurface.ParentBlockName);

                                // With an interior parent, the child's edge is the parent's edge
                                // moved by the parent's Direction, in the same order. Otherwise it
                                // is also moved by DepthDirection, and P1 and P2 swap. For
                                // example, parent P1 (0,0,0), P2 (10,0,0), Direction (0,5,0) and
                                // Depth (0,0,2) give (0,5,0) and (10,5,0) when interior, and child
                                // P2 (0,5,2), P1 (10,5,2) otherwise.
                                if (measureChange._bInteriorParent)
                                {
                                    procSurface.OrigEdgeP1 = ProcSurfObj[iParentObjectIndex].OrigEdgeP1 + ProcSurfObj[iParentObjectIndex].Direction;
                                    procSurface.OrigEdgeP2 = ProcSurfObj[iParentObjectIndex].OrigEdgeP2 + ProcSurfObj[iParentObjectIndex].Direction;
                                }
                                else
                                {
                                    procSurface.OrigEdgeP2 = ProcSurfObj[iParentObjectIndex].OrigEdgeP1 + ProcSurfObj[iParentObjectIndex].DepthDirection + ProcSurfObj[iParentObjectIndex].Direction;
                                    procSurface.OrigEdgeP1 = ProcSurfObj[iParentObjectIndex].OrigEdgeP2 + ProcSurfObj[iParentObjectIndex].DepthDirection + ProcSurfObj[iParentObjectIndex].Direction;
                                }

                                // The out points receive this fold's end edge, and the planar
                                // child handled next starts from them.
                                ProcSurfaceObjectList.updateProcSurfObj(i, procSurface.OrigEdgeP1, procSurface.OrigEdgeP2, out origEdgeP1, out origEdgeP2, false);

                                // The measure uses the end-face setting only for the child two
                                // places after the selected object, or for index 1 when the
                                // selected object is 0.
                                if (i == iObject + 2 || (iObject == 0 && i == 1))
                                {
                                    MeasureChangeList.UpdateMeasureChange(ProcSurfObj[iParentObjectIndex], true, UnfoldSettings.SettingsManager._settings.iCota_endFace1);
                                }
                                else
                                {
                                    MeasureChangeList.UpdateMeasureChange(ProcSurfObj[iParentObjectIndex], false);
                                }
                            }
                        }
                        else
                        {

                            // Planar
                            if (procSurface.ParentBlockName != null)
                            {
                                // The depth vector is a clone of the parent's, so later changes to
                                // one do not move the other.
                                iParentObjectIndex = ProcSurfaceObjectList.getProcSurfObjIndex(procSurface.ParentBlockName);
                                procSurface.DepthDirection = ProcSurfObj[iParentObjectIndex].DepthDirection.Clone() as Vector3D;
                            }

                                // measureChange here is whatever was last assigned: the selected
                                // object's measure or that of the last folding child handled.
                                // dOldLength is the old measured distance minus the recomputed
                                // one. For example, 50 before and 48 now give +2.
                                dOldLength = 0;
                                if (measureChange != null)
                                {
                                    MeasureChange newMeas = MeasureChangeList.ComputeMeasureChange(procSurface, true, measureChange._iMeasureType);

                                    if (newMeas._pFoldingStartEpure != null)
                                        dOldLength = measureChange._pFoldingStartEpure.DistanceTo(measureChange._pFoldingStartP2)
                                            - newMeas._pFoldingStartEpure.DistanceTo(newMeas._pFoldingStartP2);
                                }

                                // The length change is applied to every planar child except the
                                // one right after the selected object, and only when it exceeds
                                // the tolerance. With +2 and a Direction length of 100, the new
                                // length is 102.
                                if (i != iObject + 1) // Pas l'objet selectionne
                                {
                                    if (dOldLength > fTolerance || dOldLength < -fTolerance)
                                        procSurface.Direction.Length = procSurface.Direction.Length + dOldLength;
                                }

                            // The planar child starts from the end edge of the previous update,
                            // and its own end edge is written back into the same variables for the
                            // next generation.
                            ProcSurfaceObjectList.updateProcSurfObj(i, origEdgeP1, origEdgeP2, out origEdgeP1, out origEdgeP2, false);

                            // Only the last object in the list gets its final measure refreshed
                            // here.
                            if (i == ProcSurfaceObjectList.procSurfObj.Count() - 1) // Update Last epure
                            {
                                // Update measure in epure
                                MeasureChangeList.UpdateMeasureChange(ProcSurfObj[i], false);
                            }
                        }

                        // The child just handled becomes the parent searched for on the next pass.
                        objName = procSurface.ObjectName;
                        break;
                    }
                }
            }

            // Everything queued during the walk is drawn in a single pass.
            UnfoldFileFormat.Display.DrawObjects(false);
        }

        /// <summary>
        /// Moves the object at iObject onto a new edge, rebuilds its vectors, contours and
        /// adaptation, and reports through endP1/endP2 the edge where a following object starts.
        /// Both ends stay null when the index is out of range or when a fold has no end surface and
        /// is deleted.
        /// </summary>
        public static String updateProcSurfObj(int iObject, Point3D origEdgeP1, Point3D origEdgeP2, 
            out Point3D endP1, out Point3D endP2, bool bDoNotAdaptParent)
        {
            ProcSurfaceObject procSurfaceObj = null;
            sCurrentBlock = null;
            int objectIndex = iObject;
            endP1 = null;
            endP2 = null;

            if (objectIndex < 0 || objectIndex > procSurfObj.Count() - 1)
            {
                return null;
            }

            procSurfaceObj = procSurfObj[objectIndex];

            Vector3D vDirToken = procSurfaceObj.Direction.Clone() as Vector3D;
            // The previous edge points are saved before being overwritten, because planar objects
            // pass them to CreateContoursAndUpdateHoles to move their holes with the edge.
            Point3D pOrigEdgeP1Token = procSurfaceObj.OrigEdgeP1.Clone() as Point3D;
            Point3D pOrigEdgeP2Token = procSurfaceObj.OrigEdgeP2.Clone() as Point3D;

            procSurfaceObj.OrigEdgeP1 = origEdgeP1.Clone() as Point3D;
            procSurfaceObj.OrigEdgeP2 = origEdgeP2.Clone() as Point3D;
            // The selected parent edge is kept equal to the new edge. The non-FOLDING branch of
            // UpdateProcSurfObjAndFamily reads it back as its starting edge.
            procSurfaceObj.parentEdgeSelectedP1 = procSurfaceObj.OrigEdgeP1.Clone() as Point3D;
            procSurfaceObj.parentEdgeSelectedP2 = procSurfaceObj.OrigEdgeP2.Clone() as Point3D;
            procSurfaceObj.UpdateAngle();
            
            // A folding object always gets ObjectType 0 and recomputed vectors. bDoNotAdaptParent
            // only switches off parent adaptation for this path.
            if (procSurfaceObj.FoldingObject)
            {
                procSurfaceObj.ObjectType = 0;
                procSurfaceObj.UpdateDepthAndDirectionVectors();

                procSurfaceObj.AdaptParentObject(bDisableVectorFolding: bDoNotAdaptParent, bVerifyParentChange: false);

                procSurfaceObj.CreateContours();

                detectNeighboors(procSurfaceObj);

                ComputeAdaptation(procSurfaceObj);

                Point3D adaptP1;
                Point3D adaptP2;

                // On démarre le pliage à partir de endPoint (Ep2, Ep1) du parent, mais à l'envers
                if (procSurfaceObj.getEndSurfaceFolding(out adaptP1, out adaptP2) != null)
                {
                    if (adaptP1 != null && adaptP2 != null)
                    {
                        endP1 = adaptP1.Clone() as Point3D;
                        endP2 = adaptP2.Clone() as Point3D;
                    }
                }
                else
                {
                    DeleteProcSurfaceObject(procSurfaceObj, procSurfaceObj.ObjectName);
                    sCurrentBlock = null;
                    return sCurrentBlock;
                }
            }
            else
            {
                // Vecteurs de l'objet racine
                if (objectIndex == 0)
                {
                    procSurfaceObj.UpdateDepthAndDirectionVectors();
                }

                procSurfaceObj.ObjectType = 1;
                procSurfaceObj.AdaptParentObject(bDisableVectorFolding: false, bVerifyParentChange: false);
                procSurfaceObj.CreateContoursAndUpdateHoles(pOrigEdgeP1Token, pOrigEdgeP2Token);
                ComputeAdaptation(procSurfaceObj);
                // A planar object's end edge is its start edge moved by Direction. For example, P1
                // (0,0,0) with Direction (0,40,0) gives endP1 (0,40,0).
                endP1 = procSurfaceObj.OrigEdgeP1 + procSurfaceObj.Direction;
                endP2 = procSurfaceObj.OrigEdgeP2 + procSurfaceObj.Direction;
            }

            AddToDrawingList(procSurfaceObj.ObjectName);
            AddToRefreshList(procSurfaceObj.ObjectName);
            AddToRefreshList(procSurfaceObj.SNeighbourList);

            return sCurrentBlock;
        }

        /// <summary>
        /// Builds a planar object straight from curves. The exterior curve becomes a contour whose
        /// edges have kind 0 for straight and kind 1 for arcs, with a third point on the arc. Holes
        /// come from intCurve. Returns the new name, or null when the exterior gives no edges.
        /// </summary>
        public static String addProcSurfObj(ICurve extCurve, List<ICurve> intCurve, Vector3D vDepthDirection)
        {
            CustomContour contour = new CustomContour();

            if (extCurve == null) return null;
            // Dispatch is on the runtime type name as a string, so types with other names,
            // including subclasses, fall through and add no edges.
            if (extCurve.GetType().Name.Equals("CompositeCurve"))
            {
                CompositeCurve compo;

                compo = extCurve as CompositeCurve;
                foreach (ICurve crv in compo.CurveList)
                {
                    if (crv.GetType().Name.Equals("Line"))
                    {
                        Line lg;

                        lg = crv as Line;
                        contour.AddEdge(new CustomEdge(0,lg.StartPoint,lg.EndPoint, null));
                    }
                    else if (crv.GetType().Name.Equals("Curve"))
                    {
                        Curve crve;

                        crve = crv as Curve;
                        // A Curve is reduced to the straight edge between its first two vertices;
                        // any further vertices are not used.
                        contour.AddEdge(new CustomEdge(0, crve.Vertices[0], crve.Vertices[1], null));
                    }
                    else if (crv.GetType().Name.Equals("Arc"))
                    {
                        Arc ar;
                        ar = crv as Arc;
                        contour.AddEdge(new CustomEdge(1, ar.StartPoint, ar.EndPoint, ar.MidPoint));
                    }
                    else if (crv.GetType().Name.Equals("Circle"))
                    {
                        Circle cir;
                        cir=crv as Circle;
                        // A full circle becomes two half-arcs split at the domain midpoint, each
                        // given the point at a quarter of the domain as its third point. For a
                        // domain of 0 to 2π, the first half runs 0 to π through π/2 and the second
                        // runs π back to the start through 3π/2.
                        contour.AddEdge(new CustomEdge(1,cir.StartPoint,cir.PointAt(cir.Domain.Mid),cir.PointAt(cir.Domain.t0+cir.Domain.Length/4)));
                        contour.AddEdge(new CustomEdge(1,cir.PointAt(cir.Domain.Mid),cir.StartPoint,cir.PointAt(cir.Domain.t1-cir.Domain.Length/4)));
                    }
                }
            }
            else if (extCurve.GetType().Name.Equals("LinearPath"))
            {
                LinearPath lip;
                Line[] lgs;

                lip = extCurve as LinearPath;
                lgs = lip.ConvertToLines();
                // A LinearPath that converts to no lines gives no object.
                if (lgs == null || lgs.Count()==0) return null;
                foreach (ICurve crv in lgs)
                {
                    if (crv.GetType().Name.Equals("Line"))
                    {
                        Line lg;

                        lg = crv as Line;
                        contour.AddEdge(new CustomEdge(0, lg.StartPoint, lg.EndPoint, null));
                    }
                }
                
            }
            else if (extCurve.GetType().Name.Equals("Circle"))
            {
                Circle cir;
                cir = extCurve as Circle;
                contour.AddEdge(new CustomEdge(1, cir.StartPoint, cir.PointAt(cir.Domain.Mid), cir.PointAt(cir.Domain.t0 + cir.Domain.Length / 4)));
                contour.AddEdge(new CustomEdge(1, cir.PointAt(cir.Domain.Mid), cir.StartPoint, cir.PointAt(cir.Domain.t1 - cir.Domain.Length / 4)));
            }
            // An exterior of an unsupported type leaves the contour empty, and no object is
            // created.
            if (contour.Edges.Count == 0) return null;
            List<CustomContour> intCustomContour=new List<CustomContour>();
            // Interior curves are taken only when they are CompositeCurve or Circle; other types
            // are skipped. Each item is cast to Entity, so a curve that is not an Entity throws
            // here.
            foreach(ICurve crvi in intCurve)
            {
                Entity entitycrv = (Entity)crvi;
                if (entitycrv.GetType().Name.Equals("CompositeCurve"))
                {
                    CustomContour cntinto = new CustomContour();
                    CompositeCurve compo;
                    compo = entitycrv as CompositeCurve;
                    foreach (ICurve crv in compo.CurveList)
                    {
                        if (crv.GetType().Name.Equals("Line"))
                        {
                            Line lg;
                            lg = crv as Line;
                            cntinto.AddEdge(new CustomEdge(0, lg.StartPoint, lg.EndPoint, null));
                        }
                        else if (crv.GetType().Name.Equals("Curve"))
                        {
                            Curve crve;
                            crve = crv as Curve;
                            cntinto.AddEdge(new CustomEdge(0, crve.Vertices[0], crve.Vertices[1], null));
                        }
                        else if (crv.GetType().Name.Equals("Arc"))
                        {
                            Arc ar;
                            ar = crv as Arc;
                            cntinto.AddEdge(new CustomEdge(1, ar.StartPoint, ar.EndPoint, ar.MidPoint));
                        }
                        else if (crv.GetType().Name.Equals("Circle"))
                        {
                            Circle cir;
                            cir = crv as Circle;
                            cntinto.AddEdge(new CustomEdge(1, cir.StartPoint, cir.PointAt(cir.Domain.Mid), cir.PointAt(cir.Domain.t0 + cir.Domain.Length / 4)));
                            cntinto.AddEdge(new CustomEdge(1, cir.PointAt(cir.Domain.Mid), cir.StartPoint, cir.PointAt(cir.Domain.t1 - cir.Domain.Length / 4)));
                        }
                    }
                    intCustomContour.Add(cntinto);
                }
                else if (entitycrv.GetType().Name.Equals("Circle"))
                {
                    CustomContour cntinto = new CustomContour();
                    Circle cir = entitycrv as Circle;
                    cntinto.AddEdge(new CustomEdge(1, cir.StartPoint, cir.PointAt(cir.Domain.Mid), cir.PointAt(cir.Domain.t0 + cir.Domain.Length / 4)));
                    cntinto.AddEdge(new CustomEdge(1, cir.PointAt(cir.Domain.Mid), cir.StartPoint, cir.PointAt(cir.Domain.t1 - cir.Domain.Length / 4)));
                    intCustomContour.Add(cntinto);
                }
            }

            Point3D p0, p1;
            Vector3D dir;
            ProcSurfaceObject procSurfaceObj;

                    // The object's edge is the last exterior edge reversed, and Direction is that
                    // edge crossed with the depth vector. For example, a last edge
                    // (0,0,0)→(10,0,0) gives p0 (10,0,0) and p1 (0,0,0), and (-10,0,0) × (0,0,1) =
                    // (0,10,0).
                    p0 = contour.Edges[contour.Edges.Count - 1].P1;
                    p1 = contour.Edges[contour.Edges.Count-1].P0;
                    dir = Vector3D.Cross(new Vector3D(p0, p1), vDepthDirection);

                    // Angle 0, no parent and radius -1 make this a root planar object.
                    procSurfaceObj = new ProcSurfaceObject(p0, p1, dir, vDepthDirection, 0, null, -1);
                    procSurfaceObj.FoldingObject = false;
                    procSurfaceObj.ObjectName = GetUnusedName();
                    sCurrentBlock = procSurfaceObj.ObjectName;

                    ProcSurfaceObjectList.procSurfObj.Add(procSurfaceObj);

                    procSurfaceObj.AdaptParentObject(bDisableVectorFolding: false, bVerifyParentChange: false);

                    // The contours come from the curves instead of CreateContours, and the adapted
                    // contour starts as a separate copy of the original. Unlike the edge-based
                    // add, this path records a Create action and queues nothing for drawing or
                    // refresh.
                    procSurfaceObj.ExtContourOrig = contour;
                    procSurfaceObj.ExtContourAdapt = new CustomContour(contour);
                    procSurfaceObj.IntContour = intCustomContour;
                    detectNeighboors(procSurfaceObj);

                    procSurfaceObj.CheckOverlap();

                    AddObjectToActionsList(procSurfaceObj, ActionType.Create);

                    return sCurrentBlock;

        }

        /// <summary>
        /// Swaps the entry at objectIndex for a new object built from it and disposes the old one,
        /// then applies the new Direction and rebuilds contours and adaptation. object_type only
        /// decides whether the name is queued for drawing (0 or 1). A negative index returns -1;
        /// other indices are used as given.
        /// </summary>
        public static int updateProcSurfObj(int objectIndex, Vector3D direction, int object_type)
        {
            if (objectIndex > -1)
            {
                ProcSurfaceObject procSurface = new ProcSurfaceObject(procSurfObj[objectIndex]);
                procSurfObj[objectIndex].Dispose();
                procSurfObj[objectIndex] = procSurface;

                procSurfObj[objectIndex].Direction = direction;
                procSurface.CreateContours();

                // The adaptation runs with its second argument true, unlike the add and update
                // paths.
                ComputeAdaptation(procSurface, true);

                if (object_type == 0)
                {
                    AddToDrawingList(procSurface.ObjectName);
                }
                else if (object_type == 1)
                {
                    AddToDrawingList(procSurface.ObjectName);
                }
                // The updated object's name becomes the current block, and the index is returned
                // unchanged.
                sCurrentBlock = procSurfObj[objectIndex].ObjectName;
                return objectIndex;
            }
            else
                return -1;
        }

        /// <summary>
        /// A known name is recorded with its object. An unknown name is recorded only for Delete,
        /// carrying just the name, and any other action on an unknown name is dropped.
        /// </summary>
        public static void AddObjectToActionsList(String ObjectName, ActionType eActionType)
        {
            int iObjectIndex = getProcSurfObjIndex(ObjectName);

            if (iObjectIndex > -1)
                Actions.AddAction(eActionType, procSurfObj[iObjectIndex], null);
            else if (eActionType == ActionType.Delete)
                UnfoldFileFormat.Actions.AddAction(eActionType, null, ObjectName);
        }

        /// <summary>
        /// A null object records nothing.
        /// </summary>
        public static void AddObjectToActionsList(ProcSurfaceObject obj, ActionType eActionType)
        {
            if (obj != null)
                Actions.AddAction(eActionType, obj, null);
        }

        public static int getNbProcSurfObj()
        {
            return (procSurfObj.Count());
        }

        public static double getTolerance()
        {
            return tolerance;
        }

        /// <summary>
        /// Returns the first index whose name matches, or -1 for a null or unknown name.
        /// </summary>
        public static int getProcSurfObjIndex(String sObjectName)
        {
            if (sObjectName != null)
            {
                for (int i = 0; i < procSurfObj.Count(); i++)
                {
                    if (procSurfObj[i].ObjectName.Equals(sObjectName))
                        return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// The first loop keeps the parent of the last object with that name. An unknown name or a
        /// root object leaves sParentName null, no name equals null, and the result is -1.
        /// </summary>
        public static int getProcSurfParentIndex(String sObjectName)
        {
            String sParentName = null;

            for (int i = 0; i < procSurfObj.Count(); i++)
            {
                if (procSurfObj[i].ObjectName.Equals(sObjectName))
                    sParentName = procSurfObj[i].ParentBlockName;
            }

            for (int i = 0; i < procSurfObj.Count(); i++)
            {
                if (procSurfObj[i].ObjectName.Equals(sParentName))
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Each child of sParentName, except the one named sExceptedObjectName, is adapted to the
        /// parent, and it is queued for drawing only when AdaptObjectFromParent reports true.
        /// </summary>
        public static void AdaptObjectsFromParent(String sParentName, String sExceptedObjectName = null)
        {
            int iParentIndex = getProcSurfObjIndex(sParentName);

            for (int i = 0; i < procSurfObj.Count(); i++)
            {
                if (procSurfObj[i].ParentBlockName != null && procSurfObj[i].ParentBlockName.Equals(sParentName)
                    && !procSurfObj[i].ObjectName.Equals(sExceptedObjectName))
                {
                    if (procSurfObj[i].AdaptObjectFromParent(procSurfObj[iParentIndex]))
                        AddToDrawingList(procSurfObj[i].ObjectName);
                }
            }
        }

        /// <summary>
        /// Moves the edge of a folding object's first child to the fold's current end edge,
        /// patching the child's adapted contour to match. Nothing changes when the named object is
        /// not folding.
        /// </summary>
        public static void AdaptFamily(String sObjectName)
        {
            int i = getProcSurfObjIndex(sObjectName);
            ProcSurfaceObject parentObject = procSurfObj[i];

            for (int j = 0; j < procSurfObj.Count(); j++)
            {
                if (procSurfObj[j].ParentBlockName != null && procSurfObj[j].ParentBlockName.Equals(sObjectName))
                {
                    Point3D newOrigEdgeP1 = null;
                    Point3D newOrigEdgeP2 = null;
                    bool bUpdatePlanar = false;

                    // Planar patching is used when the parent has an UpDown neighbour or the child
                    // has an Extend neighbour. Otherwise the side edges are simply moved with the
                    // end points.
                    if (procSurfObj[i].SNeighbourList != null)
                    {
                        foreach (NeighboorDetection neighboor in procSurfObj[i].SNeighbourList)
                        {
                            if (neighboor.DetectionType == DetectionType.UpDownDT)
                            {
                                bUpdatePlanar = true;
                                break;
                            }
                        }
                    }

                    if (procSurfObj[j].SNeighbourList != null)
                    {
                        foreach (NeighboorDetection neighboor in procSurfObj[j].SNeighbourList)
                        {
                            if (neighboor.DetectionType == DetectionType.ExtendDT || neighboor.DetectionType == DetectionType.ExtendDT2)
                            {
                                bUpdatePlanar = true;
                                break;
                            }
                        }
                    }

                    if (parentObject.FoldingObject)
                    {
                        parentObject.getEndSurfaceFolding(out newOrigEdgeP1, out newOrigEdgeP2);

                        // P1 is patched only when the new end point is more than the tolerance
                        // (0.001) away from the current one.
                        if (newOrigEdgeP1 != null && newOrigEdgeP1.DistanceTo(procSurfObj[j].OrigEdgeP1) > tolerance)
                        {
                            // The vector along the child's first adapted edge, used to carry its
                            // far end along with the moved point.
                            Vector3D toPrevOrigEdge = new Vector3D(procSurfObj[j].ExtContourAdapt.Edges[0].P0, procSurfObj[j].ExtContourAdapt.Edges[0].P1);

                            // With planar patching, the old end point is replaced and a segment is
                            // inserted from the new point to the old P1 moved by that vector.
                            // Otherwise both ends of the first edge are replaced, moving it as a
                            // whole.
                            if (bUpdatePlanar)
                            {
                                procSurfObj[j].ExtContourAdapt.Replace(procSurfObj[j].OrigEdgeP1, newOrigEdgeP1);
                                procSurfObj[j].ExtContourAdapt.Insert(new Segment3D(newOrigEdgeP1, procSurfObj[j].OrigEdgeP1 + toPrevOrigEdge), procSurfObj[j].OrigEdgeP1);
                                procSurfObj[j].OrigEdgeP1 = newOrigEdgeP1;
                            }
                            else // Update up & down neighboors
                            {
                                procSurfObj[j].ExtContourAdapt.Replace(procSurfObj[j].OrigEdgeP1, newOrigEdgeP1);
                                procSurfObj[j].ExtContourAdapt.Replace(procSurfObj[j].ExtContourAdapt.Edges[0].P1, newOrigEdgeP1 + toPrevOrigEdge);

                                procSurfObj[j].OrigEdgeP1 = newOrigEdgeP1;
                            }
                        }

                        if (newOrigEdgeP2 != null && newOrigEdgeP2.DistanceTo(procSurfObj[j].OrigEdgeP2) > tolerance)
                        {
                            // Edges[iNbEdges - 1] is the second-to-last edge. For example, 5 edges
                            // give iNbEdges 4 and index 3.
                            int iNbEdges = procSurfObj[j].ExtContourAdapt.Edges.Count() - 1;
                            Vector3D toPrevOrigEdge = new Vector3D(procSurfObj[j].ExtContourAdapt.Edges[iNbEdges - 1].P1, procSurfObj[j].ExtContourAdapt.Edges[iNbEdges - 1].P0);

                            if (bUpdatePlanar)
                            {
                                procSurfObj[j].ExtContourAdapt.Replace(procSurfObj[j].OrigEdgeP2, newOrigEdgeP2);
                                procSurfObj[j].ExtContourAdapt.Insert(new Segment3D(procSurfObj[j].OrigEdgeP2 + toPrevOrigEdge, newOrigEdgeP2), procSurfObj[j].OrigEdgeP2);
                                procSurfObj[j].OrigEdgeP2 = newOrigEdgeP2;
                            }
                            else // Update up & down neighboors
                            {
                                procSurfObj[j].ExtContourAdapt.Replace(procSurfObj[j].OrigEdgeP2, newOrigEdgeP2);
                                procSurfObj[j].ExtContourAdapt.Replace(procSurfObj[j].ExtContourAdapt.Edges[iNbEdges - 1].P0, newOrigEdgeP2 + toPrevOrigEdge);
                                procSurfObj[j].OrigEdgeP2 = newOrigEdgeP2;
                            }
                        }

                        // Only the first matching child is handled; the method returns right after
                        // queuing it for drawing.
                        AddToDrawingList(procSurfObj[j].ObjectName);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Asks the parent object for the neighbour segments at each end of currentSeg and returns
        /// its result, or -1 when the parent is not found. A segment is then dropped when a
        /// neighbour of the current object has a corner within tolerance of that end.
        /// </summary>
        public static int GetNeighBoursEdges(String sCurrentObjectName, String sParentObjectName,
        Segment3D currentSeg, out Segment3D segP0Neighbour, out Segment3D segP1Neighbour)
        {
            int neighbour = -1;
            segP0Neighbour = null;
            segP1Neighbour = null;

            for (int i = 0; i < procSurfObj.Count(); i++)
            {
                if (procSurfObj[i].ObjectName.Equals(sParentObjectName))
                {
                    neighbour = procSurfObj[i].GetNeighBoursEdges(currentSeg, out segP0Neighbour, out segP1Neighbour);

                    Vector3D v = procSurfObj[i].DepthDirection;

                    break;
                }
            }

            // Neighboors' detections
            if (neighbour > -1 && sCurrentObjectName != null)
            {
                bool isNeighboorP0 = true;
                bool isNeighboorP1 = true;
                int currentIndex = ProcSurfaceObjectList.getProcSurfObjIndex(sCurrentObjectName);
                int neighboorIndex;

                foreach (NeighboorDetection neighboor in procSurfObj[currentIndex].SNeighbourList)
                {
                    neighboorIndex = ProcSurfaceObjectList.getProcSurfObjIndex(neighboor.NeighboorName);

                    // The corners tested are OrigEdgeP1 and OrigEdgeP2 and each of them moved by
                    // DepthDirection. Because of the else-if, a neighbour that matches P0 is not
                    // also tested against P1.
                    if (procSurfObj[neighboorIndex].OrigEdgeP1.DistanceTo(currentSeg.P0) < tolerance ||
                        procSurfObj[neighboorIndex].OrigEdgeP2.DistanceTo(currentSeg.P0) < tolerance ||
                        (procSurfObj[neighboorIndex].OrigEdgeP1 + procSurfObj[neighboorIndex].DepthDirection).DistanceTo(currentSeg.P0) < tolerance ||
                        (procSurfObj[neighboorIndex].OrigEdgeP2 + procSurfObj[neighboorIndex].DepthDirection).DistanceTo(currentSeg.P0) < tolerance)
                    {
                        isNeighboorP0 = false;
                    }
                    else if (procSurfObj[neighboorIndex].OrigEdgeP1.DistanceTo(currentSeg.P1) < tolerance ||
                        procSurfObj[neighboorIndex].OrigEdgeP2.DistanceTo(currentSeg.P1) < tolerance ||
                        (procSurfObj[neighboorIndex].OrigEdgeP1 + procSurfObj[neighboorIndex].DepthDirection).DistanceTo(currentSeg.P1) < tolerance ||
                        (procSurfObj[neighboorIndex].OrigEdgeP2 + procSurfObj[neighboorIndex].DepthDirection).DistanceTo(currentSeg.P1) < tolerance)
                    {
                        isNeighboorP1 = false;
                    }
                }

                // Only ends with no neighbour corner on them keep their segment.
                if (!isNeighboorP0) segP0Neighbour = null;
                if (!isNeighboorP1) segP1Neighbour = null;
            }
            return neighbour;
        }

        // Getters && Setters
        public static int getProcSurfParentIndex(int iObjectIndex)
        {
            // Index-based overload: the parent is looked up by the name stored on the given entry,
            // and the result is -1 for a negative index or a root object.
            if (iObjectIndex > -1)
            {
                String sParentName = procSurfObj[iObjectIndex].ParentBlockName;

                for (int i = 0; i < procSurfObj.Count(); i++)
                {
                    if (procSurfObj[i].ObjectName.Equals(sParentName))
                        return i;
                }
            }
            return -1;
        }
    }
}
