/*
 * Repairs the planar surfaces of the selected block's sheet model and provides static helpers for
 * naming, colouring and renaming Eyeshot blocks. Both repair routines first call UpdateMainBlock,
 * return without change unless entities, a selected block name and a main block exist, and measure
 * sheet thickness with DetectSheetThickness; one splits surfaces by trimming them against the
 * plane of a neighbour's back face, the other replaces the smaller surface of an opposite pair by
 * an offset copy of the larger. Each then appends every entity's surface to _mainBlock. The naming
 * helpers share GetUnusedBlockName, which appends a separator and counter until the name is free.
 */
using System;
using System.Collections.Generic;
using devDept.Eyeshot;
using System.Drawing;
using devDept.Eyeshot.Entities;
using System.Linq;
using devDept.Geometry;
using UnfoldFileFormat;
using UnfoldFileFormat.AI;
using UnfoldSettings;
using System.Linq.Expressions;
using System.Windows.Forms;
using Line = devDept.Eyeshot.Entities.Line;
using devDept.Eyeshot.Translators;


namespace UnfoldFileFormat
{
    public partial class GeometryUtils
    {
        #region Variables
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        #endregion
        #region Reconstruct 3D model
        /// <summary>
        /// Repeats full scans of the planar entities until a pass splits nothing. When
        /// Repair3DModellingWithoutFoldSub1 returns pieces, the surface is marked for removal, the
        /// scan stops, the pieces are appended to _entities and the scan restarts from index 0, so
        /// pieces can be split again. Marked entities are skipped by the Contains check and removed
        /// only after the loop, keeping indices stable during the scans. Returns 0.
        /// </summary>
        public int Repair3DModellingWithoutFold1()
        {
            int iRes = 0;
            UpdateMainBlock();
            if (_entities.Count() > 0 && _sSelectedBlockName != null && _mainBlock != null)
            {
                int iMiddle, iHole;
                bool bConnected;
                DetectSheetThickness(out _dSheetThickness, out iMiddle, out iHole, out bConnected, null);

                List<CustomEntity> lEntitiesToRemove = new List<CustomEntity>();

                // searching max material surface on block
                bool bLoop = true;
                List<devDept.Eyeshot.Entities.Surface> MaxMaterialSurfaces = new List<devDept.Eyeshot.Entities.Surface>();
                while (bLoop)
                {
                    bLoop = false;
                    for (int iCurrentSurf = 0; iCurrentSurf < _entities.Count(); iCurrentSurf++)
                    {
                        if (!lEntitiesToRemove.Contains(_entities[iCurrentSurf]) && _entities[iCurrentSurf].IsPlanar)
                        {
                            MaxMaterialSurfaces = Repair3DModellingWithoutFoldSub1(iCurrentSurf, lEntitiesToRemove);
                            // The helper returns either an empty list or at least two pieces, so
                            // after a pass without a split the list is empty and nothing is
                            // appended.
                            if (MaxMaterialSurfaces.Count > 1)
                            {
                                lEntitiesToRemove.Add(_entities[iCurrentSurf]);
                                bLoop = true;
                                break;
                            }
                        }
                    }

                    foreach (var maxMaterialSurf in MaxMaterialSurfaces)
                    {
                        CustomEntity customEntity = new CustomEntity((Entity)maxMaterialSurf, false, false, true, true);
                        if (customEntity != null)
                        {
                            _entities.Add(customEntity);
                        }
                    }
                    MaxMaterialSurfaces.Clear();
                }

                foreach (var entityToRemove in lEntitiesToRemove)
                {
                    _entities.Remove(entityToRemove);
                }

                // update block
                foreach (var entity in _entities)
                {
                    _mainBlock.Entities.Add(entity.GetSurface());
                }
            }
            return iRes;
        }

