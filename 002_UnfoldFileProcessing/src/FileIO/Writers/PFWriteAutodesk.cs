/*
 * Exports models to DWG or DXF through Eyeshot, then rewrites the saved file so custom dimensions
 * keep their generated geometry. Before writing, SortEntitiesForWriteAutodesk swaps each IPFDim in
 * the blocks and in the top-level entity list for its plain ReferenceDim, tagged with XData by
 * FillXData. DoWork lets the base class write the file and then runs PostProcess. PostProcess
 * reopens the drawing with Teigha and walks every block record; through PostProcessBlock it reads
 * that XData to point each tagged dimension at its named block, or to turn arc-dimension tags into
 * real arc dimensions. It then saves the drawing back under the same name.
 */
namespace UnfoldFileProcessing.FileIO.Writers
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.IO;

  using devDept.Eyeshot;
  using devDept.Eyeshot.Entities;
  using devDept.Eyeshot.Translators;
  using Teigha.Core;
  using Teigha.TD;

  using UnfoldFileProcessing.Dimensions;

  /// <summary>
  /// Write autodesk class for PFERP
  /// </summary>
  public class PFWriteAutodesk : WriteAutodesk
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="PFWriteAutodesk"/> class.
    /// </summary>
    /// <param name="writeParams">
    /// The writeParams stream.
    /// </param>
    /// <param name="fileName">
    /// The file name.
    /// </param>
    public PFWriteAutodesk(WriteAutodeskParams writeParams, string fileName)
      : base(writeParams, fileName)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="PFWriteAutodesk"/> class.
    /// </summary>
    /// <param name="writeParams">
    /// The writeParams stream.
    /// </param>
    /// <param name="stream">
    /// The stream.
    /// </param>
    public PFWriteAutodesk(WriteAutodeskParams writeParams, Stream stream)
      : base(writeParams, stream)
    {
    }

    /// <summary>
    /// Sort entities before writing autocad file
    /// </summary>
    /// <param name="entitiesToSave">Entities to sort</param>
    /// <returns>Sorted entities</returns>
    protected override IList<devDept.Eyeshot.Entities.Entity> SortEntitiesForWriteAutodesk(IList<devDept.Eyeshot.Entities.Entity> entitiesToSave)
    {
      // Dimensions are collected first and swapped after the loop, since changing blk.Entities
      // while enumerating it would throw. The replacements are appended, so they end up after the
      // other entities.
      foreach (Block blk in this.blocks)
      {
        List<Entity> dimsToUpdate = new List<Entity>();
        List<Entity> savedDim = new List<Entity>();

        foreach (Entity ent in blk.Entities)
        {
          // ReferenceDim takes the wrapper's layer so the exported dimension stays on the layer
          // the block reference used.
          if (ent is IPFDim)
          {
            (ent as IPFDim).FillXData();
            (ent as IPFDim).ReferenceDim.LayerName = ent.LayerName;
            dimsToUpdate.Add(ent);
            savedDim.Add((ent as IPFDim).ReferenceDim);
          }
        }

        foreach (Entity ent in dimsToUpdate)
        {
          blk.Entities.Remove(ent);
        }

        foreach (Entity ent in savedDim)
        {
          blk.Entities.Add(ent);
        }
      }

      List<Entity> dimsMemToUpdate = new List<Entity>();
      List<Entity> savedMemDim = new List<Entity>();

      // The same swap is applied to the top-level entity list.
      foreach (Entity ent in this.entities)
      {
        if (ent is IPFDim)
        {
          (ent as IPFDim).FillXData();
          (ent as IPFDim).ReferenceDim.LayerName = ent.LayerName;
          dimsMemToUpdate.Add(ent);
          savedMemDim.Add((ent as IPFDim).ReferenceDim);
        }
      }

      foreach (Entity ent in dimsMemToUpdate)
      {
        this.entities.Remove(ent);
      }

      foreach (Entity ent in savedMemDim)
      {
        this.entities.Add(ent);
      }

      return base.SortEntitiesForWriteAutodesk(entitiesToSave);
    }

    /// <summary>
    /// Sends the list of Entities in <see cref="WriteAutodesk.FileName"/> file.
    /// </summary>
    /// <param name="worker">BackGroundWorker in charge of the exporting task.</param>
    /// <param name="doWorkEventArgs">User data information.</param>
    protected override void DoWork(BackgroundWorker worker, DoWorkEventArgs doWorkEventArgs)
    {
      // PostProcess reads the file the base call has just written, so it must run after it.
      base.DoWork(worker, doWorkEventArgs);
      this.PostProcess();
    }

    /// <summary>
    /// Post process block
    /// </summary>
    /// <param name="blkContainer">Block container</param>
    /// <param name="TDBlocks">Block</param>
    /// <param name="TDDatabase">Database</param>
    private void PostProcessBlock(OdDbBlockTableRecord blkContainer, OdDbBlockTable TDBlocks, OdDbDatabase TDDatabase)
    {
      // Dimensions carrying PFCADApp XData are read one by one. New arc dimensions are queued and
      // appended only after the iterator finishes, so the record is not changed while it is being
      // walked.
      var dbOs = blkContainer.newIterator();
      var PFData = OdResBuf.newRb(1001, @"PFCADApp");
      List<OdDbDimension> toAddDims = new List<OdDbDimension>();

      dbOs.start();
      while (!dbOs.done())
      {
        if (dbOs.entity().isKindOf(OdDbDimension.desc()))
        {
          OdDbDimension dim = dbOs.entity().objectId().safeOpenObject(OpenMode.kForWrite) as OdDbDimension;
          OdResBuf reslst = dim.xData(@"PFCADApp");
          bool getType = true;
          string dimType = null;
          string dimBlkName = null;
          if (reslst != null)
          {
            // Group 1001 is the application name and is ignored. The first 1000 string is the type
            // tag, and any later 1000 string overwrites the block name, so with the three records
            // from FillXData the block name is the third.
            while (reslst != null)
            {
              switch (reslst.restype())
              {
                case 1001:
                  string app = reslst.getString();
                  break;
                case 1000:
                  string value = reslst.getString();
                  if (getType) 
                  { 
                    dimType = value; 
                    getType = false; 
                  }
                  else 
                  { 
                    dimBlkName = value; }
                  break;
                default:
                  break;
              }

              reslst = reslst.next();
            }

            // Dimensions with no block name, or whose name is not in the block table, are left as
            // exported.
            if (!string.IsNullOrEmpty(dimBlkName))
            {
              OdDbBlockTableRecord dimBlockContents = TDBlocks.getAt(dimBlkName, OpenMode.kForWrite) as OdDbBlockTableRecord;
              if (dimBlockContents != null)
              {
                // An ARCDIMBLK tag on a three-point angular dimension is replaced by an arc
                // dimension that copies its style, points, text and rotation and uses the tagged
                // block; the original is erased.
                if (dimType == @"ARCDIMBLK" && dim.isKindOf(OdDb3PointAngularDimension.desc()))
                {
                  OdDbArcDimension newDim = OdDbArcDimension.createObject();
                  OdDb3PointAngularDimension orgDim = dim as OdDb3PointAngularDimension;
                  newDim.setDatabaseDefaults(TDDatabase);
                  newDim.setDimensionStyle(orgDim.dimensionStyle());
                  newDim.setCenterPoint(orgDim.centerPoint());
                  newDim.setArcPoint(orgDim.arcPoint());
                  newDim.setXLine1Point(orgDim.xLine1Point());
                  newDim.setXLine2Point(orgDim.xLine2Point());
                  newDim.setTextPosition(orgDim.textPosition());
                  newDim.setTextRotation(orgDim.textRotation());
                  newDim.setArcSymbolType(0);
                  newDim.setDimensionText(orgDim.dimensionText());
                  newDim.setDimBlockId(dimBlockContents.objectId(), true);
                  toAddDims.Add(newDim);
                  orgDim.erase();
                }
                else
                {
                  // Other tagged dimensions keep their entity but switch to the tagged block. The
                  // block the export generated for them is erased, and their XData is cut back to
                  // the application name alone, with any error from that ignored.
                  OdDbBlockTableRecord prevBlock = dim.dimBlock(OpenMode.kForWrite) as OdDbBlockTableRecord;
                  dim.setDimBlockId(dimBlockContents.objectId(), true);
                  if (prevBlock != null)
                  {
                    prevBlock.erase();
                  }

                  try
                  {
                    dim.setXData(PFData);
                  }
                  catch
                  {
                  }
                }
              }
            }
          }
        }

        dbOs.step();
      }

      foreach (var dim in toAddDims)
      {
        blkContainer.appendOdDbEntity(dim);
      }

      toAddDims = null;
    }

    /// <summary>
    /// Post process drawing
    /// </summary>
    protected virtual void PostProcess()
    {
      // There is nothing to post-process if the base write produced no file.
      if (!File.Exists(this.FileName)) return;

      OdDbDatabase odDb = null;
      // PFSystemServices activates the library in its constructor, so it is created before the
      // host services that read the file.
      using (var ss = new PFSystemServices())
      {
        using (var sys = new ExHostAppServices())
        {
          string tmpFileName = this.FileName + @".tmp";
          // A leftover .tmp would make File.Move throw, so it is removed first.
          if (File.Exists(tmpFileName))
          {
            File.Delete(tmpFileName);
          }

          // The saved file is moved aside so the processed drawing can be written under the
          // original name; on an early return or an exception it is moved back.
          File.Move(this.FileName, tmpFileName);
          try
          {
          try
          {
            odDb = sys.readFile(tmpFileName);
            if (odDb == null)
            {
              return;
            }
          }
          catch
          {
            // If a normal read throws, a recovery read is tried; if that also fails, the method
            // returns and the file goes back under its own name.
            using (var stid = ss.createFile(tmpFileName, FileAccessMode.kFileRead, FileShareMode.kShareDenyNo))
            {
              try
              {
                odDb = sys.recoverFile(stid);
              }
              catch
              {
                return;
              }

              if (odDb == null)
              {
                return;
              }
            }
          }

          var pDb = odDb;
          
          // The block table is opened for write, and each of its records is handed to
          // PostProcessBlock in turn.
          var blockTableRecords = pDb.getBlockTableId();
          var BlockTableBaseObject = blockTableRecords.safeOpenObject(OpenMode.kForWrite);
          var blkTable = BlockTableBaseObject as OdDbBlockTable;

          var iter = blkTable.newIterator();
          iter.start();
          while (!iter.done())
          {
            var blockBaseObject = iter.getRecordId().safeOpenObject(OpenMode.kForWrite);
            var blkContainer = blockBaseObject as OdDbBlockTableRecord;

            this.PostProcessBlock(blkContainer, blkTable, pDb);
            
            iter.step();
          }

          // This file is normally absent after the move; it is deleted so writeFile gets a free
          // path.
          if (File.Exists(this.FileName))
          {
            File.Delete(this.FileName);
          }

          // The extension decides the format, case-insensitively: .dwg writes DWG and anything
          // else writes DXF, both with the vAC21 version value.
          if (Path.GetExtension(this.FileName).ToLower() == ".dwg") odDb.writeFile(this.FileName, SaveType.kDwg, DwgVersion.vAC21);
          else odDb.writeFile(this.FileName, SaveType.kDxf, DwgVersion.vAC21);

          // Disposing and nulling odDb here keeps the finally block from disposing it twice.
          // Deleting the .tmp tells finally the write succeeded, so it does not restore the old
          // file.
          odDb.Dispose();
          odDb = null;
          if (File.Exists(tmpFileName))
          {
            File.Delete(tmpFileName);
          }
          }
          finally
          {
            // On any early return or exception, the database is disposed and, since the .tmp still
            // exists, it is moved back over whatever is at the original name.
            if (odDb != null)
            {
              odDb.Dispose();
            }
            if (File.Exists(tmpFileName))
            {
              if (File.Exists(this.FileName))
              {
                File.Delete(this.FileName);
              }
              File.Move(tmpFileName, this.FileName);
            }
          }
        }
      }
    }

    /// <summary>
    /// PFActivationData.
    /// </summary>
    private sealed class PFActivationData
    {
      /// <summary>
      /// userInfo.
      /// </summary>
      public const string userInfo = "ODA_USER_INFO_PLACEHOLDER";

      /// <summary>
      /// userSignature.
      /// </summary>
      public const string userSignature = "ODA_USER_SIGNATURE_PLACEHOLDER";
    }

    /// <summary>
    /// These system services call the activation with PFActivationData's two constants when
    /// constructed; each PostProcess creates and disposes one.
    /// </summary>
    private class PFSystemServices : RxSystemServicesImpl
    {
      public PFSystemServices()
      {
        Globals.odActivate(PFActivationData.userInfo, PFActivationData.userSignature);
      }
    }
  }
}
