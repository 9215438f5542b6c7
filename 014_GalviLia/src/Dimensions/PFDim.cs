/*
 * Draws a dimension as an Eyeshot block reference whose block holds the drawn geometry, paired
 * with an Eyeshot Dimension (ReferenceDim) that supplies the measured distance and the prefix,
 * suffix and override text. A PFDimStyle sets the rounding and the arrow heads, which are built
 * once per name as shared template blocks and placed by GetArrow. The block and its environment
 * are runtime links: Regen binds them lazily from BlockName and restores the texts from hidden
 * Text entities. Each instance can get its own "Dimension - N" block when adding or cloning, and
 * transforms go to both the reference and the dimension.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using IxreZa;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using Environment = devDept.Eyeshot.Environment;

namespace GalviLia.Dimensions
{
    [Serializable]
    public class PFDim : BlockReference, IPFDim
    {
        public const double tolerance = 0.010;

        /// <summary>
        /// Block holding this dimension's geometry; it is not serialized and is re-read from the
        /// model's Blocks by BlockName in Regen.
        /// </summary>
        protected Block _DimensionBlock { get; set; }
        /// <summary>
        /// Environment owning the block; null until Regen or RegenBlock supplies one, and while
        /// null, adding, removing and cloning the block do nothing.
        /// </summary>
        protected Environment _Model { get; set; }



        /// <summary>
        /// GetObjectData does not write this, so a deserialized instance starts without a reference
        /// dimension.
        /// </summary>
        public devDept.Eyeshot.Entities.Dimension ReferenceDim { get; set; }
        public PFDimStyle DimensionStyle { get; set; } = null;

        /// <summary>
        /// Constructeur pour la déserialization
        /// </summary>
        public PFDim(SerializationInfo info, StreamingContext ctxt) : base(info, ctxt)
        {
            // Runtime links are cleared so the next Regen rebinds them to whatever environment
            // draws this entity.
            _DimensionBlock = null;
            _Model = null;
            // The key "DimensionStyle" must match the one written in GetObjectData.
            DimensionStyle = info.GetValue("DimensionStyle", typeof(PFDimStyle)) as PFDimStyle;
        }

        /// <summary>
        /// Fonction de sérialisation.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("DimensionStyle", DimensionStyle);
        }


        /// <summary>
        /// Copy constructor.
        /// </summary>
        public PFDim(BlockReference another) : base(another)
        {
        }

        public PFDim(Point3D insPoint, string blockName, double rotationAngleInRadians) : base(insPoint, blockName, rotationAngleInRadians)
        {
        }


        /// <summary>
        /// Stores the style, then rebuilds through RegenBlock with the cached model; with no model
        /// yet, the block is not added and Regen binds it later.
        /// </summary>
        public void ApplyPFDimStyle(PFDimStyle style)
        {
            DimensionStyle = style;
            RegenBlock(_Model);
        }
        /// <summary>
        /// Empty hook that derived dimensions can override.
        /// </summary>
        public virtual void FillXData()
        {

        }
        /// <summary>
        /// Returns 0 when either the dimension or the style is missing; otherwise rounds away from
        /// zero, e.g. Distance 12.3456 with Decimals 2 gives 12.35.
        /// </summary>
        public virtual double GetMeasurement()
        {
            double value = 0.0;
            if ((ReferenceDim != null) && (DimensionStyle != null))
            {
                value = Math.Round(ReferenceDim.Distance, DimensionStyle.Decimals, MidpointRounding.AwayFromZero);
            }
            return value;
        }
        /// <summary>
        /// Needs both DimensionStyle and ReferenceDim set, since both are dereferenced. Builds
        /// prefix + value or override + suffix; with prefix "L=", override "&lt;&gt; mm" and value
        /// 12.35 the result is "L=12.35 mm". The invariant culture keeps "." as the decimal mark in
        /// any locale.
        /// </summary>
        protected string GetDimensionText()
        {
            double value = Math.Round(GetMeasurement(), DimensionStyle.Decimals, MidpointRounding.AwayFromZero);
            string result = "";
            if (ReferenceDim.TextPrefix != null)
                result += ReferenceDim.TextPrefix;
            if (string.IsNullOrEmpty(ReferenceDim.TextOverride))
                result += value.ToString(CultureInfo.InvariantCulture);
            else if (ReferenceDim.TextOverride.Contains("<>"))
                result += ReferenceDim.TextOverride.Replace("<>", value.ToString(CultureInfo.InvariantCulture));
            else
                result += ReferenceDim.TextOverride;
            if (ReferenceDim.TextSuffix != null)
                result += ReferenceDim.TextSuffix;
            return result;
        }
        /// <summary>
        /// A dimension counts as forced when its override text is not empty.
        /// </summary>
        public virtual bool IsForced
        {
            get
            {
                return ((ReferenceDim != null) && !string.IsNullOrEmpty(ReferenceDim.TextOverride));
            }
            set
            {
                // Clearing the flag drops the override; setting it on an empty override installs
                // "<>", which still shows the measured value through GetDimensionText. Setting
                // true on an already forced dimension changes nothing, and the setter needs
                // ReferenceDim to be set.
                if (!string.IsNullOrEmpty(ReferenceDim.TextOverride) && !value)
                {
                    ReferenceDim.TextOverride = null;
                }
                else if (string.IsNullOrEmpty(ReferenceDim.TextOverride))
                {
                    if (value)
                    {
                        ReferenceDim.TextOverride = "<>";
                    }
                }
            }
        }

        /// <summary>
        /// Returns the raw override, "&lt;&gt;" included, or else the measurement formatted with
        /// the current culture, unlike GetDimensionText. Setting an empty string makes IsForced
        /// false.
        /// </summary>
        public virtual string TextValue
        {
            get
            {
                return (ReferenceDim != null) && !string.IsNullOrEmpty(ReferenceDim.TextOverride)
                    ? ReferenceDim.TextOverride
                    : GetMeasurement().ToString();
            }
            set
            {
                if (ReferenceDim != null)
                    ReferenceDim.TextOverride = value;
            }
        }


        public void RegenDimensionBlock()
        {
            RegenBlock(_Model);
            // A unit scale is the identity, so the reference no longer applies any earlier
            // rotation, scale or mirror to the rebuilt block.
            Transformation = new Transformation(1.0);
        }

        /// <summary>
        /// Caches the model and adds _DimensionBlock to it; being virtual, derived types can
        /// rebuild the block before calling this.
        /// </summary>
        protected virtual void RegenBlock(Environment model)
        {
            _Model = model;
            AddDimBlockToModel();
        }


        /// <summary>
        /// Fonction qui construit le bloc modèle d'une tête de flèche selon le style de cotation et l'ajoute au modèle.
        /// </summary>
        private static void BuildTemplateArrowHead(string ArrowName, PFDimStyle dimStyle, Environment model)
        {
            Block ArrowHead = new Block(ArrowName);
            Point3D[] points = null;

            // Half the style's arrow angle in radians, e.g. ArrowAngle 30 gives 15° on each side
            // of the axis.
            double ArrowAngleInRad = 0.5 * dimStyle.ArrowAngle * Math.PI / 180.0;

            string DimensionLayerName = IxreZa.IxreZa.DefaultSettings.Texts[374]; // Layer name
            switch (dimStyle.ArrowsType)
            {
                // Open V with its tip at the origin pointing along +X; ArrowLength 2.5 and
                // ArrowAngle 30 give wing ends at (-2.415, ±0.647).
                case ArrowType.Classic:
                    points = new Point3D[3];
                    points[0] = new Point3D(-dimStyle.ArrowLength * Math.Cos(ArrowAngleInRad), dimStyle.ArrowLength * Math.Sin(ArrowAngleInRad), 0.0);
                    points[1] = new Point3D(0.0, 0.0, 0.0);
                    points[2] = new Point3D(-dimStyle.ArrowLength * Math.Cos(ArrowAngleInRad), -dimStyle.ArrowLength * Math.Sin(ArrowAngleInRad), 0.0);

                    var arrowH1 = new LinearPath(points);
                    ArrowHead.Entities.Add(arrowH1);
                    break;
                case ArrowType.Dot:
                    // Circle of diameter ArrowLength centred on the origin.
                    ArrowHead.Entities.Add(new Circle(0.0, 0.0, 0.0, dimStyle.ArrowLength / 2.0));
                    break;
                case ArrowType.FilledDot:
                    ArrowHead.Entities.Add(new Region(new Circle(0.0, 0.0, 0.0, dimStyle.ArrowLength / 2.0)));
                    break;
                case ArrowType.Triangle:
                    points = new Point3D[4];
                    points[0] = new Point3D(-dimStyle.ArrowLength * Math.Cos(ArrowAngleInRad), dimStyle.ArrowLength * Math.Sin(ArrowAngleInRad), 0.0);
                    points[1] = new Point3D(0.0, 0.0, 0.0);
                    points[2] = new Point3D(-dimStyle.ArrowLength * Math.Cos(ArrowAngleInRad), -dimStyle.ArrowLength * Math.Sin(ArrowAngleInRad), 0.0);
                    // Repeating the first point closes the outline.
                    points[3] = new Point3D(points[0].X, points[0].Y, 0.0);

                    var arrowH3 = new LinearPath(points);
                    ArrowHead.Entities.Add(arrowH3);
                    break;
                case ArrowType.FilledTriangle:
                    points = new Point3D[3];
                    points[0] = new Point3D(-dimStyle.ArrowLength * Math.Cos(ArrowAngleInRad), dimStyle.ArrowLength * Math.Sin(ArrowAngleInRad), 0.0);
                    points[1] = new Point3D(0.0, 0.0, 0.0);
                    points[2] = new Point3D(-dimStyle.ArrowLength * Math.Cos(ArrowAngleInRad), -dimStyle.ArrowLength * Math.Sin(ArrowAngleInRad), 0.0);

                    // Same three points as Classic, filled as a region.
                    var arrowH4 = Region.CreatePolygon(points);
                    ArrowHead.Entities.Add(arrowH4);
                    break;
                case ArrowType.Tick:
                    points = new Point3D[4];
                    // 45° slash of total length twice ArrowLength, centred on the origin.
                    points[0] = new Point3D(-dimStyle.ArrowLength * Math.Cos(Math.PI / 4), -dimStyle.ArrowLength * Math.Sin(Math.PI / 4), 0.0);
                    points[1] = new Point3D(dimStyle.ArrowLength * Math.Cos(Math.PI / 4), dimStyle.ArrowLength * Math.Sin(Math.PI / 4), 0.0);

                    var arrowH5 = new Line(points[0], points[1]);
                    ArrowHead.Entities.Add(arrowH5);
                    break;
            }
            // byParent colour lets the BlockReference colour set in GetArrow drive the arrow
            // colour.
            foreach (Entity child in ArrowHead.Entities)
            {
                child.LayerName = DimensionLayerName;
                child.ColorMethod = colorMethodType.byParent;
            }

            model.Blocks.Add(ArrowHead);
        }

        /// <summary>
        /// Places an arrow at Position turned toward Direction, and returns through the ref points
        /// the world positions where the dimension line and the extension line should meet the
        /// arrow.
        /// </summary>
        protected static BlockReference GetArrow(Point3D Position, Vector3D Direction,
            elementPositionType Orientation,
            PFDimStyle dimStyle,
            string dimensionLayerName,
            Environment model,
            ref Point3D LinePosition, ref Point3D ExtensionPosition)
        {
            string ArrowHeadName = "DIM-ARROW-{0}-{1}";

            // Nom du bloc flèche
            string arrowblockname;
            // The template name comes from the arrow type and ArrowTag only, so a style with the
            // same type and tag reuses the first template built, whatever its length or angle.
            arrowblockname = string.Format(ArrowHeadName, dimStyle.ArrowsType.ToString(), dimStyle.ArrowTag);
            if (!model.Blocks.Contains(arrowblockname))
            {
                BuildTemplateArrowHead(arrowblockname, dimStyle, model);
            }

            // Local attach offsets: tip for Classic and Tick, the triangle base (x = -2.415 for
            // length 2.5 and angle 30) for triangles, and the back edge of the circle for dots.
            switch (dimStyle.ArrowsType)
            {
                case ArrowType.Classic:
                case ArrowType.Tick:
                    LinePosition = new Point3D(0.0, 0.0, 0.0);
                    ExtensionPosition = new Point3D(0.0, 0.0, 0.0);
                    break;
                case ArrowType.Triangle:
                case ArrowType.FilledTriangle:
                    LinePosition = new Point3D(-dimStyle.ArrowLength * Math.Cos(0.5 * dimStyle.ArrowAngle * Math.PI / 180.0), 0.0, 0.0);
                    ExtensionPosition = new Point3D(0.0, 0.0, 0.0);
                    break;
                case ArrowType.Dot:
                case ArrowType.FilledDot:
                    LinePosition = new Point3D(-dimStyle.ArrowLength / 2.0, 0.0, 0.0);
                    ExtensionPosition = new Point3D(-dimStyle.ArrowLength / 2.0, 0.0, 0.0);
                    break;
            }

            // AngleBetween gives an unsigned angle from 0 to π, so the sign of Y restores the full
            // range, e.g. Direction (0,-1,0) gives -π/2.
            double angleRadians = Vector3D.AngleBetween(Vector3D.AxisX, Direction);

            if (Direction.Y < 0)
                angleRadians = -angleRadians;

            // position2 swaps which offset serves the dimension line and which the extension line.
            if (Orientation == elementPositionType.position2)
            {
                Point3D tempPosition = new Point3D(LinePosition.X, LinePosition.Y, LinePosition.Z);
                LinePosition = new Point3D(ExtensionPosition.X, ExtensionPosition.Y, ExtensionPosition.Z);
                ExtensionPosition = new Point3D(tempPosition.X, tempPosition.Y, tempPosition.Z);
            }

            BlockReference arrow = new BlockReference((Point3D)Position.Clone(), arrowblockname, angleRadians)
            {
                ColorMethod = colorMethodType.byEntity,
                Color = dimStyle.DimensionLineColor,
                LayerName = dimensionLayerName
            };

            // Transformation use to rotate  LinePosition and ExtensionPosition
            Transformation t = new Rotation(angleRadians, Vector3D.AxisZ);
            // The offsets are turned by the arrow's rotation and then moved to Position, taking
            // them from arrow space to world space.
            LinePosition.TransformBy(t);
            ExtensionPosition.TransformBy(t);

            // Transformation use to move LinePosition and ExtensionPosition from new origine point
            LinePosition.TransformBy(new Translation(Position.X, Position.Y, Position.Z));
            ExtensionPosition.TransformBy(new Translation(Position.X, Position.Y, Position.Z));

            return arrow;
        }

        /// <summary>
        /// Fonction qui clone le bloc référencé dans la collection des blocs du modèle.
        /// </summary>
        protected Block CloneBlock()
        {
            if (_Model == null)
                return null;

            // Counts existing "Dimension - " blocks and bumps until a name is free; with
            // "Dimension - 1" and "Dimension - 3" present, count 2 tries 3, then settles on 4.
            int nbr = _Model.Blocks.Where(x => x.Name.StartsWith("Dimension - ")).Count();
            string BlockTag = string.Format("Dimension - {0}", ++nbr);
            while (_Model.Blocks.Contains(BlockTag))
            {
                BlockTag = string.Format("Dimension - {0}", ++nbr);
            }
            Block b = _Model.Blocks[BlockName].Clone() as Block;
            b.Name = BlockTag;
            _Model.Blocks.Add(b);
            return b;
        }

        /// <summary>
        /// Fonction qui clone le bloc référencé dans la collection des blocks de la 3DView.<br />
        /// La transformation du BlockReference est appliquée aux entités du bloc cloné <br />
        /// Mettre la transformation Identity
        /// </summary>
        public bool ResetBlockTransformation()
        {
            // Works on a copy so other references to the original block keep their geometry;
            // returns false when no model is bound.
            Block block = CloneBlock();
            if (block != null)
            {
                BlockName = block.Name;
                foreach (Entity ent in block.Entities)
                {
                    // Bakes the current placement into the copied entities so that, once the
                    // identity is set, the drawing stays where it was.
                    ent.TransformBy(Transformation);
                }
                Transformation t = new Transformation();
                t.Identity();
                Transformation = t;

                return true;
            }
            return false;
        }

        /// <summary>
        /// Fonction qui ajoute le bloc dans la collection des blocs de la 3DView.<br />
        /// Si le nom est déja utilisé alors en ajoute additionne un chiffre a fin(incrementation).
        /// </summary>
        public bool AddDimBlockToModel()
        {
            bool blockinmodel = false;
            if (_Model != null && _DimensionBlock != null)
            {
                // Renames only on a name clash, and then points BlockName at the new name so this
                // reference draws the added block.
                if (_Model.Blocks.Contains(_DimensionBlock.Name))
                {
                    int nbr = _Model.Blocks.Where(x => x.Name.StartsWith("Dimension - ")).Count();
                    string BlockTag = string.Format("Dimension - {0}", ++nbr);
                    while (_Model.Blocks.Contains(BlockTag))
                    {
                        BlockTag = string.Format("Dimension - {0}", ++nbr);
                    }

                    _DimensionBlock.Name = BlockTag;
                    BlockName = _DimensionBlock.Name;
                }
                _Model.Blocks.Add(_DimensionBlock);
                // True only if a block with that name is in the model after the add.
                blockinmodel = _Model.Blocks.Contains(_DimensionBlock.Name);
            }
            return blockinmodel;
        }

        /// <summary>
        /// Fonction qui enleve le bloc des blocks de la 3DView si il y est.
        /// </summary>
        public bool RemoveDimBlockFromModel()
        {
            bool blockinmodel = false;
            // True only when the block was present and is gone after removal.
            if (_Model != null && _DimensionBlock != null && _Model.Blocks.Contains(_DimensionBlock.Name))
            {
                _Model.Blocks.Remove(_DimensionBlock.Name);
                blockinmodel = !_Model.Blocks.Contains(_DimensionBlock.Name);
            }
            return blockinmodel;
        }

        public override void Regen(RegenParams data)
        {
            // A changed BlockName (for example after ResetBlockTransformation) makes the cached
            // block stale, so both links are dropped and rebound below.
            if ((_DimensionBlock != null) && (_DimensionBlock.Name != BlockName))
            {
                _Model = null;
                _DimensionBlock = null;
            }
            // Binds only when no model is cached; CheckTexts then reloads prefix, suffix and
            // override from the block.
            if ((_Model == null) && (data != null) && (data.Environment != null))
            {
                _Model = data.Environment;
                if (_DimensionBlock == null)
                {
                    if (_Model != null)
                    {
                        _DimensionBlock = _Model.Blocks[BlockName];
                        CheckTexts();
                    }
                }
            }
            base.Regen(data);
            if (ReferenceDim != null)
            {
                // Failures while regenerating the reference dimension are swallowed so they do not
                // stop the block reference's own regen.
                try
                {
                    ReferenceDim.Regen(data);
                }
                catch { }
            }
        }

        /// <summary>
        /// Reads the hidden Text entities in block order: first to prefix, second to suffix, third
        /// to override. Empty or "NIL" texts still take their slot without changing anything, and
        /// later hidden texts are ignored.
        /// </summary>
        protected void CheckTexts()
        {
            if ((_DimensionBlock != null) && (ReferenceDim != null))
            {
                var invisibletextlist = from x in _DimensionBlock.Entities where ((x is Text) && (!x.Visible)) select x as Text;
                int i = 0;
                foreach (Text txtitem in invisibletextlist)
                {
                    if (i > 2)
                        return;
                    if (!string.IsNullOrEmpty(txtitem.TextString) && (txtitem.TextString != "NIL"))
                    {
                        if (i == 0)
                            ReferenceDim.TextPrefix = txtitem.TextString;
                        else if (i == 1)
                            ReferenceDim.TextSuffix = txtitem.TextString;
                        else if (i == 2)
                            ReferenceDim.TextOverride = txtitem.TextString;
                    }
                    i++;
                }
            }
        }

        /// <summary>
        /// Flags transforms that turn the Z axis downward, such as a mirror across the XY plane; a
        /// mirror about a plane containing Z leaves Z positive and is not flagged.
        /// </summary>
        private bool CheckSymetry(Transformation transform)
        {
            bool symetry = false;
            Vector3D ZAxis = Vector3D.AxisZ;
            ZAxis.TransformBy(transform);
            if (Math.Sign(ZAxis.Z) < 0)
            {
                symetry = true;
            }
            return symetry;
        }


        public override void TransformBy(Transformation transform)
        {
            base.TransformBy(transform);
            if (ReferenceDim != null)
                ReferenceDim.TransformBy(transform);
            // On such a flip the block is rebuilt and the reference's Transformation set to
            // identity, so the transform just applied is not kept on the reference.
            if (CheckSymetry(transform))
            {
                RegenDimensionBlock();
            }
        }

    }
}
