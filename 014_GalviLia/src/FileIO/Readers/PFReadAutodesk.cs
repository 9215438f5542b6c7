using devDept.Eyeshot.Entities;
using devDept.Eyeshot;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using devDept.Graphics;
using log4net;
using GalviLia.CADSettings;
using GalviLia.Dimensions;
using GalviLia.Geometry;
using GalviLia.Geometry.Helpers;
using GalviLia.Tools;
using UnfoldFileProcessing.Dimensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;

using Teigha.Core;
using Teigha.TD;

using Point = devDept.Eyeshot.Entities.Point;
using Region = devDept.Eyeshot.Entities.Region;

namespace GalviLia.FileIO.Readers
{
  /// <summary>
  /// DWG/DXF reader that replaces dimensions with the application's own dimension types, swaps
  /// plain materials for stock ones, and flags content that cannot be reduced to flat 2D geometry.
  /// </summary>
  public class PFReadAutodesk : ReadAutodesk, ISettingsContainer
  {
    private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Gets a value indicating whether the CAD model contains unsupported entities.
    /// </summary>
    public bool ContainsUnsupportedEntities { get; private set; }

    /// <summary>
    /// Gets a value indicating whether the CAD model needs preview.
    /// </summary>
    public bool IsPreviewRequired { get; private set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="PFReadAutodesk"/> class.
    /// </summary>
    /// <param name="fileName">The name of the DWG/DXF file to read. It cannot be a null reference (Nothing in VB) or an empty string.</param>
    /// <param name="password">The password to read the file that is password protected. Specify this option when you have ownership or administrative rights of the file to be read.</param>
    /// <param name="fixErrors">This parameter tells ODA how to behave when a so-called eFileBroken error occurs during reading of a DWG file.
    /// <para>When fixErrors is false, Teigha for .NET classes return the eFileBroken error code immediately. The file will not be read.</para>
    /// <para>When fixErrors is true, Teigha for .NET classes attempt to ‘fix’ errors  in the file being translated and finish reading it.</para>
    /// <para>There are several situations in which fixErrors = true method fails. For example, if the file contents are considerably corrupted, then it won’t be read.
    /// Therefore, you should still be prepared to handle eFileBroken in any case.</para></param>
    public PFReadAutodesk(string fileName, string password = null, bool fixErrors = false) : base(fileName, password, fixErrors, true)
    {
      logger.Info("Create new PFReadAutodesk for " + fileName);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="PFReadAutodesk"/> class.
    /// </summary>
    /// <param name="stream">A <see cref="Stream"/> that represents the contents of the DWG file.</param>
    /// <param name="password">The password to read the file that is password protected. Specify this option when you have ownership or administrative rights of the file to be read.</param>
    /// <param name="fixErrors">This parameter tells ODA how to behave when a so-called eFileBroken error occurs during reading of a DWG file.
    /// <para>When fixErrors is false, Teigha for .NET classes return the eFileBroken error code immediately. The file will not be read.</para>
    /// <para>When fixErrors is true, Teigha for .NET classes attempt to ‘fix’ errors  in the file being translated and finish reading it.</para>
    /// <para>There are several situations in which fixErrors = true method fails. For example, if the file contents are considerably corrupted, then it won’t be read.
    /// Therefore, you should still be prepared to handle eFileBroken in any case.</para></param>
    public PFReadAutodesk(Stream stream, string password = null, bool fixErrors = false) : base(stream, password, fixErrors, true)
    {
    }

    /// <summary>
    /// Get or set the CAD settings
    /// </summary>
    public PFCADSettings CADSettings { get; set; }

    protected override void DoWork(BackgroundWorker worker, DoWorkEventArgs doWorkEventArgs)
    {
      // Materials and entities exist only after the base read, so both checks must run after it.
      base.DoWork(worker, doWorkEventArgs);

      CheckMaterials();
      CheckUnsupportedFeatures();
    }

    /// <summary>
    /// Renames "Dimension - " blocks to "*D-1", "*D-2" and so on, in Blocks order, and repoints
    /// every PFLinearDim to the new name. A PFLinearDim whose block name is not in the map throws.
    /// </summary>
    private void RenameDimensionsBlocks()
    {
      Dictionary<string, string> conversionBlocks = new Dictionary<string, string>();

      List<Block> blocksDimension = new List<Block>();

      List<PFLinearDim> listLinearDim = new List<PFLinearDim>();

      int cDim = 0;

      foreach (Block b in Blocks)
      {
        if (b.Name.StartsWith("Dimension - "))
        {
          blocksDimension.Add(b);
          conversionBlocks.Add(b.Name, string.Format("*D-{0}", cDim = cDim + 1));
        }
      }

      foreach (Block b in Blocks)
      {
        foreach (PFLinearDim item in b.Entities.Where(x => x is PFLinearDim))
        {
          listLinearDim.Add(item);
        }
      }

      foreach (PFLinearDim item in Entities.Where(x => x is PFLinearDim))
      {
        listLinearDim.Add(item);
      }


      // Each block is removed and added again, presumably because Blocks is keyed by name and the
      // key would otherwise go stale.
      foreach (Block b in blocksDimension)
      {
        Blocks.Remove(b);
        b.Name = conversionBlocks[b.Name];
        Blocks.Add(b);
      }

      foreach (BlockReference item in listLinearDim)
      {
        item.BlockName = conversionBlocks[item.BlockName];
      }
    }



    protected override IEnumerable<Entity> ReadEntity(OdDbEntity acadEnt, ReadEntityData data)
    {
      IEnumerable<Entity> ents = base.ReadEntity(acadEnt, data);

      // ExplodeDimensions is switched off while the dimension is read a second time, so that
      // second read yields the Dimension object itself rather than its exploded block. It is
      // switched back on before returning.
      if (acadEnt is OdDbDimension && this.ExplodeDimensions)
      {
        this.ExplodeDimensions = false;
        Dimension d = base.ReadEntity(acadEnt, data).FirstOrDefault() as Dimension;
        if (d != null)
        {
          ents = ReadACADDimension(ents, d);
        }
        else if (acadEnt is OdDbArcDimension)
        {
          // The arc-dimension reader checks ExplodeDimensions to decide whether to build a block
          // reference, so the flag is turned on again before that call.
          ExplodeDimensions = true;
          ents = ReadACADArcDimension(acadEnt, data);
        }
        this.ExplodeDimensions = true;
      }

      // Entity data from the import is cleared on every returned entity.
      foreach (Entity e in ents)
      {
        e.EntityData = null;
      }
      return ents;
    }

    /// <summary>
    /// Wraps the first exploded BlockReference in the matching LORVINOR dimension type, keeping the
    /// Dimension as ReferenceDim. Any other dimension type returns the original entities unchanged.
    /// </summary>
    private IEnumerable<Entity> ReadACADDimension(IEnumerable<Entity> ents, Dimension dimension)
    {

      List<Entity> result = new List<Entity>();
      BlockReference bref = ents.FirstOrDefault() as BlockReference;

      // RadialDim is tested after DiametricDim. If DiametricDim derives from RadialDim, changing
      // this order would send diametric dimensions to the radial branch.
      if (dimension is LinearDim)
      {
        PFLinearDim linearDim = new PFLinearDim(bref);
        linearDim.ReferenceDim = dimension;
        linearDim.DimensionStyle = this.CADSettings.DimensionStyle;
        result.Add(linearDim);
      }
      else if (dimension is DiametricDim)
      {
        PFDiametricDim linearDim = new PFDiametricDim(bref);
        linearDim.ReferenceDim = dimension;
        linearDim.DimensionStyle = this.CADSettings.DimensionStyle;
        result.Add(linearDim);
      }
      else if (dimension is RadialDim)
      {
        PFRadialDim linearDim = new PFRadialDim(bref);
        linearDim.ReferenceDim = dimension;
        linearDim.DimensionStyle = this.CADSettings.DimensionStyle;
        result.Add(linearDim);
      }
      else if (dimension is AngularDim)
      {
        PFAngularDim linearDim = new PFAngularDim(bref);
        linearDim.ReferenceDim = dimension;
        linearDim.DimensionStyle = this.CADSettings.DimensionStyle;
        result.Add(linearDim);
      }
      else if (dimension is OrdinateDim)
      {
        PFOrdinateDim linearDim = new PFOrdinateDim(bref);
        linearDim.ReferenceDim = dimension;
        linearDim.DimensionStyle = this.CADSettings.DimensionStyle;
        result.Add(linearDim);
      }

      if (result.Count > 0)
      {
        return result;
      }
      else
      {
        return ents;
      }
    }

    /// <summary>
    /// Builds an AngularDim from the arc dimension's centre and extension-line points, using the
    /// measured value as the text override.
    /// </summary>
    private IEnumerable<Entity> ReadACADArcDimension(OdDbEntity acadEnt, ReadEntityData data)
    {
      var entities = new List<Entity>();

      OdDbArcDimension arcDim = (OdDbArcDimension)acadEnt;

      OdGePoint3d defPoint = arcDim.arcPoint();
      double startParameter = arcDim.arcStartParam();
      double endParameter = arcDim.arcEndParam();
      OdGePoint3d center = arcDim.centerPoint();

      double measurement = arcDim.measurement();
      string dimensionText = arcDim.dimensionText();

      OdGePoint3d arcPoint = arcDim.xLine1Point();
      OdGePoint3d arcEndPoint = arcDim.xLine2Point();

      double textRotation = arcDim.textRotation();
      OdGePoint3d textPosition = arcDim.textPosition();

      Int16 arcSymbol = arcDim.arcSymbolType();

      var ad = new AngularDim(Plane.XY,
        new Point2D(center.x, center.y),
        new Point2D(arcPoint.x, arcPoint.y),
        new Point2D(arcEndPoint.x, arcEndPoint.y),
        new Point2D(defPoint.x, defPoint.y),
        10);
      ad.TextOverride = measurement.ToString();

      // When exploding, the dimension's block is copied into a new block named "Dimension - " plus
      // the entity handle. The copy is referenced by a PFArcDim at the original block position,
      // scale and rotation. This naming is what RenameDimensionsBlocks matches.
      if (data != null && ExplodeDimensions)
      {
        string dimHandle = arcDim.getDbHandle().ascii();
        string dimBlockName = ((OdDbBlockTableRecord)arcDim.dimBlock(OpenMode.kForRead)).getName();
        // The leading "*" is trimmed because imported block names are stored without it; a missing
        // name throws.
        BlockEx blk = data.importedBlocks[dimBlockName.TrimStart('*')];
        BlockEx newBlk = new BlockEx("Dimension - " + dimHandle);
        newBlk.BasePoint = blk.BasePoint;
        newBlk.BlockSource = blk.BlockSource;
        newBlk.Description = null;

        foreach (var item in blk.Entities)
        {
          newBlk.Entities.Add(item.Clone() as Entity);
        }

        newBlk.IsResolved = false;
        newBlk.Units = linearUnitsType.Unitless;

        data.importedBlocks.Add(newBlk);

        OdGePoint3d inspRefPoint = arcDim.dimBlockPosition();

        OdGeScale3d scaleBlk = arcDim.dimBlockScale();
        double rotationBlk = arcDim.dimBlockRotation();

        PFArcDim arcAutoDim = new PFArcDim(new BlockReference(inspRefPoint.x,
          inspRefPoint.y,
          inspRefPoint.z,
          newBlk.Name, scaleBlk.sx, scaleBlk.sy, scaleBlk.sz, rotationBlk)
        );
        arcAutoDim.ReferenceDim = ad;
        // The "ARCDIM" tag marks the reference dimension as having come from an arc dimension.
        ad.EntityData = "ARCDIM";

        arcAutoDim.DimensionStyle = this.CADSettings.DimensionStyle;

        entities.Add(arcAutoDim);
      }
      else
      {
        entities.Add(ad);
      }


      return entities;
    }

    /// <summary>
    /// This function check if the cad file contains Entities or Blocks that are not supported by the conversion library
    /// </summary>
    private void CheckUnsupportedFeatures()
    {

      // Both flags are reset on every run. Any entity that failed to load marks the file as
      // unsupported and requiring a preview.
      ContainsUnsupportedEntities = false;
      IsPreviewRequired = false;


      //Check if there are entities that droo an error
      if (FailedToLoad != null && FailedToLoad.Length > 0)
      {
        ContainsUnsupportedEntities = true;
        IsPreviewRequired = true;
      }

      //Check if the base body is composed by entities that can not be converted
      if (!ContainsUnsupportedEntities && Entities != null)
      {
        // Composite types are broken down into simpler entities before checking. Entities is
        // replaced by the converted list even when the check later passes.
        var lEnt = Entities.ToList();

        //Convert LinearPath and BRep to base entities
        foreach (Entity item in lEnt.Where(x => x is LinearPath).ToList())
        {
          CompositeCurve cc = LinearPathHelper.ConvertToCompositeCurve(item as LinearPath);
          lEnt.Remove(item);

          lEnt.Add(cc);
        }

        //Convert LinearPath and BRep to base entities
        foreach (Entity item in lEnt.Where(x => x is Brep).ToList())
        {
          List<Entity> le = BRepHelper.ConvertToSimpleEntities(item as Brep);
          lEnt.Remove(item);
          lEnt.AddRange(le);
        }

        //Convert Mesh to base entities
        foreach (Entity item in lEnt.Where(x => x is Mesh).ToList())
        {
          List<Entity> le = MeshHelper.ConvertToSimpleEntities(item as Mesh);
          lEnt.Remove(item);
          lEnt.AddRange(le);
        }

        //Convert Region to base entities
        foreach (Entity item in lEnt.Where(x => x is Region).ToList())
        {
          List<Entity> le = RegionHelper.ConvertToContours(item as Region);
          lEnt.Remove(item);
          lEnt.AddRange(le);
        }

        Entities = lEnt.ToArray();

        //Check entities
        CheckEntities(lEnt);
      }


      //Check if the file contains block with enties than can not be converted
      if (!ContainsUnsupportedEntities && Blocks != null)
      {
        // Arrow blocks whose names start with "DIM-ARROW-" are not checked. The loop stops at the
        // first block that is found unsupported.
        foreach (var item in Blocks.Where(x => !x.Name.StartsWith("DIM-ARROW-")))
        {
          CheckEntities(item.Entities.ToList());
          if (ContainsUnsupportedEntities)
          {
            break;
          }
        }
      }

      if (ContainsUnsupportedEntities)
      {
        IsPreviewRequired = true;
      }

      // Any drawing blocks also require a preview, even when all content is supported.
      if (!IsPreviewRequired && (DrawingsBlocks != null) && (DrawingsBlocks.Count > 0))
      {
        IsPreviewRequired = true;
      }
    }

    /// <summary>
    /// Sets ContainsUnsupportedEntities and stops at the first entity that is not flat in XY, or
    /// whose type is not listed here. A dimension whose block is missing only requests a preview.
    /// </summary>
    private void CheckEntities(List<Entity> listEntities)
    {
      foreach (Entity ent in listEntities)
      {
        #region Check for PlanarEntity not in 2D
        if (ent is PlanarEntity)
        {
          Vector3D normal = (ent as PlanarEntity).Plane.AxisZ;
          // This is the XY length of the plane normal; it is zero only when the plane is parallel
          // to XY.
          double lengthNorm = Math.Sqrt(normal.X * normal.X + normal.Y * normal.Y);
          if (lengthNorm > Tolerance.CurveAccuracy)
          {
            ContainsUnsupportedEntities = true;
            break;
          }
        }
        #endregion

        else if (ent is PFDim)
        {
          if (!Blocks.Contains((ent as BlockReference).BlockName))
          {
            IsPreviewRequired = true;
            continue;
          }
        }
        else if (ent is BlockReference || ent is Point)
        {
          //blocks are checked in another section
        }
        #region Check for Line not in 2D
        else if (ent is Line)
        {
          // The line is treated as flat when its tangent has no Z component, so a line at constant
          // Z passes.
          if (Math.Abs((ent as Line).StartTangent.Z) > Tolerance.CurveAccuracy)
          {
            ContainsUnsupportedEntities = true;
            break;
          }
        }
        #endregion
        #region Check for LinearPath not in 2D
        else if (ent is LinearPath)
        {
          LinearPath lp = ent as LinearPath;
          if (lp.Vertices == null || lp.Vertices.Length == 0)
          {
            continue;
          }
          // Paths are flat when every vertex has the same Z as the first one. Paths without
          // vertices are skipped.
          double z = lp.Vertices[0].Z;

          foreach (Point3D pt in lp.Vertices)
          {
            if (Math.Abs(z - pt.Z) > Tolerance.CurveAccuracy)
            {
              ContainsUnsupportedEntities = true;
              break;
            }
          }

          if (ContainsUnsupportedEntities)
          {
            break;
          }
        }
        #endregion
        #region Check for CompositeCurve not in 2D
        else if (ent is CompositeCurve)
        {
          CompositeCurve lp = ent as CompositeCurve;
          if (lp.Vertices == null || lp.Vertices.Length == 0)
          {
            continue;
          }
          double z = lp.Vertices[0].Z;

          foreach (Point3D pt in lp.Vertices)
          {
            if (Math.Abs(z - pt.Z) > Tolerance.CurveAccuracy)
            {
              ContainsUnsupportedEntities = true;
              break;
            }
          }
        }
        #endregion
        #region Check for Curve not in 2D
        else if (ent is Curve)
        {
          Curve lp = ent as Curve;
          // Unlike the cases above, curves must have control points at Z near zero, not merely at
          // a common Z.
          if (Math.Abs(lp.StartTangent.Z) > Tolerance.CurveAccuracy)
          {
            ContainsUnsupportedEntities = true;
            break;
          }
          if (Math.Abs(lp.EndTangent.Z) > Tolerance.CurveAccuracy)
          {
            ContainsUnsupportedEntities = true;
            break;
          }
          foreach (Point4D pt in (ent as Curve).ControlPoints)
          {
            if (Math.Abs(pt.Z) > Tolerance.CurveAccuracy)
            {
              ContainsUnsupportedEntities = true;
              break;
            }
          }

          if (ContainsUnsupportedEntities)
          {
            break;
          }
        }
        #endregion
        else
        {
          #region unknown entity type
          // Any type not listed above is treated as unsupported.
          ContainsUnsupportedEntities = true;
          break;
          #endregion
        }
      }
    }

    /// <summary>
    /// Converts transparent colors with neutral colors
    /// </summary>
    private void CheckMaterials()
    {
      if ((Materials != null) && (Materials.Count > 0))
      {
        List<Material> removeMaterials = new List<Material>();
        List<Material> addMaterials = new List<Material>();

        foreach (Material m in Materials)
        {
          // FromArgb builds colours that are not known colours, so Equals compares only the ARGB
          // values against the material's colours.
          Color trans = Color.FromArgb(Color.Black.ToArgb());
          Color white = Color.FromArgb(Color.White.ToArgb());

          // Materials that are entirely black become stainless steel, and materials that are
          // entirely white become silver. Each replacement keeps the original name.
          if ((m.Ambient.Equals(trans)) && (m.Diffuse.Equals(trans)) && (m.Specular.Equals(trans)))
          {
            Material mClone = Material.StainlessSteel.Clone() as Material;
            mClone.Name = m.Name;

            removeMaterials.Add(m);
            addMaterials.Add(mClone);
          }
          else if ((m.Ambient.Equals(white)) && (m.Diffuse.Equals(white)) && (m.Specular.Equals(white)))
          {
            Material mClone = Material.Silver.Clone() as Material;
            mClone.Name = m.Name;

            removeMaterials.Add(m);
            addMaterials.Add(mClone);
          }
        }

        // Swaps are collected first and applied after the loop, because the collection cannot be
        // modified while it is being enumerated.
        if (removeMaterials.Count > 0)
        {
          foreach (Material m in removeMaterials)
          {
            Materials.Remove(m.Name);
          }
        }

        if (addMaterials.Count > 0)
        {
          foreach (Material m in addMaterials)
          {
            Materials.Add(m);
          }
        }
      }
    }

  }
}
