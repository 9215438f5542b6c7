// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    /// <summary>A boundary representation solid: vertices, edges and faces kept as given. Plain data holder:
    /// the kernel work (tessellation, the sides of ruled solids) does nothing.</summary>
    public class Brep : Entity
    {
        /// <summary>A vertex of the solid.</summary>
        public class Vertex : Point3D
        {
            public Vertex(double x, double y, double z) : base(x, y, z) { }
        }

        /// <summary>An edge: a curve between two vertices, and the faces it bounds.</summary>
        public class Edge
        {
            public Edge(ICurve curve, int start, int end)
            {
                Curve = curve;
                Start = start;
                End = end;
                Parents = new int[0];
            }

            public ICurve Curve { get; set; }
            public int Start { get; set; }
            public int End { get; set; }
            public int[] Parents { get; set; }
        }

        /// <summary>An edge of a loop, used in its own direction (Sense true) or reversed.</summary>
        public class OrientedEdge
        {
            public OrientedEdge(int curveIndex, bool sense)
            {
                CurveIndex = curveIndex;
                Sense = sense;
            }

            public int CurveIndex { get; set; }
            public bool Sense { get; set; }

            /// <summary>The curve of the edge, reversed when the edge is used against its direction.</summary>
            public ICurve GetOrientedCurve(Edge[] edges)
            {
                if (edges == null || CurveIndex < 0 || CurveIndex >= edges.Length || edges[CurveIndex].Curve == null)
                    return null;
                ICurve curve = (ICurve)((Entity)edges[CurveIndex].Curve).Clone();
                if (!Sense)
                    curve.Reverse();
                return curve;
            }
        }

        /// <summary>A closed loop of oriented edges.</summary>
        public class Loop
        {
            public Loop(OrientedEdge[] segments, bool sense)
            {
                Segments = segments;
                Sense = sense;
            }

            public OrientedEdge[] Segments { get; set; }
            public bool Sense { get; set; }
        }

        /// <summary>A face: a surface definition bounded by loops.</summary>
        public class Face
        {
            public Face(AnalyticSurf surface, Loop[] loops, bool sense)
            {
                Surface = surface;
                Loops = loops;
                Sense = sense;
            }

            public AnalyticSurf Surface { get; set; }
            public Loop[] Loops { get; set; }
            public bool Sense { get; set; }

            /// <summary>Trimming the surface by its loops needs the kernel: no surface is made.</summary>
            public Surface[] ConvertToSurface()
            {
                return new Surface[0];
            }
        }

        public Brep(Vertex[] vertices, Edge[] edges, Face[] faces, object unused, bool check, double tolerance)
        {
            BrepVertices = vertices ?? new Vertex[0];
            Edges = edges ?? new Edge[0];
            Faces = faces ?? new Face[0];
        }

        public Vertex[] BrepVertices { get; private set; }
        public Edge[] Edges { get; private set; }
        public Face[] Faces { get; private set; }

        /// <summary>Tolerance used when the solid is rebuilt.</summary>
        public double RebuildTolerance { get; set; }

        /// <summary>True when the solid has faces.</summary>
        public bool IsValid()
        {
            return Faces.Length > 0;
        }

        /// <summary>Rebuilding the topology needs the kernel: the solid is left as it is.</summary>
        public void Rebuild(double tolerance, bool checkAll)
        {
        }

        /// <summary>Trimming the face surfaces needs the kernel: no surface is made.</summary>
        public Surface[] ConvertToSurfaces(double tolerance = 0)
        {
            return new Surface[0];
        }

        /// <summary>
        /// The solid between two surfaces, kept as a holder: its faces are the two surfaces, bounded
        /// by their own edges (the sides joining them are not built); null without both.
        /// </summary>
        public static Brep Ruled(Surface first, Surface second, double tolerance)
        {
            if (first == null || second == null)
                return null;
            List<Vertex> vertices = new List<Vertex>();
            List<Edge> edges = new List<Edge>();
            List<Face> faces = new List<Face>();
            foreach (Surface surface in new[] { first, second })
            {
                List<OrientedEdge> loop = new List<OrientedEdge>();
                foreach (ICurve curve in surface.Edges.SelectMany(c => c.GetIndividualCurves()))
                {
                    vertices.Add(new Vertex(curve.StartPoint.X, curve.StartPoint.Y, curve.StartPoint.Z));
                    vertices.Add(new Vertex(curve.EndPoint.X, curve.EndPoint.Y, curve.EndPoint.Z));
                    edges.Add(new Edge((ICurve)((Entity)curve).Clone(), vertices.Count - 2, vertices.Count - 1));
                    loop.Add(new OrientedEdge(edges.Count - 1, true));
                }
                faces.Add(new Face(new AnalyticSurf { Plane = (Plane)surface.Plane.Clone() }, new[] { new Loop(loop.ToArray(), true) }, true));
            }
            return new Brep(vertices.ToArray(), edges.ToArray(), faces.ToArray(), null, false, tolerance);
        }

        public override object Clone()
        {
            return new Brep(BrepVertices, Edges, Faces, null, false, 0) { Color = Color, ColorMethod = ColorMethod, LayerName = LayerName };
        }
    }
}
