/*
 * A block reference that draws a dimension from its own block of entities, while a linked
 * reference Dimension supplies the measured distance and the prefix, suffix and override texts. On
 * Regen it binds to the Environment and to the block named by BlockName, copies hidden texts from
 * that block into the reference Dimension, and regenerates both. Transforms are passed on to the
 * reference Dimension, and a transform that turns the Z axis negative rebuilds the block.
 * Arrowheads are shared template blocks built on first use, and copies of the dimension block take
 * the first free "Dimension - n" name, so block names stay unique in the model.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using UnfoldFileProcessing.CADSettings;
using UnfoldSettings;
using Environment = devDept.Eyeshot.Environment;

namespace UnfoldFileProcessing.Dimensions
{
    /// <summary>
    ///  Main class used for custom dimensioning using a Dimension Block model
    /// </summary>
    [Serializable()]
    public class PFDim: BlockReference, IPFDim
    {
        /// <summary>
        /// A double copied from the user setting when each instance is created, so later changes to
        /// the setting do not reach existing dimensions.
        /// </summary>
        public double tolerance = UserMode._dTolerance;

        /// <summary>
        /// The block and model are left null, so the next Regen that carries an Environment rebinds
        /// them; the style is read under the same key that GetObjectData writes.
        /// </summary>
        public PFDim(SerializationInfo info, StreamingContext ctxt) : base(info, ctxt)
        {
            _DimensionBlock = null;
            _Model = null;
            DimensionStyle = info.GetValue("DimensionStyle", typeof(PFDimStyle)) as PFDimStyle;
        }

        /// <summary>
        /// The key "DimensionStyle" must match the one the deserialization constructor reads.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("DimensionStyle", DimensionStyle);
        }

        public PFDim(BlockReference another) : base(another)
        {

        }
        public PFDim(Point3D insPoint, string blockName, double rotationAngleInRadians)
            : base(insPoint, blockName, rotationAngleInRadians)
        {
        }

        /// <summary>
        /// The block holding the drawn entities, looked up by BlockName during Regen and dropped
        /// there once its name no longer matches BlockName.
        /// </summary>
        protected Block _DimensionBlock { get;  set; }
        /// <summary>
        /// The Environment whose Blocks collection holds the dimension and arrow blocks; it stays
        /// null until a Regen with an environment or a RegenBlock call supplies one.
        /// </summary>
        protected Environment _Model { get; set; }
        /// <summary>
        /// The source of the distance and of the texts; GetDimensionText and the IsForced setter
        /// dereference it directly, so they need it set.
        /// </summary>
        public Dimension ReferenceDim { get; set; }
        public PFDimStyle DimensionStyle { get; set; }

        /// <summary>
        /// Call this method to apply a new PF Dimension Style to the Dimension
        /// </summary>
        /// <param name="style"></param>
        public void ApplyPFDimStyle(PFDimStyle style)
        {
            // The rebuild goes through RegenBlock with the stored model; before any model is
            // bound, the style is only stored and AddDimBlockToModel does nothing.
            DimensionStyle = style;
            RegenBlock(_Model);
        }

        /// <summary>
        /// An empty hook for derived classes.
        /// </summary>
        public virtual void FillXData()
        {
        }

        /// <summary>
        /// Returns 0 without a reference dimension or a style; otherwise the distance is rounded
        /// away from zero, so 2.5 with 0 decimals gives 3 rather than the banker's 2.
        /// </summary>
        public virtual double GetMeasurement()
        {
            double d = 0.0;
            if (ReferenceDim != null && this.DimensionStyle != null)
            {
                d = Math.Round(ReferenceDim.Distance, DimensionStyle.Decimals, MidpointRounding.AwayFromZero);
            }
            return d;
        }

        protected string GetDimensionText()
        {
            // Needs DimensionStyle and ReferenceDim to be set; rounding again to the same decimals
            // leaves the value unchanged, and the invariant culture always writes a period as
            // decimal separator.
            double d = Math.Round(GetMeasurement(), DimensionStyle.Decimals, MidpointRounding.AwayFromZero);
            string st = "";
            if (ReferenceDim.TextPrefix != null)
            {
                st += ReferenceDim.TextPrefix;
            }

            // An empty override shows the number; an override holding "<>" has the number put in
            // its place; any other override replaces the number. For example, prefix "R", override
            // "<> TYP" and a measurement of 10.5 give "R10.5 TYP".
            if (string.IsNullOrEmpty(ReferenceDim.TextOverride))
            {
                st += d.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            else if (ReferenceDim.TextOverride.Contains("<>"))
            {
                st += ReferenceDim.TextOverride.Replace("<>", d.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
            else
            {
                st += ReferenceDim.TextOverride;
            }

            if (ReferenceDim.TextSuffix != null)
            {
                st += ReferenceDim.TextSuffix;
            }

            return st;
        }

        public virtual bool IsForced
        {
            get
            {
                // Forced means any non-empty override text, including one that is only "<>".
                return ReferenceDim != null && !string.IsNullOrEmpty(ReferenceDim.TextOverride);
            }

            set
            {
                // False clears an existing override; true on an empty override sets "<>", which
                // keeps showing the measured value; true on an existing override and false on an
                // empty one change nothing.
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
        public virtual string TextValue
        {
            get
            {
                // The raw override is returned, "<>" included, with no prefix or suffix; without
                // an override, the measurement is formatted by StringProcess.
                if (ReferenceDim != null && !string.IsNullOrEmpty(ReferenceDim.TextOverride)) return ReferenceDim.TextOverride;
                return StringProcess.GetString(GetMeasurement());
            }

            set
            {
                // Without a reference dimension the value is dropped; a non-empty value makes
                // IsForced true.
                if (this.ReferenceDim != null)
                {
                    ReferenceDim.TextOverride = value;
                }
            }
        }

        public void RegenDimensionBlock()
        {
            RegenBlock(this._Model);
            // After the block is re-added, the transformation is replaced by a unit-scale one,
            // dropping any placement the reference carried.
            Transformation = new Transformation(1.0);
        }

        protected virtual void RegenBlock(Environment model)
        {
            // Derived classes override this to rebuild _DimensionBlock; this base version only
            // stores the model and adds the current block.
            _Model = model;
            AddDimBlockToModel();
        }

        static void BuildTemplateArrowHead(string ArrowName, PFDimStyle dimStyle, Environment model)
        {
            Block arrow = new Block(ArrowName);
            Point3D[] pts = null;
            // Each template has its tip at the origin and points along +X, with its barbs on
            // negative X. For a length of 3 and an ArrowAngle of 30, the half angle is 15°, giving
            // barb points near (-2.898, ±0.776).
            double angle = (0.5 * dimStyle.ArrowAngle) * Math.PI / 180;

            // The layer name comes from the settings text table.
            string BaseLayerName = IxreZa.IxreZa.DefaultSettings.Texts[374];

            LinearPath path;
            Region reg;

            switch (dimStyle.ArrowsType)
            {
                case ArrowType.Classic:

                    pts = new Point3D[3];

                    pts[0] = new Point3D() { X = -dimStyle.ArrowLength * Math.Cos(angle), Y = dimStyle.ArrowLength * Math.Sin(angle), Z = 0 };
                    pts[1] = new Point3D() { X = 0, Y = 0, Z = 0 };
                    pts[2] = new Point3D() { X = -dimStyle.ArrowLength * Math.Cos(angle), Y = -dimStyle.ArrowLength * Math.Sin(angle), Z = 0 };

                    path = new LinearPath(pts);
                    arrow.Entities.Add(path);
                    break;

                case ArrowType.Dot:
                    arrow.Entities.Add(new Circle((Point3D)Point3D.Origin, dimStyle.ArrowLength / 2.0));
                    break;

                case ArrowType.FilledDot:
                    arrow.Entities.Add(new Region(new Circle((Point3D)Point3D.Origin, dimStyle.ArrowLength / 2.0)));
                    break;

                case ArrowType.Triangle:
                    pts = new Point3D[4];

                    pts[0] = new Point3D() { X = -dimStyle.ArrowLength * Math.Cos(angle), Y = dimStyle.ArrowLength * Math.Sin(angle), Z = 0 };
                    pts[1] = new Point3D() { X = 0, Y = 0, Z = 0 };
                    pts[2] = new Point3D() { X = -dimStyle.ArrowLength * Math.Cos(angle), Y = -dimStyle.ArrowLength * Math.Sin(angle), Z = 0 };
                    // A fourth point equal to the first closes the outline; FilledTriangle instead
                    // builds a polygon region from the three points.
                    pts[3] = new Point3D() { X = pts[0].X, Y = pts[0].Y, Z = 0 };

                    path = new LinearPath(pts);
                    arrow.Entities.Add(path);
                    break;

                case ArrowType.FilledTriangle:
                    pts = new Point3D[3];

                    pts[0] = new Point3D() { X = -dimStyle.ArrowLength * Math.Cos(angle), Y = dimStyle.ArrowLength * Math.Sin(angle), Z = 0 };
                    pts[1] = new Point3D() { X = 0, Y = 0, Z = 0 };
                    pts[2] = new Point3D() { X = -dimStyle.ArrowLength * Math.Cos(angle), Y = -dimStyle.ArrowLength * Math.Sin(angle), Z = 0 };

                    reg = Region.CreatePolygon(pts);
                    arrow.Entities.Add(reg);
                    break;

                case ArrowType.Tick:
                    pts = new Point3D[4];

                    // The tick is a 45° line through the origin, 2 × ArrowLength long, and it does
                    // not use ArrowAngle.
                    pts[0] = new Point3D() { X = -dimStyle.ArrowLength * Math.Cos(Math.PI / 2 / 2), Y = -dimStyle.ArrowLength * Math.Sin(Math.PI / 2 / 2), Z = 0 };
                    pts[1] = new Point3D() { X = dimStyle.ArrowLength * Math.Cos(Math.PI / 2 / 2), Y = dimStyle.ArrowLength * Math.Sin(Math.PI / 2 / 2), Z = 0 };

                    var line = new Line(pts[0], pts[1]);
                    arrow.Entities.Add(line);
                    break;
            }

            // With the layer set and byParent colouring, the entities take the colour of the
            // referencing BlockReference, which GetArrow sets from the style.
            foreach (var ent in arrow.Entities)
            {
                ent.LayerName = BaseLayerName;
                ent.ColorMethod = colorMethodType.byParent;
            }

            // blocks are indexed by blockname
            model.Blocks.Add(arrow);
        }

        static protected BlockReference GetArrow(Point3D Position, Vector3D Direction, elementPositionType Orientation,
            PFDimStyle dimStyle, string dimensionLayerName, Environment model, ref Point3D LinePosition, ref Point3D ExtensionPosition)
        {
            BlockReference br = null;
            // One template exists per arrow type and tag, so a style that differs only in length
            // or angle needs its own ArrowTag to get its own template.
            string arrowBlockName = string.Format("DIM-ARROW-{0}-{1}", dimStyle.ArrowsType.ToString(), dimStyle.ArrowTag);

            if (!model.Blocks.Contains(arrowBlockName))
            {
                BuildTemplateArrowHead(arrowBlockName, dimStyle, model);
            }

            // The ref points are first set in the arrow's local frame. Classic and Tick meet at
            // the tip; triangles place the dimension line at the base, e.g. X = -2.898 for length
            // 3 and angle 30; dots put both points at the far edge, -L/2.
            switch (dimStyle.ArrowsType)
            {
                case ArrowType.Classic:
                case ArrowType.Tick:
                    LinePosition.X = 0;
                    LinePosition.Y = 0;
                    LinePosition.Z = 0;
                    ExtensionPosition.X = 0;
                    ExtensionPosition.Y = 0;
                    ExtensionPosition.Z = 0;
                    break;

                case ArrowType.Triangle:
                case ArrowType.FilledTriangle:
                    LinePosition.X = -dimStyle.ArrowLength * Math.Cos((0.5 * dimStyle.ArrowAngle) * Math.PI / 180);
                    LinePosition.Y = 0;
                    LinePosition.Z = 0;
                    ExtensionPosition.X = 0;
                    ExtensionPosition.Y = 0;
                    ExtensionPosition.Z = 0;
                    break;

                case ArrowType.Dot:
                case ArrowType.FilledDot:
                    LinePosition.X = -dimStyle.ArrowLength / 2;
                    LinePosition.Y = 0;
                    LinePosition.Z = 0;
                    ExtensionPosition.X = -dimStyle.ArrowLength / 2;
                    ExtensionPosition.Y = 0;
                    ExtensionPosition.Z = 0;
                    break;
            }

            // AngleBetween gives an unsigned angle from 0 to π, so it is negated for downward
            // directions; (0,-1,0) gives -π/2.
            double angle = Vector3D.AngleBetween(Vector3D.AxisX, Direction);
            if (Direction.Y < 0)
            {
                angle = -angle;
            }

            // At the start end, the dimension line and extension points swap roles.
            if (Orientation == elementPositionType.start)
            {
                var temp = new Point3D() { X = LinePosition.X, Y = LinePosition.Y, Z = LinePosition.Z };
                LinePosition.X = ExtensionPosition.X;
                LinePosition.Y = ExtensionPosition.Y;
                LinePosition.Z = ExtensionPosition.Z;
                ExtensionPosition.X = temp.X;
                ExtensionPosition.Y = temp.Y;
                ExtensionPosition.Z = temp.Z;
            }

            // The position is cloned so the reference does not share the caller's point object.
            br = new BlockReference(Position.Clone() as Point3D, arrowBlockName, angle);
            br.ColorMethod = colorMethodType.byEntity;
            br.Color = dimStyle.DimensionLineColor;
            br.LayerName = dimensionLayerName;

            //security fix to set dimension points to local block space (may have been off,resulting in double transformation)
            var trans = new Rotation(angle, Vector3D.AxisZ);
            // Rotating and then translating by the same angle and position as the reference puts
            // both ref points into model coordinates.
            LinePosition.TransformBy(trans);
            ExtensionPosition.TransformBy(trans);

            LinePosition.TransformBy(new Translation(Position.X, Position.Y, Position.Z));
            ExtensionPosition.TransformBy(new Translation(Position.X, Position.Y, Position.Z));

            return br;
        }

        protected Block CloneBlock()
        {
            // Without a model nothing is cloned, and the method returns null.
            if (_Model == null) return null;

            // The count of existing "Dimension - " blocks is the starting number, and it is raised
            // until a name is free; with "Dimension - 1" and "Dimension - 3" present, the count is
            // 2, 3 is taken, and 4 is used.
            var cnt = _Model.Blocks.Count(x => x.Name.StartsWith("Dimension - "));
            string tmp = string.Format("Dimension - {0}", ++cnt);
            while (_Model.Blocks.Contains(tmp))
            {
                tmp = string.Format("Dimension - {0}", ++cnt);
            }

            Block b = (_Model.Blocks[this.BlockName].Clone() as Block);
            b.Name = tmp;
            _Model.Blocks.Add(b);
            return b;
        }

        public bool ResetBlockTransformation()
        {
            // The current transformation is baked into a fresh copy of the block, so the block it
            // was copied from is left unchanged. The reference then points at the copy and gets an
            // identity transformation; it returns false when no model is bound.
            Block b = CloneBlock();
            if (b != null)
            {
                this.BlockName = b.Name;
                foreach (var ent in b.Entities)
                {
                    ent.TransformBy(this.Transformation);
                }

                var neutral = new Transformation();
                neutral.Identity();
                this.Transformation = neutral;
                return true;
            }
            else return false;
        }

        public bool AddDimBlockToModel()
        {
            bool ret = false;
            // Needs both a model and a block; otherwise it returns false.
            if (_Model != null && _DimensionBlock != null)
            {
                // A clash with an existing block name is solved by renaming the block to the next
                // free "Dimension - n", and BlockName follows it so the reference still resolves.
                if (_Model.Blocks.Contains(_DimensionBlock.Name))
                {
                    var cnt = _Model.Blocks.Count(x => x.Name.StartsWith("Dimension - "));
                    string tmp = string.Format("Dimension - {0}", ++cnt);
                    while (_Model.Blocks.Contains(tmp))
                    {
                        tmp = string.Format("Dimension - {0}", ++cnt);
                    }

                    _DimensionBlock.Name = tmp;
                    this.BlockName = _DimensionBlock.Name;
                }
                // blocks are indexed by blockname
                _Model.Blocks.Add(_DimensionBlock);
                // The result reports whether the block is present after the add.
                ret = _Model.Blocks.Contains(_DimensionBlock.Name);
            }
            return ret;
        }
        public bool RemoveDimBlockFromModel()
        {
            // Returns false when there is no model or block, or when the block name is not in the
            // model.
            if (_Model != null && _DimensionBlock != null)
            {
                if (_Model.Blocks.Contains(_DimensionBlock.Name))
                {
                    _Model.Blocks.Remove(_DimensionBlock.Name);
                    return !_Model.Blocks.Contains(_DimensionBlock.Name);
                }
            }
            return false;
        }

        public override void Regen(RegenParams data)
        {
            // A BlockName that was changed elsewhere, e.g. by ResetBlockTransformation,
            // invalidates the cached block and model so they are rebound below.
            if (_DimensionBlock != null && _DimensionBlock.Name != this.BlockName)
            {
                _Model = null;
                _DimensionBlock = null;
            }

            if (_Model == null && data != null && data.Environment != null)
            {
                _Model = data.Environment;

                if (_DimensionBlock == null && _Model != null)
                {
                    // Binding happens only when no model is held, so CheckTexts runs once per
                    // binding, not on every regen.
                    _DimensionBlock = _Model.Blocks[base.BlockName];

                    // These dimensions are strange,as they are individually scaled, and contain <_TextDefs> when saved from other CAD formats
                    CheckTexts();
                }
            }

            base.Regen(data);

            if (ReferenceDim != null)
            {
                // Exceptions from the reference dimension's regen are discarded, so they do not
                // abort the regen of this block reference.
                try
                {
                    ReferenceDim.Regen(data);
                }
                catch
                {
                    //swallow ex
                }
            }
        }

        protected void CheckTexts()
        {
            if (_DimensionBlock != null && ReferenceDim != null)
            {
                // The first three invisible Text entities, in block order, fill prefix, suffix and
                // override. An empty or "NIL" text leaves its slot unchanged but still uses it up,
                // so "", "mm", "<>" set only the suffix "mm" and the override "<>".
                var texts = _DimensionBlock.Entities.Where(x => x is Text && x.Visible == false).Select(x => x as Text);
                int txtcnt = 0;
                foreach (var textnode in texts)
                {
                    if (txtcnt > 2) break; //max suffix/prefix/override is enough

                    if (!string.IsNullOrEmpty(textnode.TextString) && textnode.TextString != "NIL")
                    {
                        switch (txtcnt)
                        {
                            case 0:
                                ReferenceDim.TextPrefix = textnode.TextString;
                                break;
                            case 1:
                                ReferenceDim.TextSuffix = textnode.TextString;
                                break;
                            case 2:
                                ReferenceDim.TextOverride = textnode.TextString;
                                break;
                        }
                    }
                    txtcnt++;
                }
            }
        }

        bool CheckSymetry(Transformation transform)
        {
            // Only a transform that makes the transformed Z axis point negative counts as a flip,
            // e.g. a half turn about X; a mirror across the YZ plane keeps Z positive and is not
            // caught.
            bool flip = false;
            var vec = Vector3D.AxisZ;
            vec.TransformBy(transform);
            if (Math.Sign(vec.Z) < 0)
            {
                flip = true;
            }

            return flip;
        }

        public override void TransformBy(Transformation transform)
        {
            // The block reference is transformed first, then the reference dimension, and a flip
            // then rebuilds the block through RegenDimensionBlock, which also resets
            // Transformation.
            base.TransformBy(transform);
            if (ReferenceDim != null)
            {
                ReferenceDim.TransformBy(transform);
            }
            if (CheckSymetry(transform))
            {
                RegenDimensionBlock();
            }
        }
    }
}
