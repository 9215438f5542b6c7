/*
 * Geometry helpers for drawing code, built on Eyeshot curves and models. One routine searches
 * rotation angles for the smallest-area rectangle around a set of points. Another intersects two
 * curves, then adds endpoint contacts that are not in the intersection result. The bounding-box
 * pair works in layers: the drawing version keeps only entities on visible layers and hands them
 * to the selection version. That version explodes block references, gathers regenerated vertices
 * and takes their axis-aligned box. A one-second console timer can also be started through a
 * static field.
 */
namespace GalviLia
{
    using devDept.Eyeshot;
    using devDept.Eyeshot.Entities;
    using devDept.Geometry;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using GalviLia.Dimensions;
    using UnfoldFileProcessing.Dimensions;
    using System.Timers;

    /// <summary>
    /// Set of extension functions and attributes relative to math computations
    /// </summary>
    public static class Math_Utils
    {
        /// <summary>
        /// Tolerance to use for "precise" computations.
        /// </summary>
        public const double tolerance = 1e-2;

        public const double regenTolerance = 0.1;

        /// <summary>
        /// Holds the most recent timer made by SetTimerDrawing; it stays null until that method
        /// runs.
        /// </summary>
        public static Timer TimerDrawing;

        public static void SetTimerDrawing()
        {
            // The timer fires every 1000 ms. AutoReset makes it repeat rather than fire once, and
            // setting Enabled starts it at once. System.Timers raises Elapsed on a thread-pool
            // thread, not the UI thread.
            TimerDrawing = new Timer(1000);
            TimerDrawing.Elapsed += OnTimedEvent;
            TimerDrawing.AutoReset = true;
            TimerDrawing.Enabled = true;
        }
        private static void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            // SignalTime is the moment the interval expired, printed to the millisecond.
            Console.WriteLine("The Elapsed event was raised at {0:HH:mm:ss.fff}",
                              e.SignalTime);
        }
        /// <summary>
        /// Compute bounding box in an arbitrary coordinate system
        /// </summary>
        /// <param name="lstPts"></param>
        /// <param name="BoxSize"></param>
        /// <returns></returns>
        public static double ComputeOptimizedBoundingBox(List<Point3D> lstPts, ref Point3D BoxSize)
        {
            // This is a coarse-to-fine search over rotation angles. The first pass tries 0° to 90°
            // in 10° steps, and each later pass halves the step and samples only the best angle
            // plus or minus one step.
            double teta_opt = 0;
            double boxArea = 0;

            double smallAngle = (10 / 180.0) * Math.PI;
            double bigAngle = (0 / 180.0) * Math.PI;
            double tetaStep = smallAngle;
            double start_teta = bigAngle;
            // Only a quarter turn is searched because a box turned by 90° encloses the same points
            // with width and height swapped, so the area repeats every 90°.
            double end_teta = (90 / 180.0) * Math.PI;
            double w = 0;
            double h = 0;
            // The minimum starts at MaxValue so the first finite area wins. With an empty list the
            // extents stay at MaxValue/MinValue and the area evaluates to +Infinity. Nothing is
            // then recorded, and the method returns 0 with a 0 × 0 box.
            double min_area = double.MaxValue;
            // The loop body runs 14 times. The step goes from 10° down to 10°/8192 ≈ 0.0012°, and
            // one more halving, about 1.07e-5 rad, falls under 1.74e-5 and ends the search.
            while (tetaStep > 1.74e-05)
            {
                for (double teta = start_teta; teta <= end_teta; teta = teta + tetaStep)
                {
                    double minx = double.MaxValue, miny = double.MaxValue, maxx = double.MinValue, maxy = double.MinValue;
                    foreach (Point3D p in lstPts)
                    {
                        // Each point is projected onto axes turned by teta, which is the same as
                        // rotating the point by −teta. Z is ignored, so the box is measured in the
                        // XY plane.
                        double newX = (Math.Cos(teta) * p.X) + (Math.Sin(teta) * p.Y);
                        double newY = (-Math.Sin(teta) * p.X) + (Math.Cos(teta) * p.Y);
                        if (newX < minx)
                            minx = newX;
                        if (newY < miny)
                            miny = newY;
                        if (newX > maxx)
                            maxx = newX;
                        if (newY > maxy)
                            maxy = newY;
                    }
                    // Because the comparison is strict, ties keep the angle found first.
                    boxArea = (maxx - minx) * (maxy - miny);
                    if (boxArea < min_area)
                    {
                        teta_opt = teta;
                        min_area = boxArea;
                        w = maxx - minx;
                        h = maxy - miny;
                    }
                }
                tetaStep /= 2.0;
                // The next pass brackets the best angle so far, and it may sample angles below 0.
                // teta_opt carries over between passes, so a pass that finds nothing smaller keeps
                // the previous best.
                start_teta = teta_opt - tetaStep;
                end_teta = teta_opt + tetaStep;
            }
            // Turns the result so that the longer side lies along X. BoxSize is written to match,
            // so X is always the longer side.
            if (w < h)
                teta_opt -= (90 / 180.0) * Math.PI;
            // Example: a 2 × 4 axis-aligned rectangle gives w = 2 and h = 4 at teta = 0, so the
            // returned angle becomes −π/2 and BoxSize is (4, 2). BoxSize is written field by
            // field, so it must be a non-null Point3D, and its Z is left as it was.
            BoxSize.X = Math.Max(w, h);
            BoxSize.Y = Math.Min(w, h);
            return teta_opt;
        }

