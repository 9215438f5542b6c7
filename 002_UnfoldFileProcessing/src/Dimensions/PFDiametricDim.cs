/*
 * Builds a diameter dimension as a block-reference entity. A wrapped DiametricDim holds the
 * measured circle, the dimension line position and the text, and RegenBlock redraws arrows, the
 * dimension line, an optional leader and the text into a named block from it. CreateNew picks an
 * unused "Dimension - n" block name, sets the style and reference, regenerates the block and can
 * move the entity onto a dimension layer. CreateNewClone instead reuses a block already in the
 * model by name and does not regenerate it. FillXData tags the reference with application data
 * naming the block, and serialization stores the reference next to the base data.
 */
using devDept.Geometry;
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot;
using Environment = devDept.Eyeshot.Environment;
using Text = devDept.Eyeshot.Entities.Text;
using Block = devDept.Eyeshot.Block;

namespace UnfoldFileProcessing.Dimensions
{
    /// <summary>
    /// Serializable so that the deserialization constructor and GetObjectData below can carry
    /// ReferenceDim along with the base state.
    /// </summary>
    [Serializable()]
    public class PFDiametricDim : PFDim
    {
        #region Constructor

        /// <summary>
        /// Clone a PFDiametricDim.
        /// </summary>
        /// <param name="model">Model where dimension would be added.</param>
        /// <param name="style">Dimension style used by dimension.</param>
        /// <param name="orientedCircle">Circle measured by diameter dimension.</param>
        /// <param name="dimLinePosition">Position of dimension line.</param>
        /// <param name="BlkName">Clone block name.</param>
        public static PFDiametricDim CreateNewClone(Environment model, CADSettings.PFDimStyle style, Circle orientedCircle, Point3D dimLinePosition,  string BlkName)
        {
            // Unlike CreateNew, this does not call RegenBlock; it looks the block up in
            // model.Blocks by BlkName, so a block of that name must already be there. It also sets
            // _Model, which CreateNew does not.
            PFDiametricDim dim = new PFDiametricDim(Point3D.Origin, BlkName, 0)
            {
                DimensionStyle = style,
                ReferenceDim = new DiametricDim(orientedCircle, dimLinePosition, style.TextSize),
                _Model = model,
                _DimensionBlock = model.Blocks[BlkName]
            };
            return dim;
        }

        public static PFDiametricDim CreateNew(Environment model, CADSettings.PFDimStyle style, Circle orientedCircle, Point3D dimLinePosition)
        {
            // Starts from the count of blocks with the prefix and steps up until a name is free.
            // Example: with "Dimension - 1" and "Dimension - 3" present, the count is 2, so
            // "Dimension - 3" is tried first, found taken, and "Dimension - 4" is used.
            int blkIndex = model.Blocks.Count(x => x.Name.StartsWith("Dimension - "));
            string blkName = string.Format("Dimension - {0}", ++blkIndex);
            while (model.Blocks.Contains(blkName))
            {
                blkName = string.Format("Dimension - {0}", ++blkIndex);
            }
            PFDiametricDim newDim = new PFDiametricDim(Point3D.Origin, blkName, 0);
            newDim.DimensionStyle = style;
            newDim.ReferenceDim = new DiametricDim(orientedCircle, dimLinePosition, style.TextSize);
            // Style and reference must be set first, since RegenBlock throws on a null reference
            // and reads the style throughout.
            newDim.RegenBlock(model);
            if (style.UseDimensionLayer)
            {
                // The dimension layer name comes from the settings text table; the layer is
                // created only once, when missing.
                if (!model.Layers.Contains(IxreZa.IxreZa.DefaultSettings.Texts[374]))
                {
                    model.Layers.Add(IxreZa.IxreZa.DefaultSettings.Texts[374]);
                    // Add appends, so the new layer is the last one and Count - 1 addresses it.
                    model.Layers[model.Layers.Count - 1].Color = newDim.DimensionStyle.DimensionLineColor;
                }
                newDim.LayerName = IxreZa.IxreZa.DefaultSettings.Texts[374];
            }
            return newDim;
        }

        /// <summary>Copy constructor</summary>
        /// <param name="another">Another PFDiametricDim entity.</param>
        public PFDiametricDim(BlockReference another)
            : base(another)
        {
        }

        /// <summary>Constructor.</summary>
        protected PFDiametricDim(Point3D insPoint, string blockName, double rotationAngleInRadians)
            : base(insPoint, blockName, rotationAngleInRadians)
        {
        }
        #endregion

        #region Cloneable

