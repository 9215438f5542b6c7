/*
 * Reads an IGES or STEP file and groups its geometry into IAData parts, one per qualifying block
 * or solid, with optional PartExpStatistics for each part. Process dispatches on the ProcessType
 * fixed by the constructor: extraction fills only Data, while analysis and identification
 * preparation also rebuild Stats. The format is picked from the file name text. GetData walks the
 * blocks, resolves each one's full transformation from the entities and hands both to the
 * block-level ExtractData. The overload that takes already loaded entities appends to Stats, which
 * must be assigned first.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using System.Collections.Generic;
using System.Linq;
using UnfoldSettings;

namespace UnfoldFileFormat
{
    public class CustomProcess
    {
        #region Private Members

        /// <summary>
        /// Passed only to each PartExpStatistics; reading and extraction do not use it.
        /// </summary>
        private double _dTolerance;
        private string _sFileName;
        private List<IAData> _data;
        private ProcessType _processType;
        private List<PartExpStatistics> _lStats;

        #endregion Private Members

        #region Public Properties

        /// <summary>
        /// Null until an analysis or identification run or an assignment here; the entity-array
        /// Process overload appends to it without creating it.
        /// </summary>
        internal List<PartExpStatistics> Stats
        {
            get { return _lStats; }
            set { _lStats = value; }
        }

        public List<IAData> Data
        {
            get { return _data; }
            set { _data = value; }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Stores settings only; no file is touched until Process is called.
        /// </summary>
        public CustomProcess(string sFileName, ProcessType processType, double dTolerance)
        {
            _dTolerance = dTolerance;
            _sFileName = sFileName;
            _processType = processType;
        }

        /// <summary>
        /// A ProcessType matching none of the three leaves Data and Stats unchanged. ANALYSE_DATA
        /// and PREPARE_IDENTIFICATION run identical steps.
        /// </summary>
        public void Process()
        {
            if (_processType == ProcessType.EXTRACT_DATA)
            {
                Process0();
            }
            else if (_processType == ProcessType.ANALYSE_DATA)
            {
                Process1();
            }
            else if (_processType == ProcessType.PREPARE_IDENTIFICATION)
            {
                PrepareIdentification();
            }
        }

        public void Process(Entity[] lEntities, BlockKeyedCollection blocks)
        {
            // Passing the viewport units makes GetData's unit check pass. Stats is appended to,
            // not reset, so repeated calls accumulate entries, and a null Stats throws as soon as
            // one part is found.
            _data = GetData(lEntities, blocks, ViewportManager.Units, StringProcess.GetShortFileName(_sFileName));
            if (_data != null)
            {
                foreach (IAData item in _data)
                {
                    _lStats.Add(new PartExpStatistics(item._lEntities, _dTolerance, false));
                }
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Data is cleared first, so a file name with neither extension leaves it null. Matching is
        /// a lowercase substring test, so '.igs' anywhere in the path selects IGES, which is
        /// checked before STEP. Stats is left as it was.
        /// </summary>
        private void Process0()
        {
            _data = null;
            if (_sFileName != null)
            {                
                ReadFileAsyncWithBlocksAndLayers reader = null;
                if (_sFileName.ToLower().Contains(".igs") || _sFileName.ToLower().Contains(".iges"))
                {
                    reader = new ReadIGES(_sFileName,false);
                    reader.DoWork();
                    _data = GetData(reader.Entities, reader.Blocks, reader.Units, StringProcess.GetShortFileName(_sFileName));
                }
                else if (_sFileName.ToLower().Contains(".stp") || _sFileName.ToLower().Contains(".step"))
                {
                    reader = new ReadSTEP(_sFileName);
                    reader.DoWork();
                    _data = GetData(reader.Entities, reader.Blocks, reader.Units, StringProcess.GetShortFileName(_sFileName));
                }
            }
        }

        /// <summary>
        /// Returns an empty list, with no unit conversion attempted, when the file units differ
        /// from the viewport units or when entities is null. Only blocks become parts; entities
        /// serve to resolve where each block is placed. For example, a file in inches loaded while
        /// the viewport uses another unit yields no parts.
        /// </summary>
        public static List<IAData> GetData(Entity[] entities, BlockKeyedCollection blocks, linearUnitsType unit, string sName, bool bUseGenericSurfaces = true)
        {
            List<IAData> lResult = new List<IAData>();
            if (unit == ViewportManager.Units)
            {
                if (entities != null)
                {
                    foreach (Block currentBlock in blocks)
                    {
                        Transformation transformation = MathUtils.GetFullTransformation(currentBlock.Name, entities, blocks);
                        List<IAData> lPartial = ExtractData(currentBlock, bUseGenericSurfaces, transformation);
                        if (lPartial.Count > 0)
                            lResult.AddRange(lPartial);
                    }
                }
            }
            return lResult;
        }

        /// <summary>
        /// Recursive form for a loose entity. A reference to a block holding only surfaces becomes
        /// one untransformed part named after that block. Other referenced blocks are searched
        /// entity by entity, and each Brep found becomes its own part under the nearest enclosing
        /// block name. References to unknown blocks and other entity types give nothing. A
        /// referenced block with no entities counts as all-surface and gives an empty part.
        /// </summary>
        public static List<IAData> ExtractData(Entity entity, BlockKeyedCollection lBlocks, string sParentName)
        {
            List<IAData> lResult = new List<IAData>();
            if (entity.GetType().Name == "BlockReference")
            {
                BlockReference blockRef = entity as BlockReference;
                sParentName = blockRef.BlockName;
                if (lBlocks != null && lBlocks.Contains(sParentName))
                {
                    Block refBlock = lBlocks[blockRef.BlockName];
                    bool bIsOnlySurface = true;
                    // Stops at the first non-Surface entity; one such entity sends the whole block
                    // to per-entity recursion.
                    foreach (Entity item in refBlock.Entities)
                    {
                        Surface surfItem = item as Surface;
                        if (surfItem == null)
                        {
                            bIsOnlySurface = false;
                            break;
                        }
                    }
                    if (bIsOnlySurface)
                    {
                        IAData result = new IAData(refBlock.Entities.ToList<Entity>(), sParentName, true, null);
                        if (result != null)
                        {
                            lResult.Add(result);
                        }
                    }
                    else
                    {
                        foreach (Entity item in refBlock.Entities)
                        {
                            List<IAData> lPartialResult = ExtractData(item, lBlocks, sParentName);
                            if (lPartialResult.Count > 0)
                            {
                                lResult.AddRange(lPartialResult);
                            }
                        }
                    }
                }
            }
            else if(entity.GetType().Name == "Brep")
            {
                IAData result = new IAData(new List<Entity>() { entity }, sParentName, true, null);
                if (result != null)
                {
                    lResult.Add(result);
                }
            }
            return lResult;
        }

        /// <summary>
        /// A block qualifies when it holds exactly one Brep or only Surface entities. Anything
        /// else, such as surfaces mixed with other entities, gives an empty list, as does a null or
        /// empty block. The flag and transformation pass straight to IAData.
        /// </summary>
        public static List<IAData> ExtractData(Block currentBlock, bool bUseGenericSurfaces, Transformation transformation)
        {
            List<IAData> lResult = new List<IAData>();
            if (currentBlock != null && currentBlock.Entities != null && currentBlock.Entities.Count > 0)
            {
                if (currentBlock.Entities.Count == 1 && currentBlock.Entities[0].GetType().Name == "Brep")
                {
                    IAData result = new IAData(currentBlock.Entities.ToList<Entity>(), currentBlock.Name, bUseGenericSurfaces, transformation);
                    if (result != null)
                    {
                        lResult.Add(result);
                    }
                }
                else
                {
                    bool bicAllSurface = true;
                    foreach (Entity item in currentBlock.Entities)
                    {
                        Surface item2 = item as Surface;
                        if (item2 == null)
                        {
                            bicAllSurface = false;
                            break;
                        }
                    }
                    if (bicAllSurface)
                    {
                        IAData result = new IAData(currentBlock.Entities.ToList<Entity>(), currentBlock.Name, bUseGenericSurfaces, transformation);
                        if (result != null)
                        {
                            lResult.Add(result);
                        }
                    }
                }
            }
            return lResult;
        }

        /// <summary>
        /// Starts a fresh Stats list and adds one PartExpStatistics per part in Data order, so
        /// Stats[i] describes Data[i].
        /// </summary>
        private void Process1()
        {
            _data = null;
            _lStats = new List<PartExpStatistics>();
            if (_sFileName != null)
            {
                ReadFileAsyncWithBlocksAndLayers reader = null;
                if (_sFileName.ToLower().Contains(".igs") || _sFileName.ToLower().Contains(".iges"))
                {
                    reader = new ReadIGES(_sFileName, false);
                    reader.DoWork();
                    _data = GetData(reader.Entities, reader.Blocks, reader.Units, StringProcess.GetShortFileName(_sFileName));
                }
                else if (_sFileName.ToLower().Contains(".stp") || _sFileName.ToLower().Contains(".step"))
                {
                    reader = new ReadSTEP(_sFileName);
                    reader.DoWork();
                    _data = GetData(reader.Entities, reader.Blocks, reader.Units, StringProcess.GetShortFileName(_sFileName));
                }
                if (_data != null)
                {
                    foreach (IAData item in _data)
                    {
                        _lStats.Add(new PartExpStatistics(item._lEntities, _dTolerance, false));
                    }
                }
            }
        }

        /// <summary>
        /// Same steps as the analysis run, so Stats is again rebuilt from scratch on each call.
        /// </summary>
        private void PrepareIdentification()
        {
            _data = null;
            _lStats = new List<PartExpStatistics>();
            if (_sFileName != null)
            {
                ReadFileAsyncWithBlocksAndLayers reader = null;
                if (_sFileName.ToLower().Contains(".igs") || _sFileName.ToLower().Contains(".iges"))
                {
                    reader = new ReadIGES(_sFileName, false);
                    reader.DoWork();
                    _data = GetData(reader.Entities, reader.Blocks, reader.Units, StringProcess.GetShortFileName(_sFileName));
                }
                else if (_sFileName.ToLower().Contains(".stp") || _sFileName.ToLower().Contains(".step"))
                {
                    reader = new ReadSTEP(_sFileName);
                    reader.DoWork();
                    _data = GetData(reader.Entities, reader.Blocks, reader.Units, StringProcess.GetShortFileName(_sFileName));
                }
                if (_data != null)
                {
                    foreach (IAData item in _data)
                    {
                        _lStats.Add(new PartExpStatistics(item._lEntities, _dTolerance, false));
                    }
                }
            }
        }

        #endregion Private Methods
    }
}
