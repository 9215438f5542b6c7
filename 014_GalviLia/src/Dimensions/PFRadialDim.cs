/*
 * Draws radius dimensions as Eyeshot blocks. CreateNew picks an unused "Dimension - n" block name,
 * wraps a RadialDim in ReferenceDim, and calls RegenBlock. RegenBlock reads the reference's
 * center, radius and dimension-line position and draws an arrow, a leader and the "R"-prefixed
 * text into a new Block. It stores that block in _DimensionBlock before handing over to the base
 * class. Clone rebuilds the reference from the circle it measures and reuses the existing block by
 * name. Serialization carries only ReferenceDim on top of the base data.
 */
using GalviLia.Geometry;
using GalviLia.Plans;
using IxreZa;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using ResourcesMgr;
using System.Runtime.Serialization;
using devDept.Serialization;
using System.Drawing;
using QuataRel.Calcul;
using Environment = devDept.Eyeshot.Environment;

namespace GalviLia.Dimensions
{
    [Serializable()]
    public class PFRadialDim : PFDim
    {
        #region static methody

        /// <summary>
        /// Builds a copy that reuses the block already registered under BlkName and keeps the given
        /// model. Unlike CreateNew, it does not regenerate that block.
        /// </summary>
        protected static PFRadialDim CreateNewClone(Environment model, PFDimStyle style, Circle orientedArc, Point3D dimLinePosition, string BlkName)
        {
            return new PFRadialDim(Point3D.Origin, BlkName, 0)
            {
                DimensionStyle = style,
                ReferenceDim = new RadialDim(orientedArc, dimLinePosition, style.TextSize),
                _Model = model,
                _DimensionBlock = model.Blocks[BlkName],
            };
        }


        public static PFRadialDim CreateNew(Environment model, PFDimStyle style, Circle orientedArc, Point3D dimLinePosition)
        {
            // The first candidate number is one more than the count of existing "Dimension - "
            // blocks, and the loop then steps past any name already taken. For example, with
            // "Dimension - 1" and "Dimension - 3" present the count is 2, so 3 is tried first and
            // found taken, and the new block is named "Dimension - 4".
            int i = model.Blocks.Count(x => x.Name.StartsWith("Dimension - "));
            string name = string.Format("Dimension - {0}", ++i);
            while (model.Blocks.Contains(name)) name = string.Format("Dimension - {0}", ++i);

            PFRadialDim dim = new PFRadialDim(Point3D.Origin, name, 0)
            {
                DimensionStyle = style,
                ReferenceDim = new RadialDim(orientedArc, dimLinePosition, style.TextSize),
            };

            // The block is generated before the layer is assigned. The dimension's own entities
            // take radialDim.LayerName, not this layer.
            dim.RegenBlock(model);

            if (style.UseDimensionLayer)
            {
                // The layer is created only once. A new layer is the last entry in the collection,
                // which is why Count - 1 addresses it to give it the style's dimension line color.
                if (!model.Layers.Contains(IxreZa.IxreZa.DefaultSettings.Texts[374]))
                {
                    model.Layers.Add(IxreZa.IxreZa.DefaultSettings.Texts[374]);
                    model.Layers[model.Layers.Count - 1].Color = dim.DimensionStyle.DimensionLineColor;
                }
                dim.LayerName = IxreZa.IxreZa.DefaultSettings.Texts[374];
            }
            return dim;
        }

        #endregion

        #region constructors

        public PFRadialDim(BlockReference another) : base(another)
        {

        }