        /// <inheritdoc />
        public override object Clone()
        {
            // With no reference dimension there is nothing to rebuild, and null is returned.
            if (ReferenceDim != null)
            {
                // The circle lies on the XY plane, centred at the reference insertion point with Z
                // dropped, and its radius is half the measured Distance (Distance 20 gives radius
                // 10). Passing base.BlockName makes the clone point at the same block as its
                // source.
                PFDiametricDim d = PFDiametricDim.CreateNewClone(_Model,this.DimensionStyle,new Circle(Plane.XY,new Point2D(ReferenceDim.InsertionPoint.X, ReferenceDim.InsertionPoint.Y), ReferenceDim.Distance/2), ReferenceDim.DimLinePosition, base.BlockName);
                if(this.ReferenceDim!=null&&d.ReferenceDim!=null)
                {
                    // The new reference is built only from geometry, so the prefix, suffix and
                    // override text are copied over by hand.
                    d.ReferenceDim.TextPrefix = this.ReferenceDim.TextPrefix;
                    d.ReferenceDim.TextSuffix = this.ReferenceDim.TextSuffix;
                    d.ReferenceDim.TextOverride = this.ReferenceDim.TextOverride;
                }
                return d;
            }
            return null;
        }
        #endregion
        /// <summary>Regenerate dimension block using ReferenceDim properties.</summary>
        /// <param name="model"></param>
        protected override void RegenBlock(Environment model)
        {
            if (ReferenceDim == null)
            {
                // A block cannot be drawn without the measured geometry, so generation stops here.
                throw new ArgumentException("Dimension block generate error: dimension reference is null");
            }
            Block diaDimBlk = new Block(base.BlockName, Point3D.Origin);
            DiametricDim refDim = ReferenceDim as DiametricDim;
            // The diameter sign is written as the prefix on every regeneration, replacing any
            // prefix set before.
            refDim.TextPrefix = "ø";
            double radiusValue = ReferenceDim.Distance / 2;
            #region Case area
            bool caseAreaFlag = false;
            // A dimension line position farther from the centre than the radius lies outside the
            // circle, which selects the leader layout. Example: radius 10 and position 15 away
            // gives true; 6 away gives false.
            if (refDim.InsertionPoint.DistanceTo(refDim.DimLinePosition) > radiusValue)
            {
                caseAreaFlag = true;
            }
            // Unit direction from the circle centre toward the dimension line position; the arrow
            // points and the text side are all derived from it.
            Vector3D normalVec = new Vector3D(refDim.InsertionPoint, refDim.DimLinePosition);
            normalVec.Normalize();
            #endregion
            #region Base settings
            Vector3D baseUnitVec = new Vector3D(0, 0, 0);
            Text.alignmentType textAlignment = Text.alignmentType.BaselineCenter;
            Text DimText = null;
            Point3D textInsPoint;
            TextStyle dimTxtStyle;
            // An existing "COTATION" text style is reused; otherwise one is built from the
            // settings, with Arial as the default font, and added to the model so later
            // regenerations find it.
            if (model.TextStyles != null && model.TextStyles.Contains("COTATION"))
            {
                dimTxtStyle = model.TextStyles["COTATION"];
            }
            else
            {
                string dimFont = IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "CotationNom", "Arial");
                dimTxtStyle= new TextStyle("COTATION", dimFont, System.Drawing.FontStyle.Regular,1);
                // Each font flag setting adds its style bit only when its value is exactly "1".
                if (IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "CotationGras", "0") == "1")
                {
                    dimTxtStyle.Style |= System.Drawing.FontStyle.Bold;
                }
                if (IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "CotationItalique", "0") == "1")
                {
                    dimTxtStyle.Style |= System.Drawing.FontStyle.Italic;
                }
                if (IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "CotationSouligne", "0") == "1")
                {
                    dimTxtStyle.Style |= System.Drawing.FontStyle.Underline;
                }
                model.TextStyles.Add(dimTxtStyle);
            }
            #endregion
            // radDimPoint1 and 2 are the points refering the space between arrows
            Point3D radDimPoint1 = refDim.InsertionPoint.Clone() as Point3D;
            // The two points lie on the circle on opposite sides along normalVec. Example: centre
            // (0,0), radius 10, direction (1,0) gives (10,0) and (-10,0).
            radDimPoint1.TransformBy(new Translation(radiusValue * normalVec));

            Point3D radDimPoint2 = refDim.InsertionPoint.Clone() as Point3D;
            radDimPoint2.TransformBy(new Translation(-radiusValue * normalVec));
            String refDimText = GetDimensionText();
            // Filled by GetArrow through ref and then used as the ends of the dimension line and
            // the leader.
            Point3D centerEntPoint1 = new Point3D(0, 0, 0);
            Point3D endEntPoint1 = new Point3D(0, 0, 0);
            Point3D centerEntPoint2 = new Point3D(0, 0, 0);
            Point3D endEntPoint2 = new Point3D(0, 0, 0);
            if (caseAreaFlag)
            {
                // Text extends away from the circle: to the right with a (1,0) shoulder when the
                // position is on the right, otherwise to the left with (-1,0).
                if (normalVec.X >= 0)
                {
                    textAlignment = Text.alignmentType.BottomLeft;
                    baseUnitVec.X = 1; baseUnitVec.Y = 0;
                }
                else
                {
                    textAlignment = Text.alignmentType.BottomRight;
                    baseUnitVec.X = -1; baseUnitVec.Y = 0;
                }
                elementPositionType cAlignment = elementPositionType.Inside;
                // In Auto mode, triangle arrows are moved outside when the diameter is under four
                // arrow lengths. Example: arrow length 2.5 and diameter 8 < 10 gives Outside. Any
                // other mode is taken straight from the style.
                if (DimensionStyle.ArrowsLocation == elementPositionType.Auto)
                {
                    if ((DimensionStyle.ArrowsType == CADSettings.ArrowType.Triangle||DimensionStyle.ArrowsType== CADSettings.ArrowType.FilledTriangle) && radDimPoint1.DistanceTo(radDimPoint2) < 4 * DimensionStyle.ArrowLength)
                        cAlignment = elementPositionType.Outside;
                }
                else
                {
                    cAlignment = DimensionStyle.ArrowsLocation;
                }
                // In this branch the direction arguments are the reverse of those passed for the
                // same points in the inside branch below.
                BlockReference arBlockReference = PFDim.GetArrow(radDimPoint1, -1 * normalVec, cAlignment, DimensionStyle, refDim.LayerName, model, ref centerEntPoint1, ref endEntPoint1);
                diaDimBlk.Entities.Add(arBlockReference);
                arBlockReference = PFDim.GetArrow(radDimPoint2, normalVec, cAlignment, DimensionStyle, refDim.LayerName, model, ref centerEntPoint2, ref endEntPoint2);
                diaDimBlk.Entities.Add(arBlockReference);


                Line lineEnt = null;
                // Inside arrows are joined by their end points, outside arrows by their centre
                // points.
                if (cAlignment == elementPositionType.Inside)
                {
                    lineEnt = new Line(endEntPoint1, endEntPoint2);
                }
                else
                {
                    lineEnt = new Line(centerEntPoint1, centerEntPoint2);
                }
                lineEnt.LayerName = refDim.LayerName;
                lineEnt.ColorMethod = colorMethodType.byEntity;
                lineEnt.Color = DimensionStyle.DimensionLineColor;
                diaDimBlk.Entities.Add(lineEnt);
                // The text sits at the dimension line position, raised by TextOffset and shifted
                // by TextOffset along the shoulder. Example: offset 1, position (20,5), shoulder
                // (1,0) gives (21,6).
                textInsPoint = new Point3D(refDim.DimLinePosition.X, refDim.DimLinePosition.Y + DimensionStyle.TextOffset, refDim.DimLinePosition.Z) + DimensionStyle.TextOffset * baseUnitVec;// Text location
                DimText = new Text(textInsPoint, refDimText, DimensionStyle.TextSize, textAlignment, dimTxtStyle.Name);
                // The text is regenerated here so that BoxSize holds its real width, which sets
                // the shoulder length.
                DimText.Regen(new RegenParams(tolerance, model));
                double textBoxWidth = DimText.BoxSize.X;
                // A three-point leader runs from an arrow point to the dimension line position,
                // then horizontally for 2 × TextOffset plus the text width. Example: offset 1 and
                // width 12 give a shoulder of 14.
                Point3D[] linePoints = new Point3D[3];
                if (cAlignment == elementPositionType.Inside)
                {
                    linePoints[0] = centerEntPoint1;
                }
                else
                {
                    linePoints[0] = endEntPoint1;
                }
                linePoints[1] = refDim.DimLinePosition.Clone() as Point3D;
                linePoints[2] = linePoints[1].Clone() as Point3D + (2 * DimensionStyle.TextOffset + textBoxWidth) * baseUnitVec;
                LinearPath hLineEnt = new LinearPath(linePoints);
                hLineEnt.LayerName = refDim.LayerName;
                hLineEnt.ColorMethod = colorMethodType.byEntity;
                hLineEnt.Color = DimensionStyle.DimensionLineColor; ;
                diaDimBlk.Entities.Add(hLineEnt);
            }
            else
            {
                #region TextAlignment 
                // Inside the circle, the text direction is normalVec turned by a quarter turn,
                // with the turn and the alignment corner chosen by quadrant. Example: direction
                // (0.6,0.8) gives TopLeft and base (0.8,-0.6).
                if (normalVec.X >= 0)
                {
                    if (normalVec.Y >= 0)
                    {
                        textAlignment = Text.alignmentType.TopLeft;
                        baseUnitVec.X = normalVec.Y; baseUnitVec.Y = -normalVec.X;
                    }
                    else
                    {
                        textAlignment = Text.alignmentType.BottomLeft;
                        baseUnitVec.X = -normalVec.Y; baseUnitVec.Y = normalVec.X;
                    }
                }
                else
                {
                    if (normalVec.Y >= 0)
                    {
                        textAlignment = Text.alignmentType.TopRight;
                        baseUnitVec.X = -normalVec.Y; baseUnitVec.Y = normalVec.X;
                    }
                    else
                    {
                        textAlignment = Text.alignmentType.BottomRight;
                        baseUnitVec.X = normalVec.Y; baseUnitVec.Y = -normalVec.X;
                    }
                }
                #endregion
                // Both arrows are always placed inside here, whatever the style's arrow location.
                BlockReference arBlockReference = PFDim.GetArrow(radDimPoint1, normalVec, elementPositionType.Inside, DimensionStyle, refDim.LayerName, model, ref centerEntPoint1, ref endEntPoint1);
                diaDimBlk.Entities.Add(arBlockReference);
                arBlockReference = PFDim.GetArrow(radDimPoint2, -1 * normalVec, elementPositionType.Inside, DimensionStyle, refDim.LayerName, model, ref centerEntPoint2, ref endEntPoint2);
                diaDimBlk.Entities.Add(arBlockReference);

                Line lineEnt = new Line(centerEntPoint1, centerEntPoint2);
                lineEnt.LayerName = refDim.LayerName;
                lineEnt.ColorMethod = colorMethodType.byEntity;
                lineEnt.Color = DimensionStyle.DimensionLineColor;
                diaDimBlk.Entities.Add(lineEnt);
                // The offset here is only along the perpendicular, with no vertical lift, and the
                // text is not regenerated in this branch.
                textInsPoint = new Point3D(refDim.DimLinePosition.X, refDim.DimLinePosition.Y, refDim.DimLinePosition.Z) + DimensionStyle.TextOffset * baseUnitVec;
                DimText = new Text(textInsPoint, refDimText, DimensionStyle.TextSize, textAlignment, dimTxtStyle.Name);

            }
            if (DimText != null)
            {
                // Both branches create the text, and it takes its colour from the style's text
                // colour rather than from its layer.
                DimText.ColorMethod = colorMethodType.byEntity;
                DimText.Color = DimensionStyle.DimensionTextColor;
                DimText.LayerName = refDim.LayerName;
                diaDimBlk.Entities.Add(DimText);
            }

            // Replaces the block object held by the entity, then passes on to the base
            // regeneration with the same model.
            _DimensionBlock = diaDimBlk;
            base.RegenBlock(model);
        }
        #region XData
        /// <summary>
        /// 建立XData
        /// </summary>
        public override void FillXData()
        {
            if (ReferenceDim == null)
            {
                // With no reference there is nothing to tag, so no data is written.
                return;
            }
            // The DXF group code 1001 names the application, and the 1000 strings give a type tag
            // and the block name, in that order.
            List<KeyValuePair<short, object>> pairs = new List<KeyValuePair<short, object>>();
            pairs.Add(new KeyValuePair<short, object>(1001, "PFCADApp"));
            pairs.Add(new KeyValuePair<short, object>(1000, "DIAMETRICDIMBLK"));
            pairs.Add(new KeyValuePair<short, object>(1000, base.BlockName));
            // This replaces any properties already attached to the reference dimension.
            ReferenceDim.AutodeskProperties = new AutodeskMiscProperties(pairs);
        }
        #endregion

        #region Serialization logic.

        /// <summary>Constructor for deserialization.</summary>
        /// <param name="info">SerializationInfo</param>
        /// <param name="ctxt">StreamingContext</param>
        public PFDiametricDim(SerializationInfo info, StreamingContext ctxt) : base(info, ctxt)
        {
            // The key must match the one written in GetObjectData.
            ReferenceDim = info.GetValue("ReferenceDim", typeof(DiametricDim)) as Dimension;
        }

        /// <inheritdoc />
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Written after the base data under the key that the deserialization constructor
            // reads.
            info.AddValue("ReferenceDim", ReferenceDim);
        }

        #endregion
    }
}
