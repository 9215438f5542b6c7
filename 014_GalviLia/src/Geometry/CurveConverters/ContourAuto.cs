/*
 * Builds an automatic closed contour from loose 2D curves, starting from a clicked curve and a
 * click point. ComputeCtrAuto walks from one intersection to the next through CtrAuto objects
 * until the path returns near its start. It then assembles the trimmed pieces into one
 * CompositeCurve and keeps only the other selected curves and texts that lie inside it. The
 * containment and intersection tests work on XY segment lists built by GetInfoCtr from each
 * entity's regenerated vertices. Entities can be removed from or added to the caller's model, and
 * the caller's selection list can be changed.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using GalviLia.Geometry;
using GalviLia.Geometry.Data;
using GalviLia.Geometry.CurveConverters;
using GalviLia.Tools;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using Region = devDept.Eyeshot.Entities.Region;

namespace GalviLia.Geometry.CurveConverters
{
    /// <summary>
    /// Holds only static helpers; the parameterless constructor keeps no state, so every method
    /// works only on its arguments.
    /// </summary>
    public class ContourAuto
    {
        /// <summary>
        /// Cached data for one contour: the curve, its bounding box corners, and its tessellation
        /// as XY segments sorted by the start point's Y.
        /// </summary>
        private struct InfoCtr
        {
            public ICurve curve;

            public Point3D boxmin;

            public Point3D boxmax;

            public List<Seg> Segs;
        }

        /// <summary>
        /// One XY edge of a tessellated contour, from pt1 to pt2, in vertex order.
        /// </summary>
        private struct Seg
        {
            public Point2DOpt pt1;

            public Point2DOpt pt2;
        }

        private const double _Tolerance = 0.01;

        private const double _RegenTolerance = 0.1;

        /// <summary>
        /// Regenerates an entity with tolerance 0.1 when its box is missing, so BoxMin and BoxMax
        /// can be read. It returns true only when the XY boxes are separated by more than epsil on
        /// X or Y. Z is ignored, and touching boxes count as not disjoint.
        /// </summary>
        private static bool DisjointBoxes(Entity ent1, Entity ent2, double epsil)
        {
            if (ent1.BoxMax == null)
            {
                ent1.Regen(0.1);
            }
            if (ent2.BoxMax == null)
            {
                ent2.Regen(0.1);
            }
            if (((Point2D)ent1.BoxMin).X > ((Point2D)ent2.BoxMax).X + epsil || ((Point2D)ent1.BoxMin).Y > ((Point2D)ent2.BoxMax).Y + epsil || ((Point2D)ent2.BoxMin).X > ((Point2D)ent1.BoxMax).X + epsil || ((Point2D)ent2.BoxMin).Y > ((Point2D)ent1.BoxMax).Y + epsil)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns 1 when the curves share a start or share an end within epsil, and 2 when one
        /// curve's start meets the other's end. It returns 0 when no endpoints meet. Start-to-start
        /// is tested first, so a curve that touches at both ends reports 1.
        /// </summary>
        private static int ConnectedCurves(ICurve curve1, ICurve curve2, double epsil)
        {
            if (curve1.StartPoint.DistanceTo(curve2.StartPoint) < epsil)
            {
                return 1;
            }
            if (curve1.EndPoint.DistanceTo(curve2.EndPoint) < epsil)
            {
                return 1;
            }
            if (curve1.StartPoint.DistanceTo(curve2.EndPoint) < epsil)
            {
                return 2;
            }
            if (curve1.EndPoint.DistanceTo(curve2.StartPoint) < epsil)
            {
                return 2;
            }
            return 0;
        }

        /// <summary>
        /// Copies colour, line type and layer from a curve onto a new entity. The curve must also
        /// be an Entity, because each line dereferences the cast result. The new entity is also set
        /// to regenerate on demand and at edit time.
        /// </summary>
        public static void CopyEntityProperty(Entity NewEntity, ICurve curve)
        {
            NewEntity.Color = (curve as Entity).Color;
            NewEntity.ColorMethod = (curve as Entity).ColorMethod;
            NewEntity.LineTypeMethod = (curve as Entity).LineTypeMethod;
            NewEntity.LineTypeName = (curve as Entity).LineTypeName;
            NewEntity.LayerName = (curve as Entity).LayerName;
            NewEntity.RegenMode = regenType.RegenOnDemandAndForciblyAtEditTime;
        }

        /// <summary>
        /// Converts a 3D point to its XY projection and delegates to the Seg-based ray test.
        /// </summary>
        private static bool CCPolyContientPoint(List<Seg> ListSeg, Point3D Pt, bool SurBord)
        {
            return CCPolyContientPoint(ListSeg, new Point2DOpt
            {
                X = ((Point2D)Pt).X,
                Y = ((Point2D)Pt).Y
            }, SurBord);
        }

        /// <summary>
        /// Even-odd ray test toward +X. Each edge whose Y span holds Pt.Y flips the state when the
        /// edge's X at that height lies right of Pt.X. The half-open span test skips horizontal
        /// edges, so the division never has a zero denominator. When SurBord is false, vertical
        /// edges are also skipped.
        /// </summary>
        private static bool CCPolyContientPoint(List<Seg> ListSeg, Point2DOpt Pt, bool SurBord)
        {
            bool ok = false;
            foreach (Seg item in ListSeg)
            {
                Seg seg3 = item;
                if (SurBord)
                {
                    if ((seg3.pt2.Y <= Pt.Y && Pt.Y < seg3.pt1.Y) || (seg3.pt1.Y <= Pt.Y && Pt.Y < seg3.pt2.Y))
                    {
                        if (Pt.X < (seg3.pt1.X - seg3.pt2.X) * (Pt.Y - seg3.pt2.Y) / (seg3.pt1.Y - seg3.pt2.Y) + seg3.pt2.X)
                        {
                            ok = !ok;
                        }
                    }
                }
                else if (((seg3.pt2.Y <= Pt.Y && Pt.Y < seg3.pt1.Y) || (seg3.pt1.Y <= Pt.Y && Pt.Y < seg3.pt2.Y)) && seg3.pt1.X - seg3.pt2.X != 0.0 && Pt.X < (seg3.pt1.X - seg3.pt2.X) * (Pt.Y - seg3.pt2.Y) / (seg3.pt1.Y - seg3.pt2.Y) + seg3.pt2.X)
                {
                    ok = !ok;
                }
            }
            // The first pass is saved. A second pass is then run with the point raised by 0.01,
            // and the point counts as inside only if both passes agree. Example: with a vertex
            // exactly at Pt.Y, one pass may miscount, and the shifted pass must confirm the
            // result.
            bool temp = ok;
            if (ok)
            {
                ok = false;
            }
            foreach (Seg item2 in ListSeg)
            {
                Seg seg3 = item2;
                if (SurBord)
                {
                    if ((seg3.pt2.Y <= Pt.Y + 0.01 && Pt.Y + 0.01 < seg3.pt1.Y) || (seg3.pt1.Y <= Pt.Y + 0.01 && Pt.Y + 0.01 < seg3.pt2.Y))
                    {
                        if (Pt.X < (seg3.pt1.X - seg3.pt2.X) * (Pt.Y + 0.01 - seg3.pt2.Y) / (seg3.pt1.Y - seg3.pt2.Y) + seg3.pt2.X)
                        {
                            ok = !ok;
                        }
                    }
                }
                else if (((seg3.pt2.Y <= Pt.Y + 0.01 && Pt.Y + 0.01 < seg3.pt1.Y) || (seg3.pt1.Y <= Pt.Y + 0.01 && Pt.Y + 0.01 < seg3.pt2.Y)) && seg3.pt1.X - seg3.pt2.X != 0.0 && Pt.X < (seg3.pt1.X - seg3.pt2.X) * (Pt.Y + 0.01 - seg3.pt2.Y) / (seg3.pt1.Y - seg3.pt2.Y) + seg3.pt2.X)
                {
                    ok = !ok;
                }
            }
            if (!ok)
            {
                return false;
            }
            return temp;
        }

        /// <summary>
        /// Solves P11 + m·V1 = P21 + d·V2 with the 2D cross product det = V1×V2 and writes the line
        /// intersection into res. It returns 0 for near-parallel lines (|det| &lt; 1e-6), 2 when
        /// both m and d are in [0,1], and 1 when the lines cross outside a segment. Example:
        /// (0,0)-(2,0) and (1,-1)-(1,1) give det 4, d 0.5, m 0.5, res (1,0), and the result 2.
        /// </summary>
        private static int CCInterSegSeg(Point2DOpt P11, Point2DOpt P12, Point2DOpt P21, Point2DOpt P22, ref Point2DOpt res)
        {
            Point2DOpt Vect1 = default(Point2DOpt);
            Point2DOpt Vect2 = default(Point2DOpt);
            Vect1.X = P12.X - P11.X;
            Vect1.Y = P12.Y - P11.Y;
            Vect2.X = P22.X - P21.X;
            Vect2.Y = P22.Y - P21.Y;
            double det = Vect1.X * Vect2.Y - Vect1.Y * Vect2.X;
            if (Math.Abs(det) < 1E-06)
            {
                return 0;
            }
            double d = ((P21.X - P11.X) * Vect1.Y - (P21.Y - P11.Y) * Vect1.X) / det;
            // m is recovered from the component of V1 with the larger magnitude, so the division
            // avoids a near-zero value.
            double m = (Math.Abs(Vect1.X) > Math.Abs(Vect1.Y)) ? ((P21.X - P11.X + Vect2.X * d) / Vect1.X) : ((P21.Y - P11.Y + Vect2.Y * d) / Vect1.Y);
            res = default(Point2DOpt);
            res.X = P11.X + Vect1.X * m;
            res.Y = P11.Y + Vect1.Y * m;
            if (m >= 0.0 && m <= 1.0 && d >= 0.0 && d <= 1.0)
            {
                return 2;
            }
            return 1;
        }

        /// <summary>
        /// Classifies B against A. It returns 0 for disjoint boxes or no relation found, and 1 when
        /// the curves intersect. It returns 2 when a segment start of B lies inside A's polygon.
        /// oPts receives the intersections only on the non-PFArtist path.
        /// </summary>
        private static int InterCtrCtr(InfoCtr CtrA, InfoCtr CtrB, ref Point3D[] oPts, bool TestOpenCtrsForInclude, bool PFArtist)
        {
            if (((Point2D)CtrA.boxmin).X > ((Point2D)CtrB.boxmax).X || ((Point2D)CtrB.boxmin).X > ((Point2D)CtrA.boxmax).X || ((Point2D)CtrA.boxmin).Y > ((Point2D)CtrB.boxmax).Y || ((Point2D)CtrB.boxmin).Y > ((Point2D)CtrA.boxmax).Y)
            {
                return 0;
            }
            if (!PFArtist)
            {
                // Uses the library's exact curve intersection. When PFArtist is set, the
                // tessellated segments are tested instead.
                oPts = CtrA.curve.IntersectWith(CtrB.curve);
                if (oPts.Length != 0)
                {
                    return 1;
                }
            }
            else
            {
                foreach (Seg item in CtrA.Segs)
                {
                    Seg segA = item;
                    foreach (Seg item2 in CtrB.Segs)
                    {
                        Seg segB = item2;
                        Point2DOpt resInter = default(Point2DOpt);
                        // The box-overlap test on each segment pair runs first, so the
                        // intersection solver runs only for pairs that can touch. Only a hit
                        // within both segments (code 2) counts.
                        if (Math.Min(segA.pt1.Y, segA.pt2.Y) <= Math.Max(segB.pt1.Y, segB.pt2.Y) && Math.Min(segB.pt1.Y, segB.pt2.Y) <= Math.Max(segA.pt1.Y, segA.pt2.Y) && Math.Min(segA.pt1.X, segA.pt2.X) <= Math.Max(segB.pt1.X, segB.pt2.X) && Math.Min(segB.pt1.X, segB.pt2.X) <= Math.Max(segA.pt1.X, segA.pt2.X) && CCInterSegSeg(segA.pt1, segA.pt2, segB.pt1, segB.pt2, ref resInter) == 2)
                        {
                            return 1;
                        }
                    }
                }
            }
            // The inclusion test runs only when TestOpenCtrsForInclude is set, or when both curves
            // close within 0.01. Up to seven segment start points of B are tried: the counter is
            // compared before it is incremented and breaks when it reaches 6.
            if (CtrB.Segs.Count > 0 && (TestOpenCtrsForInclude || (CtrA.curve.StartPoint.DistanceTo(CtrA.curve.EndPoint) < 0.01 && CtrB.curve.StartPoint.DistanceTo(CtrB.curve.EndPoint) < 0.01)))
            {
                int num = 0;
                foreach (Seg seg in CtrB.Segs)
                {
                    if (CCPolyContientPoint(CtrA.Segs, seg.pt1, SurBord: true))
                    {
                        return 2;
                    }
                    if (num++ > 5)
                    {
                        break;
                    }
                }
                return 0;
            }
            return 0;
        }

        /// <summary>
        /// Regenerates with tolerance 0.1 when the box is missing, then builds one Seg for each
        /// pair of consecutive vertices. n vertices give n−1 segments, so a single vertex gives an
        /// empty list.
        /// </summary>
        private static InfoCtr GetInfoCtr(ICurve curv)
        {
            Entity ent = curv as Entity;
            InfoCtr newStruct = default(InfoCtr);
            newStruct.curve = curv;
            if (ent.BoxMin == null)
            {
                ent.Regen(0.1);
            }
            newStruct.boxmin = ent.BoxMin;
            newStruct.boxmax = ent.BoxMax;
            newStruct.Segs = new List<Seg>();
            Point3D[] p3DP = ent.Vertices;
            Point3D pLast = null;
            Point3D[] array = p3DP;
            foreach (Point3D item in array)
            {
                Seg newSeg = default(Seg);
                if (pLast != null)
                {
                    newSeg.pt1.X = ((Point2D)pLast).X;
                    newSeg.pt1.Y = ((Point2D)pLast).Y;
                    newSeg.pt2.X = ((Point2D)item).X;
                    newSeg.pt2.Y = ((Point2D)item).Y;
                    newStruct.Segs.Add(newSeg);
                }
                pLast = item;
            }
            // Edges are not turned upward, so this order gives no safe early stop in InterCtrCtr.
            newStruct.Segs = newStruct.Segs.OrderBy((Seg A) => A.pt1.Y).ToList();
            return newStruct;
        }

        /// <summary>
        /// Shoelace area over vertices 0..n−2. The last vertex is taken to repeat the first, as on
        /// a closed tessellation. Example: square (0,0),(1,0),(1,1),(0,1),(0,0) gives res1 = 2 and
        /// res2 = 0, so the area is 1. Fewer than three points give 0. The result is unsigned.
        /// </summary>
        public static double PolygonArea(Point3D[] oCont)
        {
            if (oCont.Length < 3)
            {
                return 0.0;
            }
            double res1 = 0.0;
            double res2 = 0.0;
            for (int i = 0; i < oCont.Length - 2; i++)
            {
                res1 += ((Point2D)oCont[i]).X * ((Point2D)oCont[i + 1]).Y;
            }
            res1 += ((Point2D)oCont[oCont.Length - 2]).X * ((Point2D)oCont[0]).Y;
            for (int j = 0; j < oCont.Length - 2; j++)
            {
                res2 += ((Point2D)oCont[j + 1]).X * ((Point2D)oCont[j]).Y;
            }
            res2 += ((Point2D)oCont[0]).X * ((Point2D)oCont[oCont.Length - 2]).Y;
            return Math.Abs(0.5 * (res1 - res2));
        }

        /// <summary>
        /// Returns a vector whose direction shows the winding of a closed curve. Tangent × Y axis
        /// has only a Z component, equal to the tangent's X component. That value is taken at the
        /// lowest vertex, the first with the minimum Y. Open curves, and cases where every attempt
        /// fails, return +Z.
        /// </summary>
        public static Vector3D SensParcours(ICurve CC)
        {
            if (CC.IsClosed)
            {
                (CC as Entity).Regen(0.01);
                double Part = double.MaxValue;
                Point3D PtMinY = null;
                int i = 0;
                int iPtMinY = 0;
                Point3D[] array = (CC as Entity).Vertices;
                foreach (Point3D item in array)
                {
                    if (((Point2D)item).Y < Part)
                    {
                        Part = ((Point2D)item).Y;
                        PtMinY = item;
                        iPtMinY = i;
                    }
                    i++;
                }
                if (CC.Project(PtMinY, out var param1))
                {
                    Vector3D res3 = Vector3D.Cross(CC.TangentAt(param1), Vector3D.AxisY);
                    // A nearly vertical tangent at the lowest point, such as at a corner, makes
                    // the product too short. The method then retries at the midpoint of the
                    // previous edge, and then of the next edge.
                    if (res3.Length > 0.01)
                    {
                        return res3;
                    }
                }
                Point3D[] vertCA = (CC as Entity).Vertices;
                Point3D PtSens;
                if (iPtMinY > 0)
                {
                    PtSens = (vertCA[iPtMinY - 1] + PtMinY) / 2.0;
                }
                else
                {
                    // At index 0 the previous vertex is Count−2, because on a closed tessellation
                    // the last vertex repeats the first.
                    int num = vertCA.Count() - 2;
                    PtSens = (vertCA[num] + PtMinY) / 2.0;
                }
                if (CC.Project(PtSens, out param1))
                {
                    Vector3D resv = Vector3D.Cross(CC.TangentAt(param1), Vector3D.AxisY);
                    if (resv.Length > 0.01)
                    {
                        return resv;
                    }
                }
                // When the lowest vertex is the last one, it equals the first, so the next edge
                // runs toward vertex 1.
                PtSens = ((iPtMinY >= vertCA.Count() - 1) ? ((vertCA[1] + PtMinY) / 2.0) : ((vertCA[iPtMinY + 1] + PtMinY) / 2.0));
                if (CC.Project(PtSens, out param1))
                {
                    Vector3D resv = Vector3D.Cross(CC.TangentAt(param1), Vector3D.AxisY);
                    if (resv.Length > 0.01)
                    {
                        return resv;
                    }
                }
            }
            return Vector3D.AxisZ;
        }

        /// <summary>
        /// Removes contours that cannot lie inside CurvExtern and appends each removed one to
        /// oDeletedCtrs. Closed contours with a larger polygon area are dropped first. The rest are
        /// dropped unless InterCtrCtr reports inclusion (2), so intersecting, disjoint and
        /// undecided contours all go.
        /// </summary>
        private static void CASuppressCtrsOutsideCtrAuto(ICurve CurvExtern, ref List<Entity> Contours, ref List<ICurve> oDeletedCtrs, bool IsSelectionMode, bool PFArtist)
        {
            List<InfoCtr> lstInfoCtr = new List<InfoCtr>();
            double areaExt = PolygonArea((CurvExtern as Entity).Vertices);
            for (int i = Contours.Count - 1; i >= 0; i--)
            {
                if ((Contours[i] as ICurve).IsClosed)
                {
                    Point3D[] oCont = Contours[i].Vertices;
                    if (oCont != null && PolygonArea(oCont) > areaExt)
                    {
                        oDeletedCtrs.Add(Contours[i] as ICurve);
                        Contours.RemoveAt(i);
                    }
                }
            }
            // The exterior is put at index 0 only so that one loop builds every InfoCtr. It is
            // taken back out at once, which leaves lstInfoCtr aligned index by index with
            // Contours.
            Contours.Insert(0, CurvExtern as Entity);
            foreach (Entity item3 in Contours)
            {
                ICurve curvint = (ICurve)(object)item3;
                lstInfoCtr.Add(GetInfoCtr(curvint));
            }
            InfoCtr CtrExt = lstInfoCtr[0];
            lstInfoCtr.RemoveAt(0);
            Contours.RemoveAt(0);
            // The loop runs backward, so RemoveAt keeps lower indices aligned between Contours and
            // lstInfoCtr.
            for (int i2 = lstInfoCtr.Count - 1; i2 >= 0; i2--)
            {
                InfoCtr CtrIn = lstInfoCtr[i2];
                Point3D[] oPts = null;
                int res = InterCtrCtr(CtrExt, CtrIn, ref oPts, TestOpenCtrsForInclude: true, PFArtist);
                if (res <= 1)
                {
                    oDeletedCtrs.Add(Contours[i2] as ICurve);
                    Contours.RemoveAt(i2);
                    lstInfoCtr.RemoveAt(i2);
                }
                else if (IsSelectionMode)
                {
                    // In selection mode each kept contour is replaced by a clone appended at the
                    // end. The appended clones sit beyond the current index, so the backward loop
                    // never reaches them.
                    Contours.Add(Contours[i2].Clone() as Entity);
                    Contours.Remove(Contours[i2]);
                }
            }
        }

        /// <summary>
        /// A text counts as inside only when its box meets the exterior's box, it converts to at
        /// least one curve, and every curve's start point passes the ray test against the
        /// exterior's segments.
        /// </summary>
        public static bool IsTextInsideCtrExterne(ICurve CurvExtern, Entity entityText, Model Model)
        {
            InfoCtr ctrExterne = GetInfoCtr(CurvExtern);
            if (DisjointBoxes(CurvExtern as Entity, entityText, 0.0))
            {
                return false;
            }
            ICurve[] array = (entityText as Text).ConvertToCurves(Model);
            if (array.Length == 0)
            {
                return false;
            }
            bool IsinExt = false;
            foreach (ICurve curvText in array)
            {
                if (!CCPolyContientPoint(ctrExterne.Segs, curvText.StartPoint, SurBord: true))
                {
                    return false;
                }
            }
            if (!IsinExt)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same two-pass even-odd test as the Seg version, but the edges come from consecutive
        /// points. When the first and last points differ, the first point is appended to the
        /// caller's list to close it. An empty list makes First throw.
        /// </summary>
        public static bool CCPolyContientPoint(List<Point3D> ListPts, Point3D Pt, bool SurBord)
        {
            bool ok = false;
            bool first = true;
            Point3D p2D = null;
            if (ListPts.First().DistanceTo(ListPts.Last()) > 0.0)
            {
                ListPts.Add(ListPts.First());
            }
            foreach (Point3D item in ListPts)
            {
                if (!first)
                {
                    if (SurBord)
                    {
                        if ((((Point2D)item).Y <= ((Point2D)Pt).Y && ((Point2D)Pt).Y < ((Point2D)p2D).Y) || (((Point2D)p2D).Y <= ((Point2D)Pt).Y && ((Point2D)Pt).Y < ((Point2D)item).Y))
                        {
                            if (((Point2D)Pt).X < (((Point2D)p2D).X - ((Point2D)item).X) * (((Point2D)Pt).Y - ((Point2D)item).Y) / (((Point2D)p2D).Y - ((Point2D)item).Y) + ((Point2D)item).X)
                            {
                                ok = !ok;
                            }
                        }
                    }
                    else if ((((Point2D)item).Y <= ((Point2D)Pt).Y && ((Point2D)Pt).Y < ((Point2D)p2D).Y) || (((Point2D)p2D).Y <= ((Point2D)Pt).Y && ((Point2D)Pt).Y < ((Point2D)item).Y))
                    {
                        if ((((Point2D)p2D).X - ((Point2D)item).X != 0.0) && ((Point2D)Pt).X < (((Point2D)p2D).X - ((Point2D)item).X) * (((Point2D)Pt).Y - ((Point2D)item).Y) / (((Point2D)p2D).Y - ((Point2D)item).Y) + ((Point2D)item).X)
                        {
                            ok = !ok;
                        }
                    }
                }
                first = false;
                p2D = item;
            }
            bool temp = ok;
            if (ok)
            {
                ok = false;
            }
            first = true;
            foreach (Point3D item2 in ListPts)
            {
                if (!first)
                {
                    if (SurBord)
                    {
                        if ((((Point2D)item2).Y <= ((Point2D)Pt).Y + 0.01 && ((Point2D)Pt).Y + 0.01 < ((Point2D)p2D).Y) || (((Point2D)p2D).Y <= ((Point2D)Pt).Y + 0.01 && ((Point2D)Pt).Y + 0.01 < ((Point2D)item2).Y))
                        {
                            if (((Point2D)Pt).X < (((Point2D)p2D).X - ((Point2D)item2).X) * (((Point2D)Pt).Y + 0.01 - ((Point2D)item2).Y) / (((Point2D)p2D).Y - ((Point2D)item2).Y) + ((Point2D)item2).X)
                            {
                                ok = !ok;
                            }
                        }
                    }
                    else if ((((Point2D)item2).Y <= ((Point2D)Pt).Y + 0.01 && ((Point2D)Pt).Y + 0.01 < ((Point2D)p2D).Y) || (((Point2D)p2D).Y <= ((Point2D)Pt).Y + 0.01 && ((Point2D)Pt).Y + 0.01 < ((Point2D)item2).Y))
                    {
                        if ((((Point2D)p2D).X - ((Point2D)item2).X != 0.0) && ((Point2D)Pt).X < (((Point2D)p2D).X - ((Point2D)item2).X) * (((Point2D)Pt).Y + 0.01 - ((Point2D)item2).Y) / (((Point2D)p2D).Y - ((Point2D)item2).Y) + ((Point2D)item2).X)
                        {
                            ok = !ok;
                        }
                    }
                }
                first = false;
                p2D = item2;
            }
            if (!ok)
            {
                return false;
            }
            return temp;
        }

        /// <summary>
        /// Overload that forwards to the full version and discards the contour's curve list.
        /// </summary>
        public static List<Entity> ComputeCtrAuto(Entity EntityClick, Point3D ptClick, List<Entity> listSelectedEntity, Model devdeptModel, bool IsSelectionMode, ref Entity oEntityCtrExtern, ref Region oKeepRGN)
        {
            List<ICurve> lstCurvesCA = null;
            return ComputeCtrAuto(EntityClick, ptClick, listSelectedEntity, devdeptModel, IsSelectionMode, ref oEntityCtrExtern, ref oKeepRGN, ref lstCurvesCA);
        }

        /// <summary>
        /// Overload that discards every output: the exterior contour, the region and the curve
        /// list.
        /// </summary>
        public static List<Entity> ComputeCtrAuto(Entity EntityClick, Point3D ptClick, List<Entity> listSelectedEntity, Model devdeptModel, bool IsSelectionMode)
        {
            Entity oEntityCtrExtern = null;
            Region oKeepRGN = null;
            List<ICurve> lstCurvesCA = null;
            return ComputeCtrAuto(EntityClick, ptClick, listSelectedEntity, devdeptModel, IsSelectionMode, ref oEntityCtrExtern, ref oKeepRGN, ref lstCurvesCA);
        }

        /// <summary>
        /// Replaces the first element that is the same reference and returns its index, or −1 when
        /// none matches. The method returns right after changing the list, so the foreach never
        /// moves on over the changed list.
        /// </summary>
        public static int ReplaceEntityInListe(ref List<Entity> lstEnt, Entity EntityToReplace, Entity ReplaceEntity)
        {
            int i = 0;
            foreach (Entity item in lstEnt)
            {
                if (item == EntityToReplace)
                {
                    lstEnt.RemoveAt(i);
                    lstEnt.Insert(i, ReplaceEntity);
                    return i;
                }
                i++;
            }
            return -1;
        }

        /// <summary>
        /// Finds the closed contour around the click by walking through the intersections of the
        /// selected curves. It returns that contour's pieces, then the selected curves left inside
        /// it, then the kept texts. It returns null when no start intersection, next step or piece
        /// is found. oEntityCtrExtern receives the joined contour. oKeepRGN is filled only when the
        /// caller passes a region.
        /// </summary>
        public static List<Entity> ComputeCtrAuto(Entity EntityClick, Point3D ptClick, List<Entity> listSelectedEntity, Model devdeptModel, bool IsSelectionMode, ref Entity oEntityCtrExtern, ref Region oKeepRGN, ref List<ICurve> lstCurvesCA, bool PFArtist = false)
        {
            // A clicked CompositeCurve is exploded so the walk can start on one of its parts. The
            // parts take its colour, replace it in the selection, and are briefly added to the
            // model so the nearest one to the click can be picked within 8.0. They are then taken
            // back out of the model but stay in the selection.
            if (EntityClick != null && EntityClick is CompositeCurve)
            {
                Color EntityColor = EntityClick.Color;
                devdeptModel.Entities.Remove(EntityClick);
                listSelectedEntity.Remove(EntityClick);
                List<Entity> lstExpPol = new List<Entity>();
                foreach (ICurve curv in (EntityClick as ICurve).GetIndividualCurves())
                {
                    (curv as Entity).Color = EntityColor;
                    (curv as Entity).ColorMethod = colorMethodType.byEntity;
                    lstExpPol.Add(curv as Entity);
                }
                listSelectedEntity.AddRange(lstExpPol);
                devdeptModel.Entities.AddRange(lstExpPol);
                int NearestEnt = SelectionTools.GetNearestSelectableEntity(ptClick, devdeptModel, 8.0);
                EntityClick = null;
                if (NearestEnt < 0)
                {
                    return null;
                }
                EntityClick = (Entity)devdeptModel.Entities[NearestEnt];
                foreach (Entity item2 in lstExpPol)
                {
                    devdeptModel.Entities.Remove(item2);
                }
            }
            if (!(EntityClick is ICurve))
            {
                return null;
            }
            List<Entity> lstConnectedCandidatEntities = new List<Entity>();
            List<Entity> lstText = new List<Entity>();
            foreach (Entity item3 in listSelectedEntity)
            {
                if (item3 is ICurve)
                {
                    if (item3 as Arc != null)
                    {
                        // Arcs whose midpoint lies within 0.05 of their chord's midpoint are
                        // treated as straight and replaced by a Line between their endpoints. When
                        // the clicked arc is one of them, the click is moved to the replacement
                        // line.
                        Point3D MidPt = new Point3D((((Point2D)((Circle)(item3 as Arc)).EndPoint).X + ((Point2D)((Circle)(item3 as Arc)).StartPoint).X) / 2.0, (((Point2D)((Circle)(item3 as Arc)).EndPoint).Y + ((Point2D)((Circle)(item3 as Arc)).StartPoint).Y) / 2.0, 0.0);
                        if ((item3 as Arc).MidPoint.DistanceTo(MidPt) < 0.05)
                        {
                            Line MyLineConvert = new Line(((Circle)(item3 as Arc)).StartPoint, ((Circle)(item3 as Arc)).EndPoint);
                            CopyEntityProperty(MyLineConvert, item3 as ICurve);
                            lstConnectedCandidatEntities.Add(MyLineConvert);
                            if (EntityClick == item3)
                            {
                                EntityClick = MyLineConvert;
                            }
                        }
                        else
                        {
                            lstConnectedCandidatEntities.Add(item3);
                        }
                    }
                    else
                    {
                        lstConnectedCandidatEntities.Add(item3);
                    }
                }
                else if (IsSelectionMode)
                {
                    lstText.Add(item3);
                }
            }
            ICurve EntityClickICurve = EntityClick as ICurve;
            // The click is projected onto the curve. ptStartCA is the foot point and param its
            // parameter; both set up the walk below.
            EntityClickICurve.Project(ptClick, out var param);
            Point3D ptStartCA = EntityClickICurve.PointAt(param);
            // Clicked arcs and circles may be split at the click parameter by CtrAuto. When a
            // split happens, the walk starts on the returned piece and param is updated.
            if (EntityClick is Arc)
            {
                Entity SplitEntity = null;
                CtrAuto Ctr = new CtrAuto();
                if (Ctr.CutArc(EntityClick, ref lstConnectedCandidatEntities, param, ref SplitEntity, out param))
                {
                    EntityClick = SplitEntity;
                    EntityClickICurve = EntityClick as ICurve;
                }
            }
            else if (EntityClick is Circle)
            {
                Entity SplitEntity2 = null;
                CtrAuto Ctr2 = new CtrAuto();
                if (Ctr2.CutCircle(EntityClick, ref lstConnectedCandidatEntities, param, ref SplitEntity2, out param))
                {
                    EntityClick = SplitEntity2;
                    EntityClickICurve = EntityClick as ICurve;
                }
            }
            List<Point3D> lstptres = new List<Point3D>();
            List<CtrAuto> lstCtrAuto = new List<CtrAuto>();
            CtrAuto CAorigine = new CtrAuto(EntityClick, ptStartCA);
            CAorigine.CalcInters(ref lstConnectedCandidatEntities);
            CAorigine.SortByParams();
            // The walking direction depends on which side of the curve the click lies on. The sign
            // of Z of VClick × tangent decides it. Example: with tangent (1,0) and the click above
            // (VClick (0,1)), Z = 0·0 − 1·1 = −1, so the start is reversed.
            Vector3D VClick = new Vector3D(((Point2D)ptClick).X - ((Point2D)ptStartCA).X, ((Point2D)ptClick).Y - ((Point2D)ptStartCA).Y, 0.0);
            Vector3D TangAtParam = EntityClickICurve.TangentAt(param);
            int OrientationParc = Math.Sign(Vector3D.Cross(VClick, TangAtParam).Z);
            lstCtrAuto.Add(CAorigine);
            if (OrientationParc == -1)
            {
                CAorigine.Reverse();
            }
            Point3D ptex = null;
            // The walk starts at the first intersection reported after the click. Without one
            // there is no contour, so the method returns null.
            InterPtParam NextInterAfterClick = CAorigine.NextCtrInter(-1);
            if (NextInterAfterClick == null || NextInterAfterClick.pt == null)
            {
                return null;
            }
            CAorigine.ptStart = ((Point2D)NextInterAfterClick.pt).Clone() as Point3D;
            // Starts far above the 0.01 closing threshold, so the loop runs at least until one
            // step has been measured.
            double? LenghtCAOriReturn = 1000.0;
            // Each pass restarts from the previous exit point, recomputes and sorts the
            // intersections, cuts the current curve there, and picks the next curve. The loop ends
            // when no curve remains, when the end point returns within 0.01 of the first piece's
            // start, or when more than twice as many points as candidates are recorded.
            do
            {
                List<InterPtParam> ListInter;
                if (ptex != null)
                {
                    CAorigine.ptStart = ((Point2D)ptex).Clone() as Point3D;
                }
                ListInter = CAorigine.ListNextCtrInter(1);
                CAorigine.CalcInters(ref lstConnectedCandidatEntities);
                CAorigine.SortByParams();
                ListInter = CAorigine.ListNextCtrInter(1);
                if (ListInter.Count() == 0)
                {
                    return null;
                }
                CAorigine.CutAtParam(ref ListInter, ref lstConnectedCandidatEntities, 1);
                // When cutting leaves no onward intersection, the walk backtracks. It removes the
                // current curve from the model, returns to the previous CtrAuto and discards the
                // intersection that led to the dead end.
                while (ListInter.Count() == 0 && lstCtrAuto.Count() > 1)
                {
                    devdeptModel.Entities.Remove(CAorigine.CurrentCurv as Entity);
                    lstCtrAuto.Remove(CAorigine);
                    CAorigine = lstCtrAuto[lstCtrAuto.Count() - 1];
                    CAorigine.DeleteNextCtrInter(1);
                    NextInterAfterClick = CAorigine.NextCtrInter(1);
                    ListInter = CAorigine.ListNextCtrInter(1);
                }
                if (CAorigine != null)
                {
                    // Asks the current piece for its next candidate. A piece with none is dropped
                    // from both the candidates and the chain, and the previous piece is retried.
                    // An empty chain ends the walk.
                    do
                    {
                        if ((NextInterAfterClick = CAorigine.GetNextCandidat(ref lstConnectedCandidatEntities)) == null)
                        {
                            lstConnectedCandidatEntities.Remove(CAorigine.CurrentEntity);
                            lstCtrAuto.Remove(CAorigine);
                            if (lstCtrAuto.Count() <= 0)
                            {
                                CAorigine = null;
                                continue;
                            }
                            CAorigine = lstCtrAuto.Last();
                        }
                    }
                    while (NextInterAfterClick == null && CAorigine != null);
                    if (CAorigine != null)
                    {
                        CAorigine.ptFin = ((Point2D)NextInterAfterClick.pt).Clone() as Point3D;
                        lstptres.Add(((Point2D)NextInterAfterClick.pt).Clone() as Point3D);
                        CtrAuto tempSplit = NextInterAfterClick.ctrAuto;
                        try
                        {
                            lstCtrAuto.Add(tempSplit);
                        }
                        catch
                        {
                        }
                        // Each step records its end point twice. Example: if the candidate count
                        // stays at 5, the loop stops once 12 points exist, after six steps.
                        lstptres.Add(((Point2D)NextInterAfterClick.pt).Clone() as Point3D);
                        if (CAorigine.ptFin != null)
                        {
                            LenghtCAOriReturn = lstCtrAuto[0].ptStart.DistanceTo(CAorigine.ptFin);
                        }
                        ptex = NextInterAfterClick.pt;
                        CAorigine = tempSplit;
                    }
                }
            }
            while (CAorigine != null && (lstptres.Count() <= 2 * lstConnectedCandidatEntities.Count() && LenghtCAOriReturn > 0.01));
            List<Entity> lstResult = new List<Entity>();
            lstCurvesCA = new List<ICurve>();
            // Pieces without a start point are skipped. Lines are rebuilt between their start and
            // end points. Arcs are cloned as they are. Composite and general curves are cloned and
            // trimmed when either end is 0.01 or more away from the recorded points. Other types
            // are dropped.
            foreach (CtrAuto ctrauto in lstCtrAuto)
            {
                if (ctrauto.ptStart != null)
                {
                    if (ctrauto.CurrentCurv is Line)
                    {
                        Line TempLine = new Line(ctrauto.ptStart, ctrauto.ptFin);
                        CopyEntityProperty(TempLine, ctrauto.CurrentCurv);
                        lstCurvesCA.Add(TempLine);
                        lstResult.Add(TempLine);
                    }
                    else if (ctrauto.CurrentCurv is Arc)
                    {
                        Arc TempArc = null;
                        TempArc = (ctrauto.CurrentCurv as Arc).Clone() as Arc;
                        CopyEntityProperty(TempArc, ctrauto.CurrentCurv);
                        lstCurvesCA.Add(TempArc);
                        lstResult.Add(TempArc);
                    }
                    else if (ctrauto.CurrentCurv is CompositeCurve)
                    {
                        CompositeCurve TempCompoCtr = (ctrauto.CurrentCurv as CompositeCurve).Clone() as CompositeCurve;
                        if (ctrauto.ptStart.DistanceTo(ctrauto.CurrentCurv.StartPoint) >= 0.01 || ctrauto.ptFin.DistanceTo(ctrauto.CurrentCurv.EndPoint) >= 0.01)
                        {
                            if (ctrauto.ptStart.DistanceTo(ctrauto.CurrentCurv.StartPoint) >= 0.01 || ctrauto.ptFin.DistanceTo(ctrauto.CurrentCurv.EndPoint) >= 0.01)
                            {
                                TempCompoCtr.TrimBy(ctrauto.ptStart, startOrEnd: true);
                                TempCompoCtr.TrimBy(ctrauto.ptFin, startOrEnd: false);
                            }
                        }
                        try
                        {
                            CopyEntityProperty(TempCompoCtr, ctrauto.CurrentCurv);
                            lstCurvesCA.Add(TempCompoCtr);
                            lstResult.Add(TempCompoCtr);
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        if (!(ctrauto.CurrentCurv is Curve))
                        {
                            continue;
                        }
                        Curve TempCurv = (ctrauto.CurrentCurv as Curve).Clone() as Curve;
                        if (ctrauto.ptStart.DistanceTo(ctrauto.CurrentCurv.StartPoint) >= 0.01 || ctrauto.ptFin.DistanceTo(ctrauto.CurrentCurv.EndPoint) >= 0.01)
                        {
                            if (ctrauto.ptStart.DistanceTo(ctrauto.CurrentCurv.StartPoint) >= 0.01 || ctrauto.ptFin.DistanceTo(ctrauto.CurrentCurv.EndPoint) >= 0.01)
                            {
                                TempCurv.TrimBy(ctrauto.ptStart, startOrEnd: true);
                                TempCurv.TrimBy(ctrauto.ptFin, startOrEnd: false);
                            }
                        }
                        try
                        {
                            CopyEntityProperty(TempCurv, ctrauto.CurrentCurv);
                            lstCurvesCA.Add(TempCurv);
                            lstResult.Add(TempCurv);
                        }
                        catch
                        {
                        }
                    }
                }
            }
            // The pieces are cloned again before being joined, so the CompositeCurve does not
            // share entities with lstCurvesCA or the returned list.
            List<ICurve> lstCASansOrientation = new List<ICurve>();
            foreach (ICurve curv2 in lstCurvesCA)
            {
                lstCASansOrientation.Add((curv2 as Entity).Clone() as ICurve);
            }
            if (lstCASansOrientation.Count() == 0)
            {
                return null;
            }
            CompositeCurve CC = new CompositeCurve(lstCASansOrientation.ToList(), false);
            CopyEntityProperty(CC, lstCASansOrientation[0]);
            oEntityCtrExtern = CC;
            bool ConvertCA = true;
            if (ConvertCA)
            {
                int j = lstConnectedCandidatEntities.Count();
                // Walks the candidates from the end down to index 1 and drops those whose box is
                // disjoint from the contour's box.
                while (--j > 0)
                {
                    if (DisjointBoxes(oEntityCtrExtern, lstConnectedCandidatEntities[j], 0.0))
                    {
                        lstConnectedCandidatEntities.RemoveAt(j);
                    }
                }
                List<ICurve> temp = new List<ICurve>();
                foreach (CtrAuto ctr3 in lstCtrAuto)
                {
                    temp.Add(ctr3.CurrentCurv);
                }
                // Removes from the candidates every curve chained end-to-end to a contour piece. A
                // found curve is inserted at the front of temp, and i3++ keeps the loop on the
                // same piece. The new entry sits at a lower index, so curves chained to it are
                // found later as the loop descends.
                for (int i3 = temp.Count() - 1; i3 >= 0; i3--)
                {
                    ICurve SmallContour = temp[i3];
                    int iconected2 = lstConnectedCandidatEntities.Count();
                    while (--iconected2 >= 0)
                    {
                        if (ConnectedCurves(SmallContour, lstConnectedCandidatEntities[iconected2] as ICurve, 0.01) != 0)
                        {
                            temp.Insert(0, lstConnectedCandidatEntities[iconected2] as ICurve);
                            lstConnectedCandidatEntities.Remove(lstConnectedCandidatEntities[iconected2]);
                            i3++;
                        }
                    }
                }
            }
            // The walked entities themselves are not inner contours, so they are removed from the
            // candidates.
            foreach (CtrAuto ctr2 in lstCtrAuto)
            {
                lstConnectedCandidatEntities.Remove(ctr2.CurrentEntity);
            }
            if (ConvertCA && lstConnectedCandidatEntities.Count() > 0)
            {
                List<ICurve> oTemp = new List<ICurve>();
                // The candidate list is passed by reference, so outside contours are removed from
                // it directly. The deleted list is not used afterwards.
                CASuppressCtrsOutsideCtrAuto(oEntityCtrExtern as ICurve, ref lstConnectedCandidatEntities, ref oTemp, IsSelectionMode, PFArtist);
            }
            if (IsSelectionMode && lstText.Count() > 0)
            {
                int ilstText = lstText.Count();
                // Only Text entities outside the contour are removed. Non-text entities kept in
                // selection mode stay in the list.
                while (--ilstText >= 0)
                {
                    Text curtext = lstText[ilstText] as Text;
                    if (curtext != null && !IsTextInsideCtrExterne(oEntityCtrExtern as ICurve, curtext, devdeptModel))
                    {
                        lstText.RemoveAt(ilstText);
                    }
                }
            }
            // The region gets the exterior as its first contour. The remaining inner curves are
            // then passed through UtilityEx.GetConnectedCurves with tolerance 0.01 and added as
            // further contours.
            if (oKeepRGN != null)
            {
                oKeepRGN.ColorMethod = colorMethodType.byEntity;
                oKeepRGN.Color = Color.Chocolate;
                oKeepRGN.ContourList.Add(CC);
                if (lstConnectedCandidatEntities.Count() > 0)
                {
                    List<ICurve> lstContour = new List<ICurve>();
                    foreach (Entity item4 in lstConnectedCandidatEntities)
                    {
                        lstContour.Add(item4 as ICurve);
                    }
                    lstContour = UtilityEx.GetConnectedCurves(lstContour, 0.01).ToList();
                    oKeepRGN.ContourList.AddRange(lstContour);
                }
            }
            lstResult.AddRange(lstConnectedCandidatEntities);
            lstResult.AddRange(lstText);
            return lstResult;
        }

        public ContourAuto()
        {
        }
    }
}
