/*
 * Samples characteristic points from curves and derives a working plane from a contour, within the
 * static partial geometry helper class. GetVertices reduces lines, arcs, circles and other
 * tessellated curves to a flat point list. It keeps extra points on arcs of about a half turn or
 * more so their bulge is not lost. GetOrientedPlaneSub returns the own plane of a lone circle or
 * ellipse, and otherwise builds one from the contour's longest eligible member and its barycenter.
 * The class also holds static tolerance and angle fields that are set once when the type
 * initializes.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System.Collections.Generic;
using System.Linq;
using UnfoldSettings;

namespace UnfoldFileFormat
{
    public static partial class CustomLib3D
    {
        #region Public Members

        /// <summary>
        /// Copied from the user setting when the type initializes, so later changes to that setting
        /// are not picked up here.
        /// </summary>
        public static double _dTolerance = UserMode._dTolerance;

        #endregion Public Members

        #region Private Members

        private static int _iSamplingResolution = 50;
        /// <summary>
        /// A quarter turn in radians, about 1.5708.
        /// </summary>
        public static double _dHalfPI = System.Math.PI / 2;
        private static int iLaunchAddCylinders = -1;

        #endregion Private Members

        #region Public Methods

        /// <summary>
        /// Normalizes clones because Normalize changes a vector in place, which leaves the caller's
        /// vectors untouched.
        /// </summary>
        public static double AngleBetween(Vector3D v1, Vector3D v2)
        {
            Vector3D v11 = (Vector3D)v1.Clone();
            Vector3D v22 = (Vector3D)v2.Clone();
            v11.Normalize();
            v22.Normalize();

            return Vector3D.AngleBetween(v11, v22);
        }

        /// <summary>
        /// Points come out in curve order with duplicates kept, so two curves sharing an endpoint
        /// add that point twice. Interior edges join only when bIsFullCylindrical is set and they
        /// are non-null. A null lCurves gives an empty list.
        /// </summary>
        public static List<Point3D> GetVertices(List<ICurve> lCurves, double dTolerance, bool bIsFullCylindrical = false, List<CompositeCurve> lIntLCCEdges = null)
        {
            List<Point3D> lVertices = new List<Point3D>();
            if (lCurves != null)
            {
                List<ICurve> lConsiderCurves = new List<ICurve>();
                lConsiderCurves.AddRange(lCurves);
                if (bIsFullCylindrical && lIntLCCEdges != null)
                {
                    lConsiderCurves.AddRange(lIntLCCEdges);
                }
                foreach (ICurve curve in lConsiderCurves)
                {
                    Entity item = (Entity)curve;
                    // Types are matched by exact runtime name, so a subclass of Line, Arc or
                    // Circle falls through to the tessellation branch.
                    if (item.GetType().Name == "Line")
                    {
                        Line lineItem = item as Line;
                        lVertices.Add(lineItem.StartPoint);
                        lVertices.Add(lineItem.EndPoint);
                    }
                    else if (item.GetType().Name == "Arc")
                    {
                        Arc arcItem = item as Arc;
                        // An arc under a half turn, less the tolerance, is fixed by its start, mid
                        // and end points. Wider arcs get five points. For a 270° arc, the chord
                        // midpoints pushed out to the radius add points at 67.5° and 202.5°,
                        // between the points at 0°, 135° and 270°.
                        if (System.Math.Abs(CustomLib2D.AngleInRadians(arcItem)) < System.Math.PI - dTolerance)
                        {
                            lVertices.Add(arcItem.StartPoint);
                            lVertices.Add(arcItem.MidPoint);
                            lVertices.Add(arcItem.EndPoint);
                        }
                        else
                        {
                            Segment3D seg1 = new Segment3D(arcItem.MidPoint, arcItem.StartPoint);
                            Segment3D seg2 = new Segment3D(arcItem.MidPoint, arcItem.EndPoint);
                            Vector3D vec1 = new Vector3D(arcItem.Center, seg1.MidPoint);
                            Vector3D vec2 = new Vector3D(arcItem.Center, seg2.MidPoint);
                            vec1.Length = arcItem.Radius;
                            vec2.Length = arcItem.Radius;
                            lVertices.Add(arcItem.StartPoint);
                            lVertices.Add(arcItem.Center + vec1);
                            lVertices.Add(arcItem.MidPoint);
                            lVertices.Add(arcItem.Center + vec2);
                            lVertices.Add(arcItem.EndPoint);
                        }
                    }
                    else if (item.GetType().Name == "Circle")
                    {
                        Circle circleItem = item as Circle;
                        Vector3D vecCenterToStart = new Vector3D(circleItem.Center, circleItem.StartPoint);
                        // The cross of the circle normal with the radius gives the in-plane
                        // tangent at the start point. The center shifted by a radius along it,
                        // with the start and opposite points, gives four points on the circle a
                        // quarter turn apart.
                        Vector3D vecPerpCenterToStart = Vector3D.Cross(circleItem.Plane.AxisZ, vecCenterToStart);
                        vecPerpCenterToStart.Length = circleItem.Radius;
                        // The order is +tangent, -tangent, start, opposite, so consecutive points
                        // are not neighbours around the circle.
                        lVertices.Add(circleItem.Center + vecPerpCenterToStart);
                        lVertices.Add(circleItem.Center - vecPerpCenterToStart);
                        Point3D opPoint = circleItem.Center - vecCenterToStart;
                        lVertices.Add(circleItem.StartPoint);
                        lVertices.Add(opPoint);
                    }
                    else
                    {
                        // Regen builds the tessellation when it is missing, and only the first,
                        // middle and last vertices are kept. With 11 vertices that is indices 0, 5
                        // and 10; a single vertex is added three times.
                        if (item.Vertices == null)
                        {
                            item.Regen(dTolerance);
                        }
                        int iMax = item.Vertices.Count();
                        if (iMax > 0)
                        {
                            lVertices.Add(item.Vertices[0]);
                            lVertices.Add(item.Vertices[iMax / 2]);
                            lVertices.Add(item.Vertices[iMax - 1]);
                        }
                    }
                }
            }
            return lVertices;
        }

        /// <summary>
        /// Returns null for a null or empty contour, or when the chosen curve's chord is parallel
        /// to the line from the barycenter to its start.
        /// </summary>
        public static Plane GetOrientedPlaneSub(CompositeCurve contour)
        {
            Plane orientation = null;
            if (contour != null && contour.CurveList.Count > 0)
            {
                // A lone circle or ellipse starts and ends at the same point, which leaves no
                // chord direction, so its own plane is used instead.
                if (contour.CurveList.Count == 1)
                {
                    if (contour.CurveList[0].GetType().Name == "Circle")
                    {
                        Circle circle = contour.CurveList[0] as Circle;
                        return circle.Plane;
                    }
                    if (contour.CurveList[0].GetType().Name == "Ellipse")
                    {
                        Ellipse ellipse = contour.CurveList[0] as Ellipse;
                        return ellipse.Plane;
                    }
                }

                int iIndex = 0;
                double dLength = 0;
                for (int i = 0; i < contour.CurveList.Count; i++)
                {
                    // Members typed exactly 'Curve' are skipped. Ties keep the earlier member, and
                    // if none has positive length, index 0 is used.
                    if (contour.CurveList[i].GetType().Name != "Curve")
                    {
                        double dTmp = contour.CurveList[i].Length();
                        if (dTmp > dLength)
                        {
                            dLength = dTmp;
                            iIndex = i;
                        }
                    }
                }

                Point3D baryCenter = CustomLib2D.GetBaryCenter(contour);
                Vector3D vRadius = new Vector3D(baryCenter, contour.CurveList[iIndex].StartPoint);
                vRadius.Normalize();
                Vector3D vCurveDir = new Vector3D(contour.CurveList[iIndex].StartPoint, contour.CurveList[iIndex].EndPoint);
                vCurveDir.Normalize();
                // The plane's X axis runs along the chord, and vOrtho, the cross of axis and
                // chord, points from the chord toward the barycenter's side.
                Vector3D axis = Vector3D.Cross(vRadius, vCurveDir);
                if (!axis.IsZero)
                {
                    Vector3D vOrtho = Vector3D.Cross(axis, vCurveDir);
                    orientation = new Plane(contour.CurveList[iIndex].StartPoint, vCurveDir, vOrtho);
                }
            }
            return orientation;
        }

        #endregion Public Methods
    }
}
