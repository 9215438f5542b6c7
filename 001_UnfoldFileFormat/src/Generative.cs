/*
 * Reads a text file of 3D segments, a thickness and axis lines, and builds surfaces for the
 * profile into a new block as a background work unit. DoWork calls Process, which calls TremieEp
 * with a fixed gap of 1.0. TremieEp loads rows through ReadFile3D162, drops repeated rows, and
 * indexes the flagged ones. It measures the angle at each flagged segment with equaplant and
 * anglplant and opens gaps at flat ones. Faces come from Plane3D, and fillets from
 * FilletRadiusTwoQuads, whose tangency points start the next face; results go to Blocks and
 * LandMarkEntities.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using UnfoldSettings;
using Line = devDept.Eyeshot.Entities.Line;

namespace UnfoldFileFormat
{
    /// <summary>
    /// Callers read the public fields after the work finishes: Blocks gets the block of surfaces
    /// and LandMarkEntities the axis lines.
    /// </summary>
    public class Generative : WorkUnit
    {
        /// <summary>
        /// Path of the input file; Process does nothing when it is null.
        /// </summary>
        private string _sFileName;
        public List<Entity> Entities;
        public List<Entity> LandMarkEntities;
        public BlockKeyedCollection Blocks;
        public linearUnitsType Units;
        public string Log;

        public Generative(string sFileName)
        {
            _sFileName = sFileName;
            Entities = new List<Entity>();
            LandMarkEntities = new List<Entity>();
            Blocks = new BlockKeyedCollection();
            // Units is copied from ViewportManager once, at construction.
            Units = ViewportManager.Units;
            Log = "";
        }

        /// <summary>
        /// Ignores both arguments and drops the return code of Process, so a null file name
        /// finishes without any output.
        /// </summary>
        protected override void DoWork(BackgroundWorker worker, DoWorkEventArgs doWorkEventArgs)
        {
            Process();
            return;
        }

        /// <summary>
        /// Returns -1 without doing anything when no file name was given, else 0 after building;
        /// jeu is the gap opened at flat segments (see TremieEp).
        /// </summary>
        private int Process()
        {
            var iRet = -1;
            if (_sFileName != null)
            {
                var jeu = 1.0;
                TremieEp(_sFileName, jeu);
                iRet = 0;
            }
            return iRet;
        }

        /// <summary>
        /// Strict comparison: points exactly tolerance apart count as different.
        /// </summary>
        private bool Point3dEqual(Point3D P1, Point3D P2, double tolerance)
        {
            return P1.DistanceTo(P2) < tolerance;
        }

        /// <summary>
        /// Arc cosine in radians built from Atan: for abs(X) &lt; 1 it returns pi/2 -
        /// atan(X/sqrt(1-X*X)), e.g. X = 0.5 gives pi/2 - pi/6 = pi/3 (60 degrees). Outside that
        /// range it clamps: X &gt;= 1 gives (1-1)*-pi/2 = 0 and X &lt;= -1 gives (-1-1)*-pi/2 = pi,
        /// so values rounded just past 1 or -1 give no NaN.
        /// </summary>
        private double FNACS(double X)
        {
            var val = Math.PI / 2;
            if (Math.Abs(X) < 1)
                return val - Math.Atan(X / Math.Sqrt(1 - X * X));
            return (Math.Sign(X) - 1) * -val;
        }

        /// <summary>
        /// Plane a*x + b*y + c*z + d = 0; (a, b, c) is a normal whose length is not normalized.
        /// </summary>
        public struct equaplan
        {
            public double a;
            public double b;
            public double c;
            public double d;
        }

        /// <summary>
        /// The normal (i, j, k) is the cross product of (P2-P1) and (P3-P1), and l = -(P1 dot
        /// normal). E.g. points (0,0,0), (1,0,0), (0,1,0) give g = 1 and d = 1, so i = 0, j = 0, k
        /// = 1, l = 0: the plane z = 0. Collinear or repeated points give all four values zero.
        /// </summary>
        private equaplan equaplant(double xqpl1, double yqpl1, double zqpl1, double xqpl2, double yqpl2, double zqpl2,
            double xqpl3, double yqpl3, double zqpl3)
        {
            //'calcul de l'équation d'un plan passant  par 3 points
            double b = yqpl2 - yqpl1;
            var d = yqpl3 - yqpl1;
            var e = zqpl3 - zqpl1;
            var f = zqpl2 - zqpl1;
            var g = xqpl2 - xqpl1;
            var h = xqpl3 - xqpl1;
            var i = b * e - f * d;
            var j = -g * e + f * h;
            var k = g * d - b * h;
            var l = -xqpl1 * i - yqpl1 * j - zqpl1 * k;
            equaplan eqp;
            eqp.a = i;
            eqp.b = j;
            eqp.c = k;
            eqp.d = l;
            return eqp;

        }

        /// <summary>
        /// Angle in degrees between the two normals: dot product over the product of lengths,
        /// passed to FNACS. Normals carry no fixed orientation, so the result spans 0 to 180 and
        /// depends on the point order used to build them; 180 means opposite normals. If either
        /// normal is zero the dot product is zero too, the length product is replaced by 1e-7 to
        /// avoid dividing by zero, and the result is 90.
        /// </summary>
        public double anglplant(double agpl1, double bgpl1, double cgpl1, double agpl2, double bgpl2, double cgpl2)
        {
            //'calcul de l'angle entre deux  plans  en degrés
            double pscHdl = agpl1 * agpl2 + bgpl1 * bgpl2 + cgpl1 * cgpl2;
            var pscHdlz = Math.Sqrt(agpl1 * agpl1 + bgpl1 * bgpl1 + cgpl1 * cgpl1) *
                          Math.Sqrt(agpl2 * agpl2 + bgpl2 * bgpl2 + cgpl2 * cgpl2);
            if (pscHdlz == 0)
                pscHdlz = 0.0000001;
            return Utility.RadToDeg(FNACS(pscHdl / pscHdlz));

        }

        /// <summary>
        /// Strict comparison: values exactly preci apart are not equal.
        /// </summary>
        private bool FnEgal(double val1, double val2, double preci)
        {
            var bRet = false;
            if (Math.Abs(val1 - val2) < preci)
                bRet = true;
            return bRet;
        }

        /// <summary>
        /// Returns the point on P2-&gt;P3 lying DistToP1P2 from segment P1P2, using that the
        /// distance grows linearly from zero at P2 to dist at P3 when P3's foot falls inside the
        /// segment. E.g. P1 (0,0,0), P2 (10,0,0), P3 (10,4,0), distance 1: dist = 4, per = 0.25,
        /// result (10,1,0). A ratio above 1 lands beyond P3. Returns null when P3 lies on the
        /// segment; callers then fall back to an original point.
        /// </summary>
        private Point3D PtParaTriangle(Point3D P1, Point3D P2, Point3D P3, double DistToP1P2)
        {
            var seg = new Segment3D(P1, P2);
            var seg2 = new Segment3D(P2, P3);
            var dist = P3.DistanceTo(seg);
            if (dist == 0) return null;
            var per = DistToP1P2 / dist;
            return seg2.PointAt(per);
        }

        /// <summary>
        /// One thickened face: S_Int is the face, S_Ext its offset copy, and S_Up, S_Down, S_Dep
        /// and S_Fin the ruled walls between matching edges of the two; any of them may be null.
        /// </summary>
        public struct Tab_Surf
        {
            public Surface S_Int;
            public Surface S_Ext;
            public Surface S_Up;
            public Surface S_Down;
            public Surface S_Dep;
            public Surface S_Fin;
        }

        /// <summary>
        /// Builds a planar face over the loop P1h-&gt;P2b-&gt;P3b-&gt;P4h and, when offset is
        /// nonzero, its offset twin and side walls, written into PlaneSurf. Returns with PlaneSurf
        /// untouched if any point is null. With offset zero only S_Int is replaced, and the other
        /// fields keep whatever the caller passed in.
        /// </summary>
        public void Plane3D(Point3D P1h, Point3D P2b, Point3D P3b, Point3D P4h, bool tri, double offset,
            ref Tab_Surf PlaneSurf)
        {

            if (P1h == null || P2b == null || P3b == null || P4h == null)
                return;

            CompositeCurve pPC;
            var pv1 = new Vector3D(P1h, P2b);
            var pv2 = new Vector3D(P2b, P3b);

            // Points closer than epsilon count as one; any such pair among the four checked turns
            // the quad into a triangle even if the caller passed tri false.
            var epsilon = 0.001;
            if (P1h.DistanceTo(P3b) < epsilon || P1h.DistanceTo(P4h) < epsilon || P2b.DistanceTo(P3b) < epsilon ||
                P2b.DistanceTo(P4h) < epsilon)
                tri = true;

            // If P1h and P4h coincide the triangle is P1h, P2b, P3b; otherwise P3b is dropped for
            // P4h, so the second edge used for the normal must switch to P2b->P4h as well.
            if (tri)
                if (P1h.DistanceTo(P4h) < epsilon)
                    pPC = CustomLib2D.CreateCompositeCurve(
                        new List<ICurve> { new Line(P1h, P2b), new Line(P2b, P3b), new Line(P3b, P1h) });
                else
                {
                    pPC = CustomLib2D.CreateCompositeCurve(
                        new List<ICurve> { new Line(P1h, P2b), new Line(P2b, P4h), new Line(P4h, P1h) });
                    pv2 = new Vector3D(P2b, P4h);
                }
            else
                pPC = CustomLib2D.CreateCompositeCurve(new List<ICurve>
                {
                    new Line(P1h, P2b), new Line(P2b, P3b), new Line(P3b, P4h), new Line(P4h, P1h)
                });

            // Normal from (P2b-P1h) cross the second edge; its direction fixes the face side and
            // so the side the offset goes to.
            var pvNormalPlane = Vector3D.Cross(pv1, pv2);
            PlaneSurf.S_Int = CustomLib3D.CreatePlanarSurface(pPC, new Plane(P2b, pvNormalPlane));
            if (offset != 0)
            {
                // S_Ext is the face shifted by offset; TremieEp passes -ep. Both of its parameter
                // directions are then reversed.
                PlaneSurf.S_Int.Offset(offset, epsilon, ref PlaneSurf.S_Ext);
                PlaneSurf.S_Ext.ReverseU();
                PlaneSurf.S_Ext.ReverseV();
                // Each wall is ruled between the edges of the same index on S_Int and S_Ext, and
                // index 0 gives S_Dep in every case. A triangle has three walls: S_Up is null when
                // P1h meets P4h, S_Down is null in the other triangle.
                if (tri)
                {
                    if (P1h.DistanceTo(P4h) < epsilon)
                    {
                        PlaneSurf.S_Up = null;
                        PlaneSurf.S_Down = Surface.Ruled(PlaneSurf.S_Int.ExtractEdge(0, 1),
                            PlaneSurf.S_Ext.ExtractEdge(0, 1));
                        PlaneSurf.S_Dep = Surface.Ruled(PlaneSurf.S_Int.ExtractEdge(0, 0),
                            PlaneSurf.S_Ext.ExtractEdge(0, 0));
                        PlaneSurf.S_Fin = Surface.Ruled(PlaneSurf.S_Int.ExtractEdge(0, 2),
                            PlaneSurf.S_Ext.ExtractEdge(0, 2));
                    }
                    else
                    {
                        PlaneSurf.S_Up = Surface.Ruled(PlaneSurf.S_Int.ExtractEdge(0, 2),
                            PlaneSurf.S_Ext.ExtractEdge(0, 2));
                        PlaneSurf.S_Down = null;
                        PlaneSurf.S_Dep = Surface.Ruled(PlaneSurf.S_Int.ExtractEdge(0, 0),
                            PlaneSurf.S_Ext.ExtractEdge(0, 0));
                        PlaneSurf.S_Fin = Surface.Ruled(PlaneSurf.S_Int.ExtractEdge(0, 1),
                            PlaneSurf.S_Ext.ExtractEdge(0, 1));
                    }
                }
                else
                {
                    PlaneSurf.S_Up = Surface.Ruled(PlaneSurf.S_Int.ExtractEdge(0, 3),
                        PlaneSurf.S_Ext.ExtractEdge(0, 3));
                    PlaneSurf.S_Down = Surface.Ruled(PlaneSurf.S_Int.ExtractEdge(0, 1),
                        PlaneSurf.S_Ext.ExtractEdge(0, 1));
                    PlaneSurf.S_Dep = Surface.Ruled(PlaneSurf.S_Int.ExtractEdge(0, 0),
                        PlaneSurf.S_Ext.ExtractEdge(0, 0));
                    PlaneSurf.S_Fin = Surface.Ruled(PlaneSurf.S_Int.ExtractEdge(0, 2),
                        PlaneSurf.S_Ext.ExtractEdge(0, 2));
                }

                // In the triangle case one of S_Up or S_Down is null and stays null.
                var surfup = PlaneSurf.S_Up?.Promote();
                var surfdn = PlaneSurf.S_Down?.Promote();
                var surfdw = PlaneSurf.S_Dep.Promote();
                var surfint = PlaneSurf.S_Fin.Promote();
                PlaneSurf.S_Up = surfup;
                PlaneSurf.S_Down = surfdn;
                PlaneSurf.S_Dep = surfdw;
                PlaneSurf.S_Fin = surfint;

                // Colours are set only on this nonzero offset path; every surface built here takes
                // the default colour by entity.
                PlaneSurf.S_Int.ColorMethod = colorMethodType.byEntity;
                PlaneSurf.S_Int.Color = UserMode._defaultColor;
                PlaneSurf.S_Ext.ColorMethod = colorMethodType.byEntity;
                PlaneSurf.S_Ext.Color = UserMode._defaultColor;
                if (PlaneSurf.S_Up != null)
                {
                    PlaneSurf.S_Up.ColorMethod = colorMethodType.byEntity;
                    PlaneSurf.S_Up.Color = UserMode._defaultColor;
                }
                if (PlaneSurf.S_Down != null)
                {
                    PlaneSurf.S_Down.ColorMethod = colorMethodType.byEntity;
                    PlaneSurf.S_Down.Color = UserMode._defaultColor;
                }
                PlaneSurf.S_Dep.ColorMethod = colorMethodType.byEntity;
                PlaneSurf.S_Dep.Color = UserMode._defaultColor;
                PlaneSurf.S_Fin.ColorMethod = colorMethodType.byEntity;
                PlaneSurf.S_Fin.Color = UserMode._defaultColor;
            }
        }
        /// <summary>
        /// Builds a fillet of radius raypli and thickness ep between quad 1 (Seg1, Seg2) and quad 2
        /// (Seg2, Seg3), which share Seg2. All outputs start null and stay null, with FilletSurf
        /// untouched, if either face plane is degenerate. On success P3N and P4N are the tangency
        /// points on quad 1, P1N and P2N those on quad 2, Seg3d the fillet axis, and FilletSurf
        /// gets S_Int, S_Ext, S_Up and S_Down; S_Dep and S_Fin are not set.
        /// </summary>
        public void FilletRadiusTwoQuads(Segment3D Seg1, Segment3D Seg2, Segment3D Seg3, ref Tab_Surf FilletSurf,
            out Point3D P3N, out Point3D P4N, out Point3D P1N, out Point3D P2N,
            double raypli, double ep, out Segment3D Seg3d)
        {
            P1N = null;
            P2N = null;
            P3N = null;
            P4N = null;
            Seg3d = null;

            var P1 = Seg1.P0;
            var P2 = Seg1.P1;
            var P3 = Seg2.P0;
            var P4 = Seg2.P1;
            // P1t and P2t repeat Seg2's ends so quad 2 is read like quad 1, with Seg2 as its first
            // side.
            var P1t = Seg2.P0;
            var P2t = Seg2.P1;
            var P3t = Seg3.P0;
            var P4t = Seg3.P1;

            var plane1 = new Plane(P2, P3, P4);
            var plane2 = new Plane(P3, P3t, P4);
            if (!plane1.IsValid() || !plane2.IsValid())
                return;

            var eqp1 = equaplant(P2.X, P2.Y, P2.Z, P4.X, P4.Y, P4.Z, P3.X, P3.Y, P3.Z);
            var eqp2 = equaplant(P3t.X, P3t.Y, P3t.Z, P4.X, P4.Y, P4.Z, P3.X, P3.Y, P3.Z);
            // alpha is the angle between the two face normals in degrees; it sets both the setback
            // and the sweep angle below.
            var alpha = anglplant(eqp1.a, eqp1.b, eqp1.c, eqp2.a, eqp2.b, eqp2.c);

            // Each face plane is offset by -raypli and by +raypli; each pair meets in a line
            // parallel to the faces at distance raypli from both, one per side. Both lines are
            // extended to P2 so their ends can be compared.
            var int1 = plane1.Offset(-raypli);
            var int2 = plane2.Offset(-raypli);
            Plane.Intersection(int1, int2, out Segment3D seg0);
            seg0.ExtendTo(P2);

            var int3 = plane1.Offset(raypli);
            var int4 = plane2.Offset(raypli);
            Plane.Intersection(int3, int4, out Segment3D seg1);
            seg1.ExtendTo(P2);

            bool rel;
            double decal;

            // The line whose end lies nearer P2 is taken as the axis at radius raypli (rel true);
            // otherwise the axis is rebuilt at raypli + ep on the other side, without extension.
            // The setback from Seg2 is radius / tan(alpha/2): raypli 2 with alpha 90 gives 2/1 =
            // 2, with alpha 60 gives 2/0.577 = 3.46.
            if (Point3D.Distance(P2, seg0.P1) < Point3D.Distance(P2, seg1.P1))
            {
                Seg3d = seg0;
                rel = true;
                decal = raypli / Math.Tan(Utility.DegToRad(alpha / 2));
            }
            else
            {
                var int5 = plane1.Offset(raypli + ep);
                var int6 = plane2.Offset(raypli + ep);
                Plane.Intersection(int5, int6, out Segment3D seg2);
                Seg3d = seg2;
                rel = false;
                decal = (raypli + ep) / Math.Tan(Utility.DegToRad(alpha / 2));
            }

            // Tangency points on quad 1 lie decal from Seg2 along its sides P3->P1 and P4->P2; a
            // null from PtParaTriangle keeps the Seg2 end. Projecting them onto the axis trims the
            // axis to the same span.
            P3N = PtParaTriangle(P4, P3, P1, decal);
            if (P3N == null) P3N = P3;
            P4N = PtParaTriangle(P3, P4, P2, decal);
            if (P4N == null) P4N = P4;
            var p5 = P3N.ProjectTo(Seg3d);
            var p6 = P4N.ProjectTo(Seg3d);
            Seg3d = new Segment3D(p5, p6);

            // Tangency points on quad 2, decal from Seg2 along P1t->P3t and P2t->P4t, with the
            // same fallback.
            P1N = PtParaTriangle(P2t, P1t, P3t, decal);
            if (P1N == null) P1N = P1t;
            P2N = PtParaTriangle(P1t, P2t, P4t, decal);
            if (P2N == null) P2N = P2t;

            // The sweep is 180 - alpha degrees, signed by rel; pt_vx is passed as zero. A sweep of
            // zero means the faces do not fold, so no surface is built, although the tangency
            // outputs are already set.
            double pt_vx = 0;
            double angle;
            if (rel)
                angle = Utility.DegToRad(180 - alpha);
            else
                angle = -Utility.DegToRad(180 - alpha);

            if (angle == 0)
                return;
            // The tangency line and the axis are both stretched 20% past each end (parameters -0.2
            // and 1.2), so the revolved surface overshoots the end planes and can be trimmed back
            // to them.
            var ln1 = new Segment3D(P3N, P4N);
            var ptdeb1 = ln1.PointAt(-0.2);
            var ptfin1 = ln1.PointAt(1.2);
            var line1 = new Line(ptdeb1, ptfin1);
            var ln2 = new Segment3D(Seg3d.P0, Seg3d.P1);
            var ptdeb2 = ln2.PointAt(-0.2);
            var ptfin2 = ln2.PointAt(1.2);
            var line2 = line1.RevolveAsSurface(pt_vx, angle, ptdeb2, ptfin2)[0];
            // planeA runs through the P1 ends of all three segments and planeB through the P0
            // ends; the fillet is cut between them, with the kept side flipped by rel. If either
            // plane is degenerate, FilletSurf stays unset.
            var planeA = new Plane(P2, P4, P4t);
            var planeB = new Plane(P1, P3, P3t);
            if (planeA.IsValid() && planeB.IsValid())
            {
                if (rel)
                {
                    line2.TrimBy(planeA, 0.001, false);
                    line2.TrimBy(planeB, 0.001, true);
                }
                else
                {
                    line2.TrimBy(planeA, 0.001, true);
                    line2.TrimBy(planeB, 0.001, false);
                }
            }
            else
                return;

            // S_Ext is offset by ep with the sign of rel, to the same side the axis was chosen on.
            // The end walls are ruled between edges 0 and 2 of both surfaces, and S_Int's
            // parameters are reversed only after those edges are taken.
            FilletSurf.S_Int = line2;
            if (rel)
                line2.Offset(ep, 0.001, ref FilletSurf.S_Ext);
            else
                line2.Offset(-ep, 0.001, ref FilletSurf.S_Ext);

            FilletSurf.S_Up = Surface.Ruled(FilletSurf.S_Int.ExtractEdge(0, 0), FilletSurf.S_Ext.ExtractEdge(0, 0));
            FilletSurf.S_Down = Surface.Ruled(FilletSurf.S_Int.ExtractEdge(0, 2), FilletSurf.S_Ext.ExtractEdge(0, 2));
            FilletSurf.S_Int.ReverseU();
            FilletSurf.S_Int.ReverseV();

            FilletSurf.S_Int.ColorMethod = colorMethodType.byEntity;
            FilletSurf.S_Int.Color = UserMode._defaultColor;
            FilletSurf.S_Ext.ColorMethod = colorMethodType.byEntity;
            FilletSurf.S_Ext.Color = UserMode._defaultColor;
            FilletSurf.S_Up.ColorMethod = colorMethodType.byEntity;
            FilletSurf.S_Up.Color = UserMode._defaultColor;
            FilletSurf.S_Down.ColorMethod = colorMethodType.byEntity;
            FilletSurf.S_Down.Color = UserMode._defaultColor;
        }

        /// <summary>
        /// Requires at least one segment row, since LiSegBrut[0] is read without a check.
        /// ReadFile3D162 fills LiSegBrut and LiFlag in step, so LiFlag[i] belongs to LiSegBrut[i].
        /// </summary>
        private void TremieEp(string sFileName, double jeu)
        {
            var LiSegBrut = new List<Segment3D>();
            var LiFlag = new List<int>();
            var LiAxes = new List<Segment3D>();

            // ep starts at the stored thickness and is replaced by the file's value if a thick
            // line appears; the result is saved to the shared settings before any building.
            var settings = SettingsManager._settings;
            var ep = settings.Ep;
            ReadFile3D162(sFileName, LiSegBrut, LiFlag, LiAxes, ref ep);
            settings.Ep = ep;
            MaterialUtilities.SetSettings(settings, true);
            SettingsManager.WriteSettings(settings, false);

            // The fillet radius is the interior radius of the first entry returned for this
            // thickness, or the thickness itself when the list is empty.
            var levelsList = SettingsManager.GetVESettings(true, settings.Ep, true);
            settings.dInteriorRadius = levelsList.Count() > 0 ? levelsList[0]._dIR : settings.Ep;

            var dLandMarkRadius = settings.dInteriorRadius;
            var LiSegBrutComp = new List<int>();
            var LiAngl = new List<double>();
            var LiSegBrutTemp = new List<Segment3D>();
            var k = 0;
            var alligne = false;
            var pas = 0.001;
            var pasAngle = 0.001;
            Point3D p1 = null;
            Point3D p2 = null;
            Point3D p3 = null;
            Point3D p4 = null;
            Point3D p5 = null;
            Point3D p6 = null;
            Point3D p7 = null;
            Point3D p8 = null;
            // bConnect is 1 when the last row repeats the first within 0.001, i.e. the last row
            // closes the loop; the wrap-around neighbour lookups below then skip that repeat.
            p1 = LiSegBrut[0].P0;
            p2 = LiSegBrut[0].P1;
            p3 = LiSegBrut[LiSegBrut.Count - 1].P0;
            p4 = LiSegBrut[LiSegBrut.Count - 1].P1;
            int bConnect;
            if (Point3dEqual(p1, p3, pas) && Point3dEqual(p2, p4, pas))
                bConnect = 1;
            else
                bConnect = 0;
            // The last row is always treated as flagged, so it always ends the final run.
            LiFlag[LiSegBrut.Count - 1] = 1;
            // Builds LiSegBrutTemp (rows with back-to-back repeats dropped) and LiSegBrutComp
            // (indices into it of flagged rows); LiAngl gets one angle per LiSegBrutComp entry.
            for (var i = 0; i < LiSegBrut.Count; i++)
            {
                var item = LiSegBrut[i];
                p1 = item.P0;
                p2 = item.P1;
                alligne = false;
                if (i == 0)
                {
                    p3 = LiSegBrut[LiSegBrut.Count - 1].P0;
                    p4 = LiSegBrut[LiSegBrut.Count - 1].P1;
                }
                else
                {
                    p3 = LiSegBrut[i - 1].P0;
                    p4 = LiSegBrut[i - 1].P1;
                }

                // A row equal to the one before it is skipped; the first row is never skipped,
                // even when it equals the last.
                if (i != 0 && Point3dEqual(p1, p3, pas) && Point3dEqual(p2, p4, pas))
                    alligne = true;
                if (!alligne)
                {
                    LiSegBrutTemp.Add(new Segment3D(p1, p2));
                    if (LiFlag[i] == 1)
                    {
                        LiSegBrutComp.Add(LiSegBrutTemp.Count - 1);
                        if (i == 0)
                        {
                            // For a flagged row the neighbours are the previous and next rows,
                            // wrapping around at both ends; with bConnect 1 the wrap skips the
                            // repeated closing row.
                            p3 = LiSegBrut[LiSegBrut.Count - 1 - bConnect].P0;
                            p4 = LiSegBrut[LiSegBrut.Count - 1 - bConnect].P1;
                        }
                        else
                        {
                            p3 = LiSegBrut[i - 1].P0;
                            p4 = LiSegBrut[i - 1].P1;
                        }

                        if (i == LiSegBrut.Count - 1)
                        {
                            p5 = LiSegBrut[bConnect].P0;
                            p7 = LiSegBrut[bConnect].P1;
                        }
                        else
                        {
                            p5 = LiSegBrut[i + 1].P0;
                            p7 = LiSegBrut[i + 1].P1;
                        }

                        // p6 is the end of the previous row that does not sit at p1; p8 is found
                        // the same way on the next row.
                        if (Point3dEqual(p1, p3, pas))
                            p6 = p4;
                        else
                            p6 = p3;
                        if (Point3dEqual(p1, p5, pas))
                            p8 = p7;
                        else
                            p8 = p5;
                        // alpha is the angle between the planes (p1, p2, p6) and (p1, p2, p8). It
                        // is 180 when p6 and p8 lie in one plane on opposite sides of the segment,
                        // i.e. the profile runs flat through it.
                        var eqp1 = equaplant(p1.X, p1.Y, p1.Z, p2.X, p2.Y, p2.Z, p6.X, p6.Y, p6.Z);
                        var eqp2 = equaplant(p1.X, p1.Y, p1.Z, p2.X, p2.Y, p2.Z, p8.X, p8.Y, p8.Z);
                        var alpha = anglplant(eqp1.a, eqp1.b, eqp1.c, eqp2.a, eqp2.b, eqp2.c);
                        LiAngl.Add(alpha);
                        // Inside a closed profile a flat flagged segment is stored twice, the
                        // second index negated and the angle repeated; the run ending at the first
                        // copy and the run starting at the second are then built apart.
                        if (FnEgal(alpha, 180, pasAngle) && bConnect == 1 && i != 0 && i != LiSegBrut.Count - 1)
                        {
                            LiSegBrutTemp.Add(new Segment3D(p1, p2));
                            LiSegBrutComp.Add(-(LiSegBrutTemp.Count - 1));
                            LiAngl.Add(alpha);
                        }
                    }
                }
            }

            // With a gap jeu, each flat flagged copy is moved jeu/2 toward a neighbour: m = -1 for
            // the first copy (the segment before it), +1 for the negated second copy (the one
            // after). At a closed profile's first entry m is +1, at its last -1. E.g. jeu 1.0
            // moves each copy 0.5, so the two copies end about 1.0 apart.
            if (jeu > 0)
            {
                var k2 = LiSegBrutComp.Count - 1;
                int m = 0;
                for (var j = 0; j < LiSegBrutComp.Count; j++)
                {
                    if (j == 0)
                        m = bConnect == 1 && FnEgal(LiAngl[j], 180, pasAngle) ? 1 : 0;
                    else if (j == k2)
                        m = bConnect == 1 && FnEgal(LiAngl[j], 180, pasAngle) ? -1 : 0;
                    else
                    {
                        m = FnEgal(LiAngl[j], 180, pasAngle) ? Math.Sign(LiSegBrutComp[j + 1]) : 0;
                    }
                    if (m != 0)
                    {
                        k = Math.Abs(LiSegBrutComp[j]);
                        // If k and its neighbour share their P1 end, both ends of k slide jeu/2
                        // off its line toward the neighbour's P0, and the neighbour's shared P1
                        // follows so the two stay joined.
                        if (Point3dEqual(LiSegBrutTemp[k].P1, LiSegBrutTemp[k + m].P1, pas))
                        {
                            p2 = LiSegBrutTemp[k].P1;
                            p1 = LiSegBrutTemp[k].P0;
                            p3 = LiSegBrutTemp[k + m].P0;
                            p4 = PtParaTriangle(p2, p1, p3, jeu / 2);
                            p1 = LiSegBrutTemp[k].P1;
                            p2 = LiSegBrutTemp[k].P0;
                            p3 = LiSegBrutTemp[k + m].P0;
                            p5 = PtParaTriangle(p2, p1, p3, jeu / 2);
                            LiSegBrutTemp[k].P0 = p4;
                            LiSegBrutTemp[k].P1 = p5;
                            LiSegBrutTemp[k + m].P1 = p5;
                        }
                        else if (Point3dEqual(LiSegBrutTemp[k].P0, LiSegBrutTemp[k + m].P0, pas))
                        {
                            p2 = LiSegBrutTemp[k].P0;
                            p1 = LiSegBrutTemp[k].P1;
                            p3 = LiSegBrutTemp[k + m].P1;
                            p4 = PtParaTriangle(p2, p1, p3, jeu / 2);
                            p1 = LiSegBrutTemp[k].P0;
                            p2 = LiSegBrutTemp[k].P1;
                            p3 = LiSegBrutTemp[k + m].P1;
                            p5 = PtParaTriangle(p2, p1, p3, jeu / 2);
                            LiSegBrutTemp[k].P0 = p5;
                            LiSegBrutTemp[k].P1 = p4;
                            LiSegBrutTemp[k + m].P0 = p5;
                        }
                        else
                        {
                            p2 = LiSegBrutTemp[k].P1;
                            p1 = LiSegBrutTemp[k].P0;
                            p3 = LiSegBrutTemp[k + m].P0;
                            p4 = PtParaTriangle(p2, p1, p3, jeu / 2);
                            p2 = LiSegBrutTemp[k].P0;
                            p1 = LiSegBrutTemp[k].P1;
                            p3 = LiSegBrutTemp[k + m].P1;
                            p5 = PtParaTriangle(p2, p1, p3, jeu / 2);
                            LiSegBrutTemp[k].P0 = p4;
                            LiSegBrutTemp[k].P1 = p5;
                        }
                    }
                }
            }

            // All surfaces go into one new block named after the imported file, without folder or
            // extension.
            var sName = ViewportManager._viewportImport3D_FileName.GetFilenameWithoutDirectoryAndExtension();
            var bo = GeometryUtils.CreateBlock(null, Blocks, sName);
            Blocks.Add(bo);
            var bo2 = new Transformation();
            bo2.Identity();
            Tab_Surf PlaneSurf;
            // Without thickness, each pair k, k+1 inside a run gives one flat face with corners
            // k.P0, k.P1, k+1.P1, k+1.P0. A run spans two neighbouring LiSegBrutComp entries and
            // is skipped when the second is negative, which is the gap between two copies of a
            // flat segment.
            if (ep == 0)
            {
                PlaneSurf.S_Dep = null;
                PlaneSurf.S_Down = null;
                PlaneSurf.S_Ext = null;
                PlaneSurf.S_Fin = null;
                PlaneSurf.S_Int = null;
                PlaneSurf.S_Up = null;
                for (var i = 0; i < LiSegBrutComp.Count - 1; i++)
                {
                    if (Math.Sign(LiSegBrutComp[i + 1]) != -1)
                    {
                        k = Math.Abs(LiSegBrutComp[i]);
                        for (; k < Math.Abs(LiSegBrutComp[i + 1]); k++)
                        {
                            p2 = LiSegBrutTemp[k].P0;
                            p1 = LiSegBrutTemp[k].P1;
                            Plane3D(p2, p1, LiSegBrutTemp[k + 1].P1, LiSegBrutTemp[k + 1].P0, false, -ep, ref PlaneSurf);
                            bo.Entities.Add(PlaneSurf.S_Int);
                        }
                    }
                }
            }
            else
            {
                var p1N = new Point3D();
                var p2N = new Point3D();
                Tab_Surf PlaneSurf2;
                PlaneSurf.S_Dep = null;
                PlaneSurf.S_Down = null;
                PlaneSurf.S_Ext = null;
                PlaneSurf.S_Fin = null;
                PlaneSurf.S_Int = null;
                PlaneSurf.S_Up = null;
                PlaneSurf2 = PlaneSurf;
                Segment3D pSeg3d;
                // With thickness, a run of one step gets one thick face; a longer run gets a
                // fillet at each inner segment, joined by thick flat faces.
                for (var i = 0; i < LiSegBrutComp.Count - 1; i++)
                    if (Math.Sign(LiSegBrutComp[i + 1]) != -1)
                    {
                        if (Math.Abs(LiSegBrutComp[i + 1]) - Math.Abs(LiSegBrutComp[i]) == 1)
                        {
                            k = Math.Abs(LiSegBrutComp[i]);
                            p2 = LiSegBrutTemp[k].P0;
                            p1 = LiSegBrutTemp[k].P1;
                            Plane3D(p2, p1, LiSegBrutTemp[k + 1].P1, LiSegBrutTemp[k + 1].P0, false, -ep, ref PlaneSurf);
                            bo.Entities.Add(PlaneSurf.S_Int);
                            bo.Entities.Add(PlaneSurf.S_Ext);
                            if (PlaneSurf.S_Up != null) bo.Entities.Add(PlaneSurf.S_Up);
                            if (PlaneSurf.S_Down != null) bo.Entities.Add(PlaneSurf.S_Down);
                            // The start wall at index 0 is added only when a gap is opened or the
                            // profile is open; the end wall at the last index follows the same
                            // rule.
                            if (k == 0)
                            {
                                if (jeu > 0 || bConnect == 0)
                                    bo.Entities.Add(PlaneSurf.S_Dep);
                            }
                            else
                                bo.Entities.Add(PlaneSurf.S_Dep);
                            if (k == LiSegBrutTemp.Count - 1)
                            {
                                if (jeu > 0 || bConnect == 0)
                                    bo.Entities.Add(PlaneSurf.S_Fin);
                            }
                            else
                                bo.Entities.Add(PlaneSurf.S_Fin);
                        }
                        else
                        {
                            // Walks k over the run; each fillet joins quad (k, k+1) to quad (k+1,
                            // k+2) with radius dLandMarkRadius, and k + 2 must stay inside the
                            // list.
                            k = Math.Abs(LiSegBrutComp[i]);
                            for (; k < Math.Abs(LiSegBrutComp[i + 1]) + 1; k++)
                                if (k + 2 < LiSegBrutTemp.Count())
                                {
                                    // Cleared so a failed fillet shows up as a null S_Int, since
                                    // the struct is reused on every pass.
                                    PlaneSurf2.S_Int = null;
                                    FilletRadiusTwoQuads(LiSegBrutTemp[k], LiSegBrutTemp[k + 1], LiSegBrutTemp[k + 2],
                                        ref PlaneSurf2, out var p3N, out var p4N, out var p1NFillet, out var p2NFillet,
                                        dLandMarkRadius, ep, out pSeg3d);
                                    if (PlaneSurf2.S_Int != null)
                                    {
                                        bo.Entities.Add(PlaneSurf2.S_Int);
                                        bo.Entities.Add(PlaneSurf2.S_Ext);
                                        bo.Entities.Add(PlaneSurf2.S_Up);
                                        bo.Entities.Add(PlaneSurf2.S_Down);
                                        // The flat face before this fillet starts at the run's
                                        // first segment on the first pass and at the previous
                                        // fillet's quad-2 tangency points after that; it ends at
                                        // this fillet's quad-1 tangency points.
                                        if (k == Math.Abs(LiSegBrutComp[i]))
                                        {
                                            p2 = LiSegBrutTemp[k].P0;
                                            p1 = LiSegBrutTemp[k].P1;
                                        }
                                        else
                                        {
                                            p2 = p1N;
                                            p1 = p2N;
                                        }

                                        Plane3D(p2, p1, p4N, p3N, false, -ep, ref PlaneSurf);
                                        bo.Entities.Add(PlaneSurf.S_Int);
                                        bo.Entities.Add(PlaneSurf.S_Ext);
                                        if (PlaneSurf.S_Up != null) bo.Entities.Add(PlaneSurf.S_Up);
                                        if (PlaneSurf.S_Down != null) bo.Entities.Add(PlaneSurf.S_Down);
                                        // Kept as the start of the next flat face.
                                        p1N = p1NFillet;
                                        p2N = p2NFillet;
                                        // At the run's last fillet, a closing flat face spans from
                                        // its tangency points to the run's last segment, and k
                                        // jumps to the run end so the loop's k++ ends the walk.
                                        if (k + 2 == Math.Abs(LiSegBrutComp[i + 1]))
                                        {
                                            k = k + 1;
                                            Plane3D(p1N, p2N, LiSegBrutTemp[k + 1].P1, LiSegBrutTemp[k + 1].P0, false,
                                                -ep, ref PlaneSurf);
                                            bo.Entities.Add(PlaneSurf.S_Int);
                                            bo.Entities.Add(PlaneSurf.S_Ext);
                                            if (PlaneSurf.S_Up != null) bo.Entities.Add(PlaneSurf.S_Up);
                                            if (PlaneSurf.S_Down != null) bo.Entities.Add(PlaneSurf.S_Down);
                                            k = Math.Abs(LiSegBrutComp[i + 1]);
                                        }
                                    }
                                    else
                                    {
                                        // A fillet that could not be built ends this run. The
                                        // block keeps the surfaces added so far, and the axes are
                                        // still added.
                                        break;
                                    }
                                }
                        }
                    }
            }

            // The first two axis lines are red and the rest green; they go to LandMarkEntities,
            // not into the block.
            k = 0;
            foreach (var lineA in LiAxes)
            {
                var land = new Line(lineA);
                land.ColorMethod = colorMethodType.byEntity;
                k++;
                if (k < 3) land.Color = Color.Red;
                else land.Color = Color.Green;
                LandMarkEntities.Add(land);
            }
        }

        /// <summary>
        /// Reads the file line by line, keyed on its first five characters; each line needs at
        /// least five, or Substring throws. Reading stops after the first axeHV line, so later rows
        /// are ignored. Numbers parse with the invariant culture, and a field that fails to parse
        /// becomes 0.
        /// </summary>
        private static void ReadFile3D162(string FileName, List<Segment3D> LiSeg, List<int> LiFlag,
            List<Segment3D> LiAxes, ref double ep)
        {
            var fmtStyle = System.Globalization.NumberStyles.Float;
            var fmtStyle2 = System.Globalization.NumberStyles.Integer;
            var fmtProvider = System.Globalization.CultureInfo.InvariantCulture;
            using (var sr = new System.IO.StreamReader(FileName))
            {
                var axe = false;
                while (!sr.EndOfStream && !axe)
                {
                    var line = sr.ReadLine();
                    var sFormat = line.Substring(0, 5);
                    switch (sFormat)
                    {
                        // The thickness text follows the key directly; commas are not converted
                        // here, so a decimal comma fails to parse and sets ep to 0.
                        case "thick":
                            line = line.Substring(5, line.Length - 5);
                            double.TryParse(line, fmtStyle, fmtProvider, out ep);
                            break;
                        case "axeBH":
                        case "axeBV":
                        case "axeHH":
                        case "axeHV":
                            if (sFormat == "axeHV") axe = true;
                            // After the key come six numbers split on ';', start point then end
                            // point; commas are turned into dots first, so decimal commas are read
                            // correctly.
                            line = line.Substring(5, line.Length - 5);
                            line = line.Replace(',', '.');
                            var tag = line.Split(';');
                            var P1 = new Point3D();
                            var P2 = new Point3D();
                            double x;
                            double.TryParse(tag[0], fmtStyle, fmtProvider, out x);
                            P1.X = x;
                            double.TryParse(tag[1], fmtStyle, fmtProvider, out x);
                            P1.Y = x;
                            double.TryParse(tag[2], fmtStyle, fmtProvider, out x);
                            P1.Z = x;
                            double.TryParse(tag[3], fmtStyle, fmtProvider, out x);
                            P2.X = x;
                            double.TryParse(tag[4], fmtStyle, fmtProvider, out x);
                            P2.Y = x;
                            double.TryParse(tag[5], fmtStyle, fmtProvider, out x);
                            P2.Z = x;

                            LiAxes.Add(new Segment3D(P1, P2));
                            break;
                        // Recognized and skipped.
                        case "param":
                        case "codeW":
                            break;
                        // Any other line is a segment row with no key: fields 0 to 2 hold the
                        // start point, field 4 an integer flag, fields 5 to 7 the end point; field
                        // 3 is not read, and fewer than eight fields throws.
                        default:
                            line = line.Replace(',', '.');
                            var tag2 = line.Split(';');
                            var Point1 = new Point3D();
                            var Point2 = new Point3D();
                            int lValue;
                            double x2;
                            double.TryParse(tag2[0], fmtStyle, fmtProvider, out x2);
                            Point1.X = x2;
                            double.TryParse(tag2[1], fmtStyle, fmtProvider, out x2);
                            Point1.Y = x2;
                            double.TryParse(tag2[2], fmtStyle, fmtProvider, out x2);
                            Point1.Z = x2;
                            double.TryParse(tag2[5], fmtStyle, fmtProvider, out x2);
                            Point2.X = x2;
                            double.TryParse(tag2[6], fmtStyle, fmtProvider, out x2);
                            Point2.Y = x2;
                            double.TryParse(tag2[7], fmtStyle, fmtProvider, out x2);
                            Point2.Z = x2;
                            LiSeg.Add(new Segment3D(Point1, Point2));
                            // The flag parses as an integer only, so text like 1.0 reads as 0;
                            // TremieEp treats 1 as flagged.
                            int.TryParse(tag2[4], fmtStyle2, fmtProvider, out lValue);
                            LiFlag.Add(lValue);
                            break;
                    }
                }

                sr.Close();
                return;
            }
        }
    }
}
