/*
 * Builds radial dimensions as Eyeshot block references. The geometry (arrow, leader or radius
 * line, and "R"-prefixed text) is generated into a named block from a wrapped RadialDim held in
 * ReferenceDim. CreateNew picks an unused block name, calls RegenBlock and can place the result on
 * a dedicated layer. Clone rebuilds a RadialDim from the stored center, radius and label position,
 * and reuses the existing block through CreateNewClone. FillXData tags ReferenceDim with an
 * application record, a type tag and the block name, which the DWG/DXF writer reads to reattach
 * this block to the exported dimension. ReferenceDim is the only extra field serialization writes
 * and reads.
 */
namespace UnfoldFileProcessing.Dimensions
{
  using System;
  using System.Collections.Generic;
  using System.Drawing;
  using System.Linq;
  using System.Runtime.Serialization;

  using devDept.Eyeshot;
  using devDept.Eyeshot.Entities;
  using devDept.Geometry;

  using IxreZa;

  using UnfoldFileProcessing.CADSettings;

  /// <summary>
  /// Radiam dimnesion
  /// </summary>
  [Serializable]
  public class PFRadialDim : PFDim
  {
    /// <summary>
    /// Cree un clone
    /// </summary>
    /// <param name="model">Modele</param>
    /// <param name="style">Style</param>
    /// <param name="orientedArc">Arc cercle</param>
    /// <param name="dimLinePosition">Position</param>
    /// <param name="BlkName">Nom du bloc</param>
    /// <returns>Dimension</returns>
    protected static PFRadialDim CreateNewClone(devDept.Eyeshot.Environment model, PFDimStyle style, Circle orientedArc, Point3D dimLinePosition, string BlkName)
    {
      // Unlike CreateNew, no geometry is regenerated here. The instance takes the model's existing
      // block of that name, so the clone and its source share one block, and a block with that
      // name is expected to be in the model already.
      var result = new PFRadialDim(Point3D.Origin, BlkName, 0.0)
                     {
                       DimensionStyle = style, 
                       ReferenceDim = new RadialDim(orientedArc, dimLinePosition, style.TextSize), 
                       _Model = model, 
                       _DimensionBlock = model.Blocks[BlkName]
                     };
      return result;
    }

    /// <summary>
    /// Cree une nouvelle radial dimension
    /// </summary>
    /// <param name="model">Modele</param>
    /// <param name="style">Style a utiliser</param>
    /// <param name="orientedArc">Cercle</param>
    /// <param name="dimLinePosition">Position de la ligne de dimension</param>
    /// <returns>Dimension radial</returns>
    public static PFRadialDim CreateNew(devDept.Eyeshot.Environment model, PFDimStyle style, Circle orientedArc, Point3D dimLinePosition)
    {
      // The count of existing "Dimension - " blocks seeds the number, and the loop below skips
      // names that are taken. Example: with blocks "Dimension - 2" and "Dimension - 3", the count
      // is 2, so "Dimension - 3" is tried first, found taken, and "Dimension - 4" is used.
      var currentIndex = model.Blocks.Count(x => x.Name.StartsWith("Dimension - "));
      var blkName = string.Format("Dimension - {0}", ++currentIndex);
      while (model.Blocks.Contains(blkName)) blkName = string.Format("Dimension - {0}", ++currentIndex);
      var result = new PFRadialDim(Point3D.Origin, blkName, 0.0);
      result.DimensionStyle = style;
      result.ReferenceDim = new RadialDim(orientedArc, dimLinePosition, style.TextSize);
      // RegenBlock reads both DimensionStyle and ReferenceDim and throws when ReferenceDim is
      // null, so both are set before the call.
      result.RegenBlock(model);

      if (style.UseDimensionLayer)
      {
        // The dimension layer is created only once. Only a layer added here gets the style's
        // dimension line color; an existing layer keeps its own.
        if (!model.Layers.Contains(IxreZa.DefaultSettings.Texts[374]))
        {
          model.Layers.Add(IxreZa.DefaultSettings.Texts[374]);
          // A newly added layer is taken to be the last entry of the layer collection.
          model.Layers[model.Layers.Count - 1].Color = result.DimensionStyle.DimensionLineColor;
        }

        result.LayerName = IxreZa.DefaultSettings.Texts[374];
      }

      return result;
    }

