// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;
using System.Drawing;
using System.Runtime.Serialization;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    /// <summary>
    /// Base of every drawable object: display attributes, user data, and the tessellation
    /// (Vertices) with its bounding box that Regen computes.
    /// </summary>
    [Serializable]
    public abstract class Entity : ICloneable, IDisposable, ISerializable
    {
        public Color Color { get; set; } = Color.Black;
        public colorMethodType ColorMethod { get; set; } = colorMethodType.byLayer;
        public string LayerName { get; set; } = "0";
        public string LineTypeName { get; set; }
        public colorMethodType LineTypeMethod { get; set; } = colorMethodType.byLayer;
        public float LineWeight { get; set; }
        public colorMethodType LineWeightMethod { get; set; } = colorMethodType.byLayer;
        public object EntityData { get; set; }
        public bool Selected { get; set; }
        public bool Selectable { get; set; } = true;
        public bool Visible { get; set; } = true;
        public regenType RegenMode { get; set; } = regenType.RegenAndCompile;

        /// <summary>The tessellation points Regen computes (null until the first Regen).</summary>
        public Point3D[] Vertices { get; set; }

        public Point3D BoxMin { get; protected set; }
        public Point3D BoxMax { get; protected set; }

        public Size3D BoxSize
        {
            get { return BoxMin == null || BoxMax == null ? new Size3D() : new Size3D(BoxMin, BoxMax); }
        }

        protected Entity() { }

        protected Entity(Entity another)
        {
            CopyAttributesFrom(another);
            RegenMode = another.RegenMode;
        }

        protected Entity(SerializationInfo info, StreamingContext context)
        {
            Color = Color.FromArgb(info.GetInt32("Color"));
            ColorMethod = (colorMethodType)info.GetInt32("ColorMethod");
            LayerName = info.GetString("LayerName");
            LineTypeName = info.GetString("LineTypeName");
            LineWeight = info.GetSingle("LineWeight");
            EntityData = info.GetValue("EntityData", typeof(object));
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Color", Color.ToArgb());
            info.AddValue("ColorMethod", (int)ColorMethod);
            info.AddValue("LayerName", LayerName);
            info.AddValue("LineTypeName", LineTypeName);
            info.AddValue("LineWeight", LineWeight);
            info.AddValue("EntityData", EntityData);
        }

        /// <summary>Rebuilds Vertices and the bounding box at the chordal error of data.</summary>
        public virtual void Regen(RegenParams data)
        {
            Regen(data == null ? 0.01 : data.ChordalErr);
        }

        public void Regen(double chordalErr)
        {
            Point3D[] v = Tessellate(chordalErr > 0 ? chordalErr : 0.01);
            if (v != null)
                Vertices = v;
            UpdateBoundingBox(chordalErr > 0 ? chordalErr : 0.01);
            RegenMode = regenType.None;
        }

        /// <summary>The points that stand for this entity at the given chordal error (the vertices by default).</summary>
        internal virtual Point3D[] Tessellate(double chordalErr)
        {
            return Vertices;
        }

        internal virtual void UpdateBoundingBox(double chordalErr)
        {
            if (Vertices == null || Vertices.Length == 0) { BoxMin = BoxMax = null; return; }
            Utility.ComputeBoundingBox(Vertices, out Point3D min, out Point3D max);
            BoxMin = min; BoxMax = max;
        }

        /// <summary>Transforms the geometry; each entity type moves its own defining data.</summary>
        public virtual void TransformBy(Transformation transform)
        {
            if (Vertices != null)
                foreach (Point3D p in Vertices) p.TransformBy(transform);
            RegenMode = regenType.RegenAndCompile;
        }

        public void Translate(double dx, double dy, double dz = 0) { TransformBy(new Translation(dx, dy, dz)); }
        public void Translate(Vector3D delta) { TransformBy(new Translation(delta)); }

        public void Rotate(double angleInRadians, Vector3D axis) { TransformBy(new Rotation(angleInRadians, axis)); }
        public void Rotate(double angleInRadians, Vector3D axis, Point3D center) { TransformBy(new Rotation(angleInRadians, axis, center)); }

        public void Scale(double factor) { TransformBy(new Scaling(factor)); }
        /// <summary>Scales by the factors X, Y, Z of the vector, about the origin.</summary>
        public void Scale(Vector3D factors) { TransformBy(new Scaling(factors.X, factors.Y, factors.Z)); }
        public void Scale(Point3D center, double sx, double sy, double sz) { TransformBy(new Scaling(center, sx, sy, sz)); }

        /// <summary>A shallow copy with the geometry copied deep by each entity type.</summary>
        public abstract object Clone();

        /// <summary>Copies the display attributes and data of another entity onto this one.</summary>
        internal void CopyAttributesFrom(Entity another)
        {
            Color = another.Color;
            ColorMethod = another.ColorMethod;
            LayerName = another.LayerName;
            LineTypeName = another.LineTypeName;
            LineTypeMethod = another.LineTypeMethod;
            LineWeight = another.LineWeight;
            LineWeightMethod = another.LineWeightMethod;
            EntityData = another.EntityData;
            Selectable = another.Selectable;
            Visible = another.Visible;
        }

        public virtual void Dispose() { }
    }
}