        /// <summary>
        /// intersect two entities
        /// </summary>
        /// <param name="e1"></param>
        /// <param name="e2"></param>
        /// <returns></returns>
        public static Point3D[] Intersect(ICurve e1, ICurve e2)
        {
            // The method returns null, not an empty array, in three cases: either curve is null,
            // both are the same instance, or no point is found. Otherwise it returns the library
            // intersections merged with endpoint contacts.
            List<Point3D> lstIntersect = new List<Point3D>();
            Point3D[] newOnes = new Point3D[0];
            // Each flag stays true while its endpoint matches no reported intersection; a true
            // flag triggers a separate closest-point test further down.
            bool StartPoint_E1 = true, EndPoint_E1 = true, StartPoint_E2 = true, EndPoint_E2 = true;

            if (e1 != null && e2 != null && e1 != e2)
            {
                ICurve c1 = e1 as ICurve;
                ICurve c2 = e2 as ICurve;
                newOnes = devDept.Eyeshot.Entities.Curve.Intersection(c1, c2, tolerance);
                // Distances are measured on this unmodified copy while duplicates are marked in
                // newOnes, so marking one point does not change later comparisons.
                Point3D[] pts = newOnes.Clone() as Point3D[];
                for (int i = 0; i < pts.Count(); i++)
                    for (int j = i + 1; j < pts.Count(); j++)
                    {
                        if (!double.IsNaN(pts[i].X) && !double.IsNaN(pts[i].Y) && !double.IsNaN(pts[i].Z) &&
                            !double.IsNaN(pts[j].X) && !double.IsNaN(pts[j].Y) && !double.IsNaN(pts[j].Z) &&
                            pts[i].DistanceTo(pts[j]) < tolerance)
                        {
                            // Of two points closer than tolerance, the earlier index is
                            // overwritten with NaN. Only the later one then passes the NaN filter
                            // below.
                            newOnes[i] = new Point3D(double.NaN, double.NaN);
                            i++;
                        }
                    }
                for (int i = 0; i < newOnes.Count(); i++)
                {
                    if (!double.IsNaN(newOnes[i].X) && !double.IsNaN(newOnes[i].Y) && !double.IsNaN(newOnes[i].Z))
                    {
                        lstIntersect.Add(newOnes[i]);

                        // An intersection at an endpoint of either curve clears that endpoint's
                        // flag, so the closest-point test does not add the same contact again.
                        if (newOnes[i].DistanceTo(e1.StartPoint) < Math_Utils.tolerance)
                        {
                            StartPoint_E1 = false;
                        }
                        if (newOnes[i].DistanceTo(e1.EndPoint) < Math_Utils.tolerance)
                        {
                            EndPoint_E1 = false;
                        }

                        if (newOnes[i].DistanceTo(e2.StartPoint) < Math_Utils.tolerance)
                        {
                            StartPoint_E2 = false;
                        }
                        if (newOnes[i].DistanceTo(e2.EndPoint) < Math_Utils.tolerance)
                        {
                            EndPoint_E2 = false;
                        }
                    }
                }
                // Each endpoint still flagged is projected onto the other curve. If the projection
                // lies within tolerance, the endpoint touches that curve and the projected point
                // is added. This records end-to-end or end-on-curve contacts missing from the
                // intersection result.
                if (StartPoint_E1)
                {
                    double param;
                    e2.ClosestPointTo(e1.StartPoint, out param);
                    Point3D pt = e2.PointAt(param);
                    if (e1.StartPoint.DistanceTo(pt) < tolerance)
                    {
                        lstIntersect.Add(pt);
                    }

                }
                if (EndPoint_E1)
                {
                    double param;
                    e2.ClosestPointTo(e1.EndPoint, out param);
                    Point3D pt = e2.PointAt(param);
                    if (e1.EndPoint.DistanceTo(pt) < tolerance)
                    {
                        lstIntersect.Add(pt);
                    }
                }

                if (StartPoint_E2)
                {
                    double param;
                    e1.ClosestPointTo(e2.StartPoint, out param);
                    Point3D pt = e1.PointAt(param);
                    if (e2.StartPoint.DistanceTo(pt) < tolerance)
                    {
                        lstIntersect.Add(pt);
                    }
                }
                if (EndPoint_E2)
                {
                    double param;
                    e1.ClosestPointTo(e2.EndPoint, out param);
                    Point3D pt = e1.PointAt(param);
                    if (e2.EndPoint.DistanceTo(pt) < tolerance)
                    {
                        lstIntersect.Add(pt);
                    }
                }
                if (lstIntersect != null && lstIntersect.Count() != 0)
                {
                    // With more than ten points, the list is discarded and rebuilt from the
                    // endpoint contacts of the open curves only. A closed curve's endpoints are
                    // not tested in this branch.
                    if (lstIntersect.Count() > 10)
                    {
                        lstIntersect.Clear();

                        if (!c1.IsClosed)
                        {
                            double param;
                            e2.ClosestPointTo(e1.StartPoint, out param);

                            Point3D pt = e2.PointAt(param);
                            if (e1.StartPoint.DistanceTo(pt) < tolerance)
                            {
                                lstIntersect.Add(pt);
                            }
                            e2.ClosestPointTo(e1.EndPoint, out param);
                            pt = e2.PointAt(param);
                            if (e1.EndPoint.DistanceTo(pt) < tolerance)
                            {
                                lstIntersect.Add(pt);
                            }
                        }
                        if (!c2.IsClosed)
                        {
                            double param;
                            e1.ClosestPointTo(e2.StartPoint, out param);
                            Point3D pt = e1.PointAt(param);
                            if (e2.StartPoint.DistanceTo(pt) < tolerance)
                            {
                                lstIntersect.Add(pt);
                            }
                            e1.ClosestPointTo(e2.EndPoint, out param);
                            pt = e1.PointAt(param);
                            if (e2.EndPoint.DistanceTo(pt) < tolerance)
                            {
                                lstIntersect.Add(pt);
                            }
                        }
                    }
                    // The list is copied into an array in insertion order: library points first,
                    // then endpoint contacts.
                    int j = 0;
                    Point3D[] newPts = new Point3D[lstIntersect.Count()];
                    foreach (Point3D p in lstIntersect)
                    {
                        newPts[j] = p;
                        j++;
                    }
                    return newPts;
                }
            }
            return null;
        }