        protected PFRadialDim(Point3D insPoint, String blockName, double rotationAngleInRadians) : base(insPoint, blockName, rotationAngleInRadians)
        {

        }
        #endregion
        #region method public
        /// <summary>
        /// Returns null when there is no reference dimension. Otherwise the circle is rebuilt in
        /// the XY plane from the reference's insertion point X and Y, with ReferenceDim.Distance as
        /// its radius, so the Z of the center is not carried over. Prefix, suffix and override text
        /// are then copied onto the new reference.
        /// </summary>
        public override object Clone()
        {
            if (ReferenceDim != null)
            {
                PFRadialDim result = CreateNewClone(_Model, this.DimensionStyle,
                                                    new Circle(Plane.XY, new Point2D(ReferenceDim.InsertionPoint.X, ReferenceDim.InsertionPoint.Y), ReferenceDim.Distance),
                                                    ReferenceDim.DimLinePosition,
                                                    this.BlockName);
                if (ReferenceDim != null && result.ReferenceDim != null)
                {
                    result.ReferenceDim.TextPrefix = ReferenceDim.TextPrefix;
                    result.ReferenceDim.TextSuffix = ReferenceDim.TextSuffix;
                    result.ReferenceDim.TextOverride = ReferenceDim.TextOverride;
                }
                return result;
            }
            return null;
        }
        #endregion
        #region method protected
        /// <summary>
        /// Every call builds a fresh Block and replaces _DimensionBlock with it. The reference must
        /// be a RadialDim because of the cast that follows.
        /// </summary>
        protected override void RegenBlock(Environment model)
        {
            if (ReferenceDim == null)
            {
                throw new ArgumentException("Dimension block generate error: dimension reference is null");
            }
            Block dimblk = new Block(BlockName, Point3D.Origin);

            RadialDim radialDim = ReferenceDim as RadialDim;
            // The prefix is forced to "R" on every regeneration, so a prefix set earlier on the
            // reference is overwritten here.
            radialDim.TextPrefix = "R";
            bool dimLinePositionIsOutside = false;

            // The position counts as outside only when it lies strictly farther from the center
            // than the measured distance. A position exactly on the circle takes the inside
            // branch.
            if (radialDim.InsertionPoint.DistanceTo(radialDim.DimLinePosition) > radialDim.Distance)
                dimLinePositionIsOutside = true;

            // This is a unit vector from the center toward the position where the user placed the
            // dimension line. Both branches orient the arrow and text from it.
            Vector3D dimDirection = new Vector3D(radialDim.InsertionPoint, radialDim.DimLinePosition); dimDirection.Normalize();
            Vector3D txtDirection = new Vector3D(0, 0, 0);
            Text.alignmentType txtAlign = Text.alignmentType.BaselineCenter;

            Text txtDim = null;
            Point3D dimPoint = radialDim.InsertionPoint.Clone() as Point3D;
            // dimPoint is the center moved along dimDirection by the measured value, which is
            // where the arrow tip is placed.
            dimPoint.TransformBy(new Translation(this.GetMeasurement() * dimDirection));

            TextStyle txStyle;
            // An existing "COTATION" style is reused. Otherwise it is built from settings, with
            // the font defaulting to Arial and bold, italic and underline each added only when its
            // setting is "1". It is then added to the model so later regenerations find it.
            if (model.TextStyles != null && model.TextStyles.Contains("COTATION"))
                txStyle = model.TextStyles["COTATION"];
            else
            {
                string fontName = IxreZa.IxreZa.DefaultSettings.GetPROFIRSTSetting("Settings", "CotationNom", "Arial");
                txStyle = new TextStyle("COTATION", fontName, FontStyle.Regular, 1);
                string setting = IxreZa.IxreZa.DefaultSettings.GetPROFIRSTSetting("Settings", "CotationGras", "0");
                if (setting == "1")
                    txStyle.Style = txStyle.Style | FontStyle.Bold;
                setting = IxreZa.IxreZa.DefaultSettings.GetPROFIRSTSetting("Settings", "CotationItalique", "0");
                if (setting == "1")
                    txStyle.Style = txStyle.Style | FontStyle.Italic;
                setting = IxreZa.IxreZa.DefaultSettings.GetPROFIRSTSetting("Settings", "CotationSouligne", "0");
                if (setting == "1")
                    txStyle.Style = txStyle.Style | FontStyle.Underline;

                model.TextStyles.Add(txStyle);
            }
            string text = GetDimensionText();

            Point3D A = new Point3D();
            Point3D B = new Point3D();
            if (dimLinePositionIsOutside)
            {
                // Outside the circle the text runs horizontally. It is left-aligned and extends to
                // the right when the dimension points right or straight up or down, and
                // right-aligned and extends to the left otherwise.
                if (dimDirection.X >= 0)
                {
                    txtAlign = Text.alignmentType.BottomLeft;
                    txtDirection.X = 1;
                    txtDirection.Y = 0;
                }
                else
                {
                    txtAlign = Text.alignmentType.BottomRight;
                    txtDirection.X = -1;
                    txtDirection.Y = 0;
                }

                Point3D pInt = radialDim.InsertionPoint.Clone() as Point3D;
                // pInt and pExt lie one radius on either side of the center, so their separation
                // is the diameter.
                pInt.TransformBy(new Translation(radialDim.Radius * dimDirection));
                Point3D pExt = radialDim.InsertionPoint.Clone() as Point3D;
                pExt.TransformBy(new Translation(-radialDim.Radius * dimDirection));
                elementPositionType arrowsLocation = elementPositionType.Inside;
                // With the default setting, triangle arrows are moved outside when the diameter is
                // under four arrow lengths. For example, with an arrow length of 2.5 and a radius
                // of 4, the diameter is 8, which is below 10, so the arrows go outside.
                if (DimensionStyle.ArrowsLocation == elementPositionType.Default)
                {
                    if ((this.DimensionStyle.ArrowsType == ArrowType.Triangle ||
                        this.DimensionStyle.ArrowsType == ArrowType.FilledTriangle) &&
                        pInt.DistanceTo(pExt) < (4 * this.DimensionStyle.ArrowLength))
                    {
                        arrowsLocation = elementPositionType.Outside;
                    }
                }
                else
                {
                    arrowsLocation = DimensionStyle.ArrowsLocation;
                }
                // The arrow points back toward the center. GetArrow returns through A and B the
                // two points the leader can start from.
                var arrow = GetArrow(dimPoint, -1 * dimDirection, arrowsLocation, DimensionStyle, radialDim.LayerName, model, ref A, ref B);
                dimblk.Entities.Add(arrow);

                // The text is raised by TextOffset above the dimension-line position and shifted
                // by TextOffset in the reading direction.
                txtDim = new Text(new Point3D(radialDim.DimLinePosition.X, radialDim.DimLinePosition.Y + DimensionStyle.TextOffset, radialDim.DimLinePosition.Z) + DimensionStyle.TextOffset * txtDirection,
                                        text,
                                        DimensionStyle.TextSize,
                                        txtAlign,
                                        txStyle.Name);
                // The text is regenerated here so that BoxSize reflects the actual string. Its X
                // extent sets the length of the shoulder drawn under the text.
                txtDim.Regen(new RegenParams(tolerance, model));
                double heightText = txtDim.BoxSize.X;

                Point3D[] pts = new Point3D[3];
                // The leader starts at A when the arrows are inside and at B otherwise. It then
                // runs to the dimension-line position and continues horizontally under the text
                // for 2 × TextOffset plus the text width.
                if (arrowsLocation == elementPositionType.Inside)
                    pts[0] = A;
                else
                    pts[0] = B;
                pts[1] = radialDim.DimLinePosition.Clone() as Point3D; // Positionné sur le texte
                pts[2] = (pts[1].Clone() as Point3D) + ((2 * DimensionStyle.TextOffset + heightText) * txtDirection);

                LinearPath ln = new LinearPath(pts);
                ln.LayerName = radialDim.LayerName;
                ln.ColorMethod = colorMethodType.byEntity;
                ln.Color = DimensionStyle.DimensionLineColor;
                dimblk.Entities.Add(ln);
            }
            else
            {
                // Inside the circle the text runs perpendicular to the radius, with the sign and
                // alignment chosen per quadrant. For example, a direction of (0.6, 0.8) falls in
                // the first quadrant, which gives a text direction of (0.8, -0.6) with BottomLeft
                // alignment.
                if (dimDirection.X >= 0)
                {
                    if (dimDirection.Y >= 0)
                    {
                        txtAlign = Text.alignmentType.BottomLeft;
                        txtDirection.X = dimDirection.Y;
                        txtDirection.Y = -dimDirection.X;
                    }
                    else
                    {
                        txtAlign = Text.alignmentType.TopLeft;
                        txtDirection.X = -dimDirection.Y;
                        txtDirection.Y = dimDirection.X;
                    }
                }
                else
                {
                    if (dimDirection.Y >= 0)
                    {
                        txtAlign = Text.alignmentType.BottomRight;
                        txtDirection.X = -dimDirection.Y;
                        txtDirection.Y = dimDirection.X;
                    }
                    else
                    {
                        txtAlign = Text.alignmentType.TopRight;
                        txtDirection.X = dimDirection.Y;
                        txtDirection.Y = -dimDirection.X;
                    }
                }
                var arrow = GetArrow(dimPoint, dimDirection, elementPositionType.Inside, DimensionStyle, radialDim.LayerName, model, ref A, ref B);
                dimblk.Entities.Add(arrow);
                // The radius line starts OriginOffset away from the center along the dimension
                // direction and ends at the arrow point A.
                Line ln = new Line(radialDim.InsertionPoint + DimensionStyle.OriginOffset * dimDirection, A);

                ln.LayerName = radialDim.LayerName;
                ln.ColorMethod = colorMethodType.byEntity;
                ln.Color = DimensionStyle.DimensionLineColor;

                dimblk.Entities.Add(ln);

                txtDim = new Text(new Point3D(radialDim.DimLinePosition.X, radialDim.DimLinePosition.Y, radialDim.DimLinePosition.Z) + DimensionStyle.TextOffset * txtDirection,
                                        text,
                                        DimensionStyle.TextSize,
                                        txtAlign,
                                        txStyle.Name);


            }

            // Text from either branch gets the style's text color and the reference's layer before
            // being added to the block.
            if (txtDim != null)
            {
                txtDim.ColorMethod = colorMethodType.byEntity;
                txtDim.Color = DimensionStyle.DimensionTextColor;
                txtDim.LayerName = radialDim.LayerName;
                dimblk.Entities.Add(txtDim);
            }
            // _DimensionBlock has to be set before base.RegenBlock runs, because the base step
            // works from that field.
            this._DimensionBlock = dimblk;
            base.RegenBlock(model);
        }

