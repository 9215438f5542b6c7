/*
 * Keeps one Eyeshot model and a set of object names, and shows processed surface objects as named
 * blocks placed through block references on "main_layer". Init must run before anything else: it
 * stores the model, starts an empty name set and prepares ProcSurfaceObjectList against the same
 * model, and every other method then uses that stored model. DrawObjects and RedrawAllObjects ask
 * each ProcSurfaceObject to rebuild its geometry, then regenerate and repaint once. AddObject
 * swaps in a block's contents. The colour and selection methods walk the root block references or
 * the block entities, and the debug helpers add small marker meshes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml.Serialization;
using System.Linq;

using devDept.Eyeshot;
using devDept.Geometry;
using devDept.Eyeshot.Entities;

using UnfoldSettings;

namespace UnfoldFileFormat
{
   /// <summary>
   /// Class à utiliser toujours avant Unfold
   /// </summary>
   public static class Display
   {
      /// <summary>
      /// Names of the objects DrawObjects redraws. It is null until Init, and a HashSet so each
      /// name is drawn at most once per pass.
      /// </summary>
      public static HashSet<string> _drawingObjectNamesList = null;

      /// <summary>
      /// The model every method draws into. Until Init sets it, any method that dereferences it
      /// throws a NullReferenceException.
      /// </summary>
      private static Model _viewport = null;

      /// <summary>
      /// Always returns 0. Calling it again replaces the name set with an empty one, so names
      /// gathered earlier are dropped.
      /// </summary>
      public static int Init(Model singleViewportLayout)
      {
         _viewport = singleViewportLayout;
         _drawingObjectNamesList = new HashSet<string>();
         ProcSurfaceObjectList.InitProcSurfaceObject(_viewport);
         return 0;
      }
      /// <summary>
      /// Unknown names give index -1 and are skipped. Folding objects are always built with NONE
      /// and false, whatever bPreviewMode is. Other objects are built only when visible, and they
      /// get bPreviewMode. Regen runs once after the loop so the repaint sees every rebuilt entity.
      /// </summary>
      public static int DrawObjects(bool bPreviewMode)
      {
         int index = 0;
         ProcSurfaceObject procSurfObj = null;
         foreach (string objName in _drawingObjectNamesList)
         {
            index = ProcSurfaceObjectList.getProcSurfObjIndex(objName);
            if (-1 < index)
            {
               procSurfObj = ProcSurfaceObjectList.ProcSurfObj[index];
               if (procSurfObj.FoldingObject)
               {
                  procSurfObj.createSurfaceFolding(EXPORT_TYPE.NONE, false, true);
               }
               else if (!procSurfObj.IsUnVisible())
               {
                  procSurfObj.createSurfaceObject(EXPORT_TYPE.NONE, bPreviewMode, true);
               }
            }
         }
         _viewport.Entities.Regen();
         _viewport.Invalidate();
         return 0;
      }
      /// <summary>
      /// Walks the whole ProcSurfObj list rather than the name set, and skips null slots. For DWG
      /// export a folding object's geometry is disposed and then rebuilt in its 2D form. The two
      /// projected centres that build hands back are not used here.
      /// </summary>
      public static int RedrawAllObjects(EXPORT_TYPE exportType, bool bDoNotDisplaySpecificMarking)
      {
         Point3D centerForProjectingNode, ptConeProjectedCenter;
         foreach (ProcSurfaceObject procSurfObj in ProcSurfaceObjectList.ProcSurfObj)
         {
            if (procSurfObj != null)
            {
               if (procSurfObj.FoldingObject)
               {
                  if (exportType == EXPORT_TYPE.DWG)
                  {
                     procSurfObj.DisposeGeometry(false);
                     procSurfObj.createSurfaceFoldingFor2DExport(
                        out centerForProjectingNode,
                        out ptConeProjectedCenter);
                  }
                  else
                     procSurfObj.createSurfaceFolding(exportType, bDoNotDisplaySpecificMarking, true);
               }
               else if (!procSurfObj.IsUnVisible())
               {
                  procSurfObj.createSurfaceObject(exportType, bDoNotDisplaySpecificMarking, true);
               }
            }
         }

         _viewport.Entities.Regen();
         // The repaint is skipped only when specific markings are suppressed and batch mode is
         // running at the same time.
         if (!bDoNotDisplaySpecificMarking || !UserMode.BatchModeIsRunning)
            _viewport.Invalidate();
         return 0;
      }
      /// <summary>
      /// Returns -1, with nothing changed, when the name is null or the model has no "main_layer"
      /// layer. An existing block of the same name is removed first, so the new block can be added
      /// under that name.
      /// </summary>
      public static int AddObject(string sObjectName, List<Entity> lEntitiesToRender, bool bPreviewMode)
      {
         if (sObjectName == null || (_viewport.Layers.Contains("main_layer") == false))
            return -1;

         if (_viewport.Blocks.Contains(sObjectName))
            _viewport.Blocks.Remove(sObjectName);

         BlockReference myObject = null;

         foreach (Entity ent in _viewport.RootBlock.Entities)
         {
            BlockReference br = ent as BlockReference;
            if (br != null)
            {
               if (br.BlockName == sObjectName)
               {
                  myObject = br;
                  break;
               }
            }
         }

         // An empty or null list removes the reference too. The old block is already gone at this
         // point, so the object disappears and -1 is returned.
         if (lEntitiesToRender == null || lEntitiesToRender.Count == 0)
         {
            if (myObject != null)
               _viewport.RootBlock.Entities.Remove(myObject);
            return -1;
         }

         Block block = new Block(sObjectName);
         block.Units = _viewport.CurrentBlock.Units;
         foreach (Entity ent in lEntitiesToRender)
         {
            if (ent != null)
            {
               // Matches on the exact runtime type name, so only CompositeCurve itself turns
               // white. Every other entity turns light cyan unless it already has the protective
               // film colour, and every entity moves to main_layer.
               if (ent.GetType().Name == "CompositeCurve")
               {
                  ent.ColorMethod = colorMethodType.byEntity;
                  ent.Color = System.Drawing.Color.White;
               }
               else if (ent.Color != CustomColor._cProtectiveFilmColor) // we keep customization on protective color
               {
                  ent.ColorMethod = colorMethodType.byEntity;
                  ent.Color = System.Drawing.Color.LightCyan;
               }
               ent.LayerName = "main_layer";

               block.Entities.Add(ent);
            }
         }
         _viewport.Blocks.Add(block);

         // Ajoute la référence si elle n'existe pas encore
         if (myObject == null)
         {
            myObject = new BlockReference(sObjectName);
            myObject.ColorMethod = colorMethodType.byEntity;
            myObject.Color = System.Drawing.Color.LightCyan;
            myObject.LayerName = "main_layer";
            // Add object to a viewport
            _viewport.RootBlock.Entities.Add(myObject);
         }

         return 0; // OK
      }
      /// <summary>
      /// Only root-level block references are examined, and only their Color changes, not their
      /// ColorMethod. With bResetOthers false the loop stops at the first match. With it true the
      /// scan goes on: each reference of that name gets newColor and every other reference goes
      /// back to light cyan.
      /// </summary>
      public static int SetColor(string sObjectName, System.Drawing.Color newColor, bool bResetOthers)
      {
         foreach (var ent in _viewport.RootBlock.Entities)
         {
            if (ent.GetType().Name == "BlockReference")
            {
               BlockReference br = ent as BlockReference;
               if (br.BlockName == sObjectName)
               {
                  br.Color = newColor;
                  if (bResetOthers)
                     continue;
                  break;
               }
               else
                  if (bResetOthers)
                  ent.Color = System.Drawing.Color.LightCyan;
            }
         }
         _viewport.Invalidate();
         return 0; // OK
      }
      /// <summary>
      /// Same walk as SetColor. A match is selected, and with bResetOthers true every other block
      /// reference is deselected instead of the loop stopping.
      /// </summary>
      public static int SelectObject(string sObjectName, bool bResetOthers)
      {
         foreach (var ent in _viewport.RootBlock.Entities)
         {
            if (ent.GetType().Name == "BlockReference")
            {
               BlockReference br = ent as BlockReference;
               if (br.BlockName == sObjectName)
               {
                  br.Selected = true;
                  if (bResetOthers)
                     continue;
                  break;
               }
               else
                  if (bResetOthers)
                  ent.Selected = false;
            }
         }
         _viewport.Invalidate();
         return 0; // OK
      }
      /// <summary>
      /// A null list returns -1. Each reference is checked with a linear List.Contains. With
      /// bResetOthers false, references selected earlier stay selected.
      /// </summary>
      public static int SelectObjects(List<string> lsObjectName, bool bResetOthers)
      {
         if (lsObjectName == null)
            return -1;
         foreach (var ent in _viewport.RootBlock.Entities)
         {
            if (ent.GetType().Name == "BlockReference")
            {
               BlockReference br = ent as BlockReference;
               if (lsObjectName.Contains(br.BlockName))
               {
                  br.Selected = true;
               }
               else if (bResetOthers)
                  br.Selected = false;
            }
         }
         _viewport.Invalidate();
         return 0; // OK
      }
      /// <summary>
      /// With bResetOthers set, every entity inside every block is first painted light cyan. Then,
      /// inside the named block only, the entity equal to surface takes newColor. An unknown name
      /// changes nothing beyond that reset.
      /// </summary>
      public static int SetColor(Surface surface, string sObjectName, System.Drawing.Color newColor, bool bResetOthers)
      {
         if (bResetOthers)
         {
            foreach (var block in _viewport.Blocks)
            {
               foreach (var ent in block.Entities)
               {
                  ent.Color = System.Drawing.Color.LightCyan;
               }
            }
         }

         if (_viewport.Blocks.Contains(sObjectName))
         {
            foreach (var ent in _viewport.Blocks[sObjectName].Entities)
            {
               if (ent == surface)
                  ent.Color = newColor;
            }
         }
         _viewport.Invalidate();
         return 0; // OK
      }
      /// <summary>
      /// byEntity paints every entity inside every block with color directly and leaves the
      /// references alone. byParent gives each reference color and switches its block's entities to
      /// byParent, so they show the reference colour. Any other value only repaints.
      /// </summary>
      public static void InitColorMethod(colorMethodType cmt, System.Drawing.Color color)
      {
         if (cmt == colorMethodType.byEntity)
         {
            foreach (var block in _viewport.Blocks)
            {
               foreach (var ent in block.Entities)
               {
                  ent.ColorMethod = colorMethodType.byEntity;
                  ent.Color = color;
               }
            }
         }
         else if (cmt == colorMethodType.byParent)
         {
            foreach (var ent in _viewport.RootBlock.Entities)
            {
               if (ent.GetType().Name == "BlockReference")
               {
                  BlockReference br = ent as BlockReference;
                  br.ColorMethod = colorMethodType.byEntity;
                  br.Color = color;
                  if (_viewport.Blocks.Contains(br.BlockName))
                  {
                     foreach (var blockEnt in _viewport.Blocks[br.BlockName].Entities)
                     {
                        blockEnt.ColorMethod = colorMethodType.byParent;
                        blockEnt.Color = br.Color;
                     }
                  }
               }
            }
         }
         _viewport.Invalidate();
      }
      /// <summary>
      /// Unlike the overload above, no colour is given and no repaint is made, so the caller must
      /// invalidate. byEntity copies each reference's current colour into its block's entities and
      /// makes them byEntity: they look the same, but later reference colour changes no longer
      /// reach them. byParent makes the reference byEntity and its entities byParent.
      /// </summary>
      public static void InitColorMethod(colorMethodType cmt)
      {
         if (cmt == colorMethodType.byEntity)
         {
            foreach (var ent in _viewport.RootBlock.Entities)
            {
               if (ent.GetType().Name == "BlockReference")
               {
                  BlockReference br = ent as BlockReference;
                  if (_viewport.Blocks.Contains(br.BlockName))
                  {
                     foreach (var blockEnt in _viewport.Blocks[br.BlockName].Entities)
                     {
                        blockEnt.ColorMethod = colorMethodType.byEntity;
                        blockEnt.Color = br.Color;
                     }
                  }
               }
            }
         }
         else if (cmt == colorMethodType.byParent)
         {
            foreach (var ent in _viewport.RootBlock.Entities)
            {
               if (ent.GetType().Name == "BlockReference")
               {
                  BlockReference br = ent as BlockReference;
                  br.ColorMethod = colorMethodType.byEntity;
                  if (_viewport.Blocks.Contains(br.BlockName))
                  {
                     foreach (var blockEnt in _viewport.Blocks[br.BlockName].Entities)
                     {
                        blockEnt.ColorMethod = colorMethodType.byParent;
                        blockEnt.Color = br.Color;
                     }
                  }
               }
            }
         }
      }
      /// <summary>
      /// The entity is added straight to the model's entities on main_layer, not inside a named
      /// block, so AddObject and the block colour methods never touch it.
      /// </summary>
      public static void DisplayDebug(Entity entity, System.Drawing.Color myColor)
      {
         entity.Color = myColor;
         _viewport.Entities.Add(entity, "main_layer", myColor);
         _viewport.Invalidate();
      }
      public static void DisplayDebug(Point3D pVertex, System.Drawing.Color myColor)
      {
         Mesh myMesh = CreateSpherePoint(pVertex, myColor, "main_layer");
         _viewport.Entities.Add(myMesh, "main_layer", myColor);
         _viewport.Invalidate();
      }

      /// <summary>
      /// Returns null for a null point. Builds a box 0.05 on each side and moves it by the vector
      /// from the origin to the point.
      /// </summary>
      public static Mesh CreateCubePoint(Point3D pVertex, System.Drawing.Color myColor, string sLayerName = "main_layer")
      {
         Mesh myMesh = null;
         if (pVertex != null)
         {
            double dSize = 0.05;
            Point3D tmp = (Point3D)pVertex.Clone();
            myMesh = Mesh.CreateBox(dSize, dSize, dSize);
            myMesh.Translate(new Vector3D(new Point3D(0, 0, 0), tmp));
            myMesh.ColorMethod = colorMethodType.byEntity;
            myMesh.Color = myColor;
            myMesh.LayerName = sLayerName;
         }
         return myMesh;
      }
      /// <summary>
      /// Returns null for a null point. The sphere's radius is 1.1 × 0.05 = 0.055 with 16 by 16
      /// subdivisions, and it is moved by the vector from the origin to the point.
      /// </summary>
      public static Mesh CreateSpherePoint(Point3D pVertex, System.Drawing.Color myColor, string sLayerName = "main_layer")
      {
         Mesh myMesh = null;
         if (pVertex != null)
         {
            double dSize = 0.05;
            Point3D tmp = (Point3D)pVertex.Clone();
            myMesh = Mesh.CreateSphere(1.1 * dSize, 16, 16);
            myMesh.Translate(new Vector3D(new Point3D(0, 0, 0), tmp));
            myMesh.ColorMethod = colorMethodType.byEntity;
            myMesh.Color = myColor;
            myMesh.LayerName = sLayerName;
         }
         return myMesh;
      }
   }
}