        /// <summary>
        /// Check if two entities are overlapping
        /// </summary>
        /// <param name="I1"></param>
        /// <param name="I2"></param>
        /// <returns></returns>
        public static bool AreOverlapping(ICurve I1, ICurve I2)
        {
            return false;
        }

        /// <summary>
        /// Compute Bounding box of selected entities
        /// </summary>
        /// <param name="SelectedEntities"></param>
        /// <param name="BoxMin"></param>
        /// <param name="BoxMax"></param>
        /// <returns></returns>
        public static void ComputeSelectionBoundingBox(Model model, List<devDept.Eyeshot.Entities.Entity> SelectedEntities, bool WithoutDimensions, out Point3D BoxMin, out Point3D BoxMax, out Size3D BoxSize)
        {
            // The box is built from entity vertices, so curved entities are measured through their
            // regenerated points, not exact analytic extents.
            List<Point3D> lstPts = new List<Point3D>();

            if (SelectedEntities != null && SelectedEntities.Count() > 0)
            {
                // Explodes block references, nested ones included, until none remain. PFDim
                // is a BlockReference but is kept whole. This modifies the caller's list in place.
                while (SelectedEntities.Any(x => x is BlockReference && !(x is PFDim)))
                {
                    // An exploded reference may itself contain references; the next pass of the
                    // while loop catches those.
                    List<Entity> explodedRef = new List<Entity>();
                    List<Entity> toRemove = new List<Entity>();
                    foreach (Entity ent in SelectedEntities.Where(x => x is BlockReference && !(x is PFDim)).ToList())
                    {
                        explodedRef.AddRange((ent as BlockReference).Explode(model.Blocks, true, false, null));
                        toRemove.Add(ent);
                    }
                    SelectedEntities.RemoveAll(x => toRemove.Contains(x));
                    SelectedEntities.AddRange(explodedRef);
                }

                IEnumerable<Entity> entitiesToConsider;
                if (WithoutDimensions)
                {
                    // Only PFDim entities count as dimensions here; every other entity type stays
                    // in the box.
                    entitiesToConsider = SelectedEntities.Where(x => !(x is PFDim));
                }
                else
                {
                    entitiesToConsider = SelectedEntities;
                }

                foreach (Entity ent in entitiesToConsider)
                {
                    // An entity not yet regenerated has no vertices, so it is regenerated with the
                    // 1e-2 tolerance before its points are read.
                    if (ent.Vertices == null)
                        ent.Regen(new RegenParams(tolerance,model));
                    lstPts.AddRange(ent.Vertices);
                }
            }
            // With no entities or no vertices, the box collapses to the origin and BoxSize is
            // zero.
            BoxMin = new Point3D(0, 0, 0);
            BoxMax = new Point3D(0, 0, 0);

            if (lstPts.Count > 0)
                Utility.BoundingBox(lstPts, out BoxMin, out BoxMax);
            BoxSize = new Size3D(BoxMin, BoxMax);
        }

        /// <summary>
        /// Compute Bounding box of current drawing
        /// </summary>
        /// <param name="BoxMin"></param>
        /// <param name="BoxMax"></param>
        /// <returns></returns>
        public static void ComputeDrawingBoundingBox(Model model, bool WithoutDimensions, out Point3D BoxMin, out Point3D BoxMax, out Size3D BoxSize)
        {
            // Only entities on visible layers count. The filter builds a new list, so the in-place
            // explosion in the selection routine changes this copy, not model.Entities.
            List<Entity> entities = model.Entities.Where(x => model.Layers[x.LayerName].Visible).ToList();

            ComputeSelectionBoundingBox(model, entities, WithoutDimensions, out BoxMin, out BoxMax, out BoxSize);
        }
    }
}
