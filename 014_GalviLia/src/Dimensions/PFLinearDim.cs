/*
 * Draws a linear dimension as a block of plain entities built from a wrapped LinearDim, and
 * inserts it as a block reference. CreateNew picks an unused block name, sets the style and
 * reference dimension, then calls RegenBlock. RegenBlock projects the two measured points onto the
 * dimension line position and builds extension lines, arrows, the dimension line, text and an
 * optional leader line. Clone goes through CreateNewClone, which reuses the existing block
 * definition by name and does not regenerate it. The reference dimension is also what the custom
 * serialization saves and what FillXData tags with extended data.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using Text = devDept.Eyeshot.Entities.Text;
using Environment = devDept.Eyeshot.Environment;
using IxreZa;

namespace GalviLia.Dimensions
{
    /// <summary>
    /// Keeps its geometry in ReferenceDim (a LinearDim), and RegenBlock rebuilds the block contents
    /// from it; serialization uses the custom constructor and GetObjectData below.
    /// </summary>
    [Serializable]
    public class PFLinearDim : PFDim
    {
        //static method to create new dimension using a specific model and plane
        protected static PFLinearDim CreateNewClone(Environment model, PFDimStyle style, Plane drawingPlane, Point3D extLine1, Point3D extLine2, Point3D dimLinePosition, string BlkName)
        {
            // create new dimension (parameters to compute geometry will be assigned later in code)
            PFLinearDim dim = new PFLinearDim(Point3D.Origin, BlkName, 0);

            // assign dimension style
            dim.DimensionStyle = style;

            // create internal devDept LinearDim instance
            dim.ReferenceDim = new LinearDim(drawingPlane, extLine1, extLine2, dimLinePosition, style.TextSize);
            // The model and the already registered block named BlkName are stored directly, so the
            // clone points at the same block definition instead of building a new one.
            dim._Model = model;
            dim._DimensionBlock = model.Blocks[BlkName];

            return dim;
        }

        // static method to create new dimension using a specific drawing plane
        public static PFLinearDim CreateNew(Environment model, PFDimStyle style, Plane drawingPlane, Point3D extLine1, Point3D extLine2, Point3D dimLinePosition)
        {
            // find first free name to use for the new dimension block Dimension - #
            int nameNbr = model.Blocks.Count(x => x.Name.StartsWith("Dimension - ")) + 1;
            string name = string.Format("Dimension - {0}", nameNbr);
            while (model.Blocks.Contains(name))
                name = string.Format("Dimension - {0}", ++nameNbr);

            // create new dimension (parameters to compute geometry will be assigned later in code)
            PFLinearDim dim = new PFLinearDim(Point3D.Origin, name, 0);

            // assign dimension style
            dim.DimensionStyle = style;

            // create internal devDept LinearDim instance
            dim.ReferenceDim = new LinearDim(drawingPlane, extLine1, extLine2, dimLinePosition, style.TextSize);

            // generate block
            dim.RegenBlock(model);

            //We now use a layer to store dims
            if (style.UseDimensionLayer)
            {
                // The dimension layer name comes from the settings text table; the layer is added
                // only when missing, and its colour is set only on creation.
                if (!model.Layers.Contains(IxreZa.IxreZa.DefaultSettings.Texts[374]))
                {
                    model.Layers.Add(IxreZa.IxreZa.DefaultSettings.Texts[374]);
                    // Indexes the last layer in the collection, which the code takes to be the one
                    // just added.
                    model.Layers[model.Layers.Count - 1].Color = dim.DimensionStyle.DimensionLineColor;
                }
                dim.LayerName = IxreZa.IxreZa.DefaultSettings.Texts[374];
            }
            return dim;
        }

        // constructor
        public PFLinearDim(BlockReference another)
            : base(another)
        {

        }
        // constructor
        protected PFLinearDim(Point3D insPoint, string blockName, double rotationAngleInRadians)
            : base(insPoint, blockName, rotationAngleInRadians)
        {

        }

        #region class methods
        // clone method override
        public override object Clone()
        {
            // Returns null when there is no reference dimension or when it is not a LinearDim.
            if (ReferenceDim != null)
            {
                LinearDim refDim = ReferenceDim as LinearDim;
                if (refDim != null)
                {
                    PFLinearDim clone = PFLinearDim.CreateNewClone(_Model, DimensionStyle, refDim.Plane, refDim.ExtLine1, refDim.ExtLine2, ReferenceDim.DimLinePosition, this.BlockName);

                    //Set the override text
                    if (ReferenceDim != null && clone.ReferenceDim != null)
                    {
                        // These are copied after CreateNewClone because the LinearDim it builds
                        // starts without the source's prefix, suffix and override text.
                        clone.ReferenceDim.TextPrefix = ReferenceDim.TextPrefix;
                        clone.ReferenceDim.TextSuffix = ReferenceDim.TextSuffix;
                        clone.ReferenceDim.TextOverride = ReferenceDim.TextOverride;
                    }
                    return clone;

                }
            }
            return null;
        }

        // block regeneration override
        protected override void RegenBlock(Environment model)
        {
            // RegenBlock needs ReferenceDim set first, which is why CreateNew assigns it before
            // calling RegenBlock.
            if (ReferenceDim == null)
                throw new ArgumentException("Dimension block generate error: dimension reference is null");

            // create new block, insert point is 0,0,0 // dimension block is always constructed on XY plane
            Block dimBlk = new Block(this.BlockName, Point3D.Origin);

            // initial dimension line placement
            LinearDim refLinearDim = ReferenceDim as LinearDim;
            // The length is the larger distance from either measured point to the dimension line
            // position, so lines of that half-length along the plane's Y axis can reach it.
            // Example: points (0,0) and (10,0) with the position at (5,3) give about 5.83, so ext1
            // runs from (0,-5.83) to (0,5.83).
            double lineLen = Math.Max(refLinearDim.ExtLine1.DistanceTo(refLinearDim.DimLinePosition), refLinearDim.ExtLine2.DistanceTo(refLinearDim.DimLinePosition));

            Line ext1 = new Line(refLinearDim.ExtLine1 - lineLen * refLinearDim.Plane.AxisY, refLinearDim.ExtLine1 + lineLen * refLinearDim.Plane.AxisY);
            double param = 0;
            // Projecting (5,3) onto that line gives (0,3) as pt1, and pt2 becomes (10,3); a failed
            // projection aborts the whole regeneration.
            if (!ext1.Project(refLinearDim.DimLinePosition, out param))
                throw new ArgumentException("Dimension block generate error: unable to compute geometry");

            Point3D pt1 = ext1.PointAt(param);

            Line ext2 = new Line(refLinearDim.ExtLine2 - lineLen * refLinearDim.Plane.AxisY, refLinearDim.ExtLine2 + lineLen * refLinearDim.Plane.AxisY);
            param = 0;
            if (!ext2.Project(refLinearDim.DimLinePosition, out param))
                throw new ArgumentException("Dimension block generate error: unable to compute geometry");

            Point3D pt2 = ext2.PointAt(param);

            // extension lines
            Vector3D vDir = new Vector3D(refLinearDim.ExtLine1, pt1);
            vDir.Normalize();
            // The extension line starts OriginOffset away from the measured point and overshoots
            // the dimension line by ExtensionSize. With offset 1 and size 2 it runs from (0,1) to
            // (0,5).
            Line baseline1 = new Line(refLinearDim.ExtLine1 + DimensionStyle.OriginOffset * vDir, pt1 + DimensionStyle.ExtensionSize * vDir);

            baseline1.LayerName = refLinearDim.LayerName;
            // With colour by layer, the layer colour is what is displayed, and the stored Color is
            // kept on the entity.
            baseline1.ColorMethod = colorMethodType.byLayer;
            baseline1.Color = DimensionStyle.DimensionLineColor;
            dimBlk.Entities.Add(baseline1);

            // vDir is overwritten with the second extension direction, and the text placement
            // below uses this value.
            vDir = new Vector3D(refLinearDim.ExtLine2, pt2);
            vDir.Normalize();
            Line baseline2 = new Line(refLinearDim.ExtLine2 + DimensionStyle.OriginOffset * vDir, pt2 + DimensionStyle.ExtensionSize * vDir);
            baseline2.LayerName = refLinearDim.LayerName;
            baseline2.ColorMethod = colorMethodType.byLayer;
            baseline2.Color = DimensionStyle.DimensionLineColor;
            dimBlk.Entities.Add(baseline2);

            // dimension line
            Vector3D vDimDir = new Vector3D(pt1, pt2);
            vDimDir.Normalize();

            // The sign flips the direction handed to GetArrow for both ends; a style location of
            // external gives -1.
            double arrowSign = 1;
            if (DimensionStyle.ArrowsLocation == elementPositionType.external)
                arrowSign = -1;

            elementPositionType arrowType = elementPositionType.internalit;
            if (DimensionStyle.ArrowsLocation == elementPositionType.best_fit)
            {
                // Best fit switches to external only for triangle arrows on a short line. With
                // ArrowLength 2.5, a line of length 8 is under 10, so the arrows go outside;
                // otherwise best fit keeps internalit with sign 1.
                if ((DimensionStyle.ArrowsType == ArrowType.Triangle || DimensionStyle.ArrowsType == ArrowType.FilledTriangle) && pt1.DistanceTo(pt2) < 4 * DimensionStyle.ArrowLength)
                {
                    arrowType = elementPositionType.external;
                    arrowSign = -1;
                }
            }
            else
                arrowType = DimensionStyle.ArrowsLocation;

            // line ends
            Point3D twinVtx1 = new Point3D(0, 0, 0);
            Point3D twinVtx2 = new Point3D(0, 0, 0);
            // GetArrow also returns two vertices per end. The first of each pair (twinVtx1,
            // twinVtx3) ends the dimension line, and the second (twinVtx2, twinVtx4) anchors the
            // leader line and sets addedSize.
            BlockReference arrow = GetArrow(pt1, -arrowSign * vDimDir, arrowType, DimensionStyle, refLinearDim.LayerName, model, out twinVtx1, out twinVtx2);
            dimBlk.Entities.Add(arrow);

            Point3D twinVtx3 = new Point3D(0, 0, 0);
            Point3D twinVtx4 = new Point3D(0, 0, 0);
            arrow = GetArrow(pt2, arrowSign * vDimDir, arrowType, DimensionStyle, refLinearDim.LayerName, model, out twinVtx3, out twinVtx4);
            dimBlk.Entities.Add(arrow);

            // The dimension line joins the arrow vertices, not pt1 and pt2, so it stops where the
            // arrows give it room.
            Line dimBase = new Line(twinVtx1, twinVtx3);
            dimBase.LayerName = refLinearDim.LayerName;
            dimBase.ColorMethod = colorMethodType.byLayer;
            dimBase.Color = DimensionStyle.DimensionLineColor;
            dimBlk.Entities.Add(dimBase);

            Text text = null;
            Point3D qpos = null;

            TextStyle tStltPFCAD;
            // An existing COTATION style is reused. Otherwise one is built from the settings (font
            // defaulting to Arial, and "1" flags adding bold, italic or underline) and added to
            // the model, so later regenerations find it.
            if (model.TextStyles != null && model.TextStyles.Contains("COTATION"))
            {
                tStltPFCAD = model.TextStyles["COTATION"];
            }
            else
            {
                string fontname = IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "CotationNom", "Arial");
                tStltPFCAD = new TextStyle("COTATION", fontname, System.Drawing.FontStyle.Regular, 1d);

                if (IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "CotationGras", "0") == "1")
                    tStltPFCAD.Style = tStltPFCAD.Style | System.Drawing.FontStyle.Bold;
                if (IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "CotationItalique", "0") == "1")
                    tStltPFCAD.Style = tStltPFCAD.Style | System.Drawing.FontStyle.Italic;
                if (IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "CotationSouligne", "0") == "1")
                    tStltPFCAD.Style = tStltPFCAD.Style | System.Drawing.FontStyle.Underline;

                model.TextStyles.Add(tStltPFCAD);
            }

            // dimension text
            string dimensionString = GetDimensionText();
            // When the extension direction has a Y component above tolerance, its sign decides
            // "above"; when the extension lines are horizontal, the sign of pt2.Y - pt1.Y decides.
            bool above = true;
            if (Math.Abs(vDir.Y) >= PFDim.tolerance)
                above = Math.Sign(vDir.Y) == 1;
            else
                above = Math.Sign(pt2.Y - pt1.Y) == 1;
            int upSign = 1;

            // With horizontal extension lines the dimension line is vertical. The directions are
            // then fixed to vDir (-1,0,0) and vDimDir (0,1,0), so the text sits to the left and
            // reads upward.
            if (Math.Abs(vDir.Y) >= PFDim.tolerance)
                upSign = Math.Sign(vDir.Y);
            else
            {
                vDir.X = -1;
                vDir.Y = 0;
                vDir.Z = 0;
                vDimDir.X = 0;
                vDimDir.Y = 1;
                vDimDir.Z = 0;

                upSign = 1;
                if (!above)
                {
                    // The ends are swapped so pt1 is the lower one. Example: pt1 (10,8) and pt2
                    // (10,2) become (10,2) and (10,8). twinVtx1 and twinVtx3 are left alone
                    // because the dimension line already used them.
                    Point3D tpt = pt1;
                    pt1 = pt2;
                    pt2 = tpt;
                    Point3D tpt1 = twinVtx2;
                    twinVtx2 = twinVtx4;
                    twinVtx4 = tpt1;
                    above = true;
                }
            }

            double boundary = 0d;
            bool cont = false;
            var textWidth = 0d;

            double rotCorrection = 0d;

            var addedSize = 0d;

            if (arrowType == elementPositionType.external)
            {
                // With external arrows, the text in Free and end positions is pushed further out
                // by the distance from pt1 to twinVtx2.
                addedSize = pt1.DistanceTo(twinVtx2);
            }

            // A plane whose normal points down the Z axis gets half a turn added to the text
            // rotation.
            if (Math.Sign(refLinearDim.Plane.AxisZ.Z) < 0)
            {
                rotCorrection = Math.PI;

            }

            if (DimensionStyle.DimTextPosition == (DimensionTextPosition.Aligned))
            {
                // The text goes at the midpoint of pt1 and pt2 with Z forced to 0, because the
                // block is built on XY, and offset by TextOffset along vDir times upSign.
                qpos = new Point3D((pt1.X + pt2.X) / 2, (pt1.Y + pt2.Y) / 2, 0) + (DimensionStyle.TextOffset * vDir * upSign);
                text = new Text(qpos, dimensionString, DimensionStyle.TextSize, Text.alignmentType.BaselineCenter, tStltPFCAD.Name);
                // Regen runs before BoxSize is read, so textWidth holds the measured width before
                // rotation.
                text.Regen(new RegenParams(PFDim.tolerance, model));
                textWidth = text.BoxSize.X;
                // AngleBetween is unsigned, so multiplying by the sign of vDimDir.Y makes downward
                // directions negative. For vDimDir (0,1,0) the angle is π/2; a horizontal
                // direction gives sign 0 and no rotation.
                text.Rotate(Vector3D.AngleBetween(Vector3D.AxisX, vDimDir) * Math.Sign(vDimDir.Y) + rotCorrection, Vector3D.AxisZ, qpos);

            }
            else if (DimensionStyle.DimTextPosition == DimensionTextPosition.Free)
            {

                // Free text sits at the stored dimension line position, offset by TextOffset plus
                // addedSize.
                qpos = refLinearDim.DimLinePosition.Clone() as Point3D + (DimensionStyle.TextOffset + addedSize) * vDir * upSign;
                text = new Text(qpos, dimensionString, DimensionStyle.TextSize, Text.alignmentType.BaselineCenter, tStltPFCAD.Name);
                text.Regen(new RegenParams(PFDim.tolerance, model));
                textWidth = text.BoxSize.X;
                text.Rotate(Vector3D.AngleBetween(Vector3D.AxisX, vDimDir) * Math.Sign(vDimDir.Y) + rotCorrection, Vector3D.AxisZ, qpos);
                var d1 = refLinearDim.DimLinePosition.DistanceTo(pt1);
                var d2 = refLinearDim.DimLinePosition.DistanceTo(pt2);
                // A sum of distances above the segment length means the position lies beyond an
                // end. Example: pt1 (0,3), pt2 (10,3), position (14,3) gives 14 + 4 > 10; d2 is
                // smaller, so boundary = 4 + width/2 + TextOffset.
                if ((d1 + d2) > pt1.DistanceTo(pt2) + PFDim.tolerance)
                {
                    if (d1 < d2)
                    {
                        // cont marks that the leader starts at twinVtx2 and runs backward past
                        // pt1; otherwise it starts at twinVtx4 and runs forward past pt2.
                        cont = true;

                        boundary = d1 + textWidth / 2 + DimensionStyle.TextOffset;
                    }
                    else
                        boundary = d2 + textWidth / 2 + DimensionStyle.TextOffset;
                }
            }
            else if (DimensionStyle.DimTextPosition == DimensionTextPosition.LeftBelow)
            {
                // LeftBelow text is right-aligned beyond pt1, with a leader of 2·TextOffset +
                // textWidth reaching under it.
                qpos = pt1 - (DimensionStyle.TextOffset + addedSize) * vDimDir + DimensionStyle.TextOffset * vDir * upSign;
                text = new Text(qpos, dimensionString, DimensionStyle.TextSize, Text.alignmentType.BaselineRight, tStltPFCAD.Name);
                text.Regen(new RegenParams(PFDim.tolerance, model));
                textWidth = text.BoxSize.X;
                text.Rotate(Vector3D.AngleBetween(Vector3D.AxisX, vDimDir) * Math.Sign(vDimDir.Y) + rotCorrection, Vector3D.AxisZ, qpos);
                cont = true;
                boundary = 2 * DimensionStyle.TextOffset + textWidth;
            }
            else
            {
                // Every other position puts left-aligned text beyond pt2, with its leader running
                // forward from twinVtx4.
                qpos = pt2 + (DimensionStyle.TextOffset + addedSize) * vDimDir + DimensionStyle.TextOffset * vDir * upSign;
                text = new Text(qpos, dimensionString, DimensionStyle.TextSize, Text.alignmentType.BaselineLeft, tStltPFCAD.Name);
                text.Regen(new RegenParams(PFDim.tolerance, model));
                textWidth = text.BoxSize.X;
                text.Rotate(Vector3D.AngleBetween(Vector3D.AxisX, vDimDir) * Math.Sign(vDimDir.Y) + rotCorrection, Vector3D.AxisZ, qpos);
                boundary = 2 * DimensionStyle.TextOffset + textWidth;
            }
            // boundary stays 0 for aligned text and for free text between the ends, so no leader
            // is added then.
            if (boundary > 0)
            {
                Line liner;
                if (cont)
                {
                    liner = new Line(twinVtx2, twinVtx2 - vDimDir * boundary);
                }
                else
                {
                    liner = new Line(twinVtx4, twinVtx4 + vDimDir * boundary);
                }
                liner.LayerName = refLinearDim.LayerName;
                liner.ColorMethod = colorMethodType.byLayer;
                liner.Color = DimensionStyle.DimensionLineColor;
                dimBlk.Entities.Add(liner);
            }

            if (text != null)
            {
                text.ColorMethod = colorMethodType.byLayer;
                text.Color = DimensionStyle.DimensionTextColor;
                text.LayerName = refLinearDim.LayerName;
                dimBlk.Entities.Add(text);
            }

            // The finished block is stored in _DimensionBlock before base.RegenBlock runs last.
            _DimensionBlock = dimBlk;

            base.RegenBlock(model);
        }

        #endregion class methods

        #region serialization

        //
        // Methods below handle dimension definition serialize/deserialize operations
        //

        public PFLinearDim(SerializationInfo info, StreamingContext ctxt)
            : base(info, ctxt)
        {
            // The key and type must match what GetObjectData writes.
            base.ReferenceDim = info.GetValue("ReferenceDim", typeof(LinearDim)) as Dimension;
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("ReferenceDim", base.ReferenceDim);
        }

        //
        // End of serialization
        //
        #endregion serialization

        #region member properties
        public override void FillXData()
        {
            // Without a reference dimension there is nothing to hold the extended data, so the
            // method does nothing.
            if (ReferenceDim == null)
                return;

            //
            // define a new list of KeyValuePairs
            // remember that 1001 is a formality to define the app, 1000 is a string
            // the string should not be longer than 255 and have a max of 32 of them
            //
            AutodeskMiscProperties xData;
            System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<short, object>> l_XData;

            l_XData = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<short, object>>();
            // After the application name come two strings: the LINEARDIMBLK tag and this block's
            // name, which tie the reference dimension to its block.
            l_XData.Add(new System.Collections.Generic.KeyValuePair<short, object>(1001, "PFCADApp"));
            l_XData.Add(new System.Collections.Generic.KeyValuePair<short, object>(1000, "LINEARDIMBLK"));
            l_XData.Add(new System.Collections.Generic.KeyValuePair<short, object>(1000, BlockName));
            xData = new AutodeskMiscProperties(l_XData);
            ReferenceDim.AutodeskProperties = xData;

        }
        #endregion member properties
    }
}
