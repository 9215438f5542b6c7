/*
 * Holds the selected mesh edges in a growable static array with a separate count, so Init must run
 * first to allocate the array. A caller fills TmpSelectedEdge. AddSelectedEdge then either
 * replaces the selection (single mode) or toggles that edge in or out (multiple mode), after
 * isValid may reject it or move it onto the opposite face. While the first two edges have normals
 * that are neither alike nor opposite, each addition recomputes the normals and angle of every
 * selected edge from the plane those two edges span. Reset clears the count and flags but keeps
 * the array.
 */
using System;

using devDept.Eyeshot;
using devDept.Geometry;

namespace UnfoldFileFormat
{
   public static class EdgeSelectionManager
   {
      /// <summary>
      /// Only the first NbEdgeSelected slots form the selection. Later slots may still hold entries
      /// from before a removal or Reset.
      /// </summary>
      private static SelectedEdge[] selectedEdge;

      /// <summary>
      /// Edge the caller fills before AddSelectedEdge. It is stored as a copy, so later changes to
      /// this object don't reach the selection.
      /// </summary>
      private static SelectedEdge tmpSelectedEdge;

      private static bool bMultipleSelection;

      private static int iNbEdgeSelected;
      private static int iNbMaxEdgeSelected;

      /// <summary>
      /// Index read by GetCurrentSelectedEdge. Neither Init nor Reset sets it.
      /// </summary>
      private static int _iCurrentEdgeSelected;

      private static int arrowDirectionIndex;

      /// <summary>
      /// Starts with 20 slots. Only slot 0 is pre-filled, and the count starts at zero.
      /// </summary>
      public static void Init()
      {
         iNbMaxEdgeSelected = 20;
         selectedEdge = new SelectedEdge[iNbMaxEdgeSelected];
         iNbEdgeSelected = 0;
         selectedEdge[0] = new SelectedEdge();
         tmpSelectedEdge = new SelectedEdge();

         bMultipleSelection = false;
         arrowDirectionIndex = 0;
      }
      public static void Reset()
      {
         iNbEdgeSelected = 0;
         bMultipleSelection = false;
         tmpSelectedEdge = new SelectedEdge();
         arrowDirectionIndex = 0;
      }
      public static int ArrowDirectionIndex
      {
         get { return arrowDirectionIndex; }
         set { arrowDirectionIndex = value; }
      }

      public static int CurrentEdgeSelected
      {
         get { return _iCurrentEdgeSelected; }
         set { _iCurrentEdgeSelected = value; }
      }
      public static bool MultipleSelection
      {
         get { return bMultipleSelection; }
         set { bMultipleSelection = value; }
      }

      public static int NbEdgeSelected
      {
         get { return iNbEdgeSelected; }
         set { iNbEdgeSelected = value; }
      }
      public static int NbMaxEdgeSelected
      {
         get {  return iNbMaxEdgeSelected; }
         set { iNbMaxEdgeSelected = value; }
      }

      /// <summary>
      /// Any index outside 0 to NbEdgeSelected-1 gives null.
      /// </summary>
      public static SelectedEdge GetSelectedEdge(int index)
      {
         if (index > -1 && index < iNbEdgeSelected)
            return selectedEdge[index];
         return null;
      }
      public static SelectedEdge GetLastSelectedEdge()
      {
         if (iNbEdgeSelected > 0)
            return selectedEdge[iNbEdgeSelected-1];
         return null;
      }
      /// <summary>
      /// Returns null only for a negative index. It is not checked against the count.
      /// </summary>
      public static SelectedEdge GetCurrentSelectedEdge()
      {
         if (_iCurrentEdgeSelected > -1)
            return selectedEdge[_iCurrentEdgeSelected];
         return null;
      }

      public static SelectedEdge TmpSelectedEdge
      {
         get { return tmpSelectedEdge; }
         set { tmpSelectedEdge = value; }
      }

