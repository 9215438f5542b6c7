/*
 * Generates angular dimensions in an Eyeshot model as block references whose content is rebuilt
 * from a reference AngularDim. CreateNew picks an unused "Dimension - N" block name, attaches the
 * reference geometry and style, regenerates the block and can move the dimension onto a dedicated
 * layer. Clone goes through CreateNewClone instead, which reuses the same block name and the block
 * already stored in the model without regenerating it. RegenBlock draws two arrows, an arc between
 * them, two extension lines and the degree text into a fresh block, then hands it to the base
 * class. FillXData tags the reference with extended data, and the serialization members persist
 * the reference under one key.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using IxreZa;
using UnfoldFileProcessing.CADSettings;
using UnfoldFileProcessing.Dimensions;

using System.Linq;
using System.Runtime.Serialization;


namespace GalviLia.Dimensions
{
    /// <summary>
    /// Serializable, but the reference dimension is written and read explicitly by GetObjectData
    /// and the serialization constructor below, so both must keep using the same key.
    /// </summary>
    [System.Serializable]
    public class PFAngularDim : PFDim
    {
        /// <summary>
        /// Builds a copy that points at an existing block. BlkName must already be in model.Blocks
        /// because the block is looked up by that name. Neither RegenBlock nor the layer handling
        /// of CreateNew runs here, so the clone keeps the same block content as its source.
        /// </summary>
        protected static GalviLia.Dimensions.PFAngularDim CreateNewClone(Environment model, PFDimStyle style, Plane plane, Point3D Extline1, Point3D ExtLine2, Point3D dimPosition, string BlkName)
        {
            GalviLia.Dimensions.PFAngularDim NewDimension = new GalviLia.Dimensions.PFAngularDim(Point3D.Origin, BlkName, 0.0)
            {
                DimensionStyle = style,
                ReferenceDim = new AngularDim(plane,
                                              Extline1,
                                              ExtLine2,
                                              dimPosition,
                                              style.TextSize),
                _Model = model,
                _DimensionBlock = model.Blocks[BlkName]
            };
            return NewDimension;
        }




        /// <summary>
        /// The style's TextSize sizes the reference dimension. The returned dimension has already
        /// had its block produced by RegenBlock.
        /// </summary>
        public static GalviLia.Dimensions.PFAngularDim CreateNew(Environment model, PFDimStyle style, Plane plane, Point3D Extline1, Point3D ExtLine2, Point3D dimPosition)
        {
            // On génére un nom de blocks unique.
            int nextRadDimIndex = (from x in model.Blocks where x.Name.StartsWith("Dimension - ") select x).Count();
            // Counting the names that start with "Dimension - " gives the first candidate: with
            // three such blocks the count is 3 and the first name tried is "Dimension - 4".
            string newBlkName = string.Format("Dimension - {0}", ++nextRadDimIndex);

            // The count alone does not guarantee a free number when names have gaps. For example,
            // blocks 1, 2 and 4 give "Dimension - 4" first, which exists, so the loop moves on to
            // "Dimension - 5".
            while (model.Blocks.Contains(newBlkName))
            {
                newBlkName = string.Format("Dimension - {0}", ++nextRadDimIndex);
            }

            // Insertion point at the origin with no rotation, so the block's entities are built in
            // model coordinates and appear where the reference geometry is.
            GalviLia.Dimensions.PFAngularDim NewDimension = new GalviLia.Dimensions.PFAngularDim(Point3D.Origin, newBlkName, 0.0);
            NewDimension.DimensionStyle = style;
            NewDimension.ReferenceDim = new AngularDim(plane,
                                                       Extline1,
                                                       ExtLine2,
                                                       dimPosition,
                                                       style.TextSize);
            // Style and reference must be set before this call. RegenBlock throws
            // ArgumentException when ReferenceDim is null, and it reads DimensionStyle for every
            // size and colour.
            NewDimension.RegenBlock(model);
            if (style.UseDimensionLayer == true)
            {
                // The layer name comes from the settings text table, and the layer is created only
                // the first time a dimension needs it.
                if (model.Layers.Contains(IxreZa.IxreZa.DefaultSettings.Texts[374]) == false)
                {
                    // La couche n'existe pas et les cotations devraient s'effectuer sur une couche spécifique :
                    model.Layers.Add(IxreZa.IxreZa.DefaultSettings.Texts[374]);
                    // The new layer is reached as the last item of the collection, which relies on
                    // Add appending it; it takes this style's dimension line colour.
                    model.Layers[model.Layers.Count - 1].Color = NewDimension.DimensionStyle.DimensionLineColor;
                }
                NewDimension.LayerName = IxreZa.IxreZa.DefaultSettings.Texts[374];
            }
            return NewDimension;
        }

        public PFAngularDim(BlockReference another) : base(another) { }

        protected PFAngularDim(Point3D insPoint, string blockName, double rotationAngleInRadians) : base(insPoint, blockName, rotationAngleInRadians) { }

        #region CloneableInterface
        /// <returns>null if clone fail</returns>
        public override object Clone()
        {
            // Returns null rather than throwing when there is no reference or when the reference
            // is not an AngularDim.
            if (this.ReferenceDim != null)
            {
                AngularDim dimRef = this.ReferenceDim as AngularDim;
                if (dimRef != null)
                {
                    GalviLia.Dimensions.PFAngularDim clone = GalviLia.Dimensions.PFAngularDim.CreateNewClone(this._Model,
                                                                                                               this.DimensionStyle,
                                                                                                               dimRef.Plane,
                                                                                                               dimRef.ExtLine1,
                                                                                                               dimRef.ExtLine2,
                                                                                                               this.ReferenceDim.DimLinePosition,
                                                                                                               this.BlockName);
                    // CreateNewClone builds a new AngularDim from geometry only, so prefix, suffix
                    // and override text are copied here to keep the same displayed text. The
                    // suffix is reset to "°" by the next RegenBlock anyway.
                    if (this.ReferenceDim != null && clone.ReferenceDim != null)
                    {
                        clone.ReferenceDim.TextPrefix = this.ReferenceDim.TextPrefix;
                        clone.ReferenceDim.TextSuffix = this.ReferenceDim.TextSuffix;
                        clone.ReferenceDim.TextOverride = this.ReferenceDim.TextOverride;
                    }

                    return clone;
                }
            }
            return null;
        }
        #endregion // CloneableInterface

        // Overriden from PFDim
        protected override void RegenBlock(Environment model)
        {
            // Precondition for every regeneration; CreateNew relies on this check when it sets
            // ReferenceDim first.
            if (this.ReferenceDim == null)
            {
                throw new System.ArgumentException("Dimension block generate error: dimension reference is null");
            }

            // A new block with the same name receives all the content; entities from an earlier
            // regeneration are not carried over.
            Block newDashBlock = new Block(this.BlockName, Point3D.Origin);

            // Attributs de definition du block de la dimension
            AngularDim dimRef = this.ReferenceDim as AngularDim;
            // Regenerating the reference computes UnderlyingArc, Origin and Radius, which every
            // later step reads.
            dimRef.Regen(new RegenParams(this.tolerance, model));

            // When the plane's normal points towards negative Z, the dimension would be seen from
            // behind. A replacement reference is built in the world XY plane centred on the arc
            // centre, with the two extension points swapped so the angle is measured the other way
            // round. The reversed arc only supplies that centre. The replacement is stored in
            // ReferenceDim, so later regenerations, Clone and serialization all see the XY-plane
            // version.
            if (System.Math.Sign(dimRef.Plane.AxisZ.Z) < 0)
            {
                // On crée le plan image sur le quel la dimension sera toujours lisible 
                Arc reversedArc = new Arc(dimRef.UnderlyingArc.EndPoint.Clone() as Point3D,
                                          dimRef.UnderlyingArc.MidPoint.Clone() as Point3D,
                                          dimRef.UnderlyingArc.StartPoint.Clone() as Point3D,
                                          false);
                AngularDim tmpAngIn3DspaceDim = new AngularDim(new Plane((reversedArc.Center.Clone() as Point3D), Vector3D.AxisX, Vector3D.AxisY),
                                                               (dimRef.ExtLine2.Clone() as Point3D),  // ref diff
                                                               (dimRef.ExtLine1.Clone() as Point3D),  // ref diff
                                                               (dimRef.DimLinePosition),
                                                               this.DimensionStyle.TextSize);

                this.ReferenceDim = tmpAngIn3DspaceDim;
                tmpAngIn3DspaceDim.Regen(new RegenParams(this.tolerance, model));

                dimRef = tmpAngIn3DspaceDim;
            }

            // Every regeneration forces the degree sign as suffix, overwriting any suffix set on
            // the reference.
            dimRef.TextSuffix = "°";
            Vector3D dimDir = new Vector3D(dimRef.Origin, dimRef.DimLinePosition);
            dimDir.Normalize();
            Vector3D extDir = dimDir;
            Text.alignmentType txtAlign = Text.alignmentType.BaselineCenter;
            // The quadrant of the direction from the arc centre to the dimension position picks
            // the text anchor. X ≥ 0 with Y > 0 gives TopLeft, X ≥ 0 otherwise gives BottomLeft, X
            // < 0 with Y > 0 gives TopRight, and anything else gives BottomRight. For a direction
            // of (0.6, 0.8) the text is anchored TopLeft. The BaselineCenter start value is always
            // replaced.
            if (dimDir.X >= 0.0)
            {
                if (dimDir.Y > 0.0)
                {
                    txtAlign = Text.alignmentType.TopLeft;
                }
                else
                {
                    txtAlign = Text.alignmentType.BottomLeft;
                }
            }
            else if (dimDir.Y > 0.0)
            {
                txtAlign = Text.alignmentType.TopRight;
            }
            else
            {
                txtAlign = Text.alignmentType.BottomRight;
            }

            //  calcul le text
            Text txtEntity = null;

            // On récupère le style de texte définit dans le fichier Profirst.ini pour l'appliquer aux dimensions
            TextStyle dimTextstyle;
            // An existing "COTATION" style in the model is reused. Otherwise one is built from the
            // GALVALIA settings, with Arial and a regular style as defaults; each of bold, italic
            // and underline is turned on only when its setting reads exactly "1".
            if (model.TextStyles != null && model.TextStyles.Contains("COTATION"))
            {
                dimTextstyle = model.TextStyles["COTATION"];
            }
            else
            {
                string dimDefaultGroupFontName = IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings",
                                                                                                          "CotationNom",
                                                                                                          "Arial");
                dimTextstyle = new TextStyle("COTATION",
                                             dimDefaultGroupFontName,
                                             System.Drawing.FontStyle.Regular,
                                             1.0);
                // On recupere les autres attributs de la police par defaut des cotations
                if (IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings",
                                                                             "CotationGras",
                                                                             "0") == "1")
                {
                    dimTextstyle.Style |= System.Drawing.FontStyle.Bold;
                }
                if (IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings",
                                                                             "CotationItalique",
                                                                             "0") == "1")
                {
                    dimTextstyle.Style |= System.Drawing.FontStyle.Italic;
                }
                if (IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings",
                                                                             "CotationSouligne",
                                                                             "0") == "1")
                {
                    dimTextstyle.Style |= System.Drawing.FontStyle.Underline;
                }
                // Once added to the model, the style is found by the next regeneration, which then
                // skips this branch.
                model.TextStyles.Add(dimTextstyle);
            }

            // Calcul des angles de l'arc pour la creation de l'arc dim
            Vector3D v1 = new Vector3D(dimRef.UnderlyingArc.Center, dimRef.ExtLine1);
            v1.Normalize();
            
            Vector3D v2 = new Vector3D(dimRef.UnderlyingArc.Center, dimRef.ExtLine2);
            v2.Normalize();

            Point3D EP1 = (dimRef.Origin.Clone() as Point3D) + (dimRef.Radius * v1);
            Point3D EP2 = (dimRef.Origin.Clone() as Point3D) + (dimRef.Radius * v2);

            // The middle direction uses only the X and Y of the arc midpoint, so c3 lies at the
            // dimension radius in the XY directions. With the arc midpoint at (0, 5) relative to
            // an origin at (0, 0, 0) and a radius of 10, c3 is (0, 10, 0).
            Vector3D v3 = new Vector3D(dimRef.UnderlyingArc.MidPoint.X - dimRef.Origin.X, dimRef.UnderlyingArc.MidPoint.Y - dimRef.Origin.Y);
            v3.Normalize();

            Point3D c3 = (dimRef.Origin.Clone() as Point3D) + (dimRef.Radius * v3);

            // This arc through EP1, c3 and EP2 only serves to supply the tangents at its ends for
            // the arrows.
            Arc myArc = new Arc(EP1, c3, EP2, false);

            string TxtVal = GetDimensionText();

            Point3D EP1East = new Point3D(0, 0, 0);
            Point3D EP1North = new Point3D(0, 0, 0);
            Point3D EP2East = new Point3D(0, 0, 0);
            Point3D EP2North = new Point3D(0, 0, 0);

            // The arrow direction vector is tangent to the arc and 
            // pointing outwards, so we have to check where the end
            // and the start points are and use the appropriate
            // tangent vector
            Vector3D EP1Dir;
            // EP1 is matched to whichever arc end it is nearer to. The start tangent is negated so
            // that, at either end, the arrow direction points away from the arc rather than along
            // it.
            if (System.Math.Abs(EP1.DistanceTo(myArc.StartPoint)) < System.Math.Abs(EP1.DistanceTo(myArc.EndPoint)))
            {
                EP1Dir = -1 * myArc.StartTangent;
            }
            else
            {
                EP1Dir = myArc.EndTangent;
            }
            Vector3D EP2Dir;
            // The same test for EP2 checks the end point first, so the two arrows still point
            // apart when the arc's orientation puts EP2 at its start.
            if (System.Math.Abs(EP2.DistanceTo(myArc.EndPoint)) < System.Math.Abs(EP2.DistanceTo(myArc.StartPoint)))
            {
                EP2Dir = myArc.EndTangent;
            }
            else
            {
                EP2Dir = -1 * myArc.StartTangent;
            }

            // Première flèche
            BlockReference arrow = PFDim.GetArrow(EP1,
                                                        EP1Dir,
                                                        elementPositionType.End,
                                                        this.DimensionStyle,
                                                        dimRef.LayerName,
                                                        model,
                                                        ref EP1East,
                                                        ref EP1North);
            // GetArrow fills EP1East and EP1North through ref. Only the East point is used
            // afterwards, as one end of the dimension arc.
            newDashBlock.Entities.Add(arrow);

            // Seconde flèche
            arrow = PFDim.GetArrow(EP2,
                                         EP2Dir,
                                         elementPositionType.End,
                                         this.DimensionStyle,
                                         dimRef.LayerName,
                                         model,
                                         ref EP2East,
                                         ref EP2North);
            // The second arrow fills EP2East in the same way; it becomes the other end of the
            // dimension arc.
            newDashBlock.Entities.Add(arrow);

            // Arc de cotation entre les extrémités des flèches
            c3 = (dimRef.Origin.Clone() as Point3D) + (dimRef.Origin.DistanceTo(EP1East) * v3);
            Arc dimArc = new Arc(EP1East, c3, EP2East, false);
            dimArc.LayerName = dimRef.LayerName;
            // Colour resolves by layer; Color also carries the style's dimension line colour.
            dimArc.ColorMethod = colorMethodType.byLayer;
            dimArc.Color = this.DimensionStyle.DimensionLineColor;
            newDashBlock.Entities.Add(dimArc);

            // Lignes d'attache
            Line extLine;
            // Each extension line runs from the measured point towards the arrow point, starting
            // OriginOffset past the measured point and ending ExtensionSize beyond the arrow. With
            // ExtLine1 at (10, 0), EP1 at (20, 0), OriginOffset 1 and ExtensionSize 2, it goes
            // from (11, 0) to (22, 0). Normalize returns false for a zero-length vector, and then
            // no line is drawn.
            Vector3D ext1Dir = new Vector3D(dimRef.ExtLine1, EP1);
            if (ext1Dir.Normalize())
            {
                extLine = new Line(dimRef.ExtLine1 + this.DimensionStyle.OriginOffset * ext1Dir, EP1 + this.DimensionStyle.ExtensionSize * ext1Dir);
                extLine.LayerName = dimRef.LayerName;
                extLine.ColorMethod = colorMethodType.byLayer;
                extLine.Color = this.DimensionStyle.DimensionLineColor;
                newDashBlock.Entities.Add(extLine);
            }
            // The second extension line follows the same rule from ExtLine2 towards EP2, and is
            // likewise skipped when the two points coincide.
            Vector3D ext2Dir = new Vector3D(dimRef.ExtLine2, EP2);
            if (ext2Dir.Normalize())
            {
                extLine = new Line(dimRef.ExtLine2 + this.DimensionStyle.OriginOffset * ext2Dir, EP2 + this.DimensionStyle.ExtensionSize * ext2Dir);
                extLine.LayerName = dimRef.LayerName;
                extLine.ColorMethod = colorMethodType.byLayer;
                extLine.Color = this.DimensionStyle.DimensionLineColor;
                newDashBlock.Entities.Add(extLine);
            }

            #region On place le textes pour la cotation
            // The text position is the dimension position raised by TextOffset in Y, then moved
            // TextOffset further along the direction from the arc centre. With position (5, 5, 0),
            // TextOffset 1 and direction (0.6, 0.8, 0), it becomes (5.6, 6.8, 0).
            Point3D curDimPT = new Point3D(dimRef.DimLinePosition.X,
                                           dimRef.DimLinePosition.Y + this.DimensionStyle.TextOffset,
                                           dimRef.DimLinePosition.Z) + (this.DimensionStyle.TextOffset * extDir);

            // The text uses the COTATION style resolved above, the reference's layer and the
            // style's text colour, with the quadrant anchor chosen earlier.
            txtEntity = new Text(curDimPT, TxtVal, this.DimensionStyle.TextSize, txtAlign, dimTextstyle.Name)
            {
                ColorMethod = colorMethodType.byLayer,
                Color = this.DimensionStyle.DimensionTextColor,
                LayerName = dimRef.LayerName
            };
            newDashBlock.Entities.Add(txtEntity);
            #endregion // Texte de la dimension

            // The built block replaces _DimensionBlock before the base RegenBlock is called.
            _DimensionBlock = newDashBlock;
            base.RegenBlock(model);
        }


        #region PFInfoAttrInterface
        /// <summary>
        /// Without a reference there is nothing to tag, so nothing happens. The list follows DXF
        /// extended data group codes: 1001 names the application, then two 1000 strings carry a
        /// type tag and the block name.
        /// </summary>
        public override void FillXData() // Overriden from PFDim
        {
            if (this.ReferenceDim == null)
            {
                return;
            }

            System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<short, object>> xDataMiscInfos = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<short, object>>();
            xDataMiscInfos.Add(new System.Collections.Generic.KeyValuePair<short, object>((short)1001, "PFCADApp"));
            xDataMiscInfos.Add(new System.Collections.Generic.KeyValuePair<short, object>((short)1000, "ANGULARDIMBLK"));
            xDataMiscInfos.Add(new System.Collections.Generic.KeyValuePair<short, object>((short)1000, this.BlockName));
            // Assigning replaces any earlier extended data on the reference.
            this.ReferenceDim.AutodeskProperties = new AutodeskMiscProperties(xDataMiscInfos);
        }
        #endregion // PFInfoAttrInterface


        #region PFSerializationITF

        /// <summary>
        /// Reads the reference stored under "ReferenceDim"; the key must match the one
        /// GetObjectData writes.
        /// </summary>
        public PFAngularDim(SerializationInfo info, StreamingContext ctxt) : base(info, ctxt)
        {
            ReferenceDim = info.GetValue("ReferenceDim", typeof(AngularDim)) as Dimension;
        }

        /// <summary>
        /// Base state is written first, then the reference dimension under its own key.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("ReferenceDim", this.ReferenceDim);	
        }
        #endregion // PFSerializationITF
    }
}
