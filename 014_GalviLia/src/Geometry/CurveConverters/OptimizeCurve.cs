/*
 * Converts and simplifies 2D entities: arcs and circles above a configured radius become line
 * polylines, loose curves are chained end to end into composite curves, and chains of short
 * segments are refitted as lines, arcs or circles. ComputeCA is the main path: it wraps each curve
 * in a JointElement, chains them with CreateListeConnectedCurves (through GridList quadrants plus
 * a border set above 50000 curves), explodes each chain, and passes it to ComputeAE_CA.
 * ComputeAE_CA cuts the chain at sharp corners and hands each group to ComputeAE_CA_OldVersion for
 * point reduction and three-point arc fitting. CreateBridge cuts one or two contours along a strip
 * and rechains the pieces with the same chaining routine. Several routines reverse, regenerate or
 * recolor the very curve objects they are given.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using devDept.Eyeshot;
using IxreZa;
using GalviLia.Geometry.Data;
using Color = System.Drawing.Color;
using Point2D = GalviLia.Geometry.Data.Point2DOpt;

namespace GalviLia.Geometry.CurveConverters
{
	/// <summary>
	/// Holds only static routines and two constants; no state is kept between calls.
	/// </summary>
	public class OptimizeCurve
	{
		/// <summary>
		/// Fixed distance used for point matching, closed-chain detection, fine regeneration and
		/// the overlap test; GModulo also treats any period below it as degenerate.
		/// </summary>
		private const double _Tolerance = 0.01;
		/// <summary>
		/// Coarser tolerance: chord tolerance when oversized arcs are split or reversed curves
		/// regenerated, the second chaining radius, and the end gap under which a lone fitted arc
		/// becomes a full circle.
		/// </summary>
		private const double _RegenTolerance = 0.1;

		/// <summary>
		/// Replaces, inside lstResult, every arc or circle whose radius exceeds the CARmaxArc
		/// setting by a composite of lines through its regenerated vertices, and does the same for
		/// oversized arcs inside composites. A composite holding a single full circle is turned
		/// into lines whatever its radius. Replaced entities are removed and their replacements
		/// appended at the end, so list order changes.
		/// </summary>
		public static void ExeCAMaxArc(ref List<Entity> lstResult, double precision)
		{
            // The setting is read as text with "100000" as fallback and parsed with the invariant
            // culture, so a dot is the decimal separator on any locale; text that does not parse
            // throws FormatException.
            double CARmaxArc  = double.Parse(IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "CARmaxArc", "100000"), System.Globalization.CultureInfo.InvariantCulture);
            // The ToList snapshot lets the loop remove from and append to lstResult while
            // iterating; both type tests apply the same radius limit.
            foreach (var item in lstResult.Where(P => P is Arc && ((Arc)P as Arc).Radius > CARmaxArc || P is Circle && (P as Circle).Radius > CARmaxArc).ToList())
            {
                lstResult.Remove(item);
                // Regeneration at the caller's precision fills Vertices, whose consecutive pairs
                // become the lines; a finer precision gives more, shorter lines.
                item.Regen(precision);
                List<ICurve> iC = new List<ICurve>();
                Point3D p0 = null;
                bool first = true;
                // p0 trails one vertex behind, so n vertices yield n-1 lines; first skips the
                // vertex that has no predecessor.
                foreach (var point in item.Vertices)
                {
                    if (!first) iC.Add(new Line(p0, point));
                    first = false;
                    p0 = point;
                }
                // Layer, line type, weight, color, their methods and selection state are copied so
                // the polyline is displayed like the entity it replaces.
                CompositeCurve cc = new CompositeCurve(iC)
                {
                    LayerName = item.LayerName,
                    LineTypeMethod = item.LineTypeMethod,
                    LineTypeName = item.LineTypeName,
                    LineWeightMethod = item.LineWeightMethod,
                    LineWeight = item.LineWeight,
                    ColorMethod = item.ColorMethod,
                    Color = item.Color,
                    Selected = item.Selected
                };
                lstResult.Add(cc);
            }
            // Composites holding an oversized arc are only collected during this scan and rebuilt
            // afterwards.
            List<Entity> lstCCtoOpt = new List<Entity>();
            // The snapshot also holds the composites appended just above; they contain only lines,
            // so neither branch changes them.
            foreach (var item in lstResult.Where(P => P is CompositeCurve).ToList())
            {
                // Exactly one member that is a Circle but not an Arc means the composite is a full
                // circle; the radius limit is only tested in the else branch, so it is converted
                // regardless of size.
                if ((item as CompositeCurve).CurveList.Count()==1 && (item as CompositeCurve).CurveList[0] is Circle && !((item as CompositeCurve).CurveList[0] is Arc))
                {
                    lstResult.Remove(item);
                    item.Regen(precision);
                    List<ICurve> iClist = new List<ICurve>();
                    Point3D p0 = null;
                    bool first = true;
                    foreach (var point in item.Vertices)
                    {
                        if (!first) iClist.Add(new Line(p0, point));
                        first = false;
                        p0 = point;
                    }
                    CompositeCurve ccc = new CompositeCurve(iClist)
                    {
                        LayerName = item.LayerName,
                        LineTypeMethod = item.LineTypeMethod,
                        LineTypeName = item.LineTypeName,
                        LineWeightMethod = item.LineWeightMethod,
                        LineWeight = item.LineWeight,
                        ColorMethod = item.ColorMethod,
                        Color = item.Color,
                        Selected = item.Selected
                    };
                    // The replacement is regenerated at the fixed 0.01 tolerance, not at
                    // precision.
                    ccc.Regen(OptimizeCurve._Tolerance);
                    lstResult.Add(ccc);
                }
                else
                    foreach (var item2 in (item as CompositeCurve).CurveList)
                        if (item2 is Arc && (item2 as Arc).Radius > CARmaxArc)
                        {
                            // One oversized arc is enough; the break keeps the composite from
                            // being queued twice.
                            lstCCtoOpt.Add(item);
                            break;
                        }
            }

           
			// Each queued composite is rebuilt member by member: oversized arcs become lines,
			// every other member is reused as the same instance.
			foreach (var item in lstCCtoOpt)
			{
                lstResult.Remove(item);
                item.Regen(precision);
                List<ICurve> digC = new List<ICurve>();
                foreach (var item2 in (item as CompositeCurve).CurveList)
                    if (item2 is Arc && (item2 as Arc).Radius > CARmaxArc)
                    {
                        Point3D p0 = null;
                        bool first = true;
                        // The arc is cloned and the clone regenerated at 0.1, independent of
                        // precision, to produce its lines.
                        var ag = (item2 as Entity).Clone() as Arc;
                        ag.Regen(OptimizeCurve._RegenTolerance);
                        foreach (var point in ag.Vertices)
                        {
                            // Consecutive coincident vertices are skipped so no zero-length line
                            // enters the composite.
                            if (!first && p0.DistanceTo(point)>0)
                                digC.Add(new Line(p0, point));
                            first = false;
                            p0 = point;
                        }
                    }
                    else
                        digC.Add(item2);
                var cc = new CompositeCurve(digC)
                {
                    LayerName = item.LayerName,
                    LineTypeMethod = item.LineTypeMethod,
                    LineTypeName = item.LineTypeName,
                    LineWeightMethod = item.LineWeightMethod,
                    LineWeight = item.LineWeight,
                    ColorMethod = item.ColorMethod,
                    Color = item.Color,
                    Selected = item.Selected
                };
                // The rebuilt composite is appended at the end of lstResult, like the other
                // replacements.
                lstResult.Add(cc);
			}
		}

        /// <summary>
        /// Returns 0 unless the shorter curve lies along the longer one: 2 when iCurveI is longer
        /// and iCurveJ lies on it, 1 when iCurveJ is longer or the lengths are equal and iCurveI
        /// lies on it. preci only widens the bounding-box test; each vertex is tested against the
        /// fixed 0.01 tolerance.
        /// </summary>
        public static Byte IsOverlapped(ICurve iCurveI, ICurve iCurveJ, double preci = _Tolerance)
        {
            Byte res = 0;


            LinearPath plnSI;
            Entity Lpl, Spl;
            // Equal lengths take the else branch, so the second curve counts as the longer one and
            // the result code is 1.
            if (iCurveI.Length() > iCurveJ.Length())
            {
                Lpl = iCurveI as Entity; Spl = iCurveJ as Entity;
                res = 2;
            }
            else
            {
                Lpl = iCurveJ as Entity; Spl = iCurveI as Entity;
                res = 1;
            }

            // The longer curve is rebuilt as a polyline through its current Vertices, so the test
            // follows its regenerated approximation rather than the exact curve.
            plnSI = new LinearPath(Lpl.Vertices);

            bool yesOverlapped = false;

            // Quick reject on XY boxes: the shorter box must fit inside the longer one widened by
            // preci on every side, otherwise the flag stays false and 0 is returned. Example:
            // longer box (0,0)-(10,5), preci 0.01, a shorter box reaching x = 10.005 still passes.
            if (Spl.BoxMin.X >= Lpl.BoxMin.X - preci && Spl.BoxMin.Y >= Lpl.BoxMin.Y - preci && Spl.BoxMax.X <= Lpl.BoxMax.X + preci && Spl.BoxMax.Y <= Lpl.BoxMax.Y + preci)
            {
                // Every vertex of the shorter curve must lie within 0.01 of some segment of the
                // polyline; a curve with no vertices leaves the flag false and yields 0.
                foreach (Point3D pt in Spl.Vertices)
                {
                    yesOverlapped = false;
                    foreach (ICurve crv in plnSI.GetIndividualCurves())
                    {
                        // A segment without a bounding box is regenerated before projecting onto
                        // it.
                        if ((crv as Entity).BoxMin == null)
                        {
                            (crv as Entity).Regen(_Tolerance);
                        }

                        double t;
                        // Project gives the parameter t of the projection of pt; PointAt(t) turns
                        // it back into a point so the gap can be measured.
                        crv.Project(pt, out t);//http://www.devdept.com/sharp/eyeshotdocumentation/classdevDept_1_1Eyeshot_1_1Entities_1_1Curve.html
                        if (crv.PointAt(t).DistanceTo(pt) < _Tolerance)
                        {
                            yesOverlapped = true;
                            break;
                        }
                    }
                    // One vertex with no segment within tolerance ends the scan. The flag is reset
                    // for each vertex, so a vertex that misses leaves yesOverlapped false.
                    if (!yesOverlapped)
                        break;
                }
            }

            if (yesOverlapped)
                return res;
            else
                return 0;
        }

        /// <summary>
        /// Only X and Y are compared. Code 3 needs all four coordinate gaps strictly below epsil,
        /// so with the default epsil of 0 it cannot be returned, and identical boxes then also fail
        /// the strict inclusion tests and give 0.
        /// </summary>
        public static byte BoxInclusion(Point3D BoxMin1, Point3D BoxMax1, Point3D BoxMin2, Point3D BoxMax2, double epsil = 0)
        {//retourne : 0 s'il n'y a pas inclusion
         //           1 si I1 est inclu dans I2  // on permet une tolérance
         //           2 si I2 est inclu dans I1
         //           3 si égalité
            if (Math.Abs(BoxMin1.X - BoxMin2.X) < epsil && Math.Abs(BoxMin1.Y - BoxMin2.Y) < epsil && Math.Abs(BoxMax1.X - BoxMax2.X) < epsil && Math.Abs(BoxMax1.Y - BoxMax2.Y) < epsil)
                return 3;
            // Example with epsil 0.1: box 1 (1,1)-(4,4) inside box 2 (0,0)-(5,5) gives 1; swapping
            // the boxes gives 2 from the next test.
            if (BoxMin1.X > BoxMin2.X - epsil && BoxMin1.Y > BoxMin2.Y - epsil && BoxMax1.X < BoxMax2.X + epsil && BoxMax1.Y < BoxMax2.Y + epsil)
                return 1;
            if (BoxMin2.X > BoxMin1.X - epsil && BoxMin2.Y > BoxMin1.Y - epsil && BoxMax2.X < BoxMax1.X + epsil && BoxMax2.Y < BoxMax1.Y + epsil)
                return 2;
            return 0;
        }

        //angle de IP2 vers IP3 par rapport au point IP1 
        public static double Convexite(Point3D iP1, Point3D iP2, Point3D iP3)
        {
            // Returns the signed angle in radians, in [-π, π], from vector iP1→iP2 to vector
            // iP1→iP3, using X and Y only. Example: iP1 (0,0), iP2 (1,0), iP3 (0,1) gives π/2, and
            // iP3 (0,-1) gives -π/2. Three points on a line with iP1 between the others give π,
            // which is how the fitting code measures straightness.
            Point2D vect1, vect2;
            double n1, n2, angl, cross;

            vect1 = default(Point2D);
            vect2 = default(Point2D);

            vect1.X = iP2.X - iP1.X;
            vect1.Y = iP2.Y - iP1.Y;
            n1 = Math.Sqrt(vect1.X * vect1.X + vect1.Y * vect1.Y);

            vect2.X = iP3.X - iP1.X;
            vect2.Y = iP3.Y - iP1.Y;
            n2 = Math.Sqrt(vect2.X * vect2.X + vect2.Y * vect2.Y);

            // A vector shorter than 1e-6 has no usable direction, so a point coinciding with iP1
            // yields 0 instead of a division by a near-zero norm.
            if (Math.Abs(n1) < 1.0e-06 || Math.Abs(n2) < 1.0e-06)
                return 0;

            angl = 0;
            if (Math.Abs(n1 * n2) > 0.000000000001)
                angl = GArcCos((vect1.X * vect2.X + vect1.Y * vect2.Y) / (n1 * n2));

            // The z component of the 2D cross product gives the turn direction: negative means iP3
            // lies clockwise from iP2 around iP1.
            cross = vect1.X * vect2.Y - vect2.X * vect1.Y;

            // Cross values within 0.0001 of zero keep the positive sign, so nearly opposite
            // vectors report +π rather than alternating between +π and -π.
            if (cross < 0 && Math.Abs(cross) > 0.0001)
                angl = -angl;

            return angl;
        }

        /// <summary>
        /// Floor-based remainder, so for a positive period the result lies in [0, iPeriode) even
        /// for negative input: GModulo(-π/2, 2π) = -π/2 - (-1)·2π = 3π/2. A period below 0.01, zero
        /// or negative, returns 0 instead of dividing.
        /// </summary>
        public static double GModulo(double iVal, double iPeriode)
        {
            if (iPeriode < _Tolerance)
                return 0;

            double rx = iVal - Math.Floor(iVal / iPeriode) * iPeriode;
            return (rx);

        }
        /// <summary>
        /// Arc cosine built on Math.Atan: for |iX| &lt; 1 it is π/2 - atan(iX/√(1-iX²)), so iX =
        /// 0.5 gives π/2 - π/6 = π/3. Inputs at or beyond ±1, which rounding of a normalized dot
        /// product can produce, give 0 for iX ≥ 1 and π for iX ≤ -1 rather than NaN.
        /// </summary>
        static double GArcCos(double iX)
        {

            if (Math.Abs(iX) < 1)
            { 
                return (1.5707963267948966 - Math.Atan(iX / Math.Sqrt(Math.Abs(1.0 - iX * iX))));
            }
            else
            { return ((Math.Sign(iX) - 1) * -(1.5707963267948966)); }
        }



        /******************************************************************************/
        /*		Parcours d'un graph en profondeur selon les points de start et de end */
        /* et avec un tolerance de iPrec millimetres pour un passage d'un graph à  l'autre.
        /******************************************************************************/
        public static List<ICurve> CreateListeConnectedCurves(List<JointElement> iListSeg, double Precision, bool CreateCPCurve = true, List<List<ICurve>> oLstLstCurves = null, bool ResearchOneDirection = false)
        {
            // Chains open curves whose ends meet into ordered runs, returned as composite curves
            // when CreateCPCurve is true, or else added as curve lists to oLstLstCurves, which
            // must then be non-null. Closed inputs are never chained and are passed on as they are
            // after the runs. iListSeg is consumed: closed entries and every chained entry are
            // removed from it, and chained curves may be reversed in place so each run points one
            // way.
            List<ICurve> iCurves = new List<ICurve>();

            List<JointElement> oneTrait;
            List<Point2D> element;

            /*		Permet de tester en plusieurs passes les ajouts à faire.			*/
            /* d'abord il cherche si segment < 1/4 rayon d'un point ouvert en cours */
            /* puis il cherche un point à moins de +d+                              */

            double[] prec = { _Tolerance, _RegenTolerance, 1.0, 2.0 };
            // Connection radii grow over up to four passes. ind ends on the last radius not above
            // Precision: Precision 0.5 runs passes at 0.01 and 0.1, while Precision 5 replaces the
            // last radius and runs 0.01, 0.1, 1 and 5. Precision at or below 0.01 runs a single
            // pass at Precision itself.
            int ind = 0;
            if (Precision > _Tolerance)
            {
                for (int i = 0; i <= 3; i++)
                    if (Precision >= prec[i])
                        ind = i;
                if (ind == 3)
                    prec[3] = Precision;
            }
            else
                prec[0] = Precision;


            Byte DC;
            Point2D newPoint = default(Point2D);
            double dist;
            bool fArcOK = false;
            bool plusDuTout = false;
            double minDistAC;
            int j;
            Point2D antPt;

            List<JointElement> CopylstCurves = new List<JointElement>();
            // Scanning backwards keeps indices valid while removing; closed curves therefore reach
            // CopylstCurves in reverse input order.
            for (int i = iListSeg.Count - 1; i >= 0; i--)
            {
                if (iListSeg[i].Ic.IsClosed)
                {
                    CopylstCurves.Add(iListSeg[i]);
                    iListSeg.RemoveAt(i);
                }
            }
            // on supprime tout à chaud des lstCurves
            if (iListSeg.Count() == 0)
            {
                // With no open curve left the closed curves are the whole result: returned
                // directly, or each placed in its own list in oLstLstCurves with null returned.
                if (CreateCPCurve)
                {

                    foreach (var item in CopylstCurves)
                        iCurves.Add(item.Ic);
                    return iCurves;
                }
                else
                {
                    foreach (var item in CopylstCurves)
                    {
                        iCurves = new List<ICurve>();
                        iCurves.Add(item.Ic);
                        oLstLstCurves.Add(iCurves);
                    }
                    return null;
                }
            }

                            // Both enclosing loops run over single-element lists, so the body runs
                            // once, with Treating being the caller's iListSeg itself.
                            List<List<JointElement>> LstLstToTreat = new List<List<JointElement>>(); // on parcours la liste  de liste pour avoir facilement la liste de courbes à traiter
                            LstLstToTreat.Add(iListSeg);
                            //Liste of List to treat 
                            foreach (var LstToTreat in LstLstToTreat)
                            {
                                List<List<JointElement>> LstToTreatToTreatDelete = new List<List<JointElement>>();
                                LstToTreatToTreatDelete.Add(LstToTreat);
                                //List to Treat int each "Liste of List"

                                foreach (var Treating in LstToTreatToTreatDelete)
                                { 
                                    //Point 'Double' to find connected with a less distance
                                    double DistAcc = Precision;
                                    foreach (var LstHaveThisCurve in Treating)
                                    {
                                        if (LstHaveThisCurve.Length()<DistAcc)
                                        {
                                            DistAcc = LstHaveThisCurve.Length();
                                        }
                                    }
                                    // DistAcc becomes the square of half the smaller of Precision
                                    // and the shortest element length, for comparison with squared
                                    // distances: Precision 1 and a shortest element of 0.4 give
                                    // 0.04, that is a gap under 0.2.
                                    DistAcc *= DistAcc;
                                    DistAcc /= 4.0;
                                
                                    JointElement ActuellCurve = Treating[0];
                       
                                    // Each turn builds one run: the first remaining element is the
                                    // seed, element holds the run's ordered end points (one more
                                    // than its curves) and oneTrait the JointElements in the same
                                    // order.
                                    while (Treating.Count > 0)
                                    {
                                        // The seed's color and line type are later given to the
                                        // whole run's composite.
                                        System.Drawing.Color CourbeColor = (Treating[0].Ic as Entity).Color;
                                        string LineTypeName = (Treating[0].Ic as Entity).LineTypeName;
                                        bool SolidLine = Treating[0].SolidLine;

                                        element = new List<Point2D>();
                                        oneTrait = new List<JointElement>();

                                        element.Add(Treating[0].start);
                                        element.Add(Treating[0].end);
                                        oneTrait.Add(Treating[0]);
                                        Treating.RemoveAt(0);
                                        // Each new run starts open, with every pass available
                                        // again.
                                        plusDuTout = false;
                                        // For each pass radius the run grows first at its tail (DC
                                        // 0, from its last point) and then at its head (DC 1, from
                                        // its first point); plusDuTout stops all of it once the
                                        // run closes.
                                        for (int passe = 0; passe <= ind && !plusDuTout; passe++)
                                        {
                                            for (DC = 0; DC < 2 && !plusDuTout; DC++) // connexion en tete/ puis en queue
                                            {
                                                bool cont = true;
                                                // récup d'un proche parmi éligibles
                                                while (cont)
                                                {
                                                    if (DC == 0)
                                                        antPt = element[element.Count - 1];
                                                    else
                                                        antPt = element[0];

                                                    // Squared pass radius: a radius of 0.1 gives 0.01,
                                                    // so an end within 0.1 of antPt qualifies.
                                                    minDistAC = prec[passe] * prec[passe];

                                                    cont = false;
                                                    for (j = 0; j < Treating.Count; j++)
                                                    {
                                                        JointElement CurvesToTreat = Treating[j];
                                                        // A candidate whose start touches antPt is attached
                                                        // as it is, its end becoming the run's new extreme
                                                        // point.
                                                        dist = (antPt.X - CurvesToTreat.start.X) * (antPt.X - CurvesToTreat.start.X)
                                                           + (antPt.Y - CurvesToTreat.start.Y) * (antPt.Y - CurvesToTreat.start.Y);
                                                        if (dist < minDistAC)
                                                        {
                                                            newPoint = CurvesToTreat.end;
                                                            ActuellCurve = CurvesToTreat;
                                                            cont = true;
                                                            // Any candidate within the pass radius is recorded
                                                            // and cont set, but only one that is also under
                                                            // DistAcc and not refused below is taken at once
                                                            // through the break; otherwise scanning goes on, and
                                                            // the last recorded candidate is attached if the
                                                            // scan ends with cont still true.
                                                            if (fArcOK || dist < DistAcc)
                                                            {
                                                                // With ResearchOneDirection a candidate that folds
                                                                // straight back at the joint is refused: both curves
                                                                // are oriented so that one arrives at the joint and
                                                                // the other leaves it, and tangents within 1.75e-5
                                                                // rad (about 0.001 degree) of opposite mean a
                                                                // 180-degree turn. Two arcs whose radii differ by
                                                                // 0.001 or more are still accepted.
                                                                if (ResearchOneDirection && oneTrait.Count > 0)

                                                                {
                                                                   // autoriser sens inverse : Contrôler tangence des courbes extrêmes
                                                                    Point3D ptCo = new Point3D(antPt.X, antPt.Y, 0);

                                                                    Vector3D vectCompo;
                                                                    Vector3D vectCand;
                                                                    ICurve FirstC;

                                                                    if (DC != 0)
                                                                    {
                                                                        FirstC = oneTrait[0].Ic;

                
                                                                        // Reverse changes the curve objects themselves; the
                                                                        // JointElement start and end fields are not updated
                                                                        // here and are realigned when the run is built.
                                                                        if (ptCo.DistanceTo(FirstC.EndPoint)<0.0001)
                                                                            FirstC.Reverse();//force la bonne orientation pour le calcul angulaire

                                                                        vectCompo = FirstC.StartTangent;

                                                                        if (ptCo.DistanceTo(ActuellCurve.Ic.StartPoint) < 0.0001)
                                                                             ActuellCurve.Ic.Reverse();//force la bonne orientation pour le calcul angulaire

                                                                        vectCand = ActuellCurve.Ic.EndTangent;

                                                                        // on peut tomber à l'envers (EndPoint) en DC = 0
                                                                    }
                                                                    else
                                                                    {
                                                                        FirstC = oneTrait.Last().Ic;
                                                                        if (ptCo.DistanceTo(FirstC.StartPoint) < 0.0001)
                                                                            FirstC.Reverse();//force la bonne orientation pour le calcul angulaire

                                                                        vectCompo = FirstC.EndTangent;

                                                                        if (ptCo.DistanceTo(ActuellCurve.Ic.EndPoint) < 0.0001)
                                                                            ActuellCurve.Ic.Reverse();//force la bonne orientation pour le calcul angulaire

                                                                        vectCand = ActuellCurve.Ic.StartTangent;
                                                                    }

                                                                    // An angle near π between the leaving tangent of the
                                                                    // run and the arriving tangent of the candidate
                                                                    // means the candidate doubles back over the run.
                                                                    if (Math.Abs(Vector3D.AngleBetween(vectCompo, vectCand) - Math.PI) < 1.75e-05)
                                                                    {
                                                                        if (ActuellCurve.Ic is Arc && FirstC is Arc)
                                                                        {
                                                                            Arc Arc1 = FirstC as Arc;
                                                                            Arc Arc2 = ActuellCurve.Ic as Arc;

                                                                            if (Math.Abs(Arc1.Radius - Arc2.Radius) < 0.001)//on  supprime la connnexion car les deux arcs sont tangents ce qui est awful dans CreateCPCurve
                                                                                cont = false;

                                                                        }
                                                                        else  //on  supprime la connnexion car les deux courbes sont tangentes ce qui est awful dans CreateCPCurve
                                                                            cont = false;
                                                                    }


                                                                }
                                                                if (cont)
                                                                {
                                                                    minDistAC = dist;
                                                                    break;
                                                                }
                                                            }
                                                        }

                                                        // Same test against the candidate's end: a match
                                                        // attaches it reversed, its start becoming the run's
                                                        // new extreme point.
                                                        dist = (antPt.X - CurvesToTreat.end.X) * (antPt.X - CurvesToTreat.end.X)
                                                            + (antPt.Y - CurvesToTreat.end.Y) * (antPt.Y - CurvesToTreat.end.Y);
                                                        if (dist < minDistAC)
                                                        {
                                                            newPoint = CurvesToTreat.start;
                                                            ActuellCurve = CurvesToTreat;
                                                            cont = true;
                                                            if (fArcOK || dist < DistAcc)
                                                            {
                                                                // Same fold-back refusal as above, for a candidate
                                                                // reached through its end.
                                                                if (ResearchOneDirection && oneTrait.Count > 0)
                                                                {
                                                                    // 1°) il faut la bonne tangence -> trop compliqué
                                                                    // 2°) il faut qu'il n'y ait pas 2 oneTrait arc de rayon -> cela peut pas fonctionné avec fusion courbe tangente

                                                                    Point3D ptCo = new Point3D(antPt.X, antPt.Y, 0);

                                                                    Vector3D vectCompo;
                                                                    Vector3D vectCand;
                                                                    ICurve FirstC;

                                                                    if (DC != 0)
                                                                    {
                                                                        FirstC = oneTrait[0].Ic;

                                                                        if (ptCo.DistanceTo(FirstC.EndPoint) < 0.0001)
                                                                            FirstC.Reverse();//force la bonne orientation pour le calcul angulaire

                                                                        vectCompo = FirstC.StartTangent;

                                                                        if (ptCo.DistanceTo(ActuellCurve.Ic.StartPoint) < 0.0001)
                                                                            ActuellCurve.Ic.Reverse();//force la bonne orientation pour le calcul angulaire

                                                                        vectCand = ActuellCurve.Ic.EndTangent;

                                                                        // on peut tomber à l'envers (EndPoint) en DC = 0
                                                                    }
                                                                    else
                                                                    {

                                                                        FirstC = oneTrait.Last().Ic;
                                                                        if (ptCo.DistanceTo(FirstC.StartPoint) < 0.0001)
                                                                            FirstC.Reverse();//force la bonne orientation pour le calcul angulaire

                                                                        vectCompo = FirstC.EndTangent;

                                                                        if (ptCo.DistanceTo(ActuellCurve.Ic.EndPoint) < 0.0001)
                                                                            ActuellCurve.Ic.Reverse();//force la bonne orientation pour le calcul angulaire

                                                                        vectCand = ActuellCurve.Ic.StartTangent;
                                                                    }


                                                                    if (Math.Abs(Vector3D.AngleBetween(vectCompo, vectCand) - Math.PI) < 1.75e-05)
                                                                    {
                                                                        if (ActuellCurve.Ic is Arc && FirstC is Arc)
                                                                        {
                                                                            Arc Arc1 = FirstC as Arc;
                                                                            Arc Arc2 = ActuellCurve.Ic as Arc;

                                                                            if (Math.Abs(Arc1.Radius - Arc2.Radius) < 0.001)//on  supprime la connnexion car les deux arcs sont tangents ce qui est awful dans CreateCPCurve
                                                                                cont = false;

                                                                        }
                                                                        else  //on  supprime la connnexion car les deux courbes sont tangentes ce qui est awful dans CreateCPCurve
                                                                            cont = false;
                                                                    }
                                                                }

                                                                    if (cont)
                                                                {
                                                                    minDistAC = dist;
                                                                    break;
                                                                }
                                                            }
                                                        }
                                                    }


                                                    // DC 0 appends at the tail and DC 1 inserts at the
                                                    // head, keeping element and oneTrait aligned; the
                                                    // chosen element leaves Treating so it cannot be
                                                    // used twice.
                                                    if (cont)
                                                    {
                                                        if (DC == 0)
                                                        {
                                                            element.Add(newPoint);
                                                            oneTrait.Add(ActuellCurve);
                                                        }
                                                        else
                                                        {
                                                            element.Insert(0, newPoint);
                                                            oneTrait.Insert(0, ActuellCurve);
                                                        }
                                                        Treating.Remove(ActuellCurve);
                                                        // With more than two points the run is closed once
                                                        // its two extreme points are within the current pass
                                                        // radius, which ends every remaining pass and
                                                        // direction for this run.
                                                        if (element.Count > 2)
                                                        {
                                                            if (element[0].DistanceTo(element[element.Count - 1]) < prec[passe])
                                                            {
                                                                cont = false;
                                                                plusDuTout = true;
                                                            }
                                                        }
                                                    }
                                                } //while(cont)
                                            }// for(DC=0;DC<2 ...
                                        } // passe

                                        // on construit la courbe C courante

                                        // on aurait pu directement travailler avec les oneTrait[i] mais ce n'est pas facile ici
                                        // on aurait du définir une classe GCurve_sousensemble

                                        List<ICurve> cc = new List<ICurve>();
                                        // element[compte] is where the compte-th curve must start;
                                        // a curve that is nearer that point by its end is
                                        // reversed, its JointElement ends are copied from the
                                        // reversed curve and it is regenerated at 0.1.
                                        int compte = 0;
                                        foreach (var item in oneTrait)
                                        {
                                            Point3D pCourant = new Point3D(element[compte].X, element[compte].Y, 0d);
                                            if (pCourant.DistanceTo(item.Ic.StartPoint) > pCourant.DistanceTo(item.Ic.EndPoint))
                                            {
                                                item.Ic.Reverse();
                                                item.start.X = item.Ic.StartPoint.X;
                                                item.start.Y = item.Ic.StartPoint.Y;
                                                item.end.X = item.Ic.EndPoint.X;
                                                item.end.Y = item.Ic.EndPoint.Y;
                                                (item.Ic as Entity).Regen(_RegenTolerance);
                                            }
                                            compte++;
                                            cc.Add(item.Ic);
                                        }
                                        if (CreateCPCurve)
                                        {
                                            // Nested composites and linear paths are flattened
                                            // before the run's composite is built, which takes the
                                            // seed's color and line type with byEntity methods.
                                            ExplodeListCCurvesInListCurves(ref cc);
                                            CompositeCurve c0 = new CompositeCurve(cc);
                                            c0.ColorMethod = colorMethodType.byEntity;
                                            c0.Color = CourbeColor;
                                            c0.LineTypeMethod = colorMethodType.byEntity;
                                            c0.LineTypeName = LineTypeName;
                                            iCurves.Add(c0);
                                        }
                                        else
                                            oLstLstCurves.Add(cc);
                                    }// while iCurves.count > 0

                                } // foreach (var LstToTreat in LstLstToTreat

                            }//foreach (var LstLstToTreat in LstLstToTreat)
                            // Closed inputs are added after the runs: directly to iCurves, or each
                            // as a one-curve list in oLstLstCurves.
                            if (CreateCPCurve)
                    {
                        foreach (var item in CopylstCurves)
                            iCurves.Add(item.Ic);
                    }
                    else
                    {
                        foreach (var item in CopylstCurves)
                        {
                            iCurves = new List<ICurve>();
                            iCurves.Add(item.Ic);
                            oLstLstCurves.Add(iCurves);
                        }
                    }
            return iCurves;

        }


        /// <summary>
        /// Merges a new line with the last line of lstCA when their joint lies within iPrecision of
        /// the chord from the last line's start to the new line's end: the new line's start takes
        /// the last line's start X and Y, and the last line is removed so the caller adds one line
        /// for both. Example: last (0,0)-(1,0), new (1,0.005)-(2,0), iPrecision 0.01 gives one line
        /// (0,0)-(2,0). Does nothing unless both are lines.
        /// </summary>
        private static void CASuppAlignedLine(object tmpNewEntPrec, ref List<ICurve> lstCA, double iPrecision)
        {
            // suppression des petites droites alignées
            if (lstCA.Count > 0 && (tmpNewEntPrec is Line) && (lstCA[lstCA.Count - 1] is Line))
            {
                var tmpLine = new Line(lstCA[lstCA.Count - 1].StartPoint, (tmpNewEntPrec as Line).EndPoint);
                double t;
                ((ICurve)tmpLine).ClosestPointTo((tmpNewEntPrec as Line).StartPoint, out t);
                if (((ICurve)tmpLine).PointAt(t).DistanceTo((tmpNewEntPrec as Line).StartPoint) <= iPrecision)
                {
                    (tmpNewEntPrec as Line).StartPoint.X = lstCA[lstCA.Count - 1].StartPoint.X;
                    (tmpNewEntPrec as Line).StartPoint.Y = lstCA[lstCA.Count - 1].StartPoint.Y;
                    lstCA.RemoveAt(lstCA.Count - 1);
                }
            }
        }

        /// <summary>
        /// Returns the chord from the first to the last point when every point lies within
        /// iTolerance of it, otherwise null; fewer than three points always give null.
        /// </summary>
        private static Line IsDeviationOK(List<Point3D> iListePoints, double iTolerance)
        {
            bool OKForABigDrift = true;
            if (iListePoints.Count >= 3)
            {
                Line li = new Line(iListePoints[0], iListePoints[iListePoints.Count - 1]);
                double t;
                foreach (Point3D ptO in iListePoints)
                {
                    ((ICurve)li).ClosestPointTo(ptO, out t);
                    if (((ICurve)li).PointAt(t).DistanceTo(ptO) > iTolerance)
                    {
                        OKForABigDrift = false;
                        break;
                    }
                }

                if (OKForABigDrift)
                    return li;
            }
            return null;
        }

        /// <summary>
        /// Overload that fits with AE true and discards the list of replaced curves.
        /// </summary>
        public static List<ICurve> ComputeAE_CA(List<ICurve> ilstCurves, double iPrecision)
        {
            List<ICurve> lstCurvesReplaceByCA = new List<ICurve>();
            return ComputeAE_CA(ilstCurves, iPrecision, ref lstCurvesReplaceByCA);
        }

        /// <summary>
        /// Replaces each CompositeCurve or LinearPath in LstCurves by its individual curves,
        /// inserted at the same position and in the same order, each given the container's color
        /// with the byEntity method. Scanning from the end means inserted pieces are not examined
        /// again.
        /// </summary>
        public static void ExplodeListCCurvesInListCurves(ref List<ICurve> LstCurves)
        {
            int i = LstCurves.Count;
            while (--i >= 0)
                if (LstCurves[i] is CompositeCurve)
                {
                    CompositeCurve toAdd = (CompositeCurve)LstCurves[i];
                    Color cp = toAdd.Color;
                    LstCurves.Remove(toAdd);
                    int j = i;
                    foreach (ICurve curv in toAdd.GetIndividualCurves())
                    {
                        (curv as Entity).Color = cp;
                        (curv as Entity).ColorMethod = colorMethodType.byEntity;
                        LstCurves.Insert(j++, curv);
                    }
                }
                else
                    if (LstCurves[i] is LinearPath)
                {
                    LinearPath toAdd = (LinearPath)LstCurves[i];
                    LstCurves.Remove(toAdd);
                    int j = i;
                    foreach (ICurve curv in toAdd.GetIndividualCurves())
                    {
                        (curv as Entity).Color = (toAdd as Entity).Color;
                        (curv as Entity).ColorMethod = colorMethodType.byEntity;
                        LstCurves.Insert(j++, curv);
                    }
                }
        }

        /// <summary>
        /// Splits elements into four quadrants around the centre of their combined XY bounding box,
        /// returned as lower-left, upper-left, lower-right, upper-right, and puts into lstBordGrid
        /// every element whose box straddles a centre line. A box lies entirely at or below a
        /// centre line, entirely above it, or straddles it, so each element lands in exactly one of
        /// the five lists. Each Ic must be an Entity with a bounding box.
        /// </summary>
        public static List<List<JointElement>> GridList(List<JointElement> LstJE, ref List<JointElement> lstBordGrid)
        {
            double xmin = double.MaxValue;
            double ymin = double.MaxValue;

            double xmax = double.MinValue;
            double ymax = double.MinValue;

            foreach (var item in LstJE)
            {
                Entity E = item.Ic as Entity;
                xmin = Math.Min(xmin, E.BoxMin.X);
                xmax = Math.Max(xmax, E.BoxMax.X);

                ymin = Math.Min(ymin, E.BoxMin.Y);
                ymax = Math.Max(ymax, E.BoxMax.Y);
            }

            double Sx = xmax - xmin;
            double Sy = ymax - ymin;

            lstBordGrid = new List<JointElement>();
            // Example with centre x = 5: a box from 4 to 6 straddles, one from 5 to 6 also
            // straddles since its minimum is not beyond the centre, and one from 5.1 to 6 goes to
            // a right quadrant.
            lstBordGrid = LstJE.Where(X => (X.Ic as Entity).BoxMax.X > Sx / 2 + xmin && (X.Ic as Entity).BoxMin.X <= Sx / 2 + xmin
                                        || (X.Ic as Entity).BoxMax.Y > Sy / 2 + ymin && (X.Ic as Entity).BoxMin.Y <= Sy / 2 + ymin).ToList();

            var Grid1 = LstJE.Where(X => (X.Ic as Entity).BoxMax.X <= Sx / 2 + xmin && (X.Ic as Entity).BoxMax.Y <= Sy / 2 + ymin).ToList();
            var Grid2 = LstJE.Where(X => (X.Ic as Entity).BoxMax.X <= Sx / 2 + xmin && (X.Ic as Entity).BoxMin.Y > Sy / 2 + ymin).ToList();
            var Grid3 = LstJE.Where(X => (X.Ic as Entity).BoxMin.X > Sx / 2 + xmin && (X.Ic as Entity).BoxMax.Y <= Sy / 2 + ymin).ToList();
            var Grid4 = LstJE.Where(X => (X.Ic as Entity).BoxMin.X > Sx / 2 + xmin && (X.Ic as Entity).BoxMin.Y > Sy / 2 + ymin).ToList();

            return new List<List<JointElement>> { Grid1, Grid2, Grid3, Grid4 };
        }

        /// <summary>
        /// Returns a new list in which every curve other than a line or point is replaced by a
        /// composite of lines through its vertices after regeneration at iPrecisionAE, keeping
        /// color, line type and their methods. Lines, points and non-curve entities are passed on
        /// as the same instances, and the replaced curves are regenerated in place.
        /// </summary>
        public static List<Entity> ComputeAE(List<Entity> ilstEntity, double iPrecisionAE)
        {
            List<Entity> lstResult = new List<Entity>();
            foreach (var item in ilstEntity)
            {
                if (item is ICurve)
                {
                    if ((item is Line) || (item is Point))
                    {
                        lstResult.Add(item);
                    }
                    else
                    {
                        item.Regen(iPrecisionAE);
                        // The vertex polyline is split into its individual segments, which form
                        // the composite.
                        var result = new CompositeCurve(new LinearPath(item.Vertices).GetIndividualCurves());
						result.Color = item.Color;
						result.ColorMethod = item.ColorMethod;
						result.LineTypeName = item.LineTypeName;
						result.LineTypeMethod = item.LineTypeMethod;
                        lstResult.Add(result);
                    }
                }
                else
                {
                    lstResult.Add(item);
                }
            }
            return lstResult;
        }

        /// <summary>
        /// Regenerates every curve entity of the model at preciRegen, skipping lines, regions and
        /// surfaces; other entities are left as they are.
        /// </summary>
        public static void RegenAllCurved(Model devDeptModel, double preciRegen)
        {
            foreach (var item in devDeptModel.Entities)
            {
                if (item is ICurve)
                    if (!(item is Line) && !(item is Region) && !(item is Surface))
                        item.Regen(preciRegen);
            }
        }

        /// <summary>
        /// Returns null for an empty input. Otherwise curves other than points are chained with
        /// iConnectPrecision, and each run, closed inputs included, is refitted by ComputeAE_CA in
        /// the mode that isolates every arc and wrapped in a composite with the run's color and
        /// line type. Points and non-curve entities come first in the result, unchanged, followed
        /// by one composite per run.
        /// </summary>
        public static List<Entity> ComputeCA(List<Entity> ilstEntity, double iConnectPrecision, double iPrecisionCA)
        {
            if (ilstEntity.Count() == 0)
                return null;

            List<JointElement> lstCurves = new List<JointElement>();
            List<Entity> lstEntity = new List<Entity>();
            foreach (var item in ilstEntity)
            {
                if (item is ICurve && !(item is Point)) // Problème des points non traité mis à gauche sans optimisé
                {
                    JointElement jE = new JointElement(item as ICurve);
                    lstCurves.Add(jE);
                    // SolidLine is true only when the entity has no line type name.
                    jE.SolidLine = false;
                    if (item.LineTypeName == null)
                        jE.SolidLine = true;
                }
                else
                    lstEntity.Add(item);
            }

            List<ICurve> LstCreateConnectedCurve = new List<ICurve>();

            // Above 50000 curves the chaining runs on each GridList quadrant first; the open runs
            // are then rewrapped together with the border elements and chained once more, so runs
            // cut at the quadrant limits can join.
            if (lstCurves.Count > 50000)
            {
                List<JointElement> LstForLGC = null;
                foreach (var item in GridList(lstCurves, ref LstForLGC))
                    LstCreateConnectedCurve.AddRange(CreateListeConnectedCurves(item, iConnectPrecision, true, null, false));


                lstCurves = new List<JointElement>();
                List<ICurve> LstClosedCourves = new List<ICurve>();
                // Open runs move from LstCreateConnectedCurve into lstCurves, with x--
                // compensating for the removal; closed runs stay as final results.
                for (int x = 0; x < LstCreateConnectedCurve.Count(); x++)
                {
                    var item = LstCreateConnectedCurve[x];
                    if (!item.IsClosed)
                    {
                        JointElement jE = new JointElement(item);
                        jE.Color = (item as Entity).Color;
                        jE.LineTypeName = (item as Entity).LineTypeName;
                        jE.SolidLine = true;
                        lstCurves.Add(jE);
                        LstCreateConnectedCurve.RemoveAt(x);
                        x--;
                    }
                    else
                        LstClosedCourves.Add(item);
                }

                // Border elements were not chained in the quadrant passes and join the open runs
                // for the second pass.
                lstCurves.AddRange(LstForLGC);

                LstCreateConnectedCurve.AddRange(CreateListeConnectedCurves(lstCurves, iConnectPrecision, true, null, false));
            }

            else
                LstCreateConnectedCurve = CreateListeConnectedCurves(lstCurves, iConnectPrecision, true, null, false);

            // traitement des [] droites pour les convertir en CCurve

            List<ICurve> lstCurvesReplaceByCA = new List<ICurve>();

            // Each run is exploded into its individual curves first, since ComputeAE_CA works on
            // consecutive single curves.
            foreach (var item in LstCreateConnectedCurve) // C : Ccurve en construction
            {           
                List<ICurve> CretassAE = new List<ICurve>();
                CretassAE.Add(item);
                ExplodeListCCurvesInListCurves(ref CretassAE);
                // AE false isolates every arc in its own group; the other stretches are split at
                // corners above 30 degrees before fitting.
                CompositeCurve Retassage = new CompositeCurve(ComputeAE_CA(CretassAE, iPrecisionCA, ref lstCurvesReplaceByCA, false));
                Retassage.Color = (item as Entity).Color;
                Retassage.ColorMethod = colorMethodType.byEntity;
                Retassage.LineTypeName = (item as Entity).LineTypeName;
                Retassage.LineTypeMethod = colorMethodType.byEntity;
                lstEntity.Add(Retassage);
            }

            return lstEntity;
        }

        /// <summary>
        /// Overload that fits with AE true, so only small, sharply bent arcs are isolated.
        /// </summary>
        public static List<ICurve> ComputeAE_CA(List<ICurve> ilstCurves, double iPrecision, ref List<ICurve> lstCurvesReplaceByCA)
        {
            return ComputeAE_CA(ilstCurves, iPrecision, ref lstCurvesReplaceByCA, true);
        }

        /// <summary>
        /// Cuts a connected list of curves into groups at features to keep, then fits each group
        /// with ComputeAE_CA_OldVersion. An arc forms its own group (as a clone) when AE is false,
        /// or in AE mode when its radius is under ten times iPrecision and it spans over 30
        /// degrees; a line forms its own group when it meets a neighbour at more than 30 degrees
        /// and both are longer than iPrecision. The list must not be empty.
        /// </summary>
        public static List<ICurve> ComputeAE_CA(List<ICurve> ilstCurves, double iPrecision, ref List<ICurve> lstCurvesReplaceByCA, bool AE)
        {
            List<List<ICurve>> lstOfSubListCurves = new List<List<ICurve>>();
            List<ICurve> lstSubCurves = new List<ICurve>();
            ICurve previousStartTangent = null;
            bool searchingClosedCurve = false;
            // A start within 0.01 of the last end marks the list as closed: the last curve then
            // acts as the first curve's predecessor and the first as the last one's successor, so
            // the corner at the seam is also found.
            if (ilstCurves[0].StartPoint.DistanceTo(ilstCurves.Last().EndPoint) < _Tolerance)
                searchingClosedCurve = true;

            if (searchingClosedCurve)
                previousStartTangent = ilstCurves.Last();


            int ind = 0;
            foreach (var item in ilstCurves)
            {
                ICurve NextItem;
                // ind is incremented before the test, so it indexes the curve after item.
                if ((ind += 1) < ilstCurves.Count())
                    NextItem = ilstCurves[ind];
                else
                    if (searchingClosedCurve)
                    NextItem = ilstCurves[0];
                else
                    NextItem = null;


                if (item is Arc)
                {
                    // Example in AE mode with iPrecision 0.1: an arc of radius 0.5 over 90 degrees
                    // is isolated, one of radius 2 stays in the current group.
                    if (!AE ||((item as Arc).Radius < iPrecision * 10 && (item as Arc).AngleInDegrees > 30))
                    {
                        if (lstSubCurves.Count() > 0)
                            lstOfSubListCurves.Add(lstSubCurves);

                        lstSubCurves = new List<ICurve>();

                        lstSubCurves.Add((item as Entity).Clone() as ICurve);
                        lstOfSubListCurves.Add(lstSubCurves);
                        lstSubCurves = new List<ICurve>();
                    }
                    else
                        lstSubCurves.Add(item);
                }
                else
                { 
                    // previousStartTangent holds the previous curve. Example: (0,0)-(1,0) followed
                    // by (1,0)-(1,1) turns 90 degrees, above π/6, so with iPrecision 0.01 the
                    // first line is isolated by the successor test below and the second by this
                    // predecessor test.
                    if (previousStartTangent != null && item is Line && item.Length()>iPrecision && previousStartTangent.Length()>iPrecision && Vector3D.AngleBetween(previousStartTangent.EndTangent, item.StartTangent) > Math.PI / 6)// préserver les petites arrêtes = angle de 30?
                    {
                        if (lstSubCurves.Count() > 0)
                            lstOfSubListCurves.Add(lstSubCurves);

                        lstSubCurves = new List<ICurve>();

                        lstSubCurves.Add((item as Entity).Clone() as ICurve);
                        lstOfSubListCurves.Add(lstSubCurves);
                        lstSubCurves = new List<ICurve>();
                    }
                    else if (NextItem != null && item is Line && item.Length() > iPrecision && NextItem.Length() > iPrecision && Vector3D.AngleBetween(NextItem.StartTangent, item.EndTangent) > Math.PI / 6)// préserver les petites arrêtes = angle de 30?
                    {
                        if (lstSubCurves.Count() > 0)
                            lstOfSubListCurves.Add(lstSubCurves);

                        lstSubCurves = new List<ICurve>();

                        lstSubCurves.Add((item as Entity).Clone() as ICurve);
                        lstOfSubListCurves.Add(lstSubCurves);
                        lstSubCurves = new List<ICurve>();
                    }
                    else
                        lstSubCurves.Add(item);
                }
                previousStartTangent = item;
            }

            // The last open group is flushed so its curves are not lost.
            if (lstSubCurves.Count() > 0)
                lstOfSubListCurves.Add(lstSubCurves);

            List<ICurve> lstCurveToConvert = new List<ICurve>();
            foreach (var item in lstOfSubListCurves)
            {
                if (item.Count() == 1)
                {
                    // A group of one curve is fitted only if it is a Curve, CompositeCurve or
                    // LinearPath; any other single curve is kept unchanged.
                    if (item[0] is Curve || item[0] is CompositeCurve || item[0] is LinearPath)
                        lstCurveToConvert.AddRange(ComputeAE_CA_OldVersion(item, iPrecision, ref lstCurvesReplaceByCA));
                    else
                        lstCurveToConvert.Add(item[0]);
                }
                else
                {
                    List<ICurve> qsdqs = ComputeAE_CA_OldVersion(item, iPrecision, ref lstCurvesReplaceByCA);
                    lstCurveToConvert.AddRange(qsdqs);
                }

            }

            return lstCurveToConvert;
        }

        /// <summary>
        /// Turns a chain of curves into fitted lines, arcs or a circle: the curves are sampled into
        /// one point list, near-straight middle points are dropped, then shapes are grown point by
        /// point from a start index and written out when the next point breaks them. When anything
        /// is produced the input curves are added to lstCurvesReplaceByCA; otherwise the input list
        /// itself is returned. The list must not be empty.
        /// </summary>
        public static List<ICurve> ComputeAE_CA_OldVersion(List<ICurve> ilstCurves, double iPrecision, ref List<ICurve> lstCurvesReplaceByCA)
        {
            // Zero precision means no fitting: the input list is returned as it is.
            if (iPrecision == 0)
                return ilstCurves;


            List<Point3D> lstPoints = new List<Point3D>();
            List<ICurve> lstResult = new List<ICurve>();
            var color = (ilstCurves[0] as Entity).Color;
            string LineType = (ilstCurves[0] as Entity).LineTypeName;

            int indice = 0;
            foreach (var item in ilstCurves)
            {
                indice++;
                (item as Entity).Regen(iPrecision / 10);
                var ltplst = (item as Entity).Vertices;
                lstPoints.AddRange(ltplst);
                // The last vertex of every curve except the final one is dropped, being taken as
                // the same point as the next curve's first vertex.
                if (indice < ilstCurves.Count())
                    lstPoints.RemoveAt(lstPoints.Count() - 1);
            }

            int i = lstPoints.Count;
            // Walks backwards removing the middle of three consecutive points where the path is
            // almost straight: Convexite gives the angle at the middle point between its
            // neighbours, π on a straight line, and the point goes when that angle is within
            // 0.0017 rad of π and the point lies within iPrecision of the chord. Example: (0,0),
            // (1,0.0005), (2,0) bend by 0.001 rad with a 0.0005 offset, so the middle point is
            // removed.
            while (--i > 1)
            {
                double az = Convexite(lstPoints[i - 1], lstPoints[i], lstPoints[i - 2]);
                az = Math.Abs(Math.PI - GModulo(az, 2 * Math.PI));
                if (az < 0.0017)
                {
                    Line li = new Line(lstPoints[i - 2], lstPoints[i]);
                    double t;
                    ((ICurve)li).ClosestPointTo(lstPoints[i - 1], out t);
                    if (((ICurve)li).PointAt(t).DistanceTo(lstPoints[i - 1]) <= iPrecision)
                        lstPoints.RemoveAt(i - 1);
                }
            }

            // Two remaining points give one straight line, returned with only its color set and
            // without recording the input in lstCurvesReplaceByCA.
            if (lstPoints.Count == 2)
            {
                Entity ln = new Line(lstPoints[0], lstPoints[1]);
                ln.Color = color;
                lstResult.Add(ln as ICurve);
                return lstResult;
            }


            // iBegin is the index where the current shape starts; lastArc holds the shape built in
            // the current step and actuel the last one that passed, which is written out when a
            // later step fails.
            int iBegin = 0;
            bool problem = false;
            Arc ARC = null;
            Entity lastArc = null;
            Entity actuel = null;
            bool endOperation = false;

            while (!endOperation)
            {
                // Each outer turn restarts from iBegin with a fresh point set; endOperation stays
                // true only when the inner loop runs out of points or writes the last segment
                // itself.
                endOperation = true;
                List<Point3D> cercle = new List<Point3D>(); // ensemble de points pour le cercle
                cercle.Add(lstPoints[iBegin]);
                lastArc = null;
                actuel = null;
                problem = false;
                for (int i1 = iBegin; i1 < lstPoints.Count - 1; i1++)
                {
                    cercle.Add(lstPoints[i1 + 1]);
                    if (lastArc != null)
                        actuel = lastArc;
                    lastArc = null;

                    ARC = null;
                    if (cercle.Count > 2)
                    {
                        // The bend at the newest interior point must stay within 0.5 rad (about 29
                        // degrees) of straight; a sharper turn ends the current shape.
                        double az = Convexite(cercle[cercle.Count - 2], cercle[cercle.Count - 1], cercle[cercle.Count - 3]);
                        if (Math.Abs(Math.PI - GModulo(az, 2 * Math.PI)) < 0.5)
                        {
                            // The arc goes through the first point, a middle point and the last
                            // point: with an even count the middle is the average of the two
                            // central points, so four points use the average of points 1 and 2;
                            // with an odd count, five points use point 2.
                            if (cercle.Count % 2 == 0)
                            {
                                Point3D pp = new Point3D((cercle[cercle.Count / 2 - 1].X + cercle[cercle.Count / 2].X) / 2, (cercle[cercle.Count / 2 - 1].Y + cercle[cercle.Count / 2].Y) / 2);
                                try
                                {
                                    ARC = new Arc(cercle[0], pp, cercle[cercle.Count - 1], false);
                                    lastArc = ARC;
                                }
                                catch
                                {
                                    // When the arc cannot be built and the points have come back
                                    // to the start, they form a loop: if the bend at the start is
                                    // also mild, pp is taken as opposite the start and a circle
                                    // whose diameter runs from the start to pp is returned at
                                    // once, together with any curves already in the result.
                                    if (cercle[0].DistanceTo(cercle[cercle.Count - 1]) < _Tolerance)
                                    {
                                        az = Convexite(cercle[0], cercle[1], cercle[cercle.Count - 2]);
                                        if (Math.Abs(Math.PI - GModulo(az, 2 * Math.PI)) < 0.5)
                                        {
                                            double r = (cercle[0].DistanceTo(pp) / 2);
                                            Circle cl = new Circle(new Point3D((cercle[0].X + pp.X) / 2, (cercle[0].Y + pp.Y) / 2), r);
                                            cl.Color = color;
                                            cl.LineTypeName = LineType;
                                            lstResult.Add(cl);

                                            return lstResult;
                                        }
                                    }
                                    else
                                        problem = true;

                                }
                            }
                            else
                            {
                                // Odd count: the central sampled point itself is used, with the
                                // same loop fallback as the even case.
                                Point3D pmilieu = new Point3D(cercle[cercle.Count / 2].X, cercle[cercle.Count / 2].Y);
                                try
                                {
                                    ARC = new Arc(cercle[0], pmilieu, cercle[cercle.Count - 1], false);
                                    lastArc = ARC;
                                }
                                catch
                                {
                                    if (cercle[0].DistanceTo(cercle[cercle.Count - 1]) < _Tolerance)
                                    {
                                        az = Convexite(cercle[0], cercle[1], cercle[cercle.Count - 2]);
                                        if (Math.Abs(Math.PI - GModulo(az, 2 * Math.PI)) < 0.5)
                                        {
                                            double r = (cercle[0].DistanceTo(pmilieu) / 2);
                                            Circle cl = new Circle(new Point3D((cercle[0].X + pmilieu.X) / 2, (cercle[0].Y + pmilieu.Y) / 2), r);
                                            cl.Color = color;
                                            cl.LineTypeName = LineType;
                                            lstResult.Add(cl);

                                            return lstResult;
                                        }
                                    }
                                    else
                                        problem = true;
                                }
                            }
                        }
                        else
                            problem = true;
                    }
                    // lastArc is set only when this step built an arc.
                    if (lastArc != null)
                    {
                        // With more than three points the arc must pass within iPrecision of every
                        // point and of the midpoint of every pair of consecutive points, so an arc
                        // that meets the points but bulges away between them fails.
                        if (cercle.Count > 3)
                        {
                            problem = false;
                            int i2 = 0;
                            foreach (var item in cercle)
                            {
                                if (Math.Abs(item.DistanceTo(ARC.Center) - ARC.Radius) > iPrecision)
                                {
                                    problem = true;
                                    break;
                                }
                                if (i2 < (cercle.Count - 1))
                                    if (Math.Abs((new Point3D((cercle[i2].X + cercle[i2 + 1].X) / 2, (cercle[i2].Y + cercle[i2 + 1].Y) / 2)).DistanceTo(ARC.Center) - ARC.Radius) > iPrecision)
                                    {
                                        problem = true;
                                        break;
                                    }
                                i2++;

                            }
                        }
                        else
                          if (cercle.Count == 3)
                        {
                            // With three points the arc passes through all of them by
                            // construction, so only the two chord midpoints are checked.
                            if (Math.Abs((new Point3D((cercle[0].X + cercle[1].X) / 2, (cercle[0].Y + cercle[1].Y) / 2)).DistanceTo(ARC.Center) - ARC.Radius) > iPrecision)
                                problem = true;
                            if (!problem && Math.Abs((new Point3D((cercle[1].X + cercle[2].X) / 2, (cercle[1].Y + cercle[2].Y) / 2)).DistanceTo(ARC.Center) - ARC.Radius) > iPrecision)
                                problem = true;
                        }

                        Line DetectedLine = IsDeviationOK(cercle, 0.008);

                        if (DetectedLine != null && problem)
                            lastArc = DetectedLine;

                        // A failed step writes actuel, merged first with a preceding collinear
                        // line, and restarts where actuel ends, count-2 points further on.
                        // Example: a shape from index 3 failing at five points writes the shape
                        // over indices 3 to 6 and restarts at 6.
                        if (problem)
                        {
                            // Shapes shorter than 1e-6 are not written.
                            if ((actuel as ICurve).Length() > 0.000001)
                            {
                                CASuppAlignedLine(actuel, ref lstResult, _Tolerance);
                                actuel.Color = color;
                                actuel.LineTypeName = LineType;
                                lstResult.Add(actuel as ICurve);
                            }
                            int indOld = iBegin;
                            iBegin += cercle.Count - 2;
                            // The start index always advances by at least one, so the outer loop
                            // cannot retry the same shape forever.
                            if (indOld == iBegin)
                                iBegin++;
                            endOperation = false;
                            break;
                        }
                        else
               
                        {
                            if (i1 == lstPoints.Count)
                            {
                                if ((lastArc as ICurve).Length() > 0.000001)
                                {
                                    CASuppAlignedLine(lastArc, ref lstResult, _Tolerance);
                                    lastArc.Color = color;
                                    lastArc.LineTypeName = LineType;
                                    lstResult.Add(lastArc as ICurve);
                                }
                                endOperation = true; // il n'y en a plus qui ne soit pas postionné
                            }

                        }
                    }
                    else
                    {
                        // A two-point set is a line; when its second point is the last point of
                        // the list it is written and fitting ends.
                        if (cercle.Count == 2)
                        {
                            actuel = new Line(cercle[0], (Point3D)cercle[1].Clone());
                            if (iBegin == lstPoints.Count - 2)
                            {
                                if ((actuel as ICurve).Length() > 0.000001)
                                {
                                    CASuppAlignedLine(actuel, ref lstResult, _Tolerance);
                                    actuel.Color = color;
                                    actuel.LineTypeName = LineType;
                                    lstResult.Add(actuel as ICurve);
                                }
                                endOperation = true;
                                break;
                            }
                        }
                        // A sharp bend or an arc that could not be built writes actuel and
                        // restarts as in the arc branch.
                        if (problem)
                            {
                                if ((actuel as ICurve).Length() > 0.000001)
                                {
                                    CASuppAlignedLine(actuel, ref lstResult, _Tolerance);
                                    actuel.Color = color;
                                    actuel.LineTypeName = LineType;
                                    lstResult.Add(actuel as ICurve);
                                }

                                int indOld = iBegin;
                                iBegin += cercle.Count - 2;
                                if (indOld == iBegin)
                                    iBegin++;
                                endOperation = false;
                                break;
                            }
                    }
                }
            }

            // The shape of the last successful step covers the tail of the point list and is
            // written after the loop.
            if (lastArc != null && (lastArc as ICurve).Length() > 0.000001)
            {
                lastArc.Color = color;
                lastArc.LineTypeName = LineType;
                lstResult.Add(lastArc as ICurve);
            }

            // A single arc whose ends are within 0.1 of each other is replaced by a full circle
            // with the same center and radius.
            if (lstResult.Count()==1)
            { 
                var f = lstResult[0];

                if (f is Arc && ((f as Arc).StartPoint.DistanceTo((f as Arc).EndPoint) < _RegenTolerance))
                {
                    var newc = new Circle((f as Arc).Center, (f as Arc).Radius);
                    lstResult.RemoveAt(0);
                    newc.Color = color;
                    newc.LineTypeName = LineType;
                    lstResult.Add(newc);
                }
            }


            // Only a non-empty result marks the input curves as replaced; an empty one hands back
            // the input unchanged.
            if (lstResult.Count() > 0)
            {
                lstCurvesReplaceByCA.AddRange(ilstCurves);
                return lstResult;
            }

            return ilstCurves;
        }

        /// <summary>
        /// Returns the element of pts nearest to thePt, ignoring null entries; pts must hold at
        /// least one non-null point, since Index would otherwise stay -1.
        /// </summary>
        private static Point3D NearTabPts(Point3D thePt, Point3D[] pts)
        {
            double mindist = Double.MaxValue;
            int Index = -1;

            for (int i = 0; i < pts.Length; i++)
            {
                if (pts[i] != (Point3D)null)
                {
                    double dist = thePt.DistanceTo(pts[i]);
                    if (dist < mindist)
                    {
                        mindist = dist;
                        Index = i;
                    }
                }
            }

            return pts[Index];
        }


        //une passe brutale pour des segments trop petits
        private static void CreateBridgeCleanContour(double BridgeWidth, List<ICurve> lstCurvCut, Line l0, Line l1
                                                        , ref List<ICurve> lstSubCurvs)
        {
            // Keeps in lstSubCurvs every piece of lstCurvCut that does not lie in the strip
            // between l0 and l1, which CreateBridge passes as two parallel lines BridgeWidth
            // apart. A point inside that strip is closer than BridgeWidth to both lines, so a
            // piece is dropped when its domain midpoint passes that test and both ends pass it
            // with 0.01 added. Example: lines at y = 2 and y = -2, BridgeWidth 4: a piece at y = 1
            // lies 1 and 3 away and is dropped, one at y = 5 lies 7 from the far line and is kept.
            double tt0, ptt0;
            foreach (var cC in lstCurvCut)
            {
                Point3D PointMil = cC.PointAt((cC.Domain.Mid));
                l0.Project(PointMil, out tt0);
                Point3D ptc0 = l0.PointAt(tt0);

                l1.Project(PointMil, out ptt0);
                Point3D ptc1 = l1.PointAt(ptt0);

                bool toBeCutt = false;
                if (ptc0.DistanceTo(PointMil) < BridgeWidth && ptc1.DistanceTo(PointMil) < BridgeWidth)
                {
                    l0.Project(cC.StartPoint, out tt0);
                    Point3D ptc00 = l0.PointAt(tt0);

                    l1.Project(cC.StartPoint, out ptt0);
                    ptc1 = l1.PointAt(ptt0);

                    // The added 0.01 lets ends lying on a cutting line still count as inside the
                    // strip.
                    if (ptc00.DistanceTo(cC.StartPoint) <= BridgeWidth + _Tolerance && ptc1.DistanceTo(cC.StartPoint) <= BridgeWidth + _Tolerance)
                    {
                        //dans le cas d'une question de précision sans correction de alignedLine
                        l0.Project(cC.EndPoint, out tt0);
                        Point3D ptc01 = l0.PointAt(tt0);
                        l1.Project(cC.EndPoint, out ptt0);
                        ptc1 = l1.PointAt(ptt0);

                        if (ptc01.DistanceTo(cC.EndPoint) <= BridgeWidth + _Tolerance && ptc1.DistanceTo(cC.EndPoint) <= BridgeWidth + _Tolerance)
                            toBeCutt = true;
                    }
                }

                if (!toBeCutt)
                    // on ajoute pas
                    lstSubCurvs.Add(cC);
            }


        }

        /*     Pocket pour sauter l'ile
        *      '1' Coupe la courbe en PtOnCurv[0]
        *      '2' Coupe la courbe en PtOnCurv[1]
        *      '3' Créée le pont
        *      '4' Ressort les trois courbes = CE3 + CE2 + CE1
        */
        //ptCurv = PT de CUrval pour le pont
        //BridgeWidth = profondeur de l'usinage

        //         CreateBridge : calculs intersections de la ligne normale au PGCHANTIER avec les externes et ecriture courbes
        public static List<ICurve> CreateBridge(Entity[] Ent, Point3D[] PtOnCurv, double BridgeWidth)
        {

            // Opens a bridge of width BridgeWidth across one or two contours between PtOnCurv[0]
            // and PtOnCurv[1]: two lines parallel to the segment joining them, offset by half the
            // width on each side, cut the contours, the pieces inside the strip are removed, the
            // two cut lines are added as red connectors and everything is chained again with
            // CreateListeConnectedCurves at 0.01. Returns null when either offset line misses
            // either contour. When Ent[0] and Ent[1] are the same object all four cut points split
            // that single entity.
            bool sameEntity = (Ent[0] == Ent[1]);


            //#2 effectue la coupe :
            // On calcul les courbes résultantes

            //PtOnCurv -> tangente à EntExt1 -> normale-> nouvelle point intersection ayant cassé mon secteur

            Vector3D u1 = new Vector3D(PtOnCurv[0], PtOnCurv[1]);
            // PerpendicularTo turns this seed into a direction perpendicular to u1, which is then
            // normalized and scaled to half the bridge width, so the two offset lines lie
            // BridgeWidth apart.
            Vector3D perpendiculaire = new Vector3D(1, 0, 0);
            perpendiculaire.PerpendicularTo(u1);
            perpendiculaire.Normalize();
            perpendiculaire *= (BridgeWidth) / 2.0;

            // u1 is not normalized, so each end of the offset line extends 100000 times the
            // distance between the two points beyond its point.
            var lineOutS = new Line(PtOnCurv[0] + perpendiculaire - u1 * 100000, PtOnCurv[1] + perpendiculaire + u1 * 100000);
            var intersectPoints = lineOutS.IntersectWith(Ent[0] as ICurve);
            var intersectPointsUn = lineOutS.IntersectWith(Ent[1] as ICurve);

            Line ptCut1 = null;
            Line ptCut2 = null;

            if (intersectPoints.Count() != 0 && intersectPointsUn.Count() != 0)
            {
                // Of several intersections, the one nearest PtOnCurv[0] on Ent[0] and the one
                // nearest PtOnCurv[1] on Ent[1] are joined.
                ptCut1 = new Line(NearTabPts(PtOnCurv[0], intersectPoints), NearTabPts(PtOnCurv[1], intersectPointsUn));
                ptCut1.Color = Color.Red;
                ptCut1.ColorMethod = colorMethodType.byEntity;
            }

            if (ptCut1 != null)
            {
                List<ICurve> lstSubCurvs = new List<ICurve>();
                var lineOutS2 = new Line(PtOnCurv[0] - perpendiculaire - u1 * 100000, PtOnCurv[1] - perpendiculaire + u1 * 100000);
                intersectPoints = lineOutS2.IntersectWith(Ent[0] as ICurve);
                intersectPointsUn = lineOutS2.IntersectWith(Ent[1] as ICurve);


                if (intersectPoints.Count() != 0 && intersectPointsUn.Count() != 0)
                {
                    ptCut2 = new Line(NearTabPts(PtOnCurv[0], intersectPoints), NearTabPts(PtOnCurv[1], intersectPointsUn));
                    ptCut2.Color = Color.Red;
                    ptCut2.ColorMethod = colorMethodType.byEntity;


                    lstSubCurvs.Add(ptCut1);
                    lstSubCurvs.Add(ptCut2);

                    // Ent[0] is split at the start points of both connectors, which lie on it; the
                    // end points lie on Ent[1] and are added here only when it is the same entity.
                    List<Point3D> li3ds = new List<Point3D>();
                    li3ds.Add(ptCut1.StartPoint);
                    li3ds.Add(ptCut2.StartPoint);

                    if (sameEntity)
                    {
                        li3ds.Add(ptCut1.EndPoint);
                        li3ds.Add(ptCut2.EndPoint);
                    }

                    ICurve[] curv;

                    (Ent[0] as ICurve).SplitBy(li3ds, out curv);

                    List<ICurve> lstCurvCut = curv.ToList();
                    // Pieces inside the strip are dropped; the rest join the connectors in
                    // lstSubCurvs.
                    CreateBridgeCleanContour(BridgeWidth, lstCurvCut, lineOutS, lineOutS2, ref lstSubCurvs);


                    if (!sameEntity)
                    {
                        li3ds = new List<Point3D>();
                        li3ds.Add(ptCut1.EndPoint);
                        li3ds.Add(ptCut2.EndPoint);
                        (Ent[1] as ICurve).SplitBy(li3ds, out curv); lstCurvCut = curv.ToList();
                        // The second contour is split at the connector end points and filtered the
                        // same way.
                        CreateBridgeCleanContour(BridgeWidth, lstCurvCut, lineOutS, lineOutS2, ref lstSubCurvs);
                    }

                    List<JointElement> lstJE = new List<JointElement>();
                    foreach (var item in lstSubCurvs)
                    {
                        JointElement jE = new JointElement(item);
                        lstJE.Add(jE);
                    }

                    // Connectors and remaining pieces are chained into composite curves at the
                    // fine tolerance.
                    return CreateListeConnectedCurves(lstJE, _Tolerance);
                }
            }
            return null;
        }
    }
}
