/*
 * Builds and maintains an arc-length dimension as a block reference. An Eyeshot AngularDim kept in
 * ReferenceDim holds the geometry, and RegenBlock turns it into a block of two arrows, a dimension
 * arc, extension lines and a text. CreateNew picks a free block name, builds the reference
 * dimension, regenerates the block and may move it to a dimension layer. Clone rebuilds an
 * instance from the reference dimension and reuses the existing block by name. GetMeasurement
 * gives the arc length, FillXData tags the reference dimension for export, and the serialization
 * members carry ReferenceDim alongside the base state.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using IxreZa;
using UnfoldFileProcessing.CADSettings;
using UnfoldFileProcessing.Dimensions;
using Line = devDept.Eyeshot.Entities.Line;

namespace GalviLia.Dimensions
{
    [Serializable]
    public class PFArcDim : PFDim
    {
        /// <summary>
        /// Unlike CreateNew, this does not regenerate anything: it looks up the already existing
        /// block named BlkName in the model, so the clone shares that block definition and the name
        /// must already be present in model.Blocks.
        /// </summary>
        protected static PFArcDim CreateNewClone(devDept.Eyeshot.Environment model, PFDimStyle style, Plane plane,
            Point3D Extline1, Point3D ExtLine2, Point3D dimPosition, string BlkName)
        {
            var arcDim = new PFArcDim(Point3D.Origin, BlkName, 0)
            {
                DimensionStyle = style,
                ReferenceDim = new AngularDim(plane, Extline1, ExtLine2, dimPosition, style.TextSize),
                _Model = model,
                _DimensionBlock = model.Blocks[BlkName]
            };
            return arcDim;
        }

        public static PFArcDim CreateNew(devDept.Eyeshot.Environment model, PFDimStyle style, Plane plane,
            Point3D Extline1, Point3D ExtLine2, Point3D dimPosition)
        {
            // The numbering starts from the count of blocks already named "Dimension - …". The
            // loop then steps past names that are taken. Example: with blocks 1, 2 and 5 present,
            // Id starts at 3 and the first try, "Dimension - 4", is free.
            int Id = model.Blocks.Count(x => x.Name.StartsWith("Dimension - "));
            string BlkName = string.Format("Dimension - {0}", (Id += 1));
            while (model.Blocks.Contains(BlkName))
                BlkName = string.Format("Dimension - {0}", (Id += 1));
            var arcDim = new PFArcDim(Point3D.Origin, BlkName, 0);
            arcDim.DimensionStyle = style;
            arcDim.ReferenceDim = new AngularDim(plane, Extline1, ExtLine2, dimPosition, style.TextSize);
            // The block is generated before the layer is set. RegenBlock may replace ReferenceDim
            // with a flipped copy, so the reference used here can differ from the one built on the
            // line above.
            arcDim.RegenBlock(model);
            if (style.UseDimensionLayer)
            {
                // The layer name comes from the settings text table. A newly added layer is the
                // last one in the collection, which is why Count - 1 addresses it to give it the
                // style's dimension line colour.
                if (!model.Layers.Contains(IxreZa.IxreZa.DefaultSettings.Texts[374]))
                {
                    model.Layers.Add(IxreZa.IxreZa.DefaultSettings.Texts[374]);
                    model.Layers[model.Layers.Count - 1].Color = arcDim.DimensionStyle.DimensionLineColor;
                }
                arcDim.LayerName = IxreZa.IxreZa.DefaultSettings.Texts[374];
            }
            return arcDim;
        }

        public PFArcDim(BlockReference another) : base(another)
        {

        }

        protected PFArcDim(Point3D insPoint, string blockName, double rotationAngleInRadians) : base(insPoint, blockName, rotationAngleInRadians)
        {

        }

        public override object Clone()
        {
            // Only an AngularDim reference can be cloned. Any other or missing reference makes
            // Clone return null, so callers must handle a null result.
            if (ReferenceDim != null)
            {
                var dim = ReferenceDim as AngularDim;
                if (dim != null)
                {
                    var newDim = CreateNewClone(_Model, DimensionStyle, dim.Plane, dim.ExtLine1, dim.ExtLine2,
                        ReferenceDim.DimLinePosition, BlockName);
                    // The prefix, suffix and override are copied after construction because
                    // CreateNewClone builds a fresh AngularDim that carries none of the source's
                    // text settings.
                    if (ReferenceDim != null && newDim.ReferenceDim != null)
                    {
                        newDim.ReferenceDim.TextPrefix = ReferenceDim.TextPrefix;
                        newDim.ReferenceDim.TextSuffix = ReferenceDim.TextSuffix;
                        newDim.ReferenceDim.TextOverride = ReferenceDim.TextOverride;
                    }
                    return newDim;
                }

            }
            return null;
        }

        protected override void RegenBlock(devDept.Eyeshot.Environment model)
        {
            // Every later step reads the reference dimension, so a missing one stops generation
            // with an exception instead of producing an empty block.
            if (ReferenceDim == null)
            {
                throw new ArgumentException("Dimension block generate error: dimension reference is null");
            }
            var entities = new Block(BlockName, Point3D.Origin);
            AngularDim dim = ReferenceDim as AngularDim;

            dim.Regen(new RegenParams(tolerance, model));
          
            // When the plane normal points toward negative Z, the dimension is rebuilt in a plane
            // with world X and Y axes, centred on the arc through end, mid and start. The two
            // extension points are swapped so the same arc is swept when seen from the +Z side.
            // The new dimension replaces ReferenceDim and is regenerated before use.
            if (Math.Sign(dim.Plane.AxisZ.Z) < 0)
            {
                Plane newPlane = new Plane((new Arc(dim.UnderlyingArc.EndPoint.Clone() as Point3D,
                    dim.UnderlyingArc.MidPoint.Clone() as Point3D,
                    dim.UnderlyingArc.StartPoint.Clone() as Point3D, false).Center.Clone() as Point3D),
                    Vector3D.AxisX,
                    Vector3D.AxisY);
                Point3D Extline2 = dim.ExtLine2.Clone() as Point3D;
                Point3D ExtLine1 = dim.ExtLine1.Clone() as Point3D;
                var newDim =
                    new AngularDim(newPlane, Extline2, ExtLine1, dim.DimLinePosition, DimensionStyle.TextSize);
                ReferenceDim = newDim;
                newDim.Regen(new RegenParams(tolerance, model));
                dim = newDim;

            }
            // The arc symbol prefix is set again on every regeneration, overwriting any prefix
            // copied onto the reference dimension.
            dim.TextPrefix = "⌒ ";

            // The text direction runs from the dimension origin toward the dimension line
            // position. Its quadrant chooses the text anchor. Example: a direction of (0.7, 0.7)
            // gives TopLeft, and (-0.7, -0.7) gives BottomRight. X equal to 0 counts as the right
            // side, and Y equal to 0 counts as the lower side.
            var textDirection = new Vector3D(dim.Origin, dim.DimLinePosition);

            textDirection.Normalize();
            Vector3D TextOffsetDirection = textDirection;
            Text.alignmentType textJustification = Text.alignmentType.BaselineCenter;
            if (textDirection.X >= 0)
            {
                if (textDirection.Y > 0)
                    textJustification = Text.alignmentType.TopLeft;
                else
                    textJustification = Text.alignmentType.BottomLeft;
            }
            else
            {
                if (textDirection.Y > 0)
                    textJustification = Text.alignmentType.TopRight;
                else
                    textJustification = Text.alignmentType.BottomRight;
            }

            // An existing "COTATION" style is reused. Otherwise one is built from the settings
            // store, with "Arial" as the default font and bold, italic or underline added when
            // their flag equals "1". It is then added to the model so later regenerations find it.
            TextStyle cotationstyle = null;
            if (model.TextStyles != null && model.TextStyles.Contains("COTATION"))
                cotationstyle = model.TextStyles["COTATION"];
            else
            {
                var nom = IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "CotationNom", "Arial");
                cotationstyle = new TextStyle("COTATION", nom, System.Drawing.FontStyle.Regular, 1);
                if (IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "CotationGras", "0") == "1")
                    cotationstyle.Style |= System.Drawing.FontStyle.Bold;
                if (IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "CotationItalique", "0") == "1")
                    cotationstyle.Style |= System.Drawing.FontStyle.Italic;
                if (IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "CotationSouligne", "0") == "1")
                    cotationstyle.Style |= System.Drawing.FontStyle.Underline;
                model.TextStyles.Add(cotationstyle);
            }

           
            // Unit vectors from the arc centre to each extension point place the arrow tips on the
            // dimension radius around the origin, along those directions.
            var vectorToPoint1 = new Vector3D(dim.UnderlyingArc.Center, dim.ExtLine1);
            vectorToPoint1.Normalize();

            var vectorToPoint2 = new Vector3D(dim.UnderlyingArc.Center, dim.ExtLine2);
            vectorToPoint2.Normalize();

            Point3D startPoint = (dim.Origin.Clone() as Point3D) + dim.Radius * vectorToPoint1;
            Point3D endPoint = (dim.Origin.Clone() as Point3D) + dim.Radius * vectorToPoint2;

            // Only the X and Y offsets to the underlying arc's midpoint are used, so this middle
            // direction lies in the XY plane. It decides which side of the two tips the
            // three-point arc bulges toward.
            Vector3D ArcMidDirection = new Vector3D(dim.UnderlyingArc.MidPoint.X - dim.Origin.X, dim.UnderlyingArc.MidPoint.Y - dim.Origin.Y);
            ArcMidDirection.Normalize();

            Point3D dimMidPoint = (dim.Origin.Clone() as Point3D) + dim.Radius * ArcMidDirection;
            var dimArc = new Arc(startPoint, dimMidPoint, endPoint, false);
            string txt = GetDimensionText();

            Point3D attach1 = new Point3D(0, 0, 0);
            Point3D textadj1 = new Point3D(0, 0, 0);
            Point3D attach2 = new Point3D(0, 0, 0);
            Point3D textadj2 = new Point3D(0, 0, 0);

            elementPositionType localPosition = elementPositionType.Inside;

            // With the Default setting, triangle arrows go outside when the tips are closer than
            // four arrow lengths. Example: ArrowLength 2.5 sets a limit of 10, so tips 8 apart get
            // outside arrows. Any explicit style location is used as is.
            if (DimensionStyle.ArrowsLocation == elementPositionType.Default)
            {
                if ((DimensionStyle.ArrowsType == ArrowType.Triangle ||
                     DimensionStyle.ArrowsType == ArrowType.FilledTriangle) &&
                    startPoint.DistanceTo(endPoint) < 4 * DimensionStyle.ArrowLength)
                    localPosition = elementPositionType.Outside;
            }
            else
            {
                localPosition = DimensionStyle.ArrowsLocation;
            }

            Vector3D startArrowDirection, endArrowDirection;
            // A three-point Arc may run in either order between the tips. Each tip is matched to
            // the nearer arc end, and the tangent there is chosen or negated so the vector points
            // away from the arc.
            if (startPoint.DistanceTo(dimArc.StartPoint) < startPoint.DistanceTo(dimArc.EndPoint))
            {
                startArrowDirection = -1 * dimArc.StartTangent;
            }
            else
            {
                startArrowDirection = dimArc.EndTangent;
            }
            if (endPoint.DistanceTo(dimArc.EndPoint) < endPoint.DistanceTo(dimArc.StartPoint))
            {
                endArrowDirection = dimArc.EndTangent;
            }
            else
            {
                endArrowDirection = -1 * dimArc.StartTangent;
            }
            
            // GetArrow returns through attach1 and attach2 the points where the dimension arc has
            // to meet each arrow.
            BlockReference arrow = GetArrow(startPoint, startArrowDirection, localPosition, DimensionStyle, dim.LayerName, model, ref attach1, ref textadj1);
            entities.Entities.Add(arrow);
            arrow = GetArrow(endPoint, endArrowDirection, localPosition, DimensionStyle, dim.LayerName, model, ref attach2, ref textadj2);
            entities.Entities.Add(arrow);

            // The drawn arc runs between the attachment points, not the tips. Its middle point
            // sits at the attachment point's distance from the origin, along the middle direction.
            dimMidPoint = (dim.Origin.Clone() as Point3D) + dim.Origin.DistanceTo(attach1) * ArcMidDirection;
            var arc1 = new Arc(attach1, dimMidPoint, attach2, false) {LayerName = dim.LayerName, ColorMethod = colorMethodType.byLayer, Color = DimensionStyle.DimensionLineColor};
            entities.Entities.Add(arc1);

            Vector3D exDir1 = new Vector3D(dim.ExtLine1, startPoint);
            // Normalize fails when an extension point lies exactly on its arrow tip, and then no
            // extension line is drawn. Example: with the point 20 from the tip, OriginOffset 1 and
            // ExtensionSize 2, the line runs from 1 to 22 along that direction.
            if (exDir1.Normalize())
            {
                Line startExtensionLine = new Line(dim.ExtLine1 + DimensionStyle.OriginOffset * exDir1, startPoint + DimensionStyle.ExtensionSize * exDir1);
                startExtensionLine.LayerName = dim.LayerName;
                startExtensionLine.ColorMethod = colorMethodType.byLayer;
                startExtensionLine.Color = DimensionStyle.DimensionLineColor;
                entities.Entities.Add(startExtensionLine);
            }
            Vector3D exDir2 = new Vector3D(dim.ExtLine2, endPoint);
            if (exDir2.Normalize())
            {
                Line endExtensionLine = new Line(dim.ExtLine2 + DimensionStyle.OriginOffset * exDir2, endPoint + DimensionStyle.ExtensionSize * exDir2);
                endExtensionLine.LayerName = dim.LayerName;
                endExtensionLine.ColorMethod = colorMethodType.byLayer;
                endExtensionLine.Color = DimensionStyle.DimensionLineColor;
                entities.Entities.Add(endExtensionLine);

            }

            // The text is raised by TextOffset in Y and pushed a further TextOffset along the text
            // direction. Example: a position of (10,0,0) with direction (1,0,0) and offset 2 gives
            // (12,2,0).
            var text = new Text(new Point3D(dim.DimLinePosition.X, dim.DimLinePosition.Y + DimensionStyle.TextOffset, dim.DimLinePosition.Z) + DimensionStyle.TextOffset * TextOffsetDirection, txt, DimensionStyle.TextSize,
                textJustification, cotationstyle.Name);
            text.ColorMethod = colorMethodType.byLayer;
            text.Color = DimensionStyle.DimensionTextColor;
            text.LayerName = dim.LayerName;
            entities.Entities.Add(text);

            // The new block is stored before the base regeneration runs, so the base call works on
            // these entities and not on the previous block.
            _DimensionBlock = entities;
            base.RegenBlock(model);
        }

        public override double GetMeasurement()
        {
            double result = 0;
            if (ReferenceDim != null)
            {
                var dim = ReferenceDim as AngularDim;
                // Distance is treated as degrees and turned into radians. It is multiplied by the
                // radius from the first extension point to the origin, not by dim.Radius. Example:
                // 90 degrees and radius 10 give 15.70796…, which becomes 15.71 with 2 decimals.
                result = dim.Distance * (Math.PI / 180) * dim.ExtLine1.DistanceTo(dim.Origin);
                result = Math.Round(result, DimensionStyle.Decimals, MidpointRounding.AwayFromZero);
            }
            return result;
        }

        public override void FillXData()
        {
            if (ReferenceDim == null)
            {
                return;
            }
            // The extended data uses DXF group codes: 1001 for the application name, then two 1000
            // strings holding the marker and the block name. An exported reference dimension can
            // then be tied to its block.
            var xData = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<short, object>>();

            xData.Add(new System.Collections.Generic.KeyValuePair<short, object>(1001, "PFCADApp"));
            xData.Add(new System.Collections.Generic.KeyValuePair<short, object>(1000, "ARCDIMBLK"));
            xData.Add(new System.Collections.Generic.KeyValuePair<short, object>(1000, BlockName));

            ReferenceDim.AutodeskProperties = new AutodeskMiscProperties(xData);
        }

        public PFArcDim(SerializationInfo info, StreamingContext ctxt)
            : base(info, ctxt)
        {
            // The type and the key "ReferenceDim" must match what GetObjectData writes below.
            ReferenceDim = info.GetValue("ReferenceDim", typeof(AngularDim)) as Dimension;
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("ReferenceDim", ReferenceDim);
        }
    }
}
