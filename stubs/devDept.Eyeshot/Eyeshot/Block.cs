// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace devDept.Eyeshot
{
    /// <summary>A named group of entities, placed in a drawing by BlockReference.</summary>
    [Serializable]
    public class Block
    {
        public string Name { get; set; }
        public Point3D BasePoint { get; set; } = Point3D.Origin;
        public linearUnitsType Units { get; set; } = linearUnitsType.Millimeters;
        public EntityList Entities { get; } = new EntityList();

        public Block(string name) { Name = name; }

        public Block(string name, Point3D basePoint)
        {
            Name = name;
            BasePoint = basePoint;
        }

        /// <summary>A copy with copies of the entities.</summary>
        public object Clone()
        {
            Block b = new Block(Name, (Point3D)BasePoint.Clone()) { Units = Units };
            foreach (Entity e in Entities) b.Entities.Add((Entity)e.Clone());
            return b;
        }

        public override string ToString() { return Name; }
    }
}
