// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;
using System.Collections.Generic;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    /// <summary>A triangle mesh: vertices and index triangles (used as markers; nothing draws it).</summary>
    public class Mesh : Entity
    {
        /// <summary>How the mesh is shaded.</summary>
        public enum natureType
        {
            Plain,
            ColorSmooth
        }

        public Mesh() { Vertices = new Point3D[0]; }

        public IndexTriangle[] Triangles { get; set; } = new IndexTriangle[0];

        public natureType Nature { get; set; } = natureType.Plain;

        /// <summary>Merges vertices at the same place (within 1e-9) into one and points the triangles at it.</summary>
        public void Weld()
        {
            List<Point3D> kept = new List<Point3D>();
            int[] map = new int[Vertices.Length];
            for (int i = 0; i < Vertices.Length; i++)
            {
                int found = kept.FindIndex(p => p.DistanceTo(Vertices[i]) <= 1e-9);
                if (found < 0)
                {
                    kept.Add(Vertices[i]);
                    found = kept.Count - 1;
                }
                map[i] = found;
            }
            foreach (IndexTriangle t in Triangles)
            {
                t.V1 = map[t.V1];
                t.V2 = map[t.V2];
                t.V3 = map[t.V3];
            }
            Vertices = kept.ToArray();
        }

        /// <summary>Box from the origin to (width, depth, height).</summary>
        public static Mesh CreateBox(double width, double depth, double height)
        {
            Mesh m = new Mesh();
            List<Point3D> v = new List<Point3D>();
            for (int k = 0; k < 2; k++)
                for (int j = 0; j < 2; j++)
                    for (int i = 0; i < 2; i++)
                        v.Add(new Point3D(i * width, j * depth, k * height));
            int[][] quads = { new[] { 0, 2, 3, 1 }, new[] { 4, 5, 7, 6 }, new[] { 0, 1, 5, 4 }, new[] { 2, 6, 7, 3 }, new[] { 0, 4, 6, 2 }, new[] { 1, 3, 7, 5 } };
            List<IndexTriangle> t = new List<IndexTriangle>();
            foreach (int[] q in quads)
            {
                t.Add(new IndexTriangle(q[0], q[1], q[2]));
                t.Add(new IndexTriangle(q[0], q[2], q[3]));
            }
            m.Vertices = v.ToArray();
            m.Triangles = t.ToArray();
            m.Regen(0);
            return m;
        }

        public static Mesh CreateSphere(double radius)
        {
            return CreateSphere(radius, 16, 16);
        }

        /// <summary>Sphere about the origin made of slices by stacks quads.</summary>
        public static Mesh CreateSphere(double radius, int slices, int stacks, natureType nature = natureType.Plain)
        {
            Mesh m = new Mesh { Nature = nature };
            List<Point3D> v = new List<Point3D>();
            for (int i = 0; i <= stacks; i++)
            {
                double phi = Math.PI * i / stacks;
                for (int j = 0; j < slices; j++)
                {
                    double theta = 2 * Math.PI * j / slices;
                    v.Add(new Point3D(radius * Math.Sin(phi) * Math.Cos(theta), radius * Math.Sin(phi) * Math.Sin(theta), radius * Math.Cos(phi)));
                }
            }
            List<IndexTriangle> t = new List<IndexTriangle>();
            for (int i = 0; i < stacks; i++)
                for (int j = 0; j < slices; j++)
                {
                    int a = i * slices + j, b = i * slices + (j + 1) % slices;
                    int c = a + slices, d = b + slices;
                    t.Add(new IndexTriangle(a, c, b));
                    t.Add(new IndexTriangle(b, c, d));
                }
            m.Vertices = v.ToArray();
            m.Triangles = t.ToArray();
            m.Regen(0);
            return m;
        }

        public override object Clone()
        {
            Mesh m = (Mesh)MemberwiseClone();
            m.Vertices = Array.ConvertAll(Vertices ?? new Point3D[0], p => new Point3D(p.X, p.Y, p.Z));
            m.Triangles = (IndexTriangle[])Triangles.Clone();
            return m;
        }
    }
}
