// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;
using System.Collections.Generic;

namespace devDept.Geometry
{
    /// <summary>Geometric helpers: angles, polygon orientation and area, bounding boxes.</summary>
    public static class Utility
    {
        public static double DegToRad(double degrees) { return degrees * Math.PI / 180.0; }

        public static double RadToDeg(double radians) { return radians * 180.0 / Math.PI; }

        /// <summary>Twice the signed area of the polygon projected on XY (positive when counter-clockwise).</summary>
        private static double SignedDoubleArea<T>(IList<T> points) where T : Point2D
        {
            double s = 0;
            int n = points.Count;
            for (int i = 0; i < n; i++)
            {
                Point2D a = points[i], b = points[(i + 1) % n];
                s += a.X * b.Y - b.X * a.Y;
            }
            return s;
        }

        /// <summary>Whether the polygon runs clockwise seen from +Z (Z is left out).</summary>
        public static bool IsOrientedClockwise<T>(IList<T> points) where T : Point2D
        {
            return SignedDoubleArea(points) < 0;
        }

        /// <summary>Area enclosed by the polygon, projected on XY (a repeated closing vertex changes nothing).</summary>
        public static double PolygonArea<T>(IList<T> points) where T : Point2D
        {
            return Math.Abs(SignedDoubleArea(points)) / 2;
        }

        public static void BoundingBox<T>(IList<T> points, out Point3D boxMin, out Point3D boxMax) where T : Point3D
        {
            ComputeBoundingBox(null, points, out boxMin, out boxMax);
        }

        public static void ComputeBoundingBox<T>(IList<T> points, out Point3D boxMin, out Point3D boxMax) where T : Point3D
        {
            ComputeBoundingBox(null, points, out boxMin, out boxMax);
        }

        /// <summary>Axis-aligned box of the points after the transformation (null: as they are).</summary>
        public static void ComputeBoundingBox<T>(Transformation transform, IList<T> points, out Point3D boxMin, out Point3D boxMax) where T : Point3D
        {
            double minX = double.MaxValue, minY = double.MaxValue, minZ = double.MaxValue;
            double maxX = double.MinValue, maxY = double.MinValue, maxZ = double.MinValue;
            foreach (T pt in points)
            {
                Point3D p = transform == null ? pt : transform * (Point3D)pt;
                if (p.X < minX) minX = p.X; if (p.X > maxX) maxX = p.X;
                if (p.Y < minY) minY = p.Y; if (p.Y > maxY) maxY = p.Y;
                if (p.Z < minZ) minZ = p.Z; if (p.Z > maxZ) maxZ = p.Z;
            }
            if (minX > maxX)
            {
                boxMin = null; boxMax = null;
                return;
            }
            boxMin = new Point3D(minX, minY, minZ);
            boxMax = new Point3D(maxX, maxY, maxZ);
        }

        public static void BoundingRect(IList<Point2D> points, out Point2D boxMin, out Point2D boxMax)
        {
            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
            foreach (Point2D p in points)
            {
                if (p.X < minX) minX = p.X; if (p.X > maxX) maxX = p.X;
                if (p.Y < minY) minY = p.Y; if (p.Y > maxY) maxY = p.Y;
            }
            if (minX > maxX) { boxMin = null; boxMax = null; return; }
            boxMin = new Point2D(minX, minY);
            boxMax = new Point2D(maxX, maxY);
        }

        public static Point3D[] DeepCopy(IList<Point3D> points)
        {
            Point3D[] copy = new Point3D[points.Count];
            for (int i = 0; i < copy.Length; i++) copy[i] = (Point3D)points[i].Clone();
            return copy;
        }
    }
}