        /// <summary>
        /// Looks for a planar surface sharing an edge with the current one, takes that neighbour's
        /// opposite surface at sheet thickness, and trims two clones of the current surface by its
        /// plane, once as is and once flipped, so each clone keeps one side. If the two results
        /// differ in area by more than the tolerance, both results and their inner trim pieces are
        /// returned; equal areas move on to the next neighbour. A failed trim returns an empty list
        /// at once without trying other neighbours, as does an out-of-range or non-planar index.
        /// </summary>
        private List<devDept.Eyeshot.Entities.Surface> Repair3DModellingWithoutFoldSub1(int iCurrentSurf, List<CustomEntity> lEntitiesToRemove)
        {
            List<devDept.Eyeshot.Entities.Surface> MaxMaterialSurfaces = new List<devDept.Eyeshot.Entities.Surface>();

            if (iCurrentSurf > -1 && iCurrentSurf < _entities.Count() && _entities[iCurrentSurf].IsPlanar)
            {
                CustomEntity currentSurface = _entities[iCurrentSurf];
                for (int iOppSurf = 0; iOppSurf < _entities.Count(); iOppSurf++)
                {
                    if (iOppSurf != iCurrentSurf && _entities[iOppSurf].IsPlanar &&
                        CustomLib3D.DetectCommonEdges(currentSurface, _entities[iOppSurf], false, out Segment3D lCommonEdge))
                    {
                        int iBackSideSurf = CustomLib3D.GetOppositeSurface(iOppSurf, _dSheetThickness, _entities, new List<int>());
                        if (iBackSideSurf > -1 && iBackSideSurf < _entities.Count() && _entities[iBackSideSurf].IsPlanar)
                        {
                            // rearrange current surface
                            currentSurface.Normal(0, 0);

                            // backside neighbour surface
                            CustomEntity neighbourSurface = _entities[iBackSideSurf];
                            // Normal(0, 0) is called on both surfaces before the back face's
                            // PlanarPlane is read as the trimming plane.
                            neighbourSurface.Normal(0, 0);
                            Plane trimmingplane = neighbourSurface.PlanarPlane;

                            // trim current surface by backside
                            PlanarSurface CurrentSurfaceResult1 = (_entities[iCurrentSurf].GetSurface().Clone() as PlanarSurface);
                            ssiFailureType iRes = CurrentSurfaceResult1.TrimBy(trimmingplane, _dTolerance, out Surface[] CurrentSurfaceInnerTrim1);

                            // trim current surface by front side
                            trimmingplane.Flip();
                            PlanarSurface CurrentSurfaceResult2 = (_entities[iCurrentSurf].GetSurface().Clone() as PlanarSurface);
                            ssiFailureType iRes1 = CurrentSurfaceResult2.TrimBy(trimmingplane, _dTolerance, out Surface[] CurrentSurfaceInnerTrim2);
                            
                            if (iRes != ssiFailureType.Failed && iRes1 != ssiFailureType.Failed && CurrentSurfaceResult1 != null && CurrentSurfaceResult2 != null)
                            {
                                CustomEntity clone1 = new CustomEntity(CurrentSurfaceResult1, false, false, true, true);
                                CustomEntity clone2 = new CustomEntity(CurrentSurfaceResult2, false, false, true, true);
                                if (Math.Abs(clone1.Area - clone2.Area) > _dTolerance)
                                {
                                    MaxMaterialSurfaces.Add(CurrentSurfaceResult1);
                                    MaxMaterialSurfaces.AddRange(CurrentSurfaceInnerTrim1);

                                    MaxMaterialSurfaces.Add(CurrentSurfaceResult2);
                                    MaxMaterialSurfaces.AddRange(CurrentSurfaceInnerTrim2);
                                    return MaxMaterialSurfaces;
                                }
                            }
                            else
                            {
                                MaxMaterialSurfaces.Clear();
                                return MaxMaterialSurfaces; // something went wrong
                            }
                        }
                    }
                }
            }
            return MaxMaterialSurfaces;
        }

