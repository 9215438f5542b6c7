/*
 * Replaces NURBS curves with simpler entities when they fit within a tolerance. Convert tries
 * ConvertToArc first, promotes a full-turn arc to a Circle, and falls back to ConvertToLine. Both
 * fitters build a candidate through selected tessellation vertices, regenerating them if absent,
 * then accept it only if every vertex lies within dTolerance of it.
 */
using System;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using GalviLia.Geometry.Data;
using devDept.Eyeshot;

namespace GalviLia.Geometry.Helpers
{
    public class NurbsHelper
    {
        /// <summary>
        /// Only an object whose runtime type is named exactly Curve is replaced. For any other
        /// type, or when neither an arc nor a line fits, the input itself is returned.
        /// </summary>
        public static ICurve Convert(ICurve curve, double dTolerance)
        {
            ICurve result = curve;
            if (curve != null && curve.GetType().Name == "Curve")
            {
                Arc arc = NurbsHelper.ConvertToArc(curve as Curve, dTolerance);
                if (arc != null)
                {
                    // The difference between the sweep angle and a full turn is compared with
                    // dTolerance, a length, used here as an angle; a full 2π sweep gives 0 and
                    // becomes a Circle.
                    if (Math.Abs(arc.AngleInRadians - 2 * Math.PI) < dTolerance)
                    {
                        result = new Circle(arc.Plane, arc.Center, arc.Radius);
                    }
                    else
                    {
                        result = arc;
                    }
                }
                else
                {
                    Line line = NurbsHelper.ConvertToLine(curve, dTolerance);
                    if (line != null)
                    {
                        result = line;
                    }
                }
            }
            return result;
        }


        /// <summary>
        /// Needs more than two vertices, and returns null when any arc construction throws or any
        /// vertex lies farther than dTolerance from the arc.
        /// </summary>
        public static Arc ConvertToArc(Curve curve, double dTolerance)
        {
            // Return an arc from a nurbs
            // with dTolerance which is the maximum distance allowed between
            // stock points and the arc

            Arc outputArc = null;

            if (curve != null)
            {
                if (curve.Vertices == null)
                {
                    curve.Regen(dTolerance);
                }
                if (curve.Vertices.Count() > 2)
                {
                    Arc arc = null;
                    // A curve whose first and last vertices lie within dTolerance is treated as a
                    // possible full circle. Arcs are fitted through vertices 0, n/4, n/2 and
                    // through n/2, (n/4)*3, last, using integer division; if both build, a full 2π
                    // arc is made from the first one's plane, center and radius. Example with n =
                    // 9: indices 0, 2, 4 and 4, 6, 8.
                    if (curve.Vertices[0].DistanceTo(curve.Vertices.Last()) < dTolerance)
                    {
                        Arc arc2 = null;
                        Arc arc3 = null;
                        try { arc2 = new Arc(curve.Vertices[0], curve.Vertices[curve.Vertices.Count() / 4], curve.Vertices[curve.Vertices.Count() / 2], false); }
                        catch { }
                        if (arc2 != null)
                        {
                            try { arc3 = new Arc(curve.Vertices[curve.Vertices.Count() / 2], curve.Vertices[curve.Vertices.Count() / 4 * 3], curve.Vertices.Last(), false); }
                            catch { }
                        }
                        if (arc2 != null && arc3 != null)
                        {
                            arc = new Arc(arc2.Plane, arc2.Center, arc2.Radius, 2 * Math.PI);
                        }
                    }
                    else
                    {
                        // An open curve gets one arc through its first, middle and last vertices.
                        try { arc = new Arc(curve.Vertices[0], curve.Vertices[curve.Vertices.Count() / 2], curve.Vertices.Last(), false); }
                        catch { arc = null; }
                    }
                    if (arc != null)
                    {
                        double dStart;

                        bool isOK = false;
                        try
                        {
                            arc.Regen(dTolerance);
                            // Every vertex is projected onto the arc. A single vertex farther than
                            // dTolerance sets isOK and discards the arc, so a non-null result
                            // means all vertices were within dTolerance.
                            foreach (Point3D pts in curve.Vertices)
                            {
                                arc.ClosestPointTo(pts, out dStart);

                                if (arc.PointAt(dStart).DistanceTo(pts) > dTolerance)
                                {
                                    isOK = true;
                                    break;
                                }
                            }
                            if (!(isOK))//in tol 
                            {
                                outputArc = arc;
                            }
                        }
                        catch { }
                    }
                }
            }

            return outputArc;
        }
        /// <summary>
        /// Accepts a Curve, Arc or Line by exact type name and returns the line from its first to
        /// its last vertex when every vertex lies within dTolerance of it; otherwise returns null.
        /// Example with dTolerance 0.01: vertices (0,0), (5,0.004), (10,0) give Line (0,0)-(10,0),
        /// while a middle vertex at (5,0.02) gives null.
        /// </summary>
        public static Line ConvertToLine(ICurve curveRef, double dTolerance)
        {
            Line outputLine = null;

            if (curveRef != null)
            {
                Entity curve = null;
                if (curveRef.GetType().Name == "Curve")
                {
                    curve = curveRef as Curve;
                }
                else if (curveRef.GetType().Name == "Arc")
                {
                    curve = curveRef as Arc;
                }
                else if (curveRef.GetType().Name == "Line")
                {
                    curve = curveRef as Line;
                }

                if (curve != null)
                {
                    if (curve.Vertices == null)
                    {
                        curve.Regen(dTolerance);
                    }
                    if (curve.Vertices.Count() > 1)
                    {
                        Line line = null;
                        try { line = new Line(curve.Vertices[0], curve.Vertices.Last()); }
                        catch { line = null; }
                        if (line != null)
                        {
                            double dStart;
                            bool isOK = false;
                            line.Regen(dTolerance);
                            foreach (Point3D pts in curve.Vertices)
                            {
                                line.ClosestPointTo(pts, out dStart);

                                if (line.PointAt(dStart).DistanceTo(pts) > dTolerance)
                                {
                                    isOK = true;
                                    break;
                                }
                            }
                            if (!(isOK)) //it in tol
                            {
                                outputLine = line;
                            }
                        }
                    }
                }
            }

            return outputLine;
        }
    }
}
