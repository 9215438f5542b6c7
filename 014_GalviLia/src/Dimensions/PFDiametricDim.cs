/*
 * Builds a circle's diameter dimension as a block of arrows, lines and text, driven by an Eyeshot
 * DiametricDim kept in ReferenceDim. CreateNew picks a free block name, regenerates the block at
 * once and may move the dimension onto a dedicated layer. CreateNewClone instead reuses an
 * existing block looked up by name, so that block must already be in model.Blocks. Clone rebuilds
 * the circle from ReferenceDim and goes through CreateNewClone. RegenBlock reads ReferenceDim and
 * DimensionStyle to lay out the geometry, and serialization stores ReferenceDim next to the base
 * data.
 */
using System;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System.Drawing;
using IxreZa;
using System.Linq;
using System.Runtime.Serialization;
using System.Collections.Generic;
using Environment = devDept.Eyeshot.Environment;

namespace GalviLia.Dimensions
{
    [Serializable()]
    public class PFDiametricDim : PFDim
    {
        // Create a PF diametric dimension by cloning 
        public static PFDiametricDim CreateNewClone(Environment model,
                                                    PFDimStyle style,
                                                    Circle orientedCircle, 
                                                    Point3D dimLinePosition,
                                                    string BlkName)
        {
            // Inserted at the origin with no rotation, because RegenBlock places the block
            // entities at their model coordinates around a block base point at the origin.
            PFDiametricDim dim = new PFDiametricDim(Point3D.Origin, BlkName, 0);
            dim.DimensionStyle = style;
            dim.ReferenceDim = new DiametricDim(orientedCircle, dimLinePosition, style.TextSize);

            dim._Model = model;
            // No RegenBlock here: the clone points to the same block definition as the source
            // dimension.
            dim._DimensionBlock = model.Blocks[BlkName];

            return dim;
        }

        // Create a new PF diametric dimension
        public static PFDiametricDim CreateNew(Environment model,
                                               PFDimStyle style,
                                               Circle orientedCircle,
                                               Point3D dimLinePosition)
        {
            // The candidate number is the count of blocks whose names start with "Dimension - ",
            // plus one. For example, with "Dimension - 1" and "Dimension - 3" present, the count
            // is 2, so "Dimension - 3" is tried first; it exists, so the loop moves on to
            // "Dimension - 4".
            string blkName = String.Format("Dimension - {0}", model.Blocks.Count(x => x.Name.StartsWith("Dimension - ")) + 1);
            // v starts at the same number used in blkName, so ++v in the loop tries the next
            // integer until a name is free.
            int v = model.Blocks.Count(x => x.Name.StartsWith("Dimension - ")) + 1;
            while(model.Blocks.Contains(blkName))
            {
                blkName = String.Format("Dimension - {0}", ++v);
            }
            PFDiametricDim dim = new PFDiametricDim(Point3D.Origin, blkName, 0);
            dim.DimensionStyle = style;
            dim.ReferenceDim = new DiametricDim(orientedCircle, dimLinePosition, style.TextSize);

            // The geometry is built before the layer is set below, so entities inside the block
            // take the reference dimension's layer name, not the one assigned here.
            dim.RegenBlock(model);

            if(style.UseDimensionLayer)
            {
                // The layer is created only once, coloured with the dimension line colour; it was
                // just appended, so it is found at Count - 1.
                if (!model.Layers.Contains(IxreZa.IxreZa.DefaultSettings.Texts[374]))
                {
                    model.Layers.Add(IxreZa.IxreZa.DefaultSettings.Texts[374]);
                    model.Layers[model.Layers.Count - 1].Color = dim.DimensionStyle.DimensionLineColor;
                }
                
                dim.LayerName = IxreZa.IxreZa.DefaultSettings.Texts[374];
            }

            return dim;
        }
		
        public PFDiametricDim(BlockReference another) : base(another) { }
        protected PFDiametricDim(Point3D insPoint, string blockName, double rotationAngleInRadians)
            : base(insPoint, blockName, rotationAngleInRadians)
        {
        }

