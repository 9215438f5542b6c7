/*
 * Runs on a background worker to turn imported Eyeshot entities and block definitions into one
 * scene hierarchy under a single root block, then optionally groups matching parts. DoWork times
 * the run and calls Process, which reports progress and calls AddToScene. AddToScene first
 * rescales the input to the viewport units through CheckUnits and GetScalefactor, then hands off
 * to getRootBlockHierarchy. That method picks or creates the root block and walks block references
 * recursively through CheckBlockHierarchy. It wraps loose Breps, meshes, solids, surfaces and
 * curves into new blocks referenced from the root, renames flagged block names and, when the AI
 * settings ask for it, compares part statistics to merge similar blocks and delete symmetric
 * copies. The input entities and blocks can be changed in place, and the result is left in
 * NewBlocks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using Eyeshot = devDept.Eyeshot;
using Geometry = devDept.Geometry;
using System.Drawing;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using ZalnoBex;
using UnfoldSettings;
using log4net;
using Mesh = devDept.Eyeshot.Entities.Mesh;
using BlockReference = devDept.Eyeshot.Entities.BlockReference;
using Block = devDept.Eyeshot.Block;
using UnfoldFileFormat.Threading;


namespace UnfoldFileFormat.AI
{
    /// <summary>
    /// WorkUnit is responsible for performing a task in a backround thread.
    /// </summary>
    public class AIWorkUnit : Eyeshot.WorkUnit
    {

        #region Read-Only Eyeshot Variables

        /// <summary>
        /// Supplies the entity count for the first progress total and the current block units that
        /// decide whether rescaling is needed; it is also passed to GeometryUtils.CreateBlock when
        /// new blocks are made.
        /// </summary>
        private readonly Eyeshot.Model _viewport;
        private readonly Geometry.linearUnitsType _entitiesUnit;
        /// <summary>
        /// Top-level entities and their block definitions are kept as the references the caller
        /// passed, so the scaling and regrouping done in the background act on the caller's own
        /// objects.
        /// </summary>
        private readonly Entity[] _lEntities;
        private readonly Eyeshot.BlockKeyedCollection _lBlocks;

        #endregion

        #region Eyeshot Variables

        /// <summary>
        /// Starts as an empty collection, so reading NewBlocks before the work has run gives an
        /// empty collection rather than null; getRootBlockHierarchy replaces it with the block
        /// collection it builds.
        /// </summary>
        private Eyeshot.BlockKeyedCollection _lNewBlocks;

        #endregion

        #region Read/Write Eyeshot Variables

        /// <summary>
        /// Read after the work finishes to get the regrouped blocks, whose root is set at the end
        /// of getRootBlockHierarchy; the setter replaces the collection outright.
        /// </summary>
        public Eyeshot.BlockKeyedCollection NewBlocks
        {
            get { return _lNewBlocks; }
            set { _lNewBlocks = value; }
        }

        #endregion

        #region Variables

        /// <summary>
        /// Passed on to CustomProcess.GetData when part data for the AI comparison is gathered.
        /// </summary>
        private readonly bool _bConvertGenericSurfaces;
        /// <summary>
        /// Progress counters for the bar: they are set when Process starts and reset again when the
        /// quantity comparison starts, where the total becomes the number of part statistics.
        /// </summary>
        private int _iComputedEntities;
        private int _iNbEntities;
        private string _sProgressBarMsg;

        /// <summary>
        /// Stored by DoWork so the public UpdateProgress overload, which takes no worker, can
        /// report through it; that overload is only meaningful once DoWork has begun.
        /// </summary>
        private BackgroundWorker _worker;
        private DoWorkEventArgs _doWorkEventArgs;
        /// <summary>
        /// Created in DoWork, so it stays null until the work starts.
        /// </summary>
        private Stopwatch _PartProcessingTime;
        private static readonly ILog log = LogManager.GetLogger(typeof(AIWorkUnit));

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="AIWorkUnit" /> class.
        /// </summary>
        public AIWorkUnit(Eyeshot.Model viewport, Geometry.linearUnitsType entitiesUnit, Entity[] lEntities, Eyeshot.BlockKeyedCollection lBlocks, bool bConvertGenericSurfaces = true)
        {
            _viewport                   = viewport;
            _entitiesUnit               = entitiesUnit;
            _lEntities                  = lEntities;
            _lBlocks                    = lBlocks;
            _lNewBlocks                 = new Eyeshot.BlockKeyedCollection();
            _bConvertGenericSurfaces    = bConvertGenericSurfaces;
            _iComputedEntities          = 0;
            // -1 marks the total as unknown until Process reads the viewport's entity count.
            _iNbEntities                = -1;
            _sProgressBarMsg            = "";
        }

        #region WorkUnit Overrides

        /// <summary>
        /// This method starts in the background thread and
        /// calls other methods that may take a while to compute.
        /// </summary>
        /// <param name="worker">The background thread.</param>
        /// <param name="doWorkEventArgs">The <see cref="System.ComponentModel.DoWorkEventArgs"/> instance containing the event data.</param>
        protected override void DoWork(BackgroundWorker worker, DoWorkEventArgs doWorkEventArgs)
        {
            // The stopwatch starts before the worker fields are set, so the measured time covers
            // the whole Process call, progress reporting included.
            _PartProcessingTime = Stopwatch.StartNew();

            _worker = worker;
            _doWorkEventArgs = doWorkEventArgs;
            Process();

            _PartProcessingTime.Stop();
        }

        /// <summary>
        /// Gets the processing time, in milliseconds.
        /// </summary>
        /// <returns></returns>
        public long GetProcessingTimeInMilliseconds()
        {
            // Returns 0 if DoWork has not run yet; while the work is still running,
            // ElapsedMilliseconds gives the time so far, and after Stop the value stays fixed.
            long nbMilliseconds = 0;
            if (_PartProcessingTime != null)
            {
                nbMilliseconds = _PartProcessingTime.ElapsedMilliseconds;
            }
            return nbMilliseconds;

        }
        #endregion

        #region Private Methods

        /// <summary>
        /// This method is invoked by the <see cref="DoWork"/> method.
        /// This method is processed in the background thread.
        /// </summary>
        private void Process()
        {
            LogCustomManager.WriteLog("AIWorkUnit - Process(): start", true);

            double dTolerance = UserMode._dTolerance;
            _sProgressBarMsg = LocalizationResources.WOptions_ArticialIntelligence;
            _iComputedEntities = 0;
            // The first progress total is the viewport's entity count, not the number of input
            // entities, and only the starting value 0 is reported before AddToScene runs.
            _iNbEntities = _viewport.Entities.Count;
            UpdateProgress(_iComputedEntities, _iNbEntities, _sProgressBarMsg, _worker);
            // AddToScene works on the values captured in the constructor; _worker must already be
            // set by DoWork so progress reported during the AI step reaches the background worker.
            AddToScene(_viewport, _entitiesUnit, _lEntities, _lBlocks);

            LogCustomManager.WriteLog("AIWorkUnit - Process(): end", true);
        }

        /// <summary>
        /// Adds supported Eyeshot entities and blocks to a Viewport after adjusting units.
        /// </summary>
        private void AddToScene(Eyeshot.Model viewport, linearUnitsType entitiesUnit, Entity[] lEntities, Eyeshot.BlockKeyedCollection lBlocks)
        {
            // Adjusts the entities size to the scene units
            Transformation remainingBlocksTransformation;
            // CheckUnits must run first: it scales the input in place and produces the
            // transformation that getRootBlockHierarchy applies to every new block reference it
            // creates.
            CheckUnits(viewport, entitiesUnit, ref lEntities, ref lBlocks, out remainingBlocksTransformation);

            //regrouping top level (isolated) entities and block references in a single block at the current scene scale, which will be set as the root block, and leaving the rest as read
            getRootBlockHierarchy(viewport, lEntities, lBlocks, out _lNewBlocks, remainingBlocksTransformation);           
        }

        private int CheckUnits(Eyeshot.Model viewport, Geometry.linearUnitsType entitiesUnit, ref Entity[] entities, ref Eyeshot.BlockKeyedCollection lBlocks, out Transformation remainingBlocksTransformation)
        {
            double dUnitScaleFactor = 1;
            // Identity is set before the null check so the out value is a usable transformation
            // even on the -1 path.
            remainingBlocksTransformation = new Transformation();
            remainingBlocksTransformation.Identity();
            if (entities == null)
                return -1;

            double dTolerance = UserMode._dTolerance;
            if (!entitiesUnit.Equals(viewport.CurrentBlock.Units))
            {
                dUnitScaleFactor = GetScalefactor(entitiesUnit);

                //we don't want to scale the block (if it exists) that is going to be detected as the root block (the entities contained in it can be scaled up without problem), nor the blocks referenced by it (cause will yield in itself being referenced when added to scene)

                Block rootBlock = DetectRootBlock(entities.ToList(), lBlocks);
                // References held by the root block are resized by their own Scale call; blocks
                // reached another way are resized through the Scaling assigned here, which
                // getRootBlockHierarchy uses for the references it builds.
                if (rootBlock != null)
                {
                    remainingBlocksTransformation = new Scaling(dUnitScaleFactor);
                    foreach (Entity ent in rootBlock.Entities)
                        ent.Scale(dUnitScaleFactor);
                    
                    // Each block in lBlocks, not only those the root refers to, is given the scene
                    // units here.
                    for (int i = 0; i < lBlocks.Count; i++)
                    {
                        //we suppose these are all reference block definitions referenced by the "root block", so we need to set their units to the scene's to ensure they're not scaled in the next for-loop
                        if (lBlocks[i].Units != ViewportManager.Units)  /*Do NOT use the Unstantiable ViewportManager.Viewport object*/
                        {
                            lBlocks[i].Units = ViewportManager.Units; 
                        }
                    }
                }
                else
                {
                    // With no single root block, each top-level entity is scaled in place and the
                    // transformation stays identity, so the later references add no further
                    // scaling.
                    for (int i = 0; i < entities.Count(); i++)
                        entities[i].Scale(dUnitScaleFactor);
                }
            }

            return 0;
        }

        /// <summary>
        /// Gets the scalefactor.
        /// </summary>
        /// <param name="entitiesUnit">Unit of entities.</param>
        /// <returns></returns>
        private double GetScalefactor(linearUnitsType entitiesUnit)
        {
            // Each factor is the number of millimetres in one unit of the given type, such as 25.4
            // for inches or 1000 for meters. Millimeters, Unitless and any type not listed all
            // give 1, which leaves the geometry unscaled.
            double dScalefactor = 1;
            //centimeters
            if (entitiesUnit.Equals(linearUnitsType.Centimeters))
            {
                dScalefactor = 10;
            }
            //feet
            else if (entitiesUnit.Equals(linearUnitsType.Feet))
            {
                dScalefactor = 304.8;
            }
            //inches
            else if (entitiesUnit.Equals(linearUnitsType.Inches))
            {
                dScalefactor = 25.4;
            }
            //mils
            else if (entitiesUnit.Equals(linearUnitsType.Mils))
            {
                dScalefactor = 0.0254;
            }
            //kilometers
            else if (entitiesUnit.Equals(linearUnitsType.Kilometers))
            {
                dScalefactor = 1000000;
            }
            //meters
            else if (entitiesUnit.Equals(linearUnitsType.Meters))
            {
                dScalefactor = 1000;
            }
            //miles
            else if (entitiesUnit.Equals(linearUnitsType.Miles))
            {
                dScalefactor = 1609340;
            }
            //millimeters
            else if (entitiesUnit.Equals(linearUnitsType.Millimeters))
            {
                dScalefactor = 1;
            }
            //US survey feet
            else if (entitiesUnit.Equals(linearUnitsType.USSurveyFeet))
            {
                // A US survey foot is 1200/3937 m, so 1200000/3937 is about 304.8006 mm, slightly
                // more than the 304.8 mm of the international foot used above.
                dScalefactor = 1200000.0 / 3937.0;
            }
            //undefined
            else if (entitiesUnit.Equals(linearUnitsType.Unitless))
            {
                dScalefactor = 1;
            }

            return dScalefactor;
        }

        /// <summary>
        /// Builds the final block collection in lCheckedBlocks. The caller passes the _lNewBlocks
        /// field as this out parameter, so the field is replaced as soon as this method starts. The
        /// steps run in a fixed order: root detection, gathering of top-level references, recursive
        /// descent from the root, references for unreached blocks, wrapping of loose entities,
        /// renaming, the optional AI grouping, the curve marking block, and finally SetRootBlock.
        /// Renaming comes before the AI step because statistics and later merges are keyed by block
        /// name.
        /// </summary>
        private void getRootBlockHierarchy(Eyeshot.Model viewport, Entity[] lInputEntities, Eyeshot.BlockKeyedCollection lInputBlocks, out Eyeshot.BlockKeyedCollection lCheckedBlocks, Transformation remainingBlocksTransformation)
        {

            lCheckedBlocks = new Eyeshot.BlockKeyedCollection();
            // AIManager's shared state is cleared here, before the Add, AddTapping and AddMarking
            // calls below fill it for this run.
            AIManager.Reset();
            List<Entity> lRemainingEntities;
            // Null input is treated as empty so the loops below need no further null checks.
            if (lInputEntities == null)
                lRemainingEntities = new List<Entity>();
            else
                lRemainingEntities = lInputEntities.ToList();

            Eyeshot.BlockKeyedCollection lToDeleteBlocks;
            // When blocks are given, lToDeleteBlocks is the caller's own collection, not a copy,
            // so what is done to it below also affects lBlocks.
            if (lInputBlocks == null)
                lToDeleteBlocks = new Eyeshot.BlockKeyedCollection();
            else
                lToDeleteBlocks = lInputBlocks;
            
            int iNbBrep = 0, iNbBlockRef = 0;
            // GetInfos counts references and Breps over the top-level entities and inside every
            // input block.
            GetInfos(lRemainingEntities.ToList(), lToDeleteBlocks, out iNbBlockRef, out iNbBrep);            

            //lets detect the likely root of the read file hierarchy     
            Block rootBlock = DetectRootBlock(lRemainingEntities.ToList(), lToDeleteBlocks);
            // DetectRootBlock yields a block only when exactly one input block has no reference
            // found for it; otherwise a new block named RootBlock is created to hold the
            // hierarchy.
            List<Entity> lFinalEntities = new List<Entity>();
            //if not already detected, we create an empty root block
            if (rootBlock == null)
            {
                rootBlock = GeometryUtils.CreateBlock(viewport, lToDeleteBlocks, "RootBlock");
            }
                
            //we insert block references in top level, leave the rest
            if (lRemainingEntities.Count > 0)
            {              
                // Top-level references move into the root block. The type test compares exact
                // class names, so only BlockReference and BlockReferenceEx count; everything else
                // waits in lFinalEntities for the second step.
                foreach (Entity ent in lRemainingEntities)
                {
                    if (ent.GetType().Name == "BlockReference" || ent.GetType().Name == "BlockReferenceEx")
                    {                        
                        rootBlock.Entities.Add(ent as BlockReference);
                    }
                    else
                    {
                        lFinalEntities.Add(ent);
                    }
                }
            }

            //and we add it to the scene
            lCheckedBlocks.Add(rootBlock);

            //and (recursive call) we descend the hierarchy until latest not-yet-handled-type entities and block-type entities are regrouped each one in a unique block per entity
            List<string> lRemainingBlocks = new List<String>();
            // Every input block name starts out as unreached; CheckBlockHierarchy removes each
            // name it visits, so the names left belong to blocks that no path from the root
            // reaches.
            foreach (Block blk in lToDeleteBlocks)
            {
                lRemainingBlocks.Add(blk.Name);
            }
            Eyeshot.BlockKeyedCollection lToDeleteBlocks2 = new Eyeshot.BlockKeyedCollection();
            // The descent also normalises the root's content: BlockReferenceEx entries become
            // plain references, Breps get their own blocks, and meshes and solids become planar
            // surfaces.
            CheckBlockHierarchy(rootBlock, lToDeleteBlocks, ref lFinalEntities, ref lCheckedBlocks, ref lRemainingBlocks, ref lToDeleteBlocks2);
            foreach (Block blk in lToDeleteBlocks2)
            {
                if (lRemainingBlocks.Contains(blk.Name))
                    lRemainingBlocks.Remove(blk.Name);
            }

            //the blocks not reached from the root block are referenced at top level
            if (lRemainingBlocks.Count > 0)
            {
                foreach (string sBlockName in lRemainingBlocks)
                {
                    // Each unreached block gets a new top-level reference using the transformation
                    // from CheckUnits, coloured by layer on main_layer; it is queued in
                    // lFinalEntities so the second step adds it to the root. For example, with
                    // input blocks Root, A and B where Root references only A, only B gets such a
                    // reference.
                    Block blkRemaining = lToDeleteBlocks[sBlockName];
                    BlockReference brRemaining = new BlockReference(remainingBlocksTransformation, blkRemaining.Name);
                    brRemaining.ColorMethod = colorMethodType.byLayer;
                    brRemaining.Color = Color.LightCyan;
                    brRemaining.LayerName = "main_layer";
                    lFinalEntities.Add(brRemaining);
                }
            }

            List<ICurve> lCurves = new List<ICurve>();
            //second step, we explore the remaining entities and regroup them in blocks
            if (lFinalEntities.Count > 0)
            {
                // The loop runs over the copy lEnts, whose count is fixed here and compared with
                // the curve count afterwards.
                List<Entity> lEnts = new List<Entity>();
                lEnts.AddRange(lFinalEntities);
                List<Entity> lSurfaceEntities = new List<Entity>();

                foreach (Entity ent in lEnts)
                {
                    // Every remaining entity is moved to main_layer before it is sorted by type.
                    ent.LayerName = "main_layer";                

                    // Each loose Brep gets its own block, named from its EntityData when that
                    // holds a string, and is referenced from the root with the transformation from
                    // CheckUnits.
                    if (ent.GetType().Name == "Brep")
                    {
                        //all remaining reference entities, the ones unknown from lToDeleteBlocks 
                        Block blk = GeometryUtils.CreateBlock(viewport, lCheckedBlocks, ent.EntityData != null ? ent.EntityData as string : null);
                        blk.Entities.Add(ent);
                        lCheckedBlocks.Add(blk);

                        BlockReference br = new BlockReference(remainingBlocksTransformation, blk.Name);
                        br.ColorMethod = colorMethodType.byLayer;
                        br.Color = Color.LightCyan;
                        br.LayerName = "main_layer";
                        rootBlock.Entities.Add(br);
                    }
                    else if (ent.GetType().Name == "BlockReference" || ent.GetType().Name == "BlockReferenceEx")
                    {
                        BlockReference br = ent as BlockReference;
                        // A reference is followed only the first time its block is seen; that adds
                        // the block and descends through it. A reference to a block found in
                        // neither collection fails both tests and is dropped.
                        if (!lCheckedBlocks.Contains(br.BlockName) && lToDeleteBlocks.Contains(br.BlockName))
                        {
                            lCheckedBlocks.Add(lToDeleteBlocks[br.BlockName]);
                            CheckBlockHierarchy(lToDeleteBlocks[br.BlockName], lToDeleteBlocks, ref lFinalEntities, ref lCheckedBlocks, ref lRemainingBlocks, ref lToDeleteBlocks2);
                        }
                        if (lCheckedBlocks.Contains(br.BlockName))
                            rootBlock.Entities.Add(br);
                    }
                    else if (ent.GetType().Name == "Mesh")
                    {
                        // Meshes and solids are replaced by one planar surface per triangle; the
                        // original entity itself is not kept.
                        List<PlanarSurface> lPlanarSurfaces = ConvertMeshToSurfaces(ent as Mesh);
                        if (lPlanarSurfaces != null)
                            lSurfaceEntities.AddRange(lPlanarSurfaces);
                    }
                    else if (ent.GetType().Name == "Solid")
                    {
                        List<PlanarSurface> lPlanarSurfaces = ConvertSolidToSurfaces(ent as Solid);
                        if (lPlanarSurfaces != null)
                            lSurfaceEntities.AddRange(lPlanarSurfaces);
                    }
                    else if (ent.GetType().Name == "Line" || ent.GetType().Name == "Arc" || ent.GetType().Name == "Circle" || ent.GetType().Name == "Curve")
                    {
                        // Curves are collected separately: they either become surfaces below or
                        // end up in the MarkingEntities block at the end.
                        lCurves.Add(ent as ICurve);
                    }
                    else
                    {
                        // Other surfaces are kept as they are; entities matching none of these
                        // types are left out of the result.
                        Surface sur = ent as Surface;
                        if (sur != null)
                        {
                            lSurfaceEntities.Add(ent);
                        }
                    }
                }

                //all the entities are curves: they might form surfaces
                if (lCurves.Count == lEnts.Count)
                {
                    // Contours are built only when every remaining entity is a curve. For example,
                    // four lines forming a rectangle become one planar surface, while the same
                    // four lines plus a Brep stay as markings. Clearing lCurves stops the final
                    // step from also storing them as markings.
                    List<Surface> lSurfaces = CreateSurfacesFromContours(lCurves);
                    foreach (Surface sur in lSurfaces)
                        lSurfaceEntities.Add(sur);
                    lCurves.Clear();
                }
                if (lSurfaceEntities.Count > 0)
                {
                    //we handle the not reference-type entities remaining after this for-loop
                    Block blkMarkingsEnts;
                    // All collected surfaces go into one new block created with no name given,
                    // referenced from the root.
                    blkMarkingsEnts = GeometryUtils.CreateBlock(viewport, lCheckedBlocks, null);
                    blkMarkingsEnts.Entities.AddRange(lSurfaceEntities);
                    lCheckedBlocks.Add(blkMarkingsEnts);

                    BlockReference brMarkings = new BlockReference(remainingBlocksTransformation, blkMarkingsEnts.Name);
                    brMarkings.ColorMethod = colorMethodType.byLayer;
                    brMarkings.Color = Color.LightCyan;
                    brMarkings.LayerName = "main_layer";
                    rootBlock.Entities.Add(brMarkings);
                }
            }

            //we must remove Children blocks with random generated names (Actually "_" + Guid) cause can't rename them
            string sSillyName = null;
            // Each rename changes lCheckedBlocks, so the foreach is left at once and the scan
            // restarts. It ends when no block other than the root has a name flagged by
            // StringProcess.IsSillyEyeshotName, or when ChangeBlockName returns a negative result.
            bool bContinue = true;
            while(bContinue)
            {
                bContinue = false;
                foreach(Block block in lCheckedBlocks)
                {
                    if (block != rootBlock && StringProcess.IsSillyEyeshotName(block.Name, out sSillyName))
                    {
                        bContinue = GeometryUtils.ChangeBlockName(block.Name, sSillyName, ref lCheckedBlocks) > -1;
                        break;
                    }
                }
            }

            if (SettingsManager.AskForArtificialIntelligenceQuantity ||
            SettingsManager.AskForArtificialIntelligenceDetection)
            {
                List<IAData> lRefDataList = new List<IAData>();
                // Part data is taken from the root block's entities and the checked blocks in the
                // scene units, and ThreadManager.ComputeStatistics receives this work unit along
                // with it.
                lRefDataList = CustomProcess.GetData(rootBlock.Entities.ToArray(), lCheckedBlocks, ViewportManager.Units, rootBlock.Name, _bConvertGenericSurfaces);
                List<PartStatistics> lRefStat = ThreadManager.ComputeStatistics(lRefDataList, this);

                int iMissing = 0;
                if (SettingsManager.AskForArtificialIntelligenceQuantity && lCheckedBlocks.Count > 2) //there are at least a root and two references blocks in the collection
                {
                    List<int> lComputed = new List<int>();
                    // The progress total becomes the number of statistics. An index advances the
                    // bar when it is skipped as already handled or after it is processed, but not
                    // when it is a tapping part.
                    _sProgressBarMsg = LocalizationResources.WOptions_UseArtificialIntelligenceQuantity;
                    _iComputedEntities = 0;
                    _iNbEntities = lRefStat.Count;
                    UpdateProgress(_iComputedEntities, _iNbEntities, _sProgressBarMsg, _worker);

                    // Sorting by name makes the first part of each group, the one later matches
                    // are compared against and renamed to, the alphabetically smallest.
                    lRefStat = lRefStat.OrderBy(x => x._sName).ToList();
                    List<PartStatistics> lFoundSymetric = new List<PartStatistics>();

                    for (int i = 0; i < lRefStat.Count; i++)
                    {
                        // lComputed holds indices already grouped with an earlier part, so each
                        // statistic is used at most once as a reference part.
                        if (lComputed.Contains(i)) 
                        {
                            UpdateProgress(++_iComputedEntities, _iNbEntities, _sProgressBarMsg, _worker);
                            continue;
                        }
                        lComputed.Add(i);

                        PartStatistics psStat1 = lRefStat[i];
                        // Tapping parts are registered through AddTapping and counted in iMissing,
                        // and are not used as a reference part for comparison.
                        if (psStat1._bTappingSurface)
                        {
                            ++iMissing;
                            AIManager.AddTapping(psStat1);
                            
                            continue;
                        }                        

                        Transformation psTransfo1 = psStat1._transformation;
                        // The main bounding box is moved by the part's transformation, when there
                        // is one and it is not identity, so boxes are compared where the parts
                        // actually sit.
                        CustomBoundingBox cBB1 = new CustomBoundingBox(psStat1.MainBB);                        
                        if (psTransfo1 != null && !psTransfo1.IsIdentity() && cBB1 != null)
                        {
                            cBB1.TransformBy(psTransfo1);
                        }

                        List<PartStatistics> lSimilar2Sticks = new List<PartStatistics>();
                        for (int j = i + 1; j < lRefStat.Count; j++)
                        {
                            if (lComputed.Contains(j))
                            {
                                continue;
                            }
                            PartStatistics psStat2 = lRefStat[j];

                            // A later entry with the same name stands for the same block, so it is
                            // marked handled without being compared.
                            if (psStat2._sName == psStat1._sName)
                            {
                                lComputed.Add(j);
                                continue;
                            }                            

                            // Among parts similar to psStat1, one whose placed bounding box
                            // matches psStat1's is treated as a symmetric copy and deleted later;
                            // the others are kept to take psStat1's block name.
                            if (psStat1.AreSimilar(psStat2))
                            {
                                Transformation psTransfo2 = psStat2._transformation;
                                CustomBoundingBox cBB2 = new CustomBoundingBox(psStat2.MainBB);
                                if (psTransfo2 != null && !psTransfo2.IsIdentity() && cBB2 != null)
                                {
                                    cBB2.TransformBy(psTransfo2);
                                }

                                if (cBB1.AreSame(cBB2))
                                {
                                    lFoundSymetric.Add(psStat2);
                                }                             
                                else
                                {
                                    lSimilar2Sticks.Add(psStat2);
                                }

                                lComputed.Add(j);
                            }
                        }

                        //for each set of symetric, similar, we use only one to rule the same
                        List<PartStatistics> lTemp = new List<PartStatistics>();
                        // Within the similar parts, each later part whose placed box matches an
                        // earlier one's is moved to the symmetric list. For example, with similar
                        // parts B, C and D where only C's box matches B's, C is deleted while B
                        // and D are renamed to psStat1's name.
                        for (int j = 0; j < lSimilar2Sticks.Count; j++)
                        {
                            PartStatistics psStat3 = lSimilar2Sticks[j];
                            Transformation psTransfo3 = psStat3._transformation;
                            CustomBoundingBox cBB3 = new CustomBoundingBox(psStat3.MainBB);
                            if (psTransfo3 != null && !psTransfo3.IsIdentity() && cBB3 != null)
                            {
                                cBB3.TransformBy(psTransfo3);
                            }

                            for (int k = j + 1; k < lSimilar2Sticks.Count; k++)
                            {
                                PartStatistics psStat4 = lSimilar2Sticks[k];
                                Transformation psTransfo4 = psStat4._transformation;
                                CustomBoundingBox cBB4 = new CustomBoundingBox(psStat4.MainBB);
                                if (psTransfo4 != null && !psTransfo4.IsIdentity() && cBB4 != null)
                                {
                                    cBB4.TransformBy(psTransfo4);
                                }

                                if (cBB3.AreSame(cBB4))
                                {
                                    lTemp.Add(psStat4);
                                }
                            }
                        }

                        lFoundSymetric.AddRange(lTemp);
                        foreach (PartStatistics psStat in lTemp)
                        {
                            lSimilar2Sticks.Remove(psStat);
                        }
                        foreach (PartStatistics psStat in lSimilar2Sticks)
                        {
                            // Each remaining similar part's name is passed to
                            // GeometryUtils.ChangeBlockName together with psStat1's name, so those
                            // parts come under the first part's block name.
                            GeometryUtils.ChangeBlockName(psStat._sName, psStat1._sName, ref lCheckedBlocks);
                        }

                        // Only psStat1 is registered with AIManager; the parts grouped with it are
                        // not added separately.
                        AIManager.Add(psStat1);
                        UpdateProgress(++_iComputedEntities, _iNbEntities, _sProgressBarMsg, _worker);
                    }

                    // Symmetric copies are removed from the statistics and their blocks deleted
                    // through ObjectSelection.DeleteBlock, with the root block's entities passed
                    // along.
                    if (lFoundSymetric.Count > 0)
                    {
                        foreach (PartStatistics psSym in lFoundSymetric)
                        {
                            lRefStat.Remove(psSym);
                            ObjectSelection.DeleteBlock(psSym._sName, lCheckedBlocks, rootBlock.Entities);
                        }
                    }
                }
                else
                {
                    //we add all blocks located in Blocs, not parent anymore.
                    for (int i = 0; i < lRefStat.Count; i++)
                    {
                        // Without the quantity step, or with at most two checked blocks, every
                        // statistic is registered as it is.
                        AIManager.Add(lRefStat[i]);
                    }
                }
            }

            //regroup all unknown curves in one block 
            if(lCurves.Count>0)
            {
                Block blkMarking;
                // Curves that were not turned into surfaces are kept in one MarkingEntities block
                // referenced from the root; it is registered through AddMarking whether or not the
                // AI settings are on.
                blkMarking = GeometryUtils.CreateBlock(viewport, lCheckedBlocks, "MarkingEntities");
                
                foreach (ICurve curve in lCurves)
                {
                    blkMarking.Entities.Add(curve as Entity);
                }

                lCheckedBlocks.Add(blkMarking);

                BlockReference br = new BlockReference(remainingBlocksTransformation, blkMarking.Name);
                br.ColorMethod = colorMethodType.byLayer;
                br.Color = Color.LightCyan;
                br.LayerName = "main_layer";
                rootBlock.Entities.Add(br);

                PartStatistics ia = new PartStatistics(blkMarking);
                AIManager.AddMarking(ia);
            }
            
            // Setting the root last leaves lCheckedBlocks complete, with its root set, when the
            // method returns.
            lCheckedBlocks.SetRootBlock(rootBlock.Name);
        }

        //increment progress bar's number of bars and message, for a certain msg
        public void UpdateProgress(int iComputedEntities, int iNbEntities, string sProgressBarMsg)
        {
            // Forwards to the base class's UpdateProgress with the worker stored by DoWork, for
            // callers that hold no worker of their own.
            UpdateProgress(iComputedEntities, iNbEntities, sProgressBarMsg, _worker);
        }

        /// <summary>
        /// Case-insensitive substring search. Blocks whose name contains the lowercased word go to
        /// lFoundBlock, and blocks holding a reference whose block name contains it go to
        /// lFoundParentBlock. A reference to any other block found in lInputBlocks starts a
        /// recursive search over a one-block collection holding just that block. Both lists are
        /// only added to, never cleared.
        /// </summary>
        private void SearchRefBlock(string sSearchedBlockName, Eyeshot.BlockKeyedCollection lInputBlocks, ref List<Block> lFoundParentBlock, ref List<Block> lFoundBlock)
        {
            sSearchedBlockName = sSearchedBlockName.ToLower();

            if (sSearchedBlockName != null && lInputBlocks != null)
            {
                foreach (Block block in lInputBlocks)
                {
                    //is the block itself containing the "sSearchedBlockName" word?
                    if (block.Name.ToLower().Contains(sSearchedBlockName))
                    {
                        lFoundBlock.Add(block);
                    }

                    if (block.Entities != null)
                    {
                        foreach (Entity ent in block.Entities)
                        {
                            if (ent.GetType().Name == "BlockReference" || ent.GetType().Name == "BlockReferenceEx")
                            {
                                BlockReference br = ent as BlockReference;
                                //are its referenced block containing the "sSearchedBlockName" word?
                                if (br.BlockName.ToLower().Contains(sSearchedBlockName))
                                {
                                    lFoundParentBlock.Add(block);
                                }
                                //do we need to go deeper in the hierarchy
                                else if (lInputBlocks.Contains(br.BlockName))
                                {
                                    Eyeshot.BlockKeyedCollection blcs = new Eyeshot.BlockKeyedCollection(new List<Block>() { lInputBlocks[br.BlockName] });
                                    SearchRefBlock(sSearchedBlockName, blcs, ref lFoundParentBlock, ref lFoundBlock);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Extracts one outer contour and any inner contours from the curves through
        /// CustomLib2D.ExtractLoops3D, then makes a planar surface from each contour on its own,
        /// skipping those for which CustomLib3D.CreatePlanarSurface returns null. A plate outline
        /// with two holes therefore yields three surfaces, with the holes as separate surfaces
        /// rather than cut out of the outer one.
        /// </summary>
        private List<Surface> CreateSurfacesFromContours(List<ICurve> lCurves)
        {
            List<Surface> lSurfaces = new List<Surface>();

            CompositeCurve outterContour;
            List<CompositeCurve> lInnerContours = new List<CompositeCurve>();
            CustomLib2D.ExtractLoops3D(lCurves, out outterContour, out lInnerContours, false, false, true, true, false, true);

            List<CompositeCurve> lCompCurves = new List<CompositeCurve>();
            lCompCurves.Add(outterContour);
            lCompCurves.AddRange(lInnerContours);

            foreach (CompositeCurve cc in lCompCurves)
            {
                PlanarSurface ps = CustomLib3D.CreatePlanarSurface(cc);
                if (ps != null)
                    lSurfaces.Add(ps);
            }

            return lSurfaces;
        }

        /// <summary>
        /// Builds a closed loop of three lines from each triangle's vertex indices and turns it
        /// into a planar surface, skipping triangles for which none is created. A mesh with 12
        /// triangles yields up to 12 surfaces. A null mesh, or one with no vertices or triangles,
        /// gives an empty list rather than null.
        /// </summary>
        private List<PlanarSurface> ConvertMeshToSurfaces(Mesh mesh)
        {
            List<PlanarSurface> lSurfaces = new List<PlanarSurface>();
            if (mesh != null && mesh.Vertices != null && mesh.Triangles != null)
            {
                double dTolerance = CustomLib3D._dTolerance;
                foreach (IndexTriangle tri in mesh.Triangles)
                {
                    Line line1 = new Line(mesh.Vertices[tri.V1], mesh.Vertices[tri.V2]);
                    Line line2 = new Line(mesh.Vertices[tri.V2], mesh.Vertices[tri.V3]);
                    Line line3 = new Line(mesh.Vertices[tri.V3], mesh.Vertices[tri.V1]);

                    PlanarSurface ps = CustomLib3D.CreatePlanarSurface(new CompositeCurve(new List<ICurve>() { line1, line2, line3 }));
                    if (ps != null)
                        lSurfaces.Add(ps);
                }
            }
            return lSurfaces;
        }

        /// <summary>
        /// Converts the solid to a mesh and reuses ConvertMeshToSurfaces; only a null solid returns
        /// null, and both callers check for it.
        /// </summary>
        private List<PlanarSurface> ConvertSolidToSurfaces(Solid solid)
        {
            if (solid != null)
                return ConvertMeshToSurfaces(solid.ConvertToMesh(true));

            return null;
        }

        /// <summary>
        /// Counts input blocks for which MathUtils.GetBlockReference returns null among the given
        /// entities and blocks. Exactly one such block is returned as the root; none, or two or
        /// more, gives null, and the loop stops at the second. Null lBlocks also gives null.
        /// </summary>
        private Block DetectRootBlock(List<Entity> lEntities, Eyeshot.BlockKeyedCollection lBlocks)
        {
            if (lBlocks == null)
                return null;

            Block rootBlock = null;
            int iCount = 0;
            bool bContinue = true;
            foreach (Block block in lBlocks)
            {
                BlockReference br = MathUtils.GetBlockReference(block.Name, lEntities, lBlocks);
                if (br == null)
                {
                    ++iCount;
                    rootBlock = block;
                    if (iCount > 1)
                    {
                        bContinue = false;
                        break;
                    }
                }
            }
            return bContinue ? rootBlock : null;
        }

        /// <summary>
        /// Recursively normalises a block and the blocks it references, returning false only for a
        /// null block. Each referenced block is added to lCheckedBlocks before its contents are
        /// walked, so no block is descended twice and reference cycles end. A referenced block
        /// holding exactly one Brep is treated as a leaf part and not walked.
        /// </summary>
        private bool CheckBlockHierarchy(Block rootBlock, Eyeshot.BlockKeyedCollection lBlocks, ref List<Entity> lRemainingEntities, ref Eyeshot.BlockKeyedCollection lCheckedBlocks, ref List<string> lRemainingBlocks, ref Eyeshot.BlockKeyedCollection lToDeleteBlocks)
        {
            if (rootBlock == null)
                return false;

            // Removing the name marks this block as reached from the root, so the caller will not
            // add a top-level reference to it.
            if (lRemainingBlocks.Contains(rootBlock.Name))
                lRemainingBlocks.Remove(rootBlock.Name);
            
            if (rootBlock.Entities != null)
            {
                List<Entity> lInnerEntities = new List<Entity>();
                List<Entity> lInnerSurfaces = new List<Entity>();
                //we remove unshareable blockReferenceEx added from the FR dwg reader
                for (int i = 0; i < rootBlock.Entities.Count; i++)
                {
                    Entity ent = rootBlock.Entities[i];
                    // Every entity in the block is set to by-layer colour on main_layer, including
                    // those removed below.
                    ent.ColorMethod = colorMethodType.byLayer;
                    ent.LayerName = "main_layer";

                    if (ent.GetType().Name == "BlockReference" || ent.GetType().Name == "BlockReferenceEx")
                    {
                        BlockReference br = ent as BlockReference;
                        if (lBlocks.Contains(br.BlockName))
                        {

                            if (ent.GetType().Name == "BlockReferenceEx")
                            {
                                // A BlockReferenceEx is replaced at the same index by a plain
                                // BlockReference with the same transformation and block name; br
                                // still points at the old entity, but only its block name is used
                                // afterwards.
                                rootBlock.Entities[i]= new BlockReference(br.Transformation, br.BlockName);
                            }
                            Block blk = lBlocks[br.BlockName];
                            if (!lCheckedBlocks.Contains(blk.Name))
                            {
                                lCheckedBlocks.Add(blk);
                                // A block whose single entity is a Brep is a leaf part: it is only
                                // taken off the remaining list and its Brep put on main_layer,
                                // without recursion.
                                if (blk.Entities != null && blk.Entities.Count == 1 && blk.Entities[0].GetType().Name == "Brep")
                                {
                                    if (lRemainingBlocks.Contains(blk.Name))
                                        lRemainingBlocks.Remove(blk.Name);
                                    blk.Entities[0].LayerName = "main_layer";
                                }
                                else
                                    CheckBlockHierarchy(blk, lBlocks, ref lRemainingEntities, ref lCheckedBlocks, ref lRemainingBlocks, ref lToDeleteBlocks);
                            }
                        }
                        else
                        {
                            // References to blocks not in lBlocks are collected and removed from
                            // this block after the loop.
                            lInnerEntities.Add(ent);
                        }
                    }
                    else if (ent.GetType().Name == "Brep")
                    {
                        ent.LayerName = "main_layer";

                        // A loose Brep is moved into its own new block and replaced at the same
                        // index by an identity reference to it, so the part keeps its position
                        // inside this block; CreateBlock is given no viewport here.
                        Transformation trlocal = new Transformation();
                        trlocal.Identity();
                        Block blk = GeometryUtils.CreateBlock(null, lCheckedBlocks, ent.EntityData != null ? ent.EntityData as string : null);
                        blk.Entities.Add(ent);
                        lCheckedBlocks.Add(blk);

                        BlockReference br = new BlockReference(trlocal, blk.Name);
                        br.ColorMethod = colorMethodType.byLayer;
                        br.Color = Color.LightCyan;
                        br.LayerName = "main_layer";
                        rootBlock.Entities[i] = br;
                        
                    }
                    else if (ent.GetType().Name == "Mesh")
                    {
                        // The mesh is removed after the loop and its per-triangle surfaces are
                        // appended to the same block; solids are handled the same way.
                        List<PlanarSurface> lPlanarSurfaces = ConvertMeshToSurfaces(ent as Mesh);
                        if (lPlanarSurfaces != null)
                            lInnerSurfaces.AddRange(lPlanarSurfaces);
                        lInnerEntities.Add(ent);
                    }
                    else if (ent.GetType().Name == "Solid")
                    {
                        List<PlanarSurface> lPlanarSurfaces = ConvertSolidToSurfaces(ent as Solid);
                        if (lPlanarSurfaces != null)
                            lInnerSurfaces.AddRange(lPlanarSurfaces);
                        lInnerEntities.Add(ent);
                    }
                    else
                    {
                        Surface sur = ent as Surface;
                        if (sur != null)
                        {
                            // A surface stays in its block, placed by the block's references.
                        }
                        else
                        {
                            // Any other entity that is not a surface, such as a curve, is removed
                            // from the block.
                            lInnerEntities.Add(ent);
                        }
                    }
                }

                // Removal and addition happen after the index loop so that it neither skips nor
                // revisits entities while it runs.
                foreach (Entity ent in lInnerEntities)
                    rootBlock.Entities.Remove(ent);
                // Surfaces converted from a mesh or solid take its place in the same block.
                foreach (Entity ent in lInnerSurfaces)
                {
                    ent.LayerName = "main_layer";
                    rootBlock.Entities.Add(ent);
                }
            }
            return true;
        }

        /// <summary>
        /// Counts block references, BlockReferenceEx included, and Breps among the top-level
        /// entities and inside every block definition, matching exact class names. A nested
        /// reference is counted once for each block that holds it, not once for each placement in
        /// the scene.
        /// </summary>
        private void GetInfos(List<Entity> lEntities, Eyeshot.BlockKeyedCollection lBlocks, out int iNbBlockRef, out int iNbBrep)
        {
            iNbBrep = 0;
            iNbBlockRef = 0;

            if (lEntities != null)
            {
                foreach (Entity ent in lEntities)
                {
                    if (ent.GetType().Name == "BlockReference" || ent.GetType().Name == "BlockReferenceEx")
                    {
                        ++iNbBlockRef;
                    }
                    else if (ent.GetType().Name == "Brep")
                    {
                        ++iNbBrep;
                    }
                }
            }
            
            if (lBlocks != null)
            {
                foreach (Block block in lBlocks)
                {
                    if (block.Entities != null)
                    {
                        foreach (Entity ent in block.Entities)
                        {
                            if (ent.GetType().Name == "BlockReference" || ent.GetType().Name == "BlockReferenceEx")
                            {
                                ++iNbBlockRef;
                            }
                            else if (ent.GetType().Name == "Brep")
                            {
                                ++iNbBrep;
                            }
                        }
                    }
                }
            }
        }

        #endregion

    }
}