    #region Constructor
    /// <summary>
    /// Base constructor
    /// </summary>
    /// <param name="another">another</param>
    public PFRadialDim(BlockReference another)
      : base(another)
    {
    }

    /// <summary>
    /// Construct a new generic dimension reference
    /// </summary>
    /// <param name="insPoint">Insertion point</param>
    /// <param name="blockName">Unique geometry name</param>
    /// <param name="rotationAngleInRadians">rotation Angle in Radians</param>
    protected PFRadialDim(Point3D insPoint, string blockName, double rotationAngleInRadians)
      : base(insPoint, blockName, rotationAngleInRadians)
    {
    }
    #endregion

    #region Clone
    /// <summary>
    /// Create a duplicate
    /// </summary>
    /// <returns>Duplicate</returns>
    public override object Clone()
    {
      // Without a reference dimension there is nothing to rebuild from, so null is returned
      // instead of a copy.
      if (ReferenceDim != null)
      {
        // The circle is rebuilt on the XY plane, with its center from the reference insertion
        // point and its radius from Distance, so any Z of the center is dropped.
        var result = CreateNewClone(_Model, DimensionStyle, new Circle(Plane.XY, new Point2D(ReferenceDim.InsertionPoint.X, ReferenceDim.InsertionPoint.Y), ReferenceDim.Distance), ReferenceDim.DimLinePosition, this.BlockName);
        if (ReferenceDim != null && result.ReferenceDim != null)
        {
          // Prefix, suffix and override text are copied by hand because the new RadialDim is built
          // only from geometry and the text size.
          result.ReferenceDim.TextPrefix = this.ReferenceDim.TextPrefix;
          result.ReferenceDim.TextSuffix = this.ReferenceDim.TextSuffix;
          result.ReferenceDim.TextOverride = this.ReferenceDim.TextOverride;
        }

        return result;
      }

      return null;     
    }
    #endregion