        /// <summary>
        /// Rebuilds the circle on the XY plane from the reference insertion point's X and Y, with
        /// radius Distance / 2, so any Z of the centre is dropped. Returns null when there is no
        /// reference dimension.
        /// </summary>
        public override Object Clone()
        {
            if (ReferenceDim != null)
            {
                PFDiametricDim dim = CreateNewClone(this._Model, this.DimensionStyle,
                    new Circle(devDept.Geometry.Plane.XY, new Point2D(((Point2D)ReferenceDim.InsertionPoint).X,
                         ((Point2D)ReferenceDim.InsertionPoint).Y),
                    ReferenceDim.Distance / 2),
                    ReferenceDim.DimLinePosition,
                    this.BlockName);

                if (ReferenceDim != null && dim.ReferenceDim != null)
                {
                    // Only prefix, suffix and override text are carried over; everything else
                    // comes from the style and the geometry passed to CreateNewClone.
                    dim.ReferenceDim.TextPrefix = ReferenceDim.TextPrefix;
                    dim.ReferenceDim.TextSuffix = ReferenceDim.TextSuffix;
                    dim.ReferenceDim.TextOverride = this.ReferenceDim.TextOverride;
                }

                return dim;
            }
            return null;
        }


        // Method to regenerate the dimension block
        protected override void RegenBlock(Environment model)
        {
            // Regeneration cannot proceed without the reference, since every position below is
            // derived from it.
            if (ReferenceDim == null)
                throw new ArgumentException("Dimension block generate error: dimension reference is null");

            // Create Block
            Block blk = new Block(BlockName, Point3D.Origin);

            // Allows to access to needed DiametricDim properties
            DiametricDim dim = ReferenceDim as DiametricDim;           

            // Compute the distance and direction vector beween the InsertionPoint and the DimLinePosition
            dim.TextPrefix = "ø";
            // Distance is the diameter, so reach is the radius. For example, Distance 10 gives
            // reach 5, and a dimension line position 7 units from the centre takes the outside
            // layout.
            double reach = ReferenceDim.Distance / 2;
            bool outLink = false;

            // A position exactly on the circle counts as inside.
            if (dim.InsertionPoint.DistanceTo(dim.DimLinePosition) > reach)
                outLink = true;

            // The unit vector from the centre toward the dimension line position gives the axis on
            // which both arrow tips sit.
            Vector3D direction = new Vector3D(dim.InsertionPoint, dim.DimLinePosition);
            direction.Normalize();

            // Text Direction and AlignmentType
            Vector3D textDirection = new Vector3D(0, 0, 0);
            Text.alignmentType textAlignment = Text.alignmentType.TopCenter;

            // Create arrows and dimLine
            Text dimText = null;
            TextStyle ts;

            // The "COTATION" text style is reused when it exists; otherwise it is built from
            // settings and registered, so later regenerations find it.
            if (model.TextStyles != null && model.TextStyles.Contains("COTATION"))
                ts = model.TextStyles["COTATION"];

            else
            {

                string fontname = IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "CotationNom", "Arial");

                ts = new TextStyle("COTATION", fontname, System.Drawing.FontStyle.Regular, 1);


                // Each setting equal to "1" ORs one font style bit onto the regular style; any
                // other value leaves it unset.
                if (IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "CotationGras", "0") == "1")
                    ts.Style = ts.Style | FontStyle.Bold;

                if (IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "CotationItalique", "0") == "1")
                    ts.Style = ts.Style | FontStyle.Italic;