      /// <summary>
      /// Stores the given instance without copying it and sets the count to 1, so every other
      /// selected edge is dropped.
      /// </summary>
      public static void SetOnlyOneSelectedEdge(SelectedEdge edge)
      {
         selectedEdge[0] = edge;
         NbEdgeSelected = 1;
      }
      /// <summary>
      /// Returns the count after the operation. In multiple mode an edge already selected, in
      /// either direction, is removed rather than added again.
      /// </summary>
      public static int AddSelectedEdge()
      {
         if (MultipleSelection)
         {
            if (isSelectedEdge(tmpSelectedEdge))
            {
               removeSelectedEdge(tmpSelectedEdge);
            }
            else
            {
               if (isValid(ref tmpSelectedEdge) == true)
               {
                  // Grows by 20 as soon as the count reaches capacity minus one. For example, with
                  // capacity 20 and count 19, a 40-slot array takes the old 20 slots, so one slot
                  // always stays free.
                  if (NbEdgeSelected >= NbMaxEdgeSelected - 1)
                  {
                     SelectedEdge[] tmp = selectedEdge.Clone() as SelectedEdge[];
                     selectedEdge = new SelectedEdge[iNbMaxEdgeSelected + 20];
                     for (int i = 0; i < iNbMaxEdgeSelected; ++i)
                     {
                        selectedEdge[i] = tmp[i];
                     }
                     iNbMaxEdgeSelected = iNbMaxEdgeSelected + 20;
                  }
                  selectedEdge[NbEdgeSelected] = new SelectedEdge(tmpSelectedEdge);
                  NbEdgeSelected++;

                  // The cross product of the first two edges' directions is the normal of their
                  // shared plane. For each edge, normals[0] becomes that edge's direction crossed
                  // with the plane normal, and normals[1] becomes the plane normal. _dAngle is the
                  // angle in degrees between normals[0] and the edge direction crossed with the
                  // reversed depth direction.
                  if (NbEdgeSelected > 1)
                  {
                     if (CustomLib3D.AreSimilarOrOp(selectedEdge[0].normals[0], selectedEdge[1].normals[0]) == false)
                     {
                        Vector3D vDirectionGlobal = new Vector3D(selectedEdge[0].nearestEdge3d.P0, selectedEdge[0].nearestEdge3d.P1);
                        Vector3D vDirectionGlobalSelected1 = new Vector3D(selectedEdge[1].nearestEdge3d.P0, selectedEdge[1].nearestEdge3d.P1);

                        Vector3D vNormalSurfaceP1 = Vector3D.Cross(vDirectionGlobalSelected1, vDirectionGlobal);
                        vNormalSurfaceP1.Normalize();
                        for (int i = 0; i < NbEdgeSelected; ++i)
                        {
                           Vector3D normal = Vector3D.Cross(new Vector3D(selectedEdge[i].nearestEdge3d.P0, selectedEdge[i].nearestEdge3d.P1), vNormalSurfaceP1);
                           normal.Normalize();
                           selectedEdge[i].normals[0] = normal;
                           selectedEdge[i].normals[1] = vNormalSurfaceP1.Clone() as Vector3D;
                           Vector3D vZero = Vector3D.Cross(new Vector3D(selectedEdge[i].nearestEdge3d.P0, selectedEdge[i].nearestEdge3d.P1), -1 * selectedEdge[i].mesh_depth_direction);
                           selectedEdge[i]._dAngle = CustomLib3D.AngleBetween(normal, vZero) * 180 / Math.PI;
                        }

                     }
                  }
               }
            }
         }
         else
         {
            // Single mode always ends with exactly one edge: a copy of the candidate.
            NbEdgeSelected = 1;
            selectedEdge[0] = new SelectedEdge(tmpSelectedEdge);
         }

         return NbEdgeSelected;
      }
      /// <summary>
      /// Rebuilds the array from a copy, keeping only the entries whose endpoints match obj in
      /// neither direction, and then lowers the count by one.
      /// </summary>
      private static void removeSelectedEdge(SelectedEdge obj)
      {
         SelectedEdge[] tmp = selectedEdge.Clone() as SelectedEdge[];
         int iIndex = 0;
         for (int i = 0; i < NbEdgeSelected; ++i)
         {
            if (selectedEdge[i].nearestEdge3d.P0.Equals(obj.nearestEdge3d.P0) && selectedEdge[i].nearestEdge3d.P1.Equals(obj.nearestEdge3d.P1))
            {
            }
            else if (selectedEdge[i].nearestEdge3d.P0.Equals(obj.nearestEdge3d.P1) && selectedEdge[i].nearestEdge3d.P1.Equals(obj.nearestEdge3d.P0))
            {
            }
            else
            {
               selectedEdge[iIndex++] = tmp[i];
            }
         }
         NbEdgeSelected--;
      }

      /// <summary>
      /// Two edges match when their endpoints are equal in either order, using exact Point3D
      /// equality. A null argument gives false.
      /// </summary>
      public static bool isSelectedEdge(SelectedEdge obj)
      {
         // vérification que l'on a pas déjà sélecctioné ce bord
         if (obj != null)
         {
            for (int i = 0; i < NbEdgeSelected; ++i)
            {
               SelectedEdge o = GetSelectedEdge(i);
               if (o.nearestEdge3d.P0.Equals(obj.nearestEdge3d.P0) && o.nearestEdge3d.P1.Equals(obj.nearestEdge3d.P1))
               {
                  return true;
               }
               else if (o.nearestEdge3d.P0.Equals(obj.nearestEdge3d.P1) && o.nearestEdge3d.P1.Equals(obj.nearestEdge3d.P0))
               {
                  return true;
               }
            }
         }
         return false;
      }