    /// <summary>
    /// Regen block
    /// </summary>
    /// <param name="model">Modele</param>
    protected override void RegenBlock(devDept.Eyeshot.Environment model)
    {
      if (this.ReferenceDim == null) throw new ArgumentException("Dimension block generate error: dimension reference is null");
      var block = new Block(this.BlockName, Point3D.Origin);

      var dim = this.ReferenceDim as RadialDim;
      // The prefix is forced to "R" on every regeneration, which replaces any prefix copied by
      // Clone.
      dim.TextPrefix = "R";

      var invertDimensionLine = false;
      // A label position farther from the center than the radius selects the outside layout.
      // Example: radius 10 and a position 14 away give a horizontal leader outside the circle.
      if (dim.InsertionPoint.DistanceTo(dim.DimLinePosition) > dim.Distance)
      {
        invertDimensionLine = true;
      }

      // This is the unit vector from the center toward the label position, and both layouts orient
      // their arrow and text from it.
      var dirVect = new Vector3D(dim.InsertionPoint, dim.DimLinePosition);
      dirVect.Normalize();

      var textDirVect = new Vector3D(0, 0, 0);

      var textAlignment = Text.alignmentType.BottomCenter;

      Text textElement = null;
      Point3D textPosition;

      Point3D inExtArrow = dim.InsertionPoint.Clone() as Point3D;
      // The arrow tip is the center moved along dirVect by the value GetMeasurement returns.
      inExtArrow.TransformBy(new Translation(this.GetMeasurement() * dirVect));

      TextStyle textStyle;
      // The COTATION text style is shared by dimensions: it is reused when the model has it,
      // otherwise it is built from the font, bold, italic and underline settings, where the value
      // "1" turns a flag on.
      if (model.TextStyles != null && model.TextStyles.Contains(@"COTATION"))
      {
        textStyle = model.TextStyles[@"COTATION"];
      }
      else
      {
        var textFont = IxreZa.DefaultSettings.GetGALVALIASetting(@"Settings", @"CotationNom", @"Arial");
        textStyle = new TextStyle("COTATION", textFont, FontStyle.Regular, 1);
        if (IxreZa.DefaultSettings.GetGALVALIASetting(@"Settings", @"CotationGras", "0") == "1")
          textStyle.Style = textStyle.Style | FontStyle.Bold;
        if (IxreZa.DefaultSettings.GetGALVALIASetting(@"Settings", @"CotationItalique", "0") == "1")
          textStyle.Style = textStyle.Style | FontStyle.Italic;
        if (IxreZa.DefaultSettings.GetGALVALIASetting(@"Settings", @"CotationSouligne", "0") == "1")
          textStyle.Style = textStyle.Style | FontStyle.Underline;

        model.TextStyles.Add(textStyle);
      }

      // GetArrow fills linebasePoint and lineExtremePoint through ref; they are the ends the
      // leader or radius line attaches to.
      var dimString = this.GetDimensionText();
      var linebasePoint = new Point3D(0, 0, 0);
      var lineExtremePoint = new Point3D(0, 0, 0);
      if (invertDimensionLine)
      {
        // Arrow exterior

        if (dirVect.X >= 0)
        {
          // In the outside layout the text runs horizontally, to the right when dirVect.X is zero
          // or more and otherwise to the left, anchored on the side nearest the leader.
          textAlignment = Text.alignmentType.BottomLeft;
          textDirVect.X = 1;
          textDirVect.Y = 0;
        }
        else
        {
          textAlignment = Text.alignmentType.BottomRight;
          textDirVect.X = -1;
          textDirVect.Y = 0;
        }

        // These are the two ends of the diameter along dirVect, so their distance is 2 × Radius.
        Point3D outExtArrow = dim.InsertionPoint.Clone() as Point3D;
        outExtArrow.TransformBy(new Translation(dim.Radius * dirVect));

        Point3D outIntArrow = dim.InsertionPoint.Clone() as Point3D;
        outIntArrow.TransformBy(new Translation(-dim.Radius * dirVect));
        var tmpArrowType = elementPositionType.Inside;
        // In Auto mode, only triangle arrows move outside, and only when the diameter is under
        // four arrow lengths. Example: ArrowLength 2.5 and radius 4 give 8 < 10, so Outside.
        if (this.DimensionStyle.ArrowsLocation == elementPositionType.Auto)
        {
          if ((DimensionStyle.ArrowsType == ArrowType.Triangle || DimensionStyle.ArrowsType == ArrowType.FilledTriangle) && (outExtArrow.DistanceTo(outIntArrow) < 4 * DimensionStyle.ArrowLength))
          {
            tmpArrowType = elementPositionType.Outside;
          }
        }
        else
        {
          tmpArrowType = DimensionStyle.ArrowsLocation;
        }

        // The arrow points back toward the center (-dirVect) because the label lies beyond the
        // arc.
        var arrow = GetArrow(inExtArrow, -1 * dirVect, tmpArrowType, this.DimensionStyle, dim.LayerName, model, ref linebasePoint, ref lineExtremePoint);
        block.Entities.Add(arrow);

        // The text sits TextOffset above the horizontal leader and starts TextOffset along
        // textDirVect past the bend.
        textPosition = new Point3D(dim.DimLinePosition.X, dim.DimLinePosition.Y + DimensionStyle.TextOffset, dim.DimLinePosition.Z) + (DimensionStyle.TextOffset * textDirVect);
        textElement = new Text(textPosition, dimString, DimensionStyle.TextSize, textAlignment, textStyle.Name);

        // The text is regenerated here only to measure its width, which sizes the leader's last
        // segment.
        textElement.Regen(new RegenParams(this.tolerance, model));
        var textWidth = textElement.BoxSize.X;
        Point3D[] vertices = new Point3D[3];
        // The leader starts at the arrow end GetArrow reports for the chosen placement, bends at
        // the label position and runs horizontally under the text. Example: TextOffset 1 and width
        // 6 give a segment of 8.
        if (tmpArrowType == elementPositionType.Inside)
          vertices[0] = linebasePoint;
        else
          vertices[0] = lineExtremePoint;
        vertices[1] = dim.DimLinePosition.Clone() as Point3D;
        vertices[2] = (vertices[1].Clone() as Point3D) + (((2 * DimensionStyle.TextOffset) + textWidth) * textDirVect);

        LinearPath linePath = new LinearPath(vertices);
        linePath.LayerName = dim.LayerName;
        linePath.ColorMethod = colorMethodType.byLayer;
        linePath.Color = DimensionStyle.DimensionLineColor;

        block.Entities.Add(linePath);
      }
      else
      {
        // In the inside layout, textDirVect is dirVect turned a quarter turn, on the side whose X
        // sign matches dirVect.X. Example: dirVect (0.6, 0.8) gives (0.8, -0.6) with BaselineLeft.
        if (dirVect.X >= 0)
        {
          if (dirVect.Y >= 0)
          {
            textAlignment = Text.alignmentType.BaselineLeft;
            textDirVect.X = dirVect.Y;
            textDirVect.Y = -dirVect.X;
          }
          else
          {
            textAlignment = Text.alignmentType.TopLeft;
            textDirVect.X = -dirVect.Y;
            textDirVect.Y = dirVect.X;
          }
        }
        else
        {
          if (dirVect.Y >= 0)
          {
            textAlignment = Text.alignmentType.BaselineRight;
            textDirVect.X = -dirVect.Y;
            textDirVect.Y = dirVect.X;
          }
          else
          {
            textAlignment = Text.alignmentType.TopRight;
            textDirVect.X = dirVect.Y;
            textDirVect.Y = -dirVect.X;
          }
        }

        // Here the arrow points outward along dirVect and always uses Inside placement, with no
        // Auto check.
        var arrow = GetArrow(inExtArrow, dirVect, elementPositionType.Inside, DimensionStyle, dim.LayerName, model, ref linebasePoint, ref lineExtremePoint);
        block.Entities.Add(arrow);

        // The radius line starts OriginOffset away from the center and ends at the base point
        // GetArrow returned.
        Line line = new Line(dim.InsertionPoint + (DimensionStyle.OriginOffset * dirVect), linebasePoint);
        line.LayerName = dim.LayerName;
        line.ColorMethod = colorMethodType.byLayer;
        line.Color = DimensionStyle.DimensionLineColor;

        block.Entities.Add(line);

        // No width is measured in this layout; the text is only shifted TextOffset along
        // textDirVect from the label position.
        textPosition = new Point3D(dim.DimLinePosition.X, dim.DimLinePosition.Y, dim.DimLinePosition.Z) + (DimensionStyle.TextOffset * textDirVect);
        textElement = new Text(textPosition, dimString, DimensionStyle.TextSize, textAlignment, textStyle.Name);
      }

      if (textElement != null)
      {
        textElement.ColorMethod = colorMethodType.byLayer;
        textElement.Color = DimensionStyle.DimensionTextColor;
        textElement.LayerName = dim.LayerName;
        block.Entities.Add(textElement);
      }

      // The finished block is stored in _DimensionBlock before the base call, which is passed only
      // the model.
      this._DimensionBlock = block;
      base.RegenBlock(model);
    }