                if (IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "CotationSouligne", "0") == "1")
                    ts.Style = ts.Style | FontStyle.Underline;

                model.TextStyles.Add(ts);
                
            }
                

            // Cloned so that translating the tip does not move the reference's insertion point;
            // the two tips are the ends of the diameter along direction.
            Point3D posRight = dim.InsertionPoint.Clone() as Point3D;
            posRight.TransformBy(new Translation(reach * direction));

            Point3D posLeft = dim.InsertionPoint.Clone() as Point3D;
            posLeft.TransformBy(new Translation(-reach * direction));

            // The "ø" prefix set above has to be in place before the dimension text is read here.
            string text = this.GetDimensionText();

            // Placeholders, overwritten by the out parameters of GetArrow, which return the inner
            // and outer end points of each arrow.
            Point3D posInLeft = new Point3D(0, 0, 0);
            Point3D posOutLeft = new Point3D(0, 0, 0);
            Point3D posInRight = new Point3D(0, 0, 0);
            Point3D posOutRight = new Point3D(0, 0, 0);

            // Dimension line position outside the circle
            if (outLink)
            {
                // Compute TextAligment
                if (direction.X >= 0)
                {
                    // Right oriented
                    textAlignment = Text.alignmentType.BaselineLeft;
                    // Outside the circle the text is horizontal, reading away from the circle on
                    // the side of the dimension line position.
                    textDirection.X = 1.0f; textDirection.Y = 0.0f;
                }
                else
                {
                    // Left oriented
                    textAlignment = Text.alignmentType.BaselineRight;
                    textDirection.X = -1.0f; textDirection.Y = 0.0f;
                }

                // Compute arrow type and get arrow Blocks
                elementPositionType arType = elementPositionType.Outside;

                // if dim is small and arrows are triangles or filled triangles, change the arrow position
                if (DimensionStyle.ArrowsLocation == elementPositionType.Optimized)
                {
                    // With optimized placement, triangle arrows go inside when the diameter is
                    // under four arrow lengths, otherwise outside. For example, arrow length 2.5
                    // gives a threshold of 10, so a diameter of 8 uses Inside.
                    if ((DimensionStyle.ArrowsType == ArrowType.Triangle ||
                         DimensionStyle.ArrowsType == ArrowType.FilledTriangle) &&
                        (posRight.DistanceTo(posLeft) < 4.0f * DimensionStyle.ArrowLength))
                    {
                        arType = elementPositionType.Inside;
                    }
                }
                else
                    arType = DimensionStyle.ArrowsLocation;


                BlockReference arBlockRight = PFDim.GetArrow(posRight, -direction, arType, DimensionStyle, dim.LayerName, model, out posInRight, out posOutRight);
                blk.Entities.Add(arBlockRight);

                BlockReference arBlockLeft = PFDim.GetArrow(posLeft, direction, arType, DimensionStyle, dim.LayerName, model, out posInLeft, out posOutLeft);
                blk.Entities.Add(arBlockLeft);

                Line dimLine2 = null;
                // The line between the arrows joins their outer points for outside arrows and
                // their inner points otherwise.
                if (arType == elementPositionType.Outside)
                    dimLine2 = new Line(posOutRight, posOutLeft);
                else
                    dimLine2 = new Line(posInRight, posInLeft);

                dimLine2.LayerName = dim.LayerName;
                dimLine2.ColorMethod = colorMethodType.byEntity;
                dimLine2.Color = DimensionStyle.DimensionLineColor;
                blk.Entities.Add(dimLine2);

                // OutLink text, on dim line, in front of arrow
                dimText = new Text(
                    new Point3D(
                        ((Point2D)dim.DimLinePosition).X,
                        ((Point2D)dim.DimLinePosition).Y + DimensionStyle.TextOffset,
                        dim.DimLinePosition.Z) + DimensionStyle.TextOffset * textDirection,
                    text, DimensionStyle.TextSize, textAlignment, ts.Name);

                // Compute BoundBox for dimText 
                dimText.Regen(new RegenParams(tolerance, model));
                double textWidth = dimText.BoxSize.X;

                // outLink line
                Point3D[] pts = new Point3D[3];
                // The leader starts at the right arrow's end opposite the one used by the
                // dimension line.
                if (arType == elementPositionType.Outside)
                    pts[0] = posInRight;
                else
                    pts[0] = posOutRight;

                pts[1] = dim.DimLinePosition.Clone() as Point3D;
                // The leader runs horizontally past the text by one offset on each side. For
                // example, offset 1 and text width 6 give 8 units.
                pts[2] = (pts[1].Clone() as Point3D) + (2 * DimensionStyle.TextOffset + textWidth) * textDirection;

                LinearPath outLine = new LinearPath(pts);

                outLine.LayerName = dim.LayerName;
                outLine.ColorMethod = colorMethodType.byEntity;
                outLine.Color = DimensionStyle.DimensionLineColor;

                blk.Entities.Add(outLine);

            }
            //  both arrows on both side of dimLine
            else
            {
                // Compute TextAligment
                if (direction.X >= 0)
                {
                    // Inside the circle the text direction is the line direction turned by 90
                    // degrees, with the sense picked by quadrant. For example, direction (0.6,
                    // 0.8) gives MiddleLeft with text direction (0.8, -0.6).
                    if (direction.Y >= 0)
                    {
                        // Top right oriented
                        textAlignment = Text.alignmentType.MiddleLeft;
                        textDirection.X = direction.Y; textDirection.Y = -direction.X;
                    }
                    else
                    {
                        // buttom right oriented
                        textAlignment = Text.alignmentType.BaselineLeft;
                        textDirection.X = -direction.Y; textDirection.Y = direction.X;
                    }
                }
                else
                {
                    if (direction.Y >= 0)
                    {
                        //top left oriented
                        textAlignment = Text.alignmentType.MiddleRight;
                        textDirection.X = -direction.Y; textDirection.Y = direction.X;
                    }
                    else
                    {
                        // bottom left oriented
                        textAlignment = Text.alignmentType.BaselineRight;
                        textDirection.X = direction.Y; textDirection.Y = -direction.X;
                    }
                }

                // Compute arrow type and get arrow Blocks
                elementPositionType arType = elementPositionType.Outside;

                // The arrow directions are the reverse of the outside layout: direction at the
                // right tip and -direction at the left tip.
                BlockReference arBlockRight = PFDim.GetArrow(posRight, direction, arType, DimensionStyle, dim.LayerName, model, out posInRight, out posOutRight);
                blk.Entities.Add(arBlockRight);

                arBlockRight = PFDim.GetArrow(posLeft, -direction, arType, DimensionStyle, dim.LayerName, model, out posInLeft, out posOutLeft);
                blk.Entities.Add(arBlockRight);

                // The dimension line joins the inner arrow points and crosses the centre.
                Line dimLine = new Line(posInRight, posInLeft);
                dimLine.LayerName = dim.LayerName;
                dimLine.ColorMethod = colorMethodType.byEntity;
                dimLine.Color = DimensionStyle.DimensionLineColor;
                blk.Entities.Add(dimLine);



                // The text is placed at the dimension line position, shifted TextOffset along the
                // perpendicular text direction, with no vertical raise.
                dimText = new Text(
                    new Point3D(
                        ((Point2D)dim.DimLinePosition).X,
                        ((Point2D)dim.DimLinePosition).Y,
                        dim.DimLinePosition.Z) + DimensionStyle.TextOffset * textDirection,
                    text, DimensionStyle.TextSize, textAlignment, ts.Name);

            }

            // Both branches assign dimText; the styling here is shared by both layouts.
            if (dimText != null)
            {
                dimText.ColorMethod = colorMethodType.byEntity;
                dimText.Color = DimensionStyle.DimensionTextColor;
                dimText.LayerName = dim.LayerName;
                blk.Entities.Add(dimText);
            }

            // The new block must be stored before the base RegenBlock runs, so the base works on
            // this block.
            this._DimensionBlock = blk;
            base.RegenBlock(model);
        }

        /// <summary>
        /// Does nothing without a reference. The entries use DXF extended data group codes: 1001
        /// for the application name and 1000 for strings, here a type tag followed by the block
        /// name.
        /// </summary>
        public override void FillXData()
        {
            if (ReferenceDim == null)
                return;

            List<KeyValuePair<short, object>> xdataList = new List<KeyValuePair<short, object>>();
            xdataList.Add(new KeyValuePair<short, object>(1001, "PFCADApp"));
            xdataList.Add(new KeyValuePair<short, object>(1000, "DIAMETRICDIMBLK"));
            xdataList.Add(new KeyValuePair<short, object>(1000, this.BlockName));
            ReferenceDim.AutodeskProperties = new AutodeskMiscProperties(xdataList);
        }

        #region Serialisation
		public PFDiametricDim(SerializationInfo info, StreamingContext ctxt)  : base (info, ctxt)
        {
                        // Reads the same "ReferenceDim" key that GetObjectData writes.
                        ReferenceDim = info.GetValue("ReferenceDim", typeof(DiametricDim)) as Dimension;
        }
        
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Base data is written first, then the reference dimension under the key the
            // deserializing constructor expects.
            base.GetObjectData(info, context);
            info.AddValue("ReferenceDim", ReferenceDim);
        }
        #endregion
    }
}
