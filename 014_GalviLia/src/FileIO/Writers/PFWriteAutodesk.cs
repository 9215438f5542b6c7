/*
 * Writes Autodesk drawings in two passes: SortEntitiesForWriteAutodesk swaps each IPFDim for its
 * standard ReferenceDim so the base writer can save it, then DoWork reopens the saved file through
 * the Teigha database API and reconnects those dimensions to their custom blocks. The link between
 * the passes is the "PFCADApp" xdata on each dimension, a type string followed by a block name,
 * which PostProcessBlock reads for every dimension in every block table record. The reopened
 * drawing is written back under the same file name, and the first save is kept in a .tmp file
 * until that succeeds.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using GalviLia.Dimensions;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Teigha.Core;
using Teigha.TD;

namespace GalviLia.FileIO.Writers
{
    public class PFWriteAutodesk : WriteAutodesk
    {
        private sealed class PFActivationData
        {
            public const string userInfo = "<ODA_USER_INFO>";
            public const string userSignature = "<ODA_USER_SIGNATURE>";
        }

        /// <summary>
        /// Activation runs in the constructor, so each PostProcess pass activates before any Teigha
        /// call; the instance is disposed when that pass ends.
        /// </summary>
        private class PFSystemServices : RxSystemServicesImpl
        {
            public PFSystemServices()
            {
                Globals.odActivate("<ODA_USER_INFO>", "<ODA_USER_SIGNATURE>");
            }
        }

        public PFWriteAutodesk(WriteAutodeskParams writeParams, string fileName) : base(writeParams, fileName)
        {
        }
        public PFWriteAutodesk(WriteAutodeskParams writeParams, Stream stream) : base(writeParams, stream)
        {
        }

        /// <summary>
        /// Replaces every IPFDim, both inside blocks and at top level, with its standard
        /// ReferenceDim carrying the same layer. FillXData is called first so that the reopen pass
        /// can find the custom block.
        /// </summary>
        protected override IList<Entity> SortEntitiesForWriteAutodesk(IList<Entity> entitiesToSave)
        {
            // Each block is edited in place: matching dimensions are gathered first, and the
            // collection is changed only after its enumeration ends, so the foreach never runs
            // over a modified list.
            foreach (Block block in blocks)
            {
                List<Entity> toRemove = new List<Entity>();
                List<Entity> toAdd = new List<Entity>();

                foreach (Entity ent in block.Entities)
                {
                    if (ent is IPFDim dim)
                    {
                        dim.FillXData();
                        ((Entity)dim.ReferenceDim).LayerName = ent.LayerName;

                        toRemove.Add(ent);
                        // Replacements are added after all removals, so they land at the end of
                        // the block's entity list rather than at the old position; e.g. entities
                        // [A, D, B] with D an IPFDim become [A, B, R].
                        toAdd.Add((Entity)dim.ReferenceDim);
                    }
                }
                foreach (Entity ent in toRemove)
                    block.Entities.Remove(ent);

                foreach (Entity ent in toAdd)
                    block.Entities.Add(ent);

            }




            // The same swap is applied to the writer's top-level entities collection.
            List<Entity> toRemoveMain = new List<Entity>();
            List<Entity> toAddMain = new List<Entity>();

            foreach (Entity ent in entities)
            {
                if (ent is IPFDim dim)
                {
                    dim.FillXData();
                    ((Entity)dim.ReferenceDim).LayerName = ent.LayerName;

                    toRemoveMain.Add(ent);
                    toAddMain.Add((Entity)dim.ReferenceDim);
                }
            }
            foreach (Entity ent in toRemoveMain)
                entities.Remove(ent);

            foreach (Entity ent in toAddMain)
                entities.Add(ent);



            // entitiesToSave itself is passed on untouched; the swaps above act on the blocks and
            // entities collections.
            return base.SortEntitiesForWriteAutodesk(entitiesToSave);
        }

        protected override void DoWork(BackgroundWorker worker, DoWorkEventArgs doWorkEventArgs)
        {
            // PostProcess needs the finished file on disk, so it runs only after the base write
            // returns, on the same worker thread; it returns at once if FileName does not exist.
            base.DoWork(worker, doWorkEventArgs);

            PostProcess();

        }

        /// <summary>
        /// Handles one block table record: each dimension with PFCADApp xdata is relinked to the
        /// named block from TDBlocks; TDDatabase is used only to give new arc dimensions the
        /// database defaults.
        /// </summary>
        void PostProcessBlock(OdDbBlockTableRecord blkContainer, OdDbBlockTable TDBlocks, OdDbDatabase TDDatabase)
        {
            OdDbObjectIterator blkObjIter = blkContainer.newIterator();
            // Rb holds only the application name; it is written back over the xdata of relinked
            // dimensions, which drops the type and block strings.
            OdResBuf Rb = OdResBuf.newRb(1001, "PFCADApp");

            // Arc dimensions built during the walk are collected here and appended after the loop,
            // so the iterator does not run over entities added to the container it is walking.
            List<OdDbDimension> dims = new List<OdDbDimension>();

            for (blkObjIter.start(); !blkObjIter.done(); blkObjIter.step())
            {
                if (blkObjIter.entity().isKindOf(OdDbDimension.desc()))
                {
                    // Opened for write because its block id or xdata may be replaced, or the
                    // dimension erased, below.
                    OdDbDimension TDDim = blkObjIter.entity().objectId().safeOpenObject(OpenMode.kForWrite) as OdDbDimension;

                    OdResBuf list = TDDim.xData("PFCADApp");

                    if (list is not null)
                    {
                        bool isType = true;
                        string type = null;
                        string handle = null;

                        // The whole chain is walked: the first 1000 string is the type, each later
                        // one overwrites handle so the last wins, and the 1001 application name is
                        // skipped. E.g. 1001 PFCADApp, 1000 ARCDIMBLK, 1000 B1 gives type
                        // ARCDIMBLK and handle B1.
                        for (; list is not null; list = list.next())
                        {
                            int restype = list.restype();
                            switch (restype)
                            {
                                case 1000:
                                    string s = list.getString();
                                    if (isType)
                                    {
                                        type = s;
                                        isType = false;
                                    }
                                    else
                                    {
                                        handle = s;
                                    }
                                    break;
                                case 1001:
                                    list.getString();
                                    break;
                            }
                        }

                        // With no second string there is no block to relink to, and the dimension
                        // is left as written.
                        if (!string.IsNullOrEmpty(handle))
                        {
                            // The string is looked up as a block record name; if no such record
                            // exists the dimension stays unchanged.
                            OdDbBlockTableRecord TDCDimBlock = TDBlocks.getAt(handle, OpenMode.kForWrite) as OdDbBlockTableRecord;
                            if (TDCDimBlock is not null)
                            {
                                // A 3-point angular dimension tagged ARCDIMBLK is rebuilt as an
                                // OdDbArcDimension that copies its style, points, text and
                                // rotation and uses the custom block; any other type or dimension
                                // class keeps its entity and only swaps blocks.
                                if (type == "ARCDIMBLK" && TDDim.isKindOf(OdDb3PointAngularDimension.desc()))
                                {
                                    OdDbArcDimension retval = OdDbArcDimension.createObject();
                                    OdDb3PointAngularDimension dtdim = TDDim as OdDb3PointAngularDimension;
                                    retval.setDatabaseDefaults(TDDatabase);
                                    retval.setDimensionStyle(dtdim.dimensionStyle());

                                    retval.setCenterPoint(dtdim.centerPoint());
                                    retval.setArcPoint(dtdim.arcPoint());
                                    retval.setXLine1Point(dtdim.xLine1Point());
                                    retval.setXLine2Point(dtdim.xLine2Point());
                                    retval.setTextPosition(dtdim.textPosition());
                                    retval.setTextRotation(dtdim.textRotation());
                                    retval.setArcSymbolType(0);
                                    retval.setDimensionText(dtdim.dimensionText());
                                    retval.setDimBlockId(TDCDimBlock.objectId(), true);

                                    dims.Add(retval);

                                    TDDim.erase();
                                }
                                else
                                {
                                    // The current block is fetched before its id is replaced so it
                                    // can still be reached and erased afterwards; otherwise the
                                    // drawing would keep a block no dimension points to.
                                    OdDbBlockTableRecord toRemove = TDDim.dimBlock(OpenMode.kForWrite) as OdDbBlockTableRecord;
                                    TDDim.setDimBlockId(TDCDimBlock.objectId(), true);
                                    if (toRemove is not null)
                                    {
                                        toRemove.erase();
                                    }
                                    // A failure to rewrite the xdata is ignored; the block relink
                                    // above still stands.
                                    try
                                    {
                                        TDDim.setXData(Rb);
                                    }
                                    catch { }
                                }
                            }
                        }
                    }
                }
            }

            foreach (OdDbDimension dim in dims)
                blkContainer.appendOdDbEntity(dim);

            dims = null;
        }

        /// <summary>
        /// Reopens the saved file, runs PostProcessBlock over every block table record, model and
        /// paper space included, and writes the result back under FileName.
        /// </summary>
        protected virtual void PostProcess()
        {
            if (!File.Exists(FileName))
                return;


            using (PFSystemServices SysSvc = new PFSystemServices())
            {
                OdDbDatabase TDDatabase = null;

                using (ExHostAppServices TDHostApp = new ExHostAppServices())
                {
                    // A leftover .tmp from an earlier run is removed first, since File.Move throws
                    // when the target already exists.
                    string tempFile = FileName + ".tmp";
                    if (File.Exists(tempFile))
                        File.Delete(tempFile);

                    // The saved file is moved aside so the result can be written under the
                    // original name. On an early return the drawing is moved back to the original
                    // name.
                    File.Move(FileName, tempFile);

                    try
                    {
                    bool bOpenExcept = false;
                    // readFile is tried first; if it throws, recoverFile reopens the same temp
                    // file through a read stream that denies no sharing. A null result from
                    // either, or a failed recovery, ends the pass without writing.
                    try
                    {
                        TDDatabase = TDHostApp.readFile(tempFile);
                        if (TDDatabase is null)
                            return;
                    }
                    catch
                    {
                        bOpenExcept = true;
                    }

                    if (bOpenExcept)
                    {
                        using (OdStreamBuf OldFile = SysSvc.createFile(tempFile,
                              FileAccessMode.kFileRead, FileShareMode.kShareDenyNo))
                        {
                            try
                            {
                                TDDatabase = TDHostApp.recoverFile(OldFile);
                            }
                            catch
                            {
                                return;
                            }
                            if (TDDatabase is null)
                                return;
                        }
                    }

                    // The block table stays open for the whole walk so PostProcessBlock can look
                    // up custom blocks in it by name.
                    OdDbBlockTable TDBlocks = TDDatabase.getBlockTableId().safeOpenObject(OpenMode.kForWrite) as OdDbBlockTable;
                    OdDbSymbolTableIterator SymtblIter = TDBlocks.newIterator();
                    for (SymtblIter.start(); !SymtblIter.done(); SymtblIter.step())
                    {
                        OdDbBlockTableRecord curBlock = SymtblIter.getRecordId().safeOpenObject(OpenMode.kForWrite) as OdDbBlockTableRecord;

                        PostProcessBlock(curBlock, TDBlocks, TDDatabase);
                    }

                    // The original name is normally free after the move; any file found there is
                    // deleted so writeFile starts from nothing.
                    if (File.Exists(FileName))
                        File.Delete(FileName);

                    // The format follows the extension, compared after ToLower: "Plan.DWG" gives
                    // DWG, any other extension such as ".dxf" gives DXF; the version is fixed at
                    // vAC21 here.
                    if (Path.GetExtension(FileName).ToLower() == ".dwg")
                        TDDatabase.writeFile(FileName, SaveType.kDwg, DwgVersion.vAC21);
                    else
                        TDDatabase.writeFile(FileName, SaveType.kDxf, DwgVersion.vAC21);

                    // The database is disposed and nulled before the temp file is deleted, so the
                    // finally block neither disposes it twice nor moves anything back after a
                    // successful write.
                    TDDatabase.Dispose();
                    TDDatabase = null;

                    if (File.Exists(tempFile))
                        File.Delete(tempFile);
                    }
                    finally
                    {
                        // Runs on every exit; after an exception or early return the database is
                        // released and the first save is restored under FileName, replacing any
                        // partial output.
                        if (TDDatabase is not null)
                            TDDatabase.Dispose();
                        if (File.Exists(tempFile))
                        {
                            if (File.Exists(FileName))
                                File.Delete(FileName);
                            File.Move(tempFile, FileName);
                        }
                    }
                }
            }
        }

    }
}