        /// <summary>
        /// Acts only when every entity connected to the middle surface is planar; otherwise the
        /// model is returned unchanged. Each planar surface is paired with its opposite at sheet
        /// thickness; when the areas differ by more than the tolerance yet the smaller is over 75%
        /// of the larger, the smaller is replaced by a copy of the larger offset by minus the sheet
        /// thickness. Example: areas 100 and 90 give ratio 0.9 and the 90 surface is replaced; 100
        /// and 60 give 0.6 and both stay. Returns 0.
        /// </summary>
        public int Repair3DModellingWithoutFoldAndChamfer()
        {
            int iRes = 0;
            UpdateMainBlock();

            if (_entities.Count() > 0 && _sSelectedBlockName != null && _mainBlock != null)
            {
                DetectSheetThickness(out _dSheetThickness, out int iMiddle, out int iHole, out bool bConnected, null);
                List<CustomEntity> newEntity = CustomLib3D.GetConnectedEntities(iMiddle, _entities, _dSheetThickness, false);

                // only planar entities are handled
                if (newEntity.Any((s) => !s.IsPlanar))
                {
                    return iRes;    // do nothing
                }
                List<int> lExploredSurf = new List<int>();
                for (int iCurrentSurf = 0; iCurrentSurf < _entities.Count(); iCurrentSurf++)
                {
                    if (!lExploredSurf.Contains(iCurrentSurf) && _entities[iCurrentSurf].IsPlanar)
                    {
                        int iRetrievedOppSurf = CustomLib3D.GetOppositeSurface(iCurrentSurf, _dSheetThickness, _entities, new List<int>());
                        if (iRetrievedOppSurf > -1)
                        {
                            double dAreadiff = Math.Abs(_entities[iCurrentSurf].Area - _entities[iRetrievedOppSurf].Area);
                            double dAreaRatio = _entities[iCurrentSurf].Area > _entities[iRetrievedOppSurf].Area ? _entities[iRetrievedOppSurf].Area / _entities[iCurrentSurf].Area : _entities[iCurrentSurf].Area / _entities[iRetrievedOppSurf].Area;
                            if (dAreadiff > _dTolerance && dAreaRatio > 0.75)
                            {
                                if (_entities[iCurrentSurf].Area - _entities[iRetrievedOppSurf].Area > 0)
                                {
                                    _entities[iRetrievedOppSurf] = new CustomEntity(_entities[iCurrentSurf]);
                                    _entities[iRetrievedOppSurf].Offset(-_dSheetThickness);

                                }
                                else
                                {
                                    _entities[iCurrentSurf] = new CustomEntity(_entities[iRetrievedOppSurf]);
                                    _entities[iCurrentSurf].Offset(-_dSheetThickness);
                                }
                                // Both indices are marked so the pair is not processed again from
                                // the other side; _iReplacedSurfByOffset counts the replacements.
                                lExploredSurf.Add(iCurrentSurf);
                                lExploredSurf.Add(iRetrievedOppSurf);
                                _iReplacedSurfByOffset++;
                            }
                        }
                    }
                }

                // update model block
                foreach (var entity in _entities)
                {
                    _mainBlock.Entities.Add(entity.GetSurface());
                }
            }

            return iRes;
        }
        #endregion
        #region Model utility STATIC public
        /// <summary>
        /// Gives every block one colour, taken from CustomColor.GetUnsedColor when enabled or
        /// LightCyan when disabled, sets each entity to byEntity so its own colour is drawn, passes
        /// the colour to AIManager under the block name and redraws the viewport. Returns 0.
        /// </summary>
        public static int SetBlockColorization(Model viewport, bool bEnable)
        {
            CustomColor settings = new CustomColor();
            for (int i = 0; i < viewport.Blocks.Count; i++)
            {
                Block block = viewport.Blocks[i];
                Color color = bEnable ? settings.GetUnsedColor() : Color.LightCyan;
                foreach (Entity entity in block.Entities)
                {
                    entity.ColorMethod = colorMethodType.byEntity;
                    entity.Color = color;
                }
                // update block colorization in ai engine
                AIManager.SetColorization(block.Name, color); 
            }
            viewport.Invalidate();
            return 0;
        }
        /// <summary>
        /// Builds a uniquely named block with the viewport units but does not add it to any
        /// collection. The viewport counts as holding blocks only if it is non-null, has entities
        /// and its first entity is a BlockReference; only then are its blocks checked for name
        /// clashes and the default name taken from the last recent file.
        /// </summary>
        public static Block CreateBlock(Model viewport, BlockKeyedCollection lBlocks, string newBlockName = null)
        {
            bool bViewportBlocks = viewport != null ? viewport.Entities != null && viewport.Entities.Count > 0 && viewport.Entities[0].GetType().Name == "BlockReference" : false;
            if (string.IsNullOrEmpty(newBlockName))
            {
                if (bViewportBlocks)
                {
                    // Strips the directory up to the last backslash and the extension from the
                    // last dot. Example: C:\parts\bracket.step becomes bracket.
                    newBlockName = RecentFiles.SRecentFiles.Last();
                    int iFilename = newBlockName.LastIndexOf("\\");
                    if (iFilename > 0)
                    {
                        newBlockName = newBlockName.Substring(iFilename + 1);
                    }
                    int iExtension = newBlockName.LastIndexOf('.');
                    if (iExtension > 0)
                    {
                        newBlockName = newBlockName.Substring(0, iExtension);
                    }
                }
                else
                {
                    newBlockName = ViewportManager._viewportImport3D_FileName.GetFilenameWithoutDirectoryAndExtension();
                }
            }
            int i = 0;
            GetUnusedBlockName(bViewportBlocks ? viewport : null, newBlockName, ref i, lBlocks, "_part_");
            // The counter found by GetUnusedBlockName is applied with the same _part_ separator.
            // Example: with bracket and bracket_part_1 taken, i becomes 2 and the name is
            // bracket_part_2.
            newBlockName = i == 0 ? newBlockName : newBlockName + "_part_" + i;
            return new Block(newBlockName) { Units = ViewportManager.Units };
        }
        /// <summary>
        /// Recursively increments iBase until the base name (iBase 0) or base plus separator plus
        /// iBase is found in neither lBlocks nor the viewport's blocks; either source may be null
        /// to skip it. Only the counter comes back, so callers must rebuild the name with the same
        /// separator.
        /// </summary>
        public static void GetUnusedBlockName(Model viewport, string sNewBaseBlockName, ref int iBase, BlockKeyedCollection lBlocks, string sSeparator = "#")
        {
            var sName = iBase == 0 ? sNewBaseBlockName : sNewBaseBlockName + sSeparator + iBase;
            if ((lBlocks != null && lBlocks.Contains(sName)) || (viewport != null && viewport.Blocks.Contains(sName)))
            {
                iBase++;
                GetUnusedBlockName(viewport, sNewBaseBlockName, ref iBase, lBlocks, sSeparator);
            }
        }
        /// <summary>
        /// Renames a block by cloning it under a free name built with the # separator, then
        /// redirects every BlockReference inside the blocks of lBlocks that points at the old name.
        /// Returns -1 and leaves the collection unchanged when an argument is null, the old block
        /// is absent, or no block reference uses it; otherwise it swaps the old block for the clone
        /// and returns 0. Example: if frame is taken and frame#1 is free, the new name is frame#1.
        /// </summary>
        public static int ChangeBlockName(string sOldBlockName, string sNewBaseBlockName, ref BlockKeyedCollection lBlocks)
        {
            if (sOldBlockName == null || lBlocks == null)
            {
                return -1;
            }
            Block newBlockReference = null;
            int ibase = 0;
            GetUnusedBlockName(null, sNewBaseBlockName, ref ibase, lBlocks);
            string sNewBlockName = ibase == 0 ? sNewBaseBlockName : sNewBaseBlockName + "#" + ibase;
            Block iOldBlock = null;
            foreach (var block in lBlocks)
            {
                if (block.Name == sOldBlockName)
                {
                    iOldBlock = block;
                    break;
                }

            }
            if (iOldBlock != null)
            {
                foreach (Block block in lBlocks)
                {
                    if (block.Entities != null)
                    {
                        foreach (Entity ent in block.Entities)
                        {
                            if (ent.GetType().Name == "BlockReference")
                            {
                                BlockReference blockRef = ent as BlockReference;
                                if (blockRef.BlockName == sOldBlockName)
                                {
                                    // The clone is made once, on the first matching reference, and
                                    // whether it exists later decides if the swap happens.
                                    if (newBlockReference == null)
                                    {
                                        newBlockReference = iOldBlock.Clone() as Block;
                                        newBlockReference.Name = sNewBlockName;
                                    }
                                    blockRef.BlockName = sNewBlockName;
                                }
                            }
                        }
                    }
                }

                if (newBlockReference != null)
                {
                    lBlocks.Remove(iOldBlock);
                    lBlocks.Add(newBlockReference);
                    return 0;
                }
            }

            return -1;
        }
        #endregion
    }
}