        /// <summary>
        /// The entries use the DXF extended-data group codes: 1001 for the application name and
        /// 1000 for strings. The strings are a radial-dimension marker followed by the block name,
        /// and they are attached to the reference dimension's Autodesk properties. Nothing is
        /// written when there is no reference.
        /// </summary>
        public override void FillXData()
        {
            if (ReferenceDim == null)
                return;

            List<KeyValuePair<short, object>> myXdataList = new List<KeyValuePair<short, object>>();
            myXdataList.Add(new KeyValuePair<short, object>(1001, "PFCADApp"));
            myXdataList.Add(new KeyValuePair<short, object>(1000, "RADIALDIMBLK"));

            myXdataList.Add(new KeyValuePair<short, object>(1000, BlockName));

            ReferenceDim.AutodeskProperties = new AutodeskMiscProperties(myXdataList);
        }

        #endregion
        #region serialization
        /// <summary>
        /// Restores ReferenceDim, which GetObjectData stores under the same key after the base
        /// data.
        /// </summary>
        public PFRadialDim(SerializationInfo info, StreamingContext ctxt) : base(info, ctxt)
        {
            this.ReferenceDim = info.GetValue("ReferenceDim", typeof(RadialDim)) as Dimension;
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue("ReferenceDim", ReferenceDim);
        }

        #endregion
    }
}
