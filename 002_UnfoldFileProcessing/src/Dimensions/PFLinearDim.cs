/*
 * Builds linear dimensions as Eyeshot block references, with a LinearDim kept as the reference
 * geometry. CreateNew picks an unused block name and calls RegenBlock, which draws extension
 * lines, arrows, a leader, an optional text leg and the measurement text into a new Block.
 * RegenBlock projects the dimension-line position onto a line along the plane's Y axis through
 * each extension point. It then places arrows and text from the style's arrow location and text
 * position. Clone rebuilds a copy tied to the same block name and model, and the serialization
 * members and FillXData persist the reference dimension.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;

using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

using UnfoldFileProcessing.CADSettings;

using IxreZa;

using Environment = devDept.Eyeshot.Environment;

namespace UnfoldFileProcessing.Dimensions
{
    /// <summary>
    /// Serializable through the SerializationInfo constructor and GetObjectData below, which must
    /// use the same "ReferenceDim" key.
    /// </summary>
    [Serializable]
    public class PFLinearDim : PFDim
    {
        /// <summary>
        /// Builds a copy that reuses an existing block name and takes that block from the model
        /// instead of regenerating it, so BlkName must already be in model.Blocks. Clone calls
        /// this, which makes the original and the copy share one block definition.
        /// </summary>
        protected static PFLinearDim CreateNewClone(Environment model, PFDimStyle style, Plane drawingPlane, Point3D extLine1,
            Point3D extLine2, Point3D dimLinePosition, String BlkName)
        {
            PFLinearDim dim = new PFLinearDim(Point3D.Origin, BlkName, 0) 
            { 
                DimensionStyle = style, 
                ReferenceDim = new LinearDim(drawingPlane, extLine1, extLine2, dimLinePosition, style.TextSize),
                _Model = model,
                _DimensionBlock = model.Blocks[BlkName]
            };
            return dim;
        }

        /// <summary>
        /// Create a new Linear Dimension
        /// </summary>
        /// <param name="model">The Eyeshot Model in which the dimension will be added</param>
        /// <param name="style">The dimension style</param>
        public static PFLinearDim CreateNew(Environment model, PFDimStyle style, Plane drawingPlane, Point3D extLine1, Point3D extLine2, Point3D dimLinePosition)
        {
            // The next name is one past the count of "Dimension - " blocks, and the loop skips
            // taken names. For example, with "Dimension - 1" and "Dimension - 3" present, n
            // becomes 2, "Dimension - 3" is taken, and the result is "Dimension - 4".
            int n = model.Blocks.Count(x => x.Name.StartsWith("Dimension - "));
            String blkName = String.Format("Dimension - {0}", ++n);
            while(model.Blocks.Contains(blkName)) blkName = String.Format("Dimension - {0}", ++n);
            PFLinearDim linDim = new PFLinearDim(Point3D.Origin, blkName, 0);
            linDim.DimensionStyle = style;
            linDim.ReferenceDim = new LinearDim(drawingPlane, extLine1, extLine2, dimLinePosition, style.TextSize);
            // The block is generated before the layer is set, so its entities take
            // refLinDim.LayerName rather than the dimension layer chosen below.
            linDim.RegenBlock(model);
            if (style.UseDimensionLayer)
            {
                // The layer is created only when missing, and only then gets the dimension-line
                // color. Add appends it, so Count - 1 indexes the new layer.
                if (!model.Layers.Contains(IxreZa.IxreZa.DefaultSettings.Texts[374]))
                {
                    model.Layers.Add(IxreZa.IxreZa.DefaultSettings.Texts[374]);
                    model.Layers[model.Layers.Count - 1].Color = linDim.DimensionStyle.DimensionLineColor;
                }
                linDim.LayerName = IxreZa.IxreZa.DefaultSettings.Texts[374];
            }
            return linDim;
        }

        /// <summary>
        /// Wraps an existing block reference. ReferenceDim is not set here.
        /// </summary>
        public PFLinearDim(BlockReference another) : base(another) { }

        protected PFLinearDim(Point3D insPoint, string blockName, double rotationAngleInRadians)
            : base(insPoint, blockName, rotationAngleInRadians)
        { }

        /// <summary>
        /// Returns null when the reference is missing or not a LinearDim, so callers must handle a
        /// null clone.
        /// </summary>
        public override object Clone()
        {
            if (ReferenceDim != null && ReferenceDim is LinearDim)
            {
                LinearDim refLinDim = ReferenceDim as LinearDim;
                PFLinearDim dim = CreateNewClone(_Model, DimensionStyle, refLinDim.Plane, refLinDim.ExtLine1,
                    refLinDim.ExtLine2, this.ReferenceDim.DimLinePosition, BlockName);
                if (ReferenceDim != null && dim.ReferenceDim != null)
                {
                    // Copies the text prefix, suffix and override onto the copy, which
                    // CreateNewClone does not carry over from the geometry.
                    dim.ReferenceDim.TextPrefix = ReferenceDim.TextPrefix;
                    dim.ReferenceDim.TextSuffix = ReferenceDim.TextSuffix;
                    dim.ReferenceDim.TextOverride = ReferenceDim.TextOverride;
                }
                return dim;
            }
            return null;
        }

        protected override void RegenBlock(Environment model)
        {
            // Only a null reference is rejected here. Everything below reads the reference as a
            // LinearDim.
            if (ReferenceDim == null) throw new ArgumentException("Dimension block generate error: dimension reference is null");

            Block dimBlk = new Block(BlockName, Point3D.Origin);
            LinearDim refLinDim = ReferenceDim as LinearDim;
            Point3D proj1;
            Point3D proj2;

            // The larger distance from either extension point to the dimension-line position
            // bounds how far the foot of the projection can lie from that point. Each projection
            // line therefore spans toll on both sides.
            double toll = Math.Max(refLinDim.ExtLine1.DistanceTo(refLinDim.DimLinePosition),
                refLinDim.ExtLine2.DistanceTo(refLinDim.DimLinePosition));

            Line l1 = new Line(refLinDim.ExtLine1 - toll * refLinDim.Plane.AxisY,
                refLinDim.ExtLine1 + toll * refLinDim.Plane.AxisY);
            double par;
            if (!l1.Project(refLinDim.DimLinePosition, out par)) throw new ArgumentException(
                "Dimension block generate error: unable to compute geometry");
            // proj1 is the foot of DimLinePosition on the AxisY line through ExtLine1. For
            // example, with ExtLine1 (0,0), AxisY (0,1) and DimLinePosition (5,8), toll is at
            // least 9.43 and proj1 is (0,8).
            proj1 = l1.PointAt(par);

            l1 = new Line(refLinDim.ExtLine2 - toll * refLinDim.Plane.AxisY,
                refLinDim.ExtLine2 + toll * refLinDim.Plane.AxisY);
            par = 0;
            if (!l1.Project(refLinDim.DimLinePosition, out par)) throw new ArgumentException(
                "Dimension block generate error: unable to compute geometry");
            proj2 = l1.PointAt(par);

            Vector3D dim1a2a = new Vector3D(refLinDim.ExtLine1, proj1);
            dim1a2a.Normalize();
            // The extension line starts OriginOffset away from the measured point and runs
            // ExtensionSize past the dimension line. With ExtLine1 (0,0), proj1 (0,8), offset 1
            // and size 2, it runs from (0,1) to (0,10).
            Line l = new Line(refLinDim.ExtLine1 + DimensionStyle.OriginOffset * dim1a2a,
                proj1 + DimensionStyle.ExtensionSize * dim1a2a);
            l.LayerName = refLinDim.LayerName;
            l.ColorMethod = colorMethodType.byEntity;
            l.Color = DimensionStyle.DimensionLineColor;
            dimBlk.Entities.Add(l);

            // This direction is also taken from ExtLine1 to proj1, so both extension lines point
            // the same way.
            Vector3D dim1a2b = new Vector3D(refLinDim.ExtLine1, proj1);
            dim1a2b.Normalize();
            l = new Line(refLinDim.ExtLine2 + DimensionStyle.OriginOffset * dim1a2b,
                proj2 + DimensionStyle.ExtensionSize * dim1a2b);
            l.LayerName = refLinDim.LayerName;
            l.ColorMethod = colorMethodType.byEntity;
            l.Color = DimensionStyle.DimensionLineColor;
            dimBlk.Entities.Add(l);

            // dim2 is the unit direction along the dimension line from the first projection to the
            // second. Arrows, the leader, text offsets and text rotation all use it.
            Vector3D dim2 = new Vector3D(proj1, proj2);
            dim2.Normalize();

            // Sign applied to the arrow directions: with inside_if_fit, set in the style or chosen
            // below, the arrows are flipped relative to the other locations.
            double dimSubtr = 1;
            if (DimensionStyle.ArrowsLocation == elementPositionType.inside_if_fit) dimSubtr = -1;

            // arrowLoc becomes inside_if_fit in two cases. One is when the style asks for it. The
            // other is when the style asks for inside with triangle arrows and the span is under
            // four arrow lengths; for example, ArrowLength 2 and span 7 gives 7 < 8. An inside
            // style that fails that test keeps outside.
            elementPositionType arrowLoc = elementPositionType.outside;
            if (DimensionStyle.ArrowsLocation == elementPositionType.inside)
            {
                if((DimensionStyle.ArrowsType == ArrowType.Triangle || DimensionStyle.ArrowsType == ArrowType.FilledTriangle) &&
                    proj1.DistanceTo(proj2) < 4 * DimensionStyle.ArrowLength)
                {
                    arrowLoc = elementPositionType.inside_if_fit;
                    dimSubtr = -1;
                }
            }
            else
            {
                arrowLoc = DimensionStyle.ArrowsLocation;
            }

            Point3D leader1 = new Point3D(0, 0, 0);
            Point3D leaderRef1 = new Point3D(0, 0, 0);
            // GetArrow fills leader1 and leaderRef1 through ref. The first arrow points along
            // -dim2 and the second along +dim2, and both are reversed when dimSubtr is -1.
            BlockReference arrow = GetArrow(proj1, -1 * dimSubtr * dim2, arrowLoc, DimensionStyle, refLinDim.LayerName, model, ref leader1, ref leaderRef1);
            dimBlk.Entities.Add(arrow);
            Point3D leader2 = new Point3D(0, 0, 0);
            Point3D leaderRef2 = new Point3D(0, 0, 0);
            arrow = GetArrow(proj2, dimSubtr * dim2, arrowLoc, DimensionStyle, refLinDim.LayerName, model, ref leader2, ref leaderRef2);
            dimBlk.Entities.Add(arrow);

            // The leader joins the two points returned by GetArrow, so it follows the chosen arrow
            // location.
            Line leader = new Line(leader1, leader2);
            leader.LayerName = refLinDim.LayerName;
            leader.ColorMethod = colorMethodType.byEntity;
            leader.Color = DimensionStyle.DimensionLineColor;
            dimBlk.Entities.Add(leader);

            Text refTxt = null;
            Point3D txtInsPoint = null;

            devDept.Eyeshot.TextStyle txtStyle;
            // A "COTATION" style already in the model is reused. Otherwise it is built once from
            // settings, with "Arial" as the default font and each "1" flag adding bold, italic or
            // underline. It is then added to the model so later regenerations find it.
            if (model.TextStyles != null && model.TextStyles.Contains("COTATION"))
            {
                txtStyle = model.TextStyles["COTATION"];
            }
            else
            {
                String fgName = IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "CotationNom", "Arial");
                txtStyle = new devDept.Eyeshot.TextStyle("COTATION", fgName, FontStyle.Regular, 1.0);
                if (IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "CotationGras", "0") == "1") txtStyle.Style |= FontStyle.Bold;
                if (IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "CotationItalique", "0") == "1") txtStyle.Style |= FontStyle.Italic;
                if (IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "CotationSouligne", "0") == "1") txtStyle.Style |= FontStyle.Underline;
                model.TextStyles.Add(txtStyle);
            }
            String drText = GetDimensionText();

            // When the extension direction has a Y component of at least 0.01, its sign chooses
            // the side. When it is nearly horizontal, the side comes from whether proj2 lies above
            // proj1.
            bool textabove = true;
            if (Math.Abs(dim1a2a.Y) >= 0.01)
                textabove = Math.Sign(dim1a2a.Y) == 1;
            else
                textabove = Math.Sign(proj2.Y - proj1.Y) == 1;

            int textside = 1;
            Point3D tmpPt;
            if(Math.Abs(dim1a2a.Y) >= 0.01)
            {
                textside = Math.Sign(dim1a2a.Y);
            }
            else
            {
                // For a vertical dimension line, the directions are fixed to (-1,0,0) and (0,1,0).
                // The projections and leader references are swapped when proj2 is below proj1, so
                // proj1 is always the lower end. leader1 and leader2 are not swapped, because the
                // leader is already drawn.
                dim1a2a.X = -1;
                dim1a2a.Y = 0;
                dim1a2a.Z = 0;
                dim2.X = 0;
                dim2.Y = 1;
                dim2.Z = 0;
                textside = 1;
                if(textabove == false)
                {
                    tmpPt = proj1;
                    proj1 = proj2;
                    proj2 = tmpPt;

                    tmpPt = leaderRef1;
                    leaderRef1 = leaderRef2;
                    leaderRef2 = tmpPt;
                    textabove = true;
                }
            }

            double dictionaryLineLen = 0;
            bool liningright = false;
            double textBoxWidth = 0;
            double leaderDist = 0;
            // With inside_if_fit, the text is pushed further along the line by the gap between
            // proj1 and leaderRef1 that GetArrow returned, so it sits beyond the arrow's leader.
            if (arrowLoc == elementPositionType.inside_if_fit) leaderDist = proj1.DistanceTo(leaderRef1);
            double rotateCorrection = 0;
            if (Math.Sign(refLinDim.Plane.AxisZ.Z) < 0) //When dimension plane is rotated upside-down, it will be rotated back by 180°. In this case, to keep vertical-written text readable, we will redo the rotation adding 180°
                rotateCorrection = Math.PI;

            //Text position
            switch (DimensionStyle.DimTextPosition)
            {
                case DimensionTextPosition.Centered: //Center text: return centered text
                    {
                        // The text is centred between the projections and shifted TextOffset to
                        // the text side. It is measured before rotating, so BoxSize.X is the
                        // unrotated width.
                        txtInsPoint = new Point3D((proj1.X + proj2.X) / 2, (proj1.Y + proj2.Y) / 2, 0) +
                            (textside * (DimensionStyle.TextOffset * dim1a2a));
                        refTxt = new Text(txtInsPoint, drText, DimensionStyle.TextSize, Text.alignmentType.TopCenter,
                            txtStyle.Name);
                        refTxt.Regen(new RegenParams(tolerance, model));
                        textBoxWidth = refTxt.BoxSize.X;
                        // AngleBetween times the sign of dim2.Y gives a signed angle in the XY
                        // plane. For example, dim2 (0,1,0) rotates by π/2 and (0,-1,0) by -π/2,
                        // while dim2.Y of 0 gives no rotation.
                        refTxt.Rotate(Vector3D.AngleBetween(Vector3D.AxisX, dim2) * Math.Sign(dim2.Y) + rotateCorrection, Vector3D.AxisZ, txtInsPoint);
                        break;
                    }
                case DimensionTextPosition.Free: //Free text: placed at the dimension line position
                    {
                        txtInsPoint = (refLinDim.DimLinePosition.Clone() as Point3D) + ((DimensionStyle.TextOffset+ leaderDist) * dim1a2a * textside);
                        refTxt = new Text(txtInsPoint, drText, DimensionStyle.TextSize, Text.alignmentType.TopCenter,
                            txtStyle.Name);
                        refTxt.Regen(new RegenParams(tolerance, model));
                        textBoxWidth = refTxt.BoxSize.X;
                        refTxt.Rotate(Vector3D.AngleBetween(Vector3D.AxisX, dim2) * Math.Sign(dim2.Y) + rotateCorrection, Vector3D.AxisZ, txtInsPoint);
                        // The two distances sum to more than the span only when DimLinePosition
                        // lies outside the segment. For example, with proj1 at 0, proj2 at 10 and
                        // the position at -5, d1 is 5 and d2 is 15, so the leg runs from
                        // leaderRef1 for 5 + width/2 + offset. Inside the segment, no leg is
                        // drawn.
                        double dim1TextDist = refLinDim.DimLinePosition.DistanceTo(proj1);
                        double dim2TextDist = refLinDim.DimLinePosition.DistanceTo(proj2);
                        if (dim1TextDist + dim2TextDist > proj1.DistanceTo(proj2) + tolerance && dim1TextDist < dim2TextDist)
                        { liningright = true; dictionaryLineLen = dim1TextDist + textBoxWidth / 2 + DimensionStyle.TextOffset; }
                        else
                        {
                            if (dim1TextDist + dim2TextDist > proj1.DistanceTo(proj2) + tolerance)
                            { liningright = false; dictionaryLineLen = dim2TextDist + textBoxWidth / 2 + DimensionStyle.TextOffset; }
                        }
                        break;
                    }
                // The text is anchored top-right just before proj1. liningright draws the leg
                // backwards from leaderRef1 for the text width plus an offset on each side.
                case DimensionTextPosition.LeftBelow: //Left-Below side text
                    {
                        txtInsPoint = proj1 - ((DimensionStyle.TextOffset + leaderDist) * dim2) + (DimensionStyle.TextOffset * dim1a2a * textside);
                        refTxt = new Text(txtInsPoint, drText, DimensionStyle.TextSize, Text.alignmentType.TopRight,
                            txtStyle.Name);
                        refTxt.Regen(new RegenParams(tolerance, model));
                        textBoxWidth = refTxt.BoxSize.X;
                        refTxt.Rotate(Vector3D.AngleBetween(Vector3D.AxisX, dim2) * Math.Sign(dim2.Y) + rotateCorrection, Vector3D.AxisZ, txtInsPoint);
                        liningright = true;
                        dictionaryLineLen += (2 * DimensionStyle.TextOffset + textBoxWidth);
                        break;
                    }
                // The text is anchored top-left just past proj2. The leg runs forward from
                // leaderRef2 by the text width plus two offsets.
                default: //Right-Above side text
                    {
                        txtInsPoint = proj2 + ((DimensionStyle.TextOffset + leaderDist) * dim2) + (DimensionStyle.TextOffset * dim1a2a * textside);
                        refTxt = new Text(txtInsPoint, drText, DimensionStyle.TextSize, Text.alignmentType.TopLeft,
                            txtStyle.Name);
                        refTxt.Regen(new RegenParams(tolerance, model));
                        textBoxWidth = refTxt.BoxSize.X;
                        refTxt.Rotate(Vector3D.AngleBetween(Vector3D.AxisX, dim2) * Math.Sign(dim2.Y) + rotateCorrection, Vector3D.AxisZ, txtInsPoint);
                        dictionaryLineLen += (2 * DimensionStyle.TextOffset + textBoxWidth);
                        break;
                    }
            }

            if (dictionaryLineLen > 0)
            {
                Line leg;
                // The leg extends from the leader end on the text's side, so the text sits above a
                // line as long as its own box.
                if (liningright) leg = new Line(leaderRef1, leaderRef1 - (dim2 * dictionaryLineLen));
                else leg = new Line(leaderRef2, leaderRef2 + (dim2 * dictionaryLineLen));

                leg.LayerName = refLinDim.LayerName;
                leg.ColorMethod = colorMethodType.byEntity;
                leg.Color = DimensionStyle.DimensionLineColor;
                dimBlk.Entities.Add(leg);
            }

            // The text takes the text color instead of the line color used by every other entity
            // in the block.
            if (refTxt != null)
            {
                refTxt.ColorMethod = colorMethodType.byEntity;
                refTxt.Color = DimensionStyle.DimensionTextColor;
                refTxt.LayerName = refLinDim.LayerName;
                dimBlk.Entities.Add(refTxt);
            }

            // Replaces the block object this dimension holds before the base class finishes the
            // regeneration.
            this._DimensionBlock = dimBlk;

            base.RegenBlock(model);
        }

        public PFLinearDim(SerializationInfo info, StreamingContext ctxt) : base(info, ctxt)
        {
            // The cast gives null if the stored value is not a LinearDim. After that, Clone
            // returns null and RegenBlock throws.
            ReferenceDim = info.GetValue("ReferenceDim", typeof(LinearDim)) as LinearDim;
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            // Stored under the same key the deserializing constructor reads.
            info.AddValue("ReferenceDim", ReferenceDim);
        }

        public override void FillXData()
        {
            // Without a reference dimension there is nothing to attach the data to, so the call
            // does nothing.
            if (ReferenceDim == null) return;

            System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<short, Object>> xData = new
                System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<short, Object>>();

            // DXF group code 1001 names the registering application, and the 1000 strings follow
            // it. The block name is carried on the reference dimension's Autodesk properties, so
            // it can be matched back to its block.
            xData.Add(new System.Collections.Generic.KeyValuePair<short, Object>(1001, "PFCADApp"));
            xData.Add(new System.Collections.Generic.KeyValuePair<short, Object>(1000, "LINEARDIMBLK"));
            xData.Add(new System.Collections.Generic.KeyValuePair<short, Object>(1000, BlockName));
            ReferenceDim.AutodeskProperties = new AutodeskMiscProperties(xData);
        }
    }
}
