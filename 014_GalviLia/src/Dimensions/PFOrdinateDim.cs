using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using UnfoldFileProcessing.CADSettings;
using UnfoldFileProcessing.Dimensions;
using System;
using System.Linq;
using System.Runtime.Serialization;
using Text = devDept.Eyeshot.Entities.Text;
using Environment = devDept.Eyeshot.Environment;

namespace GalviLia.Dimensions
{
    /// <summary>
    /// Ordinate dimension wrapper. The block is never regenerated here, so it only clones, tags and
    /// serialises the underlying OrdinateDim.
    /// </summary>
    [Serializable]
    public class PFOrdinateDim : PFDim
    {
        //static method to create new dimension using a specific model and plane
        public static PFOrdinateDim CreateNewClone(Environment model, PFDimStyle style, OrdinateDim ordDim, string BlkName)
        {
            // create new dimension (parameters to compute geometry will be assigned later in code)
            PFOrdinateDim dim = new PFOrdinateDim(Point3D.Origin, BlkName, 0);

            // assign dimension style
            dim.DimensionStyle = style;

            // create internal devDept OrdinateDim instance
            dim.ReferenceDim = new OrdinateDim(ordDim.Plane, ordDim.DefiningPoint, ordDim.DimLinePosition, ordDim.IsVertical, ordDim.Height);

            // generate block
            dim.RegenBlock(model);
            // RegenBlock does nothing for this type, so the dimension refers to BlkName without
            // building a block.
            return dim;
        }
        // static method to create new dimension using a specific model and plane
        public static PFOrdinateDim CreateNew(Environment model, PFDimStyle style, OrdinateDim ordDim)
        {
            // find first free name to use for the new dimension block Dimension - #
            int nameNbr = model.Blocks.Count(x => x.Name.StartsWith("Dimension - ")) + 1;
            string name = string.Format("Dimension - {0}", nameNbr);
            // Free-name search, shared with linear dimensions because both use the "Dimension - "
            // prefix. Gaps are skipped by counting upward.
            while (model.Blocks.Contains(name))
                name = string.Format("Dimension - {0}", ++nameNbr);

            // create new dimension (parameters to compute geometry will be assigned later in code)
            PFOrdinateDim dim = new PFOrdinateDim(Point3D.Origin, name, 0);

            // assign dimension style
            dim.DimensionStyle = style;

            // create internal devDept OrdinateDim instance
            dim.ReferenceDim = new OrdinateDim(ordDim.Plane, ordDim.DefiningPoint, ordDim.DimLinePosition, ordDim.IsVertical, ordDim.Height);

            // generate block
            dim.RegenBlock(model);

            //We now use a layer to store dims
            if (style.UseDimensionLayer)
            {
                if (!model.Layers.Contains(IxreZa.IxreZa.DefaultSettings.Texts[374]))
                {
                    model.Layers.Add(IxreZa.IxreZa.DefaultSettings.Texts[374]);
                    // The layer just added is assumed to sit last in the collection.
                    model.Layers[model.Layers.Count - 1].Color = dim.DimensionStyle.DimensionLineColor;
                }
                dim.LayerName = IxreZa.IxreZa.DefaultSettings.Texts[374];
            }

            return dim;
        }

        // constructor
        public PFOrdinateDim(BlockReference another)
            : base(another)
        {

        }
        // constructor
        protected PFOrdinateDim(Point3D insPoint, string blockName, double rotationAngleInRadians)
            : base(insPoint, blockName, rotationAngleInRadians)
        {

        }

        #region class methods
        // clone method override
        public override object Clone()
        {
            // Clone returns null when the reference is missing or not an OrdinateDim.
            if (ReferenceDim != null)
            {
                OrdinateDim refDim = ReferenceDim as OrdinateDim;
                if (refDim != null)
                {
                    // Unlike the linear clone, the block is duplicated, and the clone refers to
                    // the copy's name.
                    Block T = this.CloneBlock();

                    PFOrdinateDim clone = PFOrdinateDim.CreateNewClone(_Model, DimensionStyle, refDim, T.Name);
                    //Set the override text
                    if (ReferenceDim != null && clone.ReferenceDim != null)
                    {
                        // Prefix, suffix and override text are not constructor parameters, so they
                        // are copied separately.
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
            // Intentionally empty, so the base block logic never runs for ordinate dimensions.
            return;
        }

        public override double GetMeasurement()
        {
            // Always 0, so any text or export built from GetMeasurement shows no measured value
            // for this type.
            return 0;
        }
        #endregion class methods

        #region member properties
        public override void FillXData()
        {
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
            l_XData.Add(new System.Collections.Generic.KeyValuePair<short, object>(1001, "PFCADApp"));
            // The type tag differs from linear dimensions, so importers can tell the two kinds
            // apart.
            l_XData.Add(new System.Collections.Generic.KeyValuePair<short, object>(1000, "ORDINATEDIMBLK"));
            l_XData.Add(new System.Collections.Generic.KeyValuePair<short, object>(1000, BlockName));
            xData = new AutodeskMiscProperties(l_XData);
            ReferenceDim.AutodeskProperties = xData;

        }
        #endregion member properties

        #region serialization

        //
        // Methods below handle dimension definition serialize/deserialize operations
        //

        public PFOrdinateDim(SerializationInfo info, StreamingContext ctxt)
            : base(info, ctxt)
        {
            // This must read the same "ReferenceDim" key that GetObjectData writes.
            base.ReferenceDim = info.GetValue("ReferenceDim", typeof(OrdinateDim)) as Dimension;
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
    }
}
