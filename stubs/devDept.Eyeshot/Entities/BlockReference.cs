// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    /// <summary>An insertion of the block named BlockName, placed by Transformation.</summary>
    [Serializable]
    public class BlockReference : Entity
    {
        public string BlockName { get; set; }
        public Transformation Transformation { get; set; } = new Transformation();

        public BlockReference(string blockName) { BlockName = blockName; }

        public BlockReference(Transformation transformation, string blockName)
        {
            BlockName = blockName;
            Transformation = (Transformation)transformation.Clone();
        }

        /// <summary>At insPoint, rotated by rotation (radians) about Z.</summary>
        public BlockReference(Point3D insPoint, string blockName, double rotation)
            : this(insPoint.X, insPoint.Y, insPoint.Z, blockName, 1, 1, 1, rotation) { }

        public BlockReference(double x, double y, double z, string blockName, double rotation)
            : this(x, y, z, blockName, 1, 1, 1, rotation) { }

        /// <summary>Scaled by sx, sy, sz, then rotated by rotation (radians) about Z, then moved to (x, y, z).</summary>
        public BlockReference(double x, double y, double z, string blockName, double sx, double sy, double sz, double rotation)
        {
            BlockName = blockName;
            Transformation = new Translation(x, y, z) * new Rotation(rotation, Vector3D.AxisZ) * new Scaling(sx, sy, sz);
        }

        public BlockReference(BlockReference another) : base(another)
        {
            BlockName = another.BlockName;
            Transformation = (Transformation)another.Transformation.Clone();
        }

        protected BlockReference(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            BlockName = info.GetString("BlockName");
            Transformation = new Transformation((double[])info.GetValue("Transformation", typeof(double[])));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("BlockName", BlockName);
            double[] m = new double[16];
            for (int i = 0; i < 16; i++) m[i] = Transformation[i / 4, i % 4];
            info.AddValue("Transformation", m);
        }

        /// <summary>
        /// Copies of the block's entities moved by Transformation (one level: nested references stay
        /// references). Entities whose attributes go byParent take this reference's; the flags are
        /// accepted as callers pass them and change nothing here.
        /// </summary>
        public Entity[] Explode(BlockKeyedCollection blocks, bool flag1 = true, bool flag2 = false, object extra = null)
        {
            if (blocks == null || !blocks.Contains(BlockName)) return new Entity[0];
            Block b = blocks[BlockName];
            Transformation t = Transformation * new Translation(-b.BasePoint.X, -b.BasePoint.Y, -b.BasePoint.Z);
            List<Entity> result = new List<Entity>();
            foreach (Entity e in b.Entities)
            {
                Entity c = (Entity)e.Clone();
                c.TransformBy(t);
                if (c.ColorMethod == colorMethodType.byParent) { c.Color = Color; c.ColorMethod = colorMethodType.byEntity; }
                if (c.LineTypeMethod == colorMethodType.byParent) { c.LineTypeName = LineTypeName; c.LineTypeMethod = colorMethodType.byEntity; }
                if (c.LineWeightMethod == colorMethodType.byParent) { c.LineWeight = LineWeight; c.LineWeightMethod = colorMethodType.byEntity; }
                if (c.LayerName == "0") c.LayerName = LayerName;
                result.Add(c);
            }
            return result.ToArray();
        }

        /// <summary>The box of the block's entities as placed (only when the reference knows its document's blocks through Regen).</summary>
        public override void Regen(RegenParams data)
        {
            BlockKeyedCollection blocks = data?.Document?.Blocks;
            if (blocks == null) { base.Regen(data); return; }
            List<Point3D> pts = new List<Point3D>();
            foreach (Entity e in Explode(blocks))
            {
                e.Regen(data);
                if (e.BoxMin != null) { pts.Add(e.BoxMin); pts.Add(e.BoxMax); }
            }
            if (pts.Count > 0)
            {
                Utility.ComputeBoundingBox(pts, out Point3D min, out Point3D max);
                BoxMin = min; BoxMax = max;
            }
            RegenMode = regenType.None;
        }

        public override void TransformBy(Transformation transform)
        {
            Transformation = transform * Transformation;
            base.TransformBy(transform);
        }

        public override object Clone() { return new BlockReference(this); }
    }
}
