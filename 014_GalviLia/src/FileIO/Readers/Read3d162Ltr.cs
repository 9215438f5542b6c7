/*
 * Reads a line-based text file of 3D segments and axis lines and turns it into surfaces grouped in
 * blocks. PFDoWork runs Process, which calls TremieEp. TremieEp fills the segment, flag and axis
 * lists through ReadFile3D162, removes repeated segments and may split some of them, then builds
 * flat faces between consecutive segments with Plane3D and bent transitions with
 * FilletRadiusTwoQuads. Both builders write into a Tab_Surf passed by ref, and TremieEp reuses
 * that struct across calls, so any field a call doesn't set keeps its earlier value. Results go
 * out through the base class's Blocks collection and AddEntity.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using log4net;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using static UnfoldFileFormat.CustomLib3D;
using static UnfoldFileFormat.CustomLib2D;

using Point3D = devDept.Geometry.Point3D;
using Point2D = devDept.Geometry.Point2D;
using Vector3D = devDept.Geometry.Vector3D;
using Line = devDept.Eyeshot.Entities.Line;
using Entity = devDept.Eyeshot.Entities.Entity;
using Surface = devDept.Eyeshot.Entities.Surface;

using GalviLia.Geometry;

namespace GalviLia.FileIO.Readers
{
    //*******************************************************************

    public class Read3d162Ltr : PFReaderAsync
    {
        /// <summary>
        /// Two points closer than this count as equal; the same value is the tolerance for surface
        /// offsets and for the collapsed-corner test in Plane3D.
        /// </summary>
        private const double _Tolerance = 0.01;
        public Read3d162Ltr(string FilePath) : base(FilePath)
        {
        }

        /// <summary>
        /// Result starts true and becomes false only when Process rejects the path. Exceptions
        /// thrown while reading or building geometry aren't caught here and propagate out of this
        /// method. A null doWorkEventArgs is accepted: the work still runs and only the result is
        /// dropped.
        /// </summary>
        protected override void PFDoWork(BackgroundWorker worker, DoWorkEventArgs doWorkEventArgs)
        {
            logger.Debug("3d162 reader PFDoWork Enter");
            if (doWorkEventArgs != null)
            {
                doWorkEventArgs.Result = true;
            }
            if (!Process(FileName) && doWorkEventArgs != null)
            {
                doWorkEventArgs.Result = false;
            }
            logger.Debug("3d162 reader PFDoWork Exit");
        }

        private bool Process(string filePath)
        {
            // Returns false, with no side effects, when the path is empty or names no existing
            // file; once TremieEp returns, the result is true.
            bool status = false;
            if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
            {
                // This value is passed to TremieEp as its jeu argument, so on this path jeu is 1
                // and the gap step in TremieEp always runs.
                var percentage = 1;
                // Read3D file
                TremieEp(filePath, percentage);

                status = true;
            }
            return status;
        }

        //*********************************************************************

        private bool Point3dEqual(Point3D P1, Point3D P2, double tolerance)
            {
                // Strict test: points exactly tolerance apart count as different.
                return P1.DistanceTo(P2) < tolerance;
            }

            /// <summary>
            /// Arc cosine in radians with clamped input. R is pi/2 (90·(pi/4)/45), and for |X| &lt;
            /// 1 the result pi/2 − atan(X/√(1−X²)) equals acos(X). Inputs at or beyond ±1, such as
            /// 1.0000001 from rounding, give 0 for X ≥ 1 and pi for X ≤ −1 instead of NaN.
            /// </summary>
            private double FNACS(double X)
            {
                double R;
                R = 90.0 * Math.Atan(1) / 45.0;
                if (Math.Abs(X) < 1)
                {
                    return (R - Math.Atan(X / Math.Sqrt(Math.Abs(1 - X * X))));
                }
                else
                {
                    return ((Math.Sign(X) - 1) * -R);
                }
            }

            /// <summary>
            /// Coefficients of the plane a·x + b·y + c·z + d = 0; (a, b, c) is its normal and is
            /// not normalised.
            /// </summary>
            public struct equaplan
            {
                public double a;
                public double b;
                public double c;
                public double d;
            }
            //****************************************************************
            private equaplan equaplant(double xqpl1, double yqpl1, double zqpl1, double xqpl2, double yqpl2, double zqpl2, double xqpl3, double yqpl3, double zqpl3)
            {
                // Plane through three points. The normal is (P2−P1) × (P3−P1), where s, a, d hold
                // P2−P1 and v, b, c hold P3−P1; the constant is −P1·normal. The point order sets
                // the sign of the normal, and collinear or repeated points give an all-zero
                // normal.
                double a, b, c, d, s, v, x, y;
                a = yqpl2 - yqpl1;
                b = yqpl3 - yqpl1;
                c = zqpl3 - zqpl1;
                d = zqpl2 - zqpl1;
                s = xqpl2 - xqpl1;
                v = xqpl3 - xqpl1;
                x = a * c - d * b;
                y = -s * c + d * v;
                double z = s * b - a * v;
                double e = -xqpl1 * x - yqpl1 * y - zqpl1 * z;
                equaplan pl = new equaplan
                {
                    a = x,
                    b = y,
                    c = z,
                    d = e
                };
                return pl;
            }
            /// <summary>
            /// Angle in degrees between two normals: 0 when they point the same way, 180 when
            /// opposite. For example, (0,0,1) and (0,0,−1) give a ratio of −1 and so 180.
            /// </summary>
            public double anglplant(double agpl1, double bgpl1, double cgpl1, double agpl2, double bgpl2, double cgpl2)
            {
                double pscal = agpl1 * agpl2 + bgpl1 * bgpl2 + cgpl1 * cgpl2;
                double vect = Math.Sqrt((agpl1 * agpl1 + bgpl1 * bgpl1 + cgpl1 * cgpl1))
                * Math.Sqrt((agpl2 * agpl2 + bgpl2 * bgpl2 + cgpl2 * cgpl2));
                // A zero-length normal also makes pscal 0, so with vect set to 1e-7 the ratio is 0
                // and the result is 90 rather than a division by zero.
                if (vect == 0)
                {
                    vect = 0.0000001;
                }
                return (Utility.RadToDeg(FNACS(pscal / vect)));
            }

            //***************************************************************************************
            private bool FnEgal(double val1, double val2, double preci)
            {
                // Strict absolute-difference test; TremieEp uses it with 0.001 to detect angles of
                // 180 degrees.
                return ((Math.Abs(val1 - val2) < preci));
            }
            //***************************************************************************************

            //******************************************************
            private Point3D PtParaTriangle(Point3D P1, Point3D P2, Point3D P3, double DistToP1P2)
            {
                // Returns S2.PointAt(t), a point on the edge P2→P3, where t = DistToP1P2 / d and d
                // is P3's distance to S1. Along that edge the distance from P1P2 grows linearly,
                // so d = 10 and DistToP1P2 = 2 give t = 0.2, two units off P1P2 when d is the
                // perpendicular distance. Values of t above 1 fall past P3.
                Segment3D S1 = new Segment3D(P1, P2);
                Segment3D S2 = new Segment3D(P2, P3);
                double Val3Line = P3.DistanceTo(S1);
                // d = 0 means P3 lies on P1P2; the method returns null, and FilletRadiusTwoQuads
                // then falls back to a segment end.
                if (Val3Line == 0)                                  // pas de // => pas de result
                    return null;

                double RatioS1S2 = DistToP1P2 / Val3Line;
                return S2.PointAt(RatioS1S2);
            }
            //******************************************************

            public struct Tab_Surf
            {
                /// <summary>
                /// S_Int is the base surface and S_Ext its offset copy. S_Up, S_Down, S_Dep and
                /// S_Fin are ruled strips between matching edges of the two, and each may be null
                /// depending on which builder filled the struct.
                /// </summary>
                public Surface S_Int;
                public Surface S_Ext;
                public Surface S_Up;
                public Surface S_Down;
                public Surface S_Dep;
                public Surface S_Fin;
            }
            //**************************************************************
            private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

            //**************************************************************

            // ************** Plane 4 points 
            public void Plane3D(Point3D P1h, Point3D P2b, Point3D P3b, Point3D P4h, bool tri, double offset, ref Tab_Surf PlaneSurf)
            {
                // Returns without touching PlaneSurf if any corner is null. The corners are taken
                // in the order P1h, P2b, P3b, P4h around the quad.
                if ((P1h == null) || P2b == null || P3b == null || P4h == null)
                    return;
                // The normal is the cross product of the first contour edge and the edge after
                // P2b. Pref2 is reset below to whichever edge follows P2b in the contour that is
                // chosen.
                Vector3D Pref1 = new Vector3D(P1h, P2b);
                Vector3D Pref2 = new Vector3D(P2b, P3b);
                CompositeCurve contour;
                // creation du bord :
                if ((P1h.DistanceTo(P3b) < _Tolerance) || (P1h.DistanceTo(P4h) < _Tolerance) || (P2b.DistanceTo(P3b) < _Tolerance) || (P2b.DistanceTo(P4h) < _Tolerance))         // plan triangle
                    tri = true;
                // tri is forced true when P1h or P2b lies within _Tolerance of P3b or P4h, so a
                // quad with a collapsed corner is built as a triangle.
                if (tri)                                                    // plan triangle
                {
                    // When P1h meets P4h, the triangle is P1h→P2b→P3b→P1h. Otherwise P4h replaces
                    // P3b and P3b is dropped.
                    if (P1h.DistanceTo(P4h) < 0.01)
                    {
                        contour = CreateCompositeCurve(new List<ICurve> { new Line(P1h, P2b), new Line(P2b, P3b), new Line(P3b, P1h) });
                    }
                    else
                    {
                        contour = CreateCompositeCurve(new List<ICurve> { new Line(P1h, P2b), new Line(P2b, P4h), new Line(P4h, P1h) });
                        Pref2 = new Vector3D(P2b, P4h);
                    }
                }                       // plan triangle
                else
                {
                    contour = CreateCompositeCurve(new List<ICurve> { new Line(P1h, P2b), new Line(P2b, P3b), new Line(P3b, P4h), new Line(P4h, P1h) });
                    Pref2 = new Vector3D(P2b, P3b);
                }                       // plan quad
                // The plane is anchored at P2b, a corner of the contour, so the planar surface
                // lies in the contour's own plane.
                Vector3D Normale = Vector3D.Cross(Pref1, Pref2);            // normale
                PlaneSurf.S_Int = null;
                PlaneSurf.S_Int = CreatePlanarSurface(contour, new Plane(P2b, Normale));
                // With a zero offset only S_Int is rewritten, and the other five fields keep what
                // the caller's struct already held. The zero-depth branch of TremieEp reads only
                // S_Int.
                if (offset != 0)
                {
                    // S_Ext is the offset copy of S_Int; flipping it makes the two faces of the
                    // slab have opposite normals.
                    PlaneSurf.S_Int.Offset(offset, _Tolerance, ref PlaneSurf.S_Ext);    // la surface    exterieur            
                    PlaneSurf.S_Ext.FlipNormal();
                    // Each strip is ruled between edge k of S_Int and edge k of S_Ext. In the quad
                    // case k = 0, 1, 2, 3 go to S_Dep, S_Down, S_Fin and S_Up, matching the lines
                    // P1h→P2b, P2b→P3b, P3b→P4h and P4h→P1h when edges keep contour order. A
                    // triangle has three edges, so S_Up is null when P1h meets P4h and S_Down is
                    // null otherwise.
                    if (tri)
                    {
                        if (P1h.DistanceTo(P4h) < 0.01)
                        {
                            PlaneSurf.S_Up = null;
                            PlaneSurf.S_Down = Surface.Ruled(PlaneSurf.S_Int.ExtractEdge(0, 1), PlaneSurf.S_Ext.ExtractEdge(0, 1));  // les surface  haut/bas                    
                            PlaneSurf.S_Dep = Surface.Ruled(PlaneSurf.S_Int.ExtractEdge(0, 0), PlaneSurf.S_Ext.ExtractEdge(0, 0));
                            PlaneSurf.S_Fin = Surface.Ruled(PlaneSurf.S_Int.ExtractEdge(0, 2), PlaneSurf.S_Ext.ExtractEdge(0, 2));
                        }
                        else
                        {
                            PlaneSurf.S_Up = Surface.Ruled(PlaneSurf.S_Int.ExtractEdge(0, 2), PlaneSurf.S_Ext.ExtractEdge(0, 2));  // les surface  haut/bas 
                            PlaneSurf.S_Down = null;
                            PlaneSurf.S_Dep = Surface.Ruled(PlaneSurf.S_Int.ExtractEdge(0, 0), PlaneSurf.S_Ext.ExtractEdge(0, 0));
                            PlaneSurf.S_Fin = Surface.Ruled(PlaneSurf.S_Int.ExtractEdge(0, 1), PlaneSurf.S_Ext.ExtractEdge(0, 1));
                        }
                    }                   // plan triangle
                    else
                    {
                        PlaneSurf.S_Up = Surface.Ruled(PlaneSurf.S_Int.ExtractEdge(0, 3), PlaneSurf.S_Ext.ExtractEdge(0, 3));  // les surface  haut/bas 
                        PlaneSurf.S_Down = Surface.Ruled(PlaneSurf.S_Int.ExtractEdge(0, 1), PlaneSurf.S_Ext.ExtractEdge(0, 1));
                        PlaneSurf.S_Dep = Surface.Ruled(PlaneSurf.S_Int.ExtractEdge(0, 0), PlaneSurf.S_Ext.ExtractEdge(0, 0));
                        PlaneSurf.S_Fin = Surface.Ruled(PlaneSurf.S_Int.ExtractEdge(0, 2), PlaneSurf.S_Ext.ExtractEdge(0, 2));
                    }                   // result plan quad
                                        // promote to nurbsSurface
                    Surface tmpSurface = PlaneSurf.S_Up?.Promote();
                    // Each strip is replaced by its promoted form and then flipped. The
                    // null-conditional calls cover the one strip a triangle leaves null.
                    PlaneSurf.S_Up = tmpSurface;

                    tmpSurface = PlaneSurf.S_Down?.Promote();
                    PlaneSurf.S_Down = tmpSurface;

                    // S_Dep and S_Fin are set in every branch above, so they're promoted without a
                    // null check.
                    tmpSurface = PlaneSurf.S_Dep.Promote();
                    PlaneSurf.S_Dep = tmpSurface;

                    tmpSurface = PlaneSurf.S_Fin.Promote();
                    PlaneSurf.S_Fin = tmpSurface;

                    PlaneSurf.S_Up?.FlipNormal();
                    PlaneSurf.S_Down?.FlipNormal();
                    PlaneSurf.S_Dep.FlipNormal();
                    PlaneSurf.S_Fin.FlipNormal();
                }
            }                       // plan 4 points  
            //*****************************************************************************
            public void FilletRadiusTwoQuads(Segment3D Seg1,
                                            Segment3D Seg2,
                                            Segment3D Seg3,
                                            ref Tab_Surf FilletSurf,
                                            out Point3D P3N, out Point3D P4N, out Point3D P1N, out Point3D P2N,
                                            double raypli, double ep, out Segment3D Seg3d)
            {
                // init output parameters
                P1N = null;
                // Builds a revolved bend of radius raypli and thickness ep across Seg2, between
                // the strip Seg1–Seg2 and the strip Seg2–Seg3. P3N and P4N are tangent points on
                // the first strip, P1N and P2N on the second, and Seg3d is the bend axis. Every
                // early return leaves FilletSurf untouched, so a caller that clears S_Int
                // beforehand can detect failure.
                P2N = null;
                P3N = null;
                P4N = null;
                Seg3d = null;

                // get points P0 and P1 of the segments
                Point3D P1m = Seg1.P0;          //  1 1
                Point3D P1p = Seg1.P1;
                Point3D P2m = Seg2.P0;          //  2 2 
                Point3D P2p = Seg2.P1;
                // P3m and P3p are the same points as P2m and P2p, because the second strip also
                // starts at Seg2.
                Point3D P3m = Seg2.P0;          //  3 3
                Point3D P3p = Seg2.P1;
                Point3D Pint3 = Seg3.P0;          //pivot   3 
                Point3D Pext3 = Seg3.P1;

                // create plane containing points P1p, P2m and P2p
                Plane Plane12X = new Plane(P1p, P2m, P2p);    // 1-2  plan of result

                // Plane12X holds the first strip and Plane23X the second. If either set of three
                // points is collinear, the method returns with every output null.
                Plane Plane23X = new Plane(P2m, Pint3, P2p);      // 2-3 plane
                if (!Plane12X.IsValid() || !Plane23X.IsValid())
                    return;

                equaplan eqpl1h = equaplant(P1p.X, P1p.Y, P1p.Z, P2p.X, P2p.Y, P2p.Z, P2m.X, P2m.Y, P2m.Z);           // 1-2 equation plane
                equaplan eqpl2h = equaplant(Pint3.X, Pint3.Y, Pint3.Z, P2p.X, P2p.Y, P2p.Z, P2m.X, P2m.Y, P2m.Z);      // 2-3 equation plane
                // angleXY is 180 when the strips are coplanar and shrinks as they fold; the bend
                // angle is 180 − angleXY. Both normals are built from P2p and P2m in the same
                // order, so their signs can be compared.
                double angleXY = anglplant(eqpl1h.a, eqpl1h.b, eqpl1h.c, eqpl2h.a, eqpl2h.b, eqpl2h.c);     // angle between the two planes

                // create 3D offset planes, all these plans are used for calculating the intersection
                Plane Plane12haut = Plane12X.Offset(-raypli);
                Plane Plane23haut = Plane23X.Offset(-raypli);

                // Intersecting the two planes offset by −raypli, and then the two offset by
                // +raypli, gives two candidate axes. Both are extended toward P1p, and the one
                // whose P1 end is nearer P1p decides IntOut.
                Plane.Intersection(Plane12haut, Plane23haut, out Segment3D SegResu1);
                SegResu1.ExtendTo(P1p);

                Plane Plane12bas = Plane12X.Offset(raypli);
                Plane Plane23bas = Plane23X.Offset(raypli);

                Plane.Intersection(Plane12bas, Plane23bas, out Segment3D SegResu2);
                SegResu2.ExtendTo(P1p);

                double d1 = Point3D.Distance(P1p, SegResu1.P1);
                double dist;
                bool IntOut;
                double d2 = Point3D.Distance(P1p, SegResu2.P1);
                // dist is the tangent length raypli / tan(angleXY/2), which equals
                // raypli·tan(bend/2). For example, raypli 5 and a 60° bend (angleXY 120) give
                // 5/1.732 ≈ 2.89; a 90° bend gives exactly raypli.
                if (d1 < d2)
                {
                    Seg3d = SegResu1;
                    IntOut = true;
                    dist = raypli / Math.Tan(Utility.DegToRad(angleXY / 2));
                }
                else
                {
                    // On this side the axis comes from planes offset by raypli + ep, so the radius
                    // is measured from the other face and dist uses raypli + ep.
                    Plane Plane12basintep = Plane12X.Offset(raypli + ep);
                    Plane Plane23basintep = Plane23X.Offset(raypli + ep);
                    Plane.Intersection(Plane12basintep, Plane23basintep, out Segment3D SegResu3);
                    Seg3d = SegResu3;
                    IntOut = false;
                    dist = (raypli + ep) / Math.Tan(Utility.DegToRad(angleXY / 2));
                }

                // P3N and P4N lie on the first strip's sides, P2m→P1m and P2p→P1p, at dist from
                // Seg2; the flat part of that strip ends there. If a point can't be placed, the
                // matching Seg2 end is used.
                P3N = PtParaTriangle(P2p, P2m, P1m, dist);
                if (P3N == null)
                    P3N = P2m;
                P4N = PtParaTriangle(P2m, P2p, P1p, dist);
                if (P4N == null)
                    P4N = P2p;

                //  ATTENTION RESULTAT ICI
                Point3D P3NN = P3N.ProjectTo(Seg3d);
                // Seg3d is rebuilt from the projections of the two tangent points onto the axis,
                // so it spans the same width as the profile line.
                Point3D P4NN = P4N.ProjectTo(Seg3d);
                Seg3d = new Segment3D(P3NN, P4NN);
                // P1N and P2N are the matching tangent points on the second strip's sides,
                // Seg2→Seg3; TremieEp starts the next flat face from them.
                P1N = PtParaTriangle(P3p, P3m, Pint3, dist);
                if (P1N == null)
                    P1N = P3m;
                P2N = PtParaTriangle(P3m, P3p, Pext3, dist);
                if (P2N == null)
                    P2N = P3p;

                double val1 = 0;
                double val2;

                // The sweep angle is the bend angle in radians, and its sign follows IntOut.
                // Coplanar strips (angleXY 180) give 0, and the method returns before any surface
                // is built.
                if (IntOut)
                {
                    val2 = Utility.DegToRad(180 - angleXY);
                }
                else
                {
                    val2 = -Utility.DegToRad(180 - angleXY);
                }

                if (val2 == 0)      // angle zero
                    return;

                //// CUT BORDER
                Segment3D STriSegment = new Segment3D(P3N, P4N);
                // The profile line P3N→P4N and the axis are both stretched 20% past each end
                // (PointAt −0.2 and 1.2). This makes the revolved surface wider than the strip, so
                // the two trims below cut both of its sides.
                Point3D ExtensionP3N = STriSegment.PointAt(-0.2);
                Point3D ExtensionP4N = STriSegment.PointAt(1.2);
                Line STriXAxe = new Line(ExtensionP3N, ExtensionP4N);
                Segment3D SAxe = new Segment3D(Seg3d.P0, Seg3d.P1);
                Point3D ExtensionP1N = SAxe.PointAt(-0.2);
                Point3D ExtensionP2N = SAxe.PointAt(1.2);
                Surface OuterSurfaceHub = STriXAxe.RevolveAsSurface(val1, val2, ExtensionP1N, ExtensionP2N)[0];
                // One trim plane passes through the P1 ends of all three segments and the other
                // through the P0 ends. Which side each trim keeps flips with IntOut, and a
                // degenerate trim plane ends the method before FilletSurf is written.
                Plane PlaneHub12 = new Plane(P1p, P2p, Pext3);
                Plane PlaneHub23 = new Plane(P1m, P2m, Pint3);

                if (PlaneHub12.IsValid() && PlaneHub23.IsValid())
                {
                    if (IntOut)
                    {
                        OuterSurfaceHub.TrimBy(PlaneHub12, 0.01, false);
                        OuterSurfaceHub.TrimBy(PlaneHub23, 0.01, true);
                    }
                    else
                    {
                        OuterSurfaceHub.TrimBy(PlaneHub12, 0.01, true);
                        OuterSurfaceHub.TrimBy(PlaneHub23, 0.01, false);
                    }
                }
                else
                    return;
                OuterSurfaceHub.FlipNormal();
                // S_Int and OuterSurfaceHub are the same object, so the offset below is taken from
                // the trimmed and flipped surface. The sign of ep follows IntOut.
                FilletSurf.S_Int = OuterSurfaceHub;

                if (IntOut)
                {
                    OuterSurfaceHub.Offset(ep, 0.01, ref FilletSurf.S_Ext);
                }
                else
                {
                    OuterSurfaceHub.Offset(-ep, 0.01, ref FilletSurf.S_Ext);
                }

                // Only two ruled strips are built, from edges 0 and 2; S_Dep and S_Fin keep what
                // the caller left. TremieEp adds only S_Int, S_Ext, S_Up and S_Down for a bend.
                FilletSurf.S_Up = Surface.Ruled(FilletSurf.S_Int.ExtractEdge(0, 0), FilletSurf.S_Ext.ExtractEdge(0, 0));
                FilletSurf.S_Down = Surface.Ruled(FilletSurf.S_Int.ExtractEdge(0, 2), FilletSurf.S_Ext.ExtractEdge(0, 2));
                if (!IntOut)
                {
                    FilletSurf.S_Int.FlipNormal();
                    FilletSurf.S_Ext.FlipNormal();
                    FilletSurf.S_Up.FlipNormal();
                    FilletSurf.S_Down.FlipNormal();
                }
            }

            //*****************************************************************************

            private void TremieEp(string sFileName, double jeu)
            {
                // Each face spans two consecutive segments, as rungs of a strip. jeu is the gap
                // opened at flat flagged segments. ep starts at 5.0 and is replaced when the file
                // has a thick record.
                List<Segment3D> LiSeg = new List<Segment3D>();
                List<int> LiFlag = new List<int>();
                List<Segment3D> LiAxes = new List<Segment3D>();
                double ep = 5.0;
                ReadFile3D162(sFileName, LiSeg, LiFlag, LiAxes, ref ep);
                // depth == 0 selects the single-sided branch below. A thick value that fails to
                // parse also gives 0, because TryParse writes 0 on failure.
                double depth = ep;

                // compute flags
                List<int> LiFlagCompute = new List<int>();
                List<double> LiAngle = new List<double>();
                List<Segment3D> LiSegCorrect = new List<Segment3D>();

                int i2;
                bool continu;
                double diflan = 0.001;

                Point3D P1 = null, P2 = null, P3 = null, P4 = null, P5 = null, P6 = null, PP3 = null, PP4 = null;
                // At least one segment is required: LiSeg[0] throws on an empty list.
                P1 = LiSeg[0].P0;
                P2 = LiSeg[0].P1;

                P3 = LiSeg[LiSeg.Count - 1].P0;
                P4 = LiSeg[LiSeg.Count - 1].P1;

                // CasGS is 1 when the last segment repeats the first within _Tolerance. Neighbour
                // lookups below then skip that repeat.
                int CasGS;     // arbre plein
                if (Point3dEqual(P1, P3, _Tolerance) && Point3dEqual(P2, P4, _Tolerance))
                    CasGS = 1;
                else
                    CasGS = 0;
                // The last segment is always flagged, so the final run always ends there. LiFlag
                // holds one entry per segment read, so this index is valid.
                LiFlag[LiSeg.Count - 1] = 1;

                // remplissage du tableau de segments
                for (int i = 0; i < LiSeg.Count; i++)
                {
                    // Builds LiSegCorrect without consecutive repeats: a segment equal to its
                    // predecessor is skipped, and the first segment is always kept. For each
                    // flagged segment kept, LiFlagCompute receives its index in LiSegCorrect and
                    // LiAngle its angle, so the two lists stay the same length and in step.
                    Segment3D STmp = LiSeg[i];
                    P1 = STmp.P0;
                    P2 = STmp.P1;
                    continu = false;
                    if (i == 0)
                    {
                        P3 = LiSeg[LiSeg.Count - 1].P0;
                        P4 = LiSeg[LiSeg.Count - 1].P1;
                    }
                    else
                    {
                        P3 = LiSeg[i - 1].P0;
                        P4 = LiSeg[i - 1].P1;
                    }
                    if ((i != 0) && Point3dEqual(P1, P3, _Tolerance) && Point3dEqual(P2, P4, _Tolerance))
                        continu = true;

                    if (!continu)
                    {
                        LiSegCorrect.Add(new Segment3D(P1, P2));
                        if (LiFlag[i] == 1)
                        {
                            i2 = LiSegCorrect.Count - 1;
                            LiFlagCompute.Add(i2);
                            if (i == 0)
                            {
                                // Neighbours wrap around. Before the first segment comes the last,
                                // or the one before it when CasGS is 1; after the last comes the
                                // first, or the second.
                                P3 = LiSeg[LiSeg.Count - 1 - CasGS].P0;
                                P4 = LiSeg[LiSeg.Count - 1 - CasGS].P1;
                            }
                            else
                            {
                                P3 = LiSeg[i - 1].P0;
                                P4 = LiSeg[i - 1].P1;
                            }
                            if (i == LiSeg.Count - 1)
                            {
                                P5 = LiSeg[0 + CasGS].P0;
                                P6 = LiSeg[0 + CasGS].P1;
                            }
                            else
                            {
                                P5 = LiSeg[i + 1].P0;
                                P6 = LiSeg[i + 1].P1;
                            }
                            // PP3 and PP4 are the neighbours' ends not shared with P1, so each
                            // plane gets three distinct corners whenever a neighbour touches this
                            // segment at P1.
                            if (Point3dEqual(P1, P3, _Tolerance))
                                PP3 = P4;
                            else
                                PP3 = P3;

                            if (Point3dEqual(P1, P5, _Tolerance))
                                PP4 = P6;
                            else
                                PP4 = P5;

                            // Both planes contain this segment. If the neighbours lie at y = −1
                            // and y = +1 in one plane with a segment along x, the normals are
                            // (0,0,−1) and (0,0,1), so the angle is 180, meaning no fold here.
                            equaplan PlAxTemp = equaplant(P1.X, P1.Y, P1.Z, P2.X, P2.Y, P2.Z, PP3.X, PP3.Y, PP3.Z);
                            equaplan PlAxTemp2 = equaplant(P1.X, P1.Y, P1.Z, P2.X, P2.Y, P2.Z, PP4.X, PP4.Y, PP4.Z);
                            double angle = anglplant(PlAxTemp.a, PlAxTemp.b, PlAxTemp.c, PlAxTemp2.a, PlAxTemp2.b, PlAxTemp2.c);
                            LiAngle.Add(angle);

                            // In a strip whose first and last segments coincide, a flat flagged
                            // segment that is neither first nor last is added a second time with a
                            // negated index. Because i isn't 0, that index is at least 1 and the
                            // sign shows. The span between the two copies gets no face, and the
                            // gap step pushes the copies apart.
                            if (FnEgal(angle, 180, diflan) && (CasGS == 1) && (i != 0) && (i != LiSeg.Count - 1))
                            {
                                LiSegCorrect.Add(new Segment3D(P1, P2));
                                LiFlagCompute.Add(-(LiSegCorrect.Count - 1));
                                LiAngle.Add(angle);
                            }
                        }
                    }
                }
                // Gap step. Each flat flagged entry shifts its segment jeu/2 toward one neighbour,
                // chosen by toForcage (+1 for the next, −1 for the previous). For a duplicated
                // pair, the original gets −1 because the entry after it is negative, and the copy
                // gets +1. With jeu 1 they move 0.5 each in opposite directions.
                if (jeu > 0)
                {
                    Point3D NewP3p;
                    Point3D NewP4p;

                    i2 = LiFlagCompute.Count - 1;
                    for (int i = 0; i < LiFlagCompute.Count; i++)
                    {
                        int toForcage;
                        if (i == 0)
                        {
                            if (CasGS == 1 && FnEgal(LiAngle[i], 180, diflan))
                                toForcage = 1;
                            else
                                toForcage = 0;
                        }
                        else if (i == i2)
                        {
                            if (CasGS == 1 && FnEgal(LiAngle[i], 180, diflan))
                                toForcage = -1;
                            else
                                toForcage = 0;
                        }
                        else
                        {
                            if (FnEgal(LiAngle[i], 180, diflan))
                                toForcage = Math.Sign(LiFlagCompute[i + 1]);
                            else
                                toForcage = 0;
                        }

                        if (toForcage != 0)
                        {

                            int indseg = Math.Abs(LiFlagCompute[i]);
                            // Three layouts: the segments share their P1 ends, share their P0
                            // ends, or share neither. In the first two, the neighbour's shared end
                            // moves with the segment so the two stay joined; in the third only
                            // this segment moves. Each new end is placed by PtParaTriangle on a
                            // line from the old end toward the neighbour, jeu/2 off the segment.
                            if (Point3dEqual(LiSegCorrect[indseg].P1, LiSegCorrect[indseg + toForcage].P1, _Tolerance))
                            {
                                P2 = LiSegCorrect[indseg].P1;
                                P1 = LiSegCorrect[indseg].P0;
                                P3 = LiSegCorrect[indseg + toForcage].P0;
                                NewP3p = PtParaTriangle(P2, P1, P3, jeu / 2);
                                P1 = LiSegCorrect[indseg].P1;
                                P2 = LiSegCorrect[indseg].P0;
                                P3 = LiSegCorrect[indseg + toForcage].P0;
                                NewP4p = PtParaTriangle(P2, P1, P3, jeu / 2);
                                LiSegCorrect[indseg].P0 = NewP3p;
                                LiSegCorrect[indseg].P1 = NewP4p;
                                LiSegCorrect[indseg + toForcage].P1 = NewP4p;
                            }
                            else if (Point3dEqual(LiSegCorrect[indseg].P0, LiSegCorrect[indseg + toForcage].P0, _Tolerance))
                            {
                                P2 = LiSegCorrect[indseg].P0;
                                P1 = LiSegCorrect[indseg].P1;
                                P3 = LiSegCorrect[indseg + toForcage].P1;
                                NewP3p = PtParaTriangle(P2, P1, P3, jeu / 2);
                                P1 = LiSegCorrect[indseg].P0;
                                P2 = LiSegCorrect[indseg].P1;
                                P3 = LiSegCorrect[indseg + toForcage].P1;
                                NewP4p = PtParaTriangle(P2, P1, P3, jeu / 2);
                                LiSegCorrect[indseg].P0 = NewP4p;
                                LiSegCorrect[indseg].P1 = NewP3p;
                                LiSegCorrect[indseg + toForcage].P0 = NewP4p;
                            }
                            else
                            {
                                P2 = LiSegCorrect[indseg].P1;
                                P1 = LiSegCorrect[indseg].P0;
                                P3 = LiSegCorrect[indseg + toForcage].P0;
                                NewP3p = PtParaTriangle(P2, P1, P3, jeu / 2);
                                P2 = LiSegCorrect[indseg].P0;
                                P1 = LiSegCorrect[indseg].P1;
                                P3 = LiSegCorrect[indseg + toForcage].P1;
                                NewP4p = PtParaTriangle(P2, P1, P3, jeu / 2);
                                LiSegCorrect[indseg].P0 = NewP3p;
                                LiSegCorrect[indseg].P1 = NewP4p;
                            }
                        }
                    }
                }
                string sName = System.IO.Path.GetFileNameWithoutExtension(sFileName);

                // creation des composants plan

                Block BlockTremie = new Block(sName);
                // Identity transform, so every block reference places its block unchanged.
                Transformation vm = new Transformation();
                vm.Identity();

                // Zero thickness: only S_Int of each face is kept.
                if (depth == 0)
                {
                    Tab_Surf PlaneSurf = new Tab_Surf
                    {
                        S_Dep = null,
                        S_Down = null,
                        S_Ext = null,
                        S_Fin = null,
                        S_Int = null,
                        S_Up = null
                    };
                    // A run lies between consecutive flag entries and gets one quad per adjacent
                    // segment pair, from |start| to |end| − 1. For example, entries 0 and 3 give
                    // quads 0–1, 1–2 and 2–3. A run that ends at a negative entry is skipped,
                    // which leaves the gap at a duplicated segment open. Fewer than two entries
                    // produce no face.
                    for (int i = 0; i < LiFlagCompute.Count - 1; i++)
                    {
                        if (Math.Sign(LiFlagCompute[i + 1]) != -1)
                            for (i2 = Math.Abs(LiFlagCompute[i]); i2 < Math.Abs(LiFlagCompute[i + 1]); i2++)
                            {
                                P1 = LiSegCorrect[i2].P0;  // A
                                P2 = LiSegCorrect[i2].P1;  // D
                                  
                                // The corners are this segment's P0 and P1, then the next
                                // segment's P1 and P0, so the contour goes around the quad instead
                                // of crossing it.
                                Plane3D(P1, P2, LiSegCorrect[i2 + 1].P1, LiSegCorrect[i2 + 1].P0, false, -depth, ref PlaneSurf);
                                BlockTremie.Entities.Add(PlaneSurf.S_Int);
                            }
                    }
                }
                else
                {
                    // NewP1p and NewP2p carry the previous bend's far tangent points (P1N, P2N),
                    // where the next flat face starts.
                    Point3D NewP1p = new Point3D();
                    Point3D NewP2p = new Point3D();
                    Tab_Surf PlaneSurf = new Tab_Surf
                    {
                        S_Dep = null,
                        S_Down = null,
                        S_Ext = null,
                        S_Fin = null,
                        S_Int = null,
                        S_Up = null
                    };

                    Tab_Surf PlaneSurf2 = new Tab_Surf
                    {
                        S_Dep = null,
                        S_Down = null,
                        S_Ext = null,
                        S_Fin = null,
                        S_Int = null,
                        S_Up = null
                    };
                    Point3D P3N, P4N, P1N, P2N;

                    for (int i = 0; i < LiFlagCompute.Count - 1; i++)
                    {
                        // Same run rule as in the zero-thickness branch.
                        if (Math.Sign(LiFlagCompute[i + 1]) != -1)
                        {

                            // A run of exactly one quad has no bend to fillet, so it goes straight
                            // into the main block with its side strips.
                            if ((Math.Abs(LiFlagCompute[i + 1]) - Math.Abs(LiFlagCompute[i]) == 1))
                            {

                                // affichage arbre sans racord
                                i2 = Math.Abs(LiFlagCompute[i]);
                                P1 = LiSegCorrect[i2].P0;  // A
                                P2 = LiSegCorrect[i2].P1;  // D
                                Plane3D(P1, P2, LiSegCorrect[i2 + 1].P1, LiSegCorrect[i2 + 1].P0, false, -depth, ref PlaneSurf);

                                BlockTremie.Entities.Add(PlaneSurf.S_Int);
                                BlockTremie.Entities.Add(PlaneSurf.S_Ext);
                                if (PlaneSurf.S_Up != null) BlockTremie.Entities.Add(PlaneSurf.S_Up);
                                if (PlaneSurf.S_Down != null) BlockTremie.Entities.Add(PlaneSurf.S_Down);
                                // The S_Dep wall at segment 0 is left out when CasGS is 1 and jeu
                                // isn't positive; every other quad here gets it.
                                if (i2 == 0)
                                {
                                    if ((jeu > 0) || (CasGS == 0))
                                        BlockTremie.Entities.Add(PlaneSurf.S_Dep);
                                }
                                else
                                    BlockTremie.Entities.Add(PlaneSurf.S_Dep);

                                if (i2 == LiSegCorrect.Count - 1)
                                {
                                    if ((jeu > 0) || (CasGS == 0))
                                        BlockTremie.Entities.Add(PlaneSurf.S_Fin);
                                }
                                else
                                    BlockTremie.Entities.Add(PlaneSurf.S_Fin);
                            }

                            else
                            {
                                 // affichage particule avec racord
                                string sPart = sName + "_" + i;
                                // Runs of two or more quads go into their own block named after
                                // the file plus "_" and the run number, which the main block
                                // references.
                                Block BlockTremierep = new Block(sPart);
                                BlockReference BlockTremierepRef = new BlockReference(vm, sPart)
                                {
                                    ColorMethod = colorMethodType.byLayer,
                                    Color = Color.LightCyan
                                };

                                i2 = Math.Abs(LiFlagCompute[i]);
                                // Each step fillets the bend at segment i2+1 and adds the flat
                                // face leading up to it, from the run start or the previous bend's
                                // far points to this bend's P4N and P3N. For entries 3 and 6: i2 =
                                // 3 bends at 4. At i2 = 4 the bend is at 5, and because 4 + 2 = 6
                                // the closing face to segment 6 is added and i2 is set to 6, so
                                // the loop's increment ends the walk.
                                for (; i2 < Math.Abs(LiFlagCompute[i + 1]) + 1; i2++)
                                {
                                    // A bend needs a third segment, so the step is skipped near
                                    // the end of LiSegCorrect.
                                    if ((i2 + 2) < LiSegCorrect.Count())
                                    {
                                        // S_Int is cleared first, so a fillet that returns early
                                        // leaves it null; the break below then ends this run's
                                        // walk.
                                        PlaneSurf2.S_Int = null;
                                        // ep and depth hold the same thickness here, so the bend
                                        // radius equals the thickness.
                                        FilletRadiusTwoQuads(LiSegCorrect[i2], LiSegCorrect[i2 + 1], LiSegCorrect[i2 + 2],
                                                             ref PlaneSurf2,
                                                             out P3N, out P4N, out P1N, out P2N,
                                                             ep, depth, out Segment3D Seg3d);
                                        if (PlaneSurf2.S_Int != null)
                                        {
                                            // mise en Block
                                            BlockTremierep.Entities.Add(PlaneSurf2.S_Int);
                                            BlockTremierep.Entities.Add(PlaneSurf2.S_Ext);
                                            BlockTremierep.Entities.Add(PlaneSurf2.S_Up);
                                            BlockTremierep.Entities.Add(PlaneSurf2.S_Down);
                                            // construction des deux derniers contours complementaires
                                            if (i2 == Math.Abs(LiFlagCompute[i]))
                                            {
                                                P1 = LiSegCorrect[i2].P0;  // A
                                                P2 = LiSegCorrect[i2].P1;  // D
                                            }
                                            else
                                            {
                                                P1 = NewP1p;               // A
                                                P2 = NewP2p;               // D
                                            }
                                            // The flat face runs from the start points P1 and P2
                                            // to P4N and then P3N, which lie on the same sides as
                                            // P2 and P1.
                                            Plane3D(P1, P2, P4N, P3N, false, -depth, ref PlaneSurf);
                                            BlockTremierep.Entities.Add(PlaneSurf.S_Int);
                                            BlockTremierep.Entities.Add(PlaneSurf.S_Ext);
                                            if (PlaneSurf.S_Up != null) BlockTremierep.Entities.Add(PlaneSurf.S_Up);
                                            if (PlaneSurf.S_Down != null) BlockTremierep.Entities.Add(PlaneSurf.S_Down);
                                            // The bend's far tangent points become the start of
                                            // the next flat face.
                                            NewP1p = P1N;
                                            NewP2p = P2N;
                                            if ((i2 + 2) == Math.Abs(LiFlagCompute[i + 1]))
                                            {
                                                i2 = i2 + 1;
                                                Plane3D(NewP1p, NewP2p, LiSegCorrect[i2 + 1].P1, LiSegCorrect[i2 + 1].P0, false, -depth, ref PlaneSurf);
                                                BlockTremierep.Entities.Add(PlaneSurf.S_Int);
                                                BlockTremierep.Entities.Add(PlaneSurf.S_Ext);
                                                if (PlaneSurf.S_Up != null) BlockTremierep.Entities.Add(PlaneSurf.S_Up);
                                                if (PlaneSurf.S_Down != null) BlockTremierep.Entities.Add(PlaneSurf.S_Down);
                                                i2 = Math.Abs(LiFlagCompute[i + 1]);
                                            }
                                            // second plan objet
                                        }
                                        else
                                            break;
                                    }
                                }
                                // A sub-block with no entities, because its first fillet failed,
                                // is neither registered nor referenced.
                                if (BlockTremierep.Entities.Count > 0)
                                {
                                    Blocks.Add(BlockTremierep); // creation objet particular
                                    BlockTremie.Entities.Add(BlockTremierepRef);
                                }
                            }
                        }
                    }     // for 
                }

                // The main block holds the single-quad faces and the references to sub-blocks, and
                // it is placed once through one reference.
                Blocks.Add(BlockTremie);         // creation objet globale
                BlockReference BlockTremieRef = new BlockReference(vm, sName)
                {
                    ColorMethod = colorMethodType.byLayer,
                    Color = Color.LightCyan
                };
                AddEntity(BlockTremieRef);
                int j = 0;
                // Every axis record becomes a line. Because j is incremented before the test, the
                // first two lines read are red and the rest green.
                foreach (var piece in LiAxes)
                {
                    Line AxeTremie = new Line(piece)
                    {
                        ColorMethod = colorMethodType.byLayer
                    };
                    j++;
                    if (j < 3)
                        AxeTremie.Color = Color.Red;
                    else
                        AxeTremie.Color = Color.Green;

                    AddEntity(AxeTremie);
                }

            }
            //*******************************************************************	
            private static void ReadFile3D162(string FileName, List<Segment3D> LiSeg, List<int> LiFlag, List<Segment3D> LiAxes, ref double ep)
            {
                // Reads the file line by line, and the first five characters choose the record
                // kind. A line shorter than five characters makes Substring throw, and so does a
                // record with too few ';' fields. Numbers that don't parse become 0, because
                // TryParse writes 0 on failure.
                double buffvalue;
                bool RolA1V = false;
                Point3D PtP1, PtP2;
                NumberStyles styleNumber = NumberStyles.Float;
                NumberStyles styleInt = NumberStyles.Integer;
                IFormatProvider provider = CultureInfo.InvariantCulture;
                using (StreamReader sr = new StreamReader(FileName))
                {
                    string line;
                    string[] Valeurs;
                    bool arret = false;
                    while (!sr.EndOfStream && !arret)
                    {
                        line = sr.ReadLine();
                        string st = line.Substring(0, 5);
                        switch (st)
                        {
                            // The rest of the line is the thickness, parsed with invariant culture
                            // and without the comma-to-dot replacement the other records get.
                            case "thick":
                                line = line.Substring(5, line.Length - 5);
                                double.TryParse(line, styleNumber, provider, out ep);
                                break;
                            // An axis record holds two points as six ';'-separated numbers after
                            // the tag, with commas turned into dots first. Reading stops right
                            // after an axeHV record, so any later lines, segments included, are
                            // not read.
                            case "axeBH":
                            case "axeBV":
                            case "axeHH":
                            case "axeHV":
                                if (st == "axeHV")
                                    RolA1V = true;
                                line = line.Substring(5, line.Length - 5);
                                line = line.Replace(',', '.');
                                Valeurs = line.Split(';');
                                PtP1 = new Point3D();
                                PtP2 = new Point3D();
                                double.TryParse(Valeurs[0], styleNumber, provider, out buffvalue);
                                PtP1.X = buffvalue;
                                double.TryParse(Valeurs[1], styleNumber, provider, out buffvalue);
                                PtP1.Y = buffvalue;
                                double.TryParse(Valeurs[2], styleNumber, provider, out buffvalue);
                                PtP1.Z = buffvalue;
                                double.TryParse(Valeurs[3], styleNumber, provider, out buffvalue);
                                PtP2.X = buffvalue;
                                double.TryParse(Valeurs[4], styleNumber, provider, out buffvalue);
                                PtP2.Y = buffvalue;
                                double.TryParse(Valeurs[5], styleNumber, provider, out buffvalue);
                                PtP2.Z = buffvalue;

                                Segment3D raxe = new Segment3D(PtP1, PtP2);
                                LiAxes.Add(raxe);
                                if (RolA1V)
                                    arret = true;
                                break;

                            // param and codeW records are skipped.
                            case "param":
                                break;
                            case "codeW":
                                break;
                            // Any other line is a segment. Fields 0–2 give the first point, 5–7
                            // the second, and field 4 the integer flag that marks run boundaries
                            // in TremieEp; field 3 isn't read. Each segment adds exactly one flag,
                            // which keeps LiFlag aligned with LiSeg.
                            default:
                                line = line.Replace(',', '.');
                                Valeurs = line.Split(';');
                                PtP1 = new Point3D();
                                PtP2 = new Point3D();
                                double.TryParse(Valeurs[0], styleNumber, provider, out buffvalue);
                                PtP1.X = buffvalue;
                                double.TryParse(Valeurs[1], styleNumber, provider, out buffvalue);
                                PtP1.Y = buffvalue;
                                double.TryParse(Valeurs[2], styleNumber, provider, out buffvalue);
                                PtP1.Z = buffvalue;
                                double.TryParse(Valeurs[5], styleNumber, provider, out buffvalue);
                                PtP2.X = buffvalue;
                                double.TryParse(Valeurs[6], styleNumber, provider, out buffvalue);
                                PtP2.Y = buffvalue;
                                double.TryParse(Valeurs[7], styleNumber, provider, out buffvalue);
                                PtP2.Z = buffvalue;

                                Segment3D rseg = new Segment3D(PtP1, PtP2);
                                LiSeg.Add(rseg);
                                int val1;
                                int.TryParse(Valeurs[4], styleInt, provider, out val1);
                                LiFlag.Add(val1);
                                break;
                        }
                    }
                }
            }
            //******************************************************************************		 
        // END METHODS
    }
}