      public static bool isSelectedEdge(Segment3D obj)
      {
         for (int i = 0; i < NbEdgeSelected; ++i)
         {
            SelectedEdge o = GetSelectedEdge(i);
            if (o.nearestEdge3d.P0.Equals(obj.P0) && o.nearestEdge3d.P1.Equals(obj.P1))
            {
               return true;
            }
            else if (o.nearestEdge3d.P0.Equals(obj.P1) && o.nearestEdge3d.P1.Equals(obj.P0))
            {
               return true;
            }
         }
         return false;
      }

      /// <summary>
      /// Rejects the candidate when moving it by its own depth direction makes it equal to an edge
      /// already selected, in either direction. When the first selected edge comes from another,
      /// non-empty parent block, the candidate is accepted only if both parents are found in
      /// ProcSurfaceObjectList. Otherwise the candidate may be changed in place, which also changes
      /// the caller's object.
      /// </summary>
      public static bool isValid(ref SelectedEdge obj)
      {
         for (int i = 0; i < NbEdgeSelected; ++i)
         {
            SelectedEdge o = GetSelectedEdge(i);
            if (o.nearestEdge3d.P0.Equals(obj.nearestEdge3d.P0 + obj.mesh_depth_direction) && o.nearestEdge3d.P1.Equals(obj.nearestEdge3d.P1 + obj.mesh_depth_direction))
            {
               return false;
            }
            else if (o.nearestEdge3d.P1.Equals(obj.nearestEdge3d.P0 + obj.mesh_depth_direction) && o.nearestEdge3d.P0.Equals(obj.nearestEdge3d.P1 + obj.mesh_depth_direction))
            {
               return false;
            }
         }

         if (NbEdgeSelected > 0)
         {
            SelectedEdge o = GetSelectedEdge(0);
            if (o.parentBlockName.Equals(obj.parentBlockName) == false && o.parentBlockName.Equals("") == false)
            {
               int index1 = ProcSurfaceObjectList.getProcSurfObjIndex(o.parentBlockName);
               int index2 = ProcSurfaceObjectList.getProcSurfObjIndex(obj.parentBlockName);
               if (index1 < 0 || index2 < 0)
                  return false; // invalid plane changed during unfolding
               return true;
            }
         }
         
         SelectedEdge one = GetSelectedEdge(0);
         // The count test comes before `one` is dereferenced, so an empty selection never reaches
         // its null value.
         if (NbEdgeSelected > 0 && one.mesh_depth_direction.IsZero == false )
         {
            Plane p1 = new Plane(one.nearestEdge3d.P0, one.mesh_depth_direction);
            Plane p2 = new Plane(obj.nearestEdge3d.P0, obj.mesh_depth_direction);

            Segment3D outputSeg = null;
            planeIntersectionType intType = MathUtils.Intersection(p2, p1, out outputSeg);
            // Coincident planes mean both edges lie on the same face plane. The candidate is then
            // reversed and moved by its depth onto the other face, with the sign chosen from where
            // its plane lies relative to the plane through the object's OrigEdgeP1.
            if (intType == planeIntersectionType.Coincident)
            {
               Vector3D tmp = obj.mesh_depth_direction.Clone() as Vector3D;
               int iIndex = ProcSurfaceObjectList.getProcSurfObjIndex(obj.parentBlockName);
               if (iIndex < 0)
                  return false;
               Plane p3 = new Plane(ProcSurfaceObjectList.ProcSurfObj[iIndex].OrigEdgeP1, obj.mesh_depth_direction);
               intType = MathUtils.Intersection(p2, p3, out outputSeg);
               // Example: with P0=(0,0,0), P1=(1,0,0) and depth (0,0,2), the negative-side branch
               // gives P0=(1,0,2) and P1=(0,0,2). The other branch subtracts the depth instead.
               if (intType == planeIntersectionType.OnNegativeSide)
               {
                  Point3D p0 = obj.nearestEdge3d.P0.Clone() as Point3D;
                  obj.nearestEdge3d.P0 = obj.nearestEdge3d.P1 + tmp;
                  obj.nearestEdge3d.P1 = p0 + tmp;
               }
               else
               {
                  Point3D p0 = obj.nearestEdge3d.P0.Clone() as Point3D;
                  obj.nearestEdge3d.P0 = obj.nearestEdge3d.P1 - tmp;
                  obj.nearestEdge3d.P1 = p0 - tmp;
               }
            }
         }
         return true;
      }
   }
}