    /// <summary>
    /// Fill xdata
    /// </summary>
    public override void FillXData()
    {
      // Without a reference dimension there is nothing to tag.
      if (this.ReferenceDim == null) return;
      var fillBcloda = new List<KeyValuePair<short, object>>();
      // Record order is what PFWriteAutodesk.PostProcessBlock parses: group 1001 names the
      // application, the first 1000 string is the type tag, and the next is the block name that
      // replaces the exported dimension's own block.
      fillBcloda.Add(new KeyValuePair<short, object>(1001, @"PFCADApp"));
      fillBcloda.Add(new KeyValuePair<short, object>(1000, @"RADIALDIMBLK"));
      fillBcloda.Add(new KeyValuePair<short, object>(1000, this.BlockName));
      this.ReferenceDim.AutodeskProperties = new AutodeskMiscProperties(fillBcloda);
    }

    #region Serialization

    /// <summary>
    /// Deserialization constructor
    /// </summary>
    /// <param name="info">the info.</param>
    /// <param name="ctxt">the ctxt.</param>
    public PFRadialDim(SerializationInfo info, StreamingContext ctxt)
      : base(info, ctxt)
    {
      // The key must match the one written in GetObjectData, and a stored value that is not a
      // RadialDim yields null through the as cast.
      this.ReferenceDim = info.GetValue("ReferenceDim", typeof(RadialDim)) as RadialDim;
    }

    /// <summary>
    /// GetObjectData
    /// </summary>
    /// <param name="info">the info.</param>
    /// <param name="context">the context.</param>
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      base.GetObjectData(info, context);
      info.AddValue("ReferenceDim", this.ReferenceDim);
    }
    #endregion
  }
}
