/*
 * Cleans up lists of 2D curves and chamfer contours using distance tolerances taken from the
 * class-level _dTolerance and from UserMode. Simplify rewrites a curve list in place in three
 * stages. It first replaces or drops degenerate arcs and short lines. It then joins arc pairs into
 * circles and joins matching polycurves. Finally it removes duplicated lines, circles and arcs,
 * joins collinear lines, and joins adjacent arcs through Join; both merge loops rescan from the
 * start after every change and stop after a scan that changes nothing. The CleanChamferContour
 * overloads drop chamfered pieces that coincide with the other side and return the remaining
 * consecutive runs as separate contours, while NormalAt estimates a contour normal from the
 * tangents at a joint.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using UnfoldSettings;

namespace UnfoldFileFormat
{
    /// <summary>
    /// Bunch of functions to creating and customizing curves and arcs elements.
    /// </summary>
    public static partial class CustomLib2D
    {
        /// <summary>
        /// Rewrites lCurves in place, replacing elements by new entities or removing them. In every
        /// duplicate check, bDeleteDuplications set to true removes both copies, while false keeps
        /// one of them.
        /// </summary>
        public static void Simplify(ref List<ICurve> lCurves, bool bAnalyse = false, bool bDeleteDuplications = true)
        {
            bool bDone = true;

            Vector3D vec0;
            Vector3D vec1;

            // Most comparisons below use this widened tolerance; with _dTolerance = 0.01 it is
            // 0.015.
            double dSmallLinesTolerance = _dTolerance * 1.5;

            List<ICurve> lCurvesToRemove = new List<ICurve>();

            // Becomes true as soon as any line is kept in the first pass, and from then on it
            // turns off Arc-Circle joining for the whole list.
            bool bUseOnlySmallLines = false;

            // Type tests compare exact runtime type names, so an Arc never matches "Circle" and a
            // Circle never matches "Arc", even though the library lets an Arc be assigned to a
            // Circle (see Join).
            for (int i = 0; i < lCurves.Count; i++)               // remove all small arcs and lines
            {
                if (lCurves[i].GetType().Name == "Curve")
                {
                    // The converted result is tested by the checks that follow, so a conversion
                    // that yields an Arc or a Line is cleaned in this same pass.
                    lCurves[i] = Convert(lCurves[i], _dTolerance);
                }

                if (lCurves[i].GetType().Name == "Arc")
                {
                    Arc arcLocal = lCurves[i] as Arc;

                    // An arc is kept only if both its radius and its sweep are large enough; a
                    // closed arc of that kind is turned into a full Circle.
                    if (arcLocal.Radius > UserMode._dMinRadius
                        && arcLocal.AngleInDegrees > _dTolerance)
                    {
                        if (lCurves[i].IsClosed)
                        {
                            lCurves[i] = Circle(arcLocal);
                        }
                    }
                    else
                    {
                        // A tiny-angle arc whose chord is still long, for example 0.005° with a
                        // 3-unit chord, is replaced by the straight chord; any other degenerate
                        // arc is dropped.
                        if (arcLocal.AngleInDegrees < _dTolerance
                         && arcLocal.StartPoint.DistanceTo(arcLocal.EndPoint) > dSmallLinesTolerance)
                        {
                            lCurves[i] = new Line(arcLocal.StartPoint, arcLocal.EndPoint);
                        }
                        else
                        {
                            // Removal is deferred so that the indices of this for loop stay valid
                            // while it runs.
                            lCurvesToRemove.Add(lCurves[i]);
                        }
                    }
                }
                else if (lCurves[i].GetType().Name == "Line")
                {
                    // lCurves.Count is not yet reduced here because removals are deferred, so this
                    // compares against the original size; a list of four or fewer keeps its short
                    // lines.
                    if (lCurves[i].Length() < dSmallLinesTolerance && lCurves.Count > 4) //To handle some 4 small-edge polycurves  
                    {
                        lCurvesToRemove.Add(lCurves[i]);
                    }
                    else
                    {
                        bUseOnlySmallLines = true;
                    }
                }
            }
            foreach (ICurve iC in lCurvesToRemove)
            {
                lCurves.Remove(iC);
            }


            // Each join changes the list, so the code breaks out of both for loops and rescans
            // from index 0 until a full scan sets nothing.
            while (bDone)
            {
                bDone = false;

                for (int i = 0; i < lCurves.Count; i++)
                {
                    for (int j = 0; j < lCurves.Count; j++)
                    {
                        if (i != j)
                        {
                            #region Arc-Circle Joining
                            if (!bUseOnlySmallLines
                                && lCurves[i].GetType().Name == "Arc" && lCurves[j].GetType().Name == "Arc")
                            {
                                Arc a0 = lCurves[i] as Arc;
                                Arc a1 = lCurves[j] as Arc;

                                // Two arcs close into a circle when they share centre and radius,
                                // lie on different sides (midpoints apart), and meet at both ends.
                                // For example, the upper half from (10,0) to (-10,0) and the lower
                                // half from (-10,0) to (10,0) about the origin qualify.
                                if (a0.Center.DistanceTo(a1.Center) < dSmallLinesTolerance
                                &&
                                    Math.Abs(a0.Radius - a1.Radius) < dSmallLinesTolerance
                                && a0.MidPoint.DistanceTo(a1.MidPoint) > dSmallLinesTolerance &&
                                 (
                                    (a0.StartPoint.DistanceTo(a1.StartPoint) < dSmallLinesTolerance
                                    && a0.EndPoint.DistanceTo(a1.EndPoint) < dSmallLinesTolerance
                                    )
                                    ||
                                    (a0.StartPoint.DistanceTo(a1.EndPoint) < dSmallLinesTolerance
                                    && a0.EndPoint.DistanceTo(a1.StartPoint) < dSmallLinesTolerance)
                                    )
                                  )
                                     {
                                    // The circle is built from a0 alone; a1 only has to match it
                                    // within tolerance.
                                    Circle c = Circle(a0);

                                    lCurves.Remove(a0);
                                    lCurves.Remove(a1);
                                    lCurves.Add(c);

                                    bDone = true;
                                    // The list has changed, so the scan must restart rather than
                                    // go on with stale indices.
                                    break;
                                }
                            }
                            #endregion Arc-Circle Joining
                            #region Polycurve-Polycurve Joining
                            if (lCurves[i].GetType().Name == "Curve" && lCurves[j].GetType().Name == "Curve")
                            {
                                Curve c0 = lCurves[i] as Curve;
                                Curve c1 = lCurves[j] as Curve;

                                // Vertices may not be generated yet, and both the midpoint test
                                // and the concatenation below read them.
                                if (c0.Vertices == null)
                                {
                                    c0.Regen(dSmallLinesTolerance);
                                }

                                if (c1.Vertices == null)
                                {
                                    c1.Regen(dSmallLinesTolerance);
                                }

                                List<Point3D> lPoints = new List<Point3D>();

                                // The two curves run head to tail and close a loop between them.
                                if (c0.StartPoint.DistanceTo(c1.EndPoint) < dSmallLinesTolerance && c0.EndPoint.DistanceTo(c1.StartPoint) < dSmallLinesTolerance)
                                {
                                    // The middle vertex tells the curves apart; with 7 vertices,
                                    // index 3 is used.
                                    Point3D p0 = c0.Vertices[c0.Vertices.Count() / 2];
                                    Point3D p1 = c1.Vertices[c1.Vertices.Count() / 2];

                                    // This fixed 0.1 threshold does not scale with the tolerance;
                                    // within it the two curves count as the same path traced
                                    // twice.
                                    if (p0.DistanceTo(p1) < 0.1)
                                    {
                                        if (bDeleteDuplications)
                                        {
                                            lCurves.Remove(c0);
                                        }
                                        lCurves.Remove(c1);
                                    }
                                    else
                                    {
                                        // c1 starts where c0 ends, so appending c1's points after
                                        // c0's gives one continuous point sequence.
                                        lPoints.AddRange(c0.Vertices);
                                        lPoints.AddRange(c1.Vertices);

                                        // The new curve takes the higher of the two degrees.
                                        Curve c = new Curve(c0.Degree > c1.Degree ? c0.Degree : c1.Degree, lPoints.ToArray<Point3D>());

                                        lCurves.Remove(c0);
                                        lCurves.Remove(c1);
                                        lCurves.Add(c);
                                    }
                                    bDone = true;
                                    break;
                                }
                                // Both curves run from the same start to the same end, so one must
                                // be reversed before the two are chained.
                                if (c0.StartPoint.DistanceTo(c1.StartPoint) < dSmallLinesTolerance && c0.EndPoint.DistanceTo(c1.EndPoint) < dSmallLinesTolerance)
                                {
                                    Point3D p0 = c0.Vertices[c0.Vertices.Count() / 2];
                                    Point3D p1 = c1.Vertices[c1.Vertices.Count() / 2];

                                    if (p0.DistanceTo(p1) < 0.1)
                                    {
                                        if (bDeleteDuplications)
                                        {
                                            lCurves.Remove(c0);
                                        }
                                        lCurves.Remove(c1);
                                    }
                                    else
                                    {
                                        // c1 reversed runs from c1's end back to the shared start
                                        // point, and c0 then continues from there, so the chain
                                        // runs c1 end → start → c0 end.
                                        lPoints.AddRange(c1.Vertices);

                                        lPoints.Reverse();

                                        lPoints.AddRange(c0.Vertices);

                                        Curve c = new Curve(c0.Degree > c1.Degree ? c0.Degree : c1.Degree, lPoints.ToArray());

                                        lCurves.Remove(c0);
                                        lCurves.Remove(c1);
                                        lCurves.Add(c);
                                    }
                                    bDone = true;
                                    break;
                                }
                            }
                            #endregion Polycurve-Polycurve Joining
                        }
                    }

                    if (bDone)
                    {
                        break;
                    }
                }

                if (bDone)
                {
                    continue;
                }

                break;              // no more optimizing
            }

            // The second phase uses its own rescan loop, which has the same restart rule as the
            // first.
            bDone = true;

            while (bDone)
            {
                bDone = false;

                int i;
                int j;
                ICurve cRemove;
                ICurve cPipo;
                Segment3D segPipo;
                Segment3D segPipo2;
                List<Segment3D> lSegres;
                Arc a0;
                Arc a1;
                Circle c0;
                Circle c1;
                Circle arc;

                for (i = 0; i < lCurves.Count; i++)                        // finding intersecred segments
                {

                    // j starts after i, so each unordered pair is tested once, and the i != j test
                    // below always passes.
                    for (j = i + 1; j < lCurves.Count; j++)
                    {
                        if (i != j)
                        {
                            #region Line-Line Joining
                            // Two lines with the same end points, in either direction, are
                            // duplicates; the reversed case needs more than two curves in the
                            // list.
                            if (lCurves[i].GetType().Name == "Line" && lCurves[j].GetType().Name == "Line")
                            {
                                //If endpoints coincide then the lines are colinear. If length between them == 0 then they are identical
                                if (

                                    (   // lines with opposite direction

                                    (lCurves[i].EndPoint.DistanceTo(lCurves[j].StartPoint) < dSmallLinesTolerance
                                        && lCurves[i].StartPoint.DistanceTo(lCurves[j].EndPoint) < dSmallLinesTolerance && lCurves.Count > 2)
                                    ||
                                    // 2 lines, same direction and same direction (ie same starting point)
                                    (lCurves[i].EndPoint.DistanceTo(lCurves[j].EndPoint) < dSmallLinesTolerance
                                    && lCurves[i].StartPoint.DistanceTo(lCurves[j].StartPoint) < dSmallLinesTolerance))
                                )
                                {
                                    bDone = true;

                                    // j is removed by index first; because j > i, lCurves[i] is
                                    // unaffected, and it is then removed by reference only when
                                    // duplicates are deleted.
                                    cRemove = lCurves[i];                        // remove first
                                    lCurves.RemoveAt(j);
                                    if (!bDeleteDuplications)
                                    {
                                        break;
                                    }
                                    lCurves.Remove(cRemove);

                                    break;
                                }
                                cPipo = lCurves[i];
                                cRemove = lCurves[j];
                                segPipo = new Segment3D(cPipo.StartPoint, cPipo.EndPoint);
                                segPipo2 = new Segment3D(cRemove.StartPoint, cRemove.EndPoint);
                                // Receives Segres and the list lSegres for the two lines, both
                                // computed with the widened tolerance.
                                AreColinearAndIntersected(segPipo, segPipo2, out Segment3D Segres, out lSegres, dSmallLinesTolerance);

                                if (Segres != null)
                                {
                                    // If the list holds exactly two lines and lSegres is empty,
                                    // the pair is left as is. Otherwise both lines are replaced by
                                    // lines built from lSegres, plus one from Segres when
                                    // duplicates are kept.
                                    if (lCurves.Count != 2 || lSegres.Count != 0)
                                    {
                                        bDone = true;
                                        lCurves.Remove(cPipo);
                                        lCurves.Remove(cRemove);

                                        if (!bDeleteDuplications)
                                        {
                                            lCurves.Add(new Line(Segres.P0, Segres.P1));
                                        }
                                        foreach (Segment3D segres in lSegres)
                                        {
                                            lCurves.Add(new Line(segres.P0, segres.P1));
                                        }
                                        break;
                                    }
                                }

                                // Unit directions let direction be compared apart from length.
                                vec0 = new Vector3D(lCurves[i].StartPoint, lCurves[i].EndPoint);
                                vec1 = new Vector3D(lCurves[j].StartPoint, lCurves[j].EndPoint);
                                vec0.Normalize();
                                vec1.Normalize();
                                // Parallel lines that share an end point are collinear, so they
                                // can be merged without changing the shape. For example,
                                // (0,0)-(5,0) followed by (5,0)-(8,0) becomes (0,0)-(8,0).
                                if (CustomLib3D.DistanceTo(vec0, vec1) < dSmallLinesTolerance) // lines with same direction
                                {
                                    if (lCurves[i].EndPoint.DistanceTo(lCurves[j].StartPoint) < dSmallLinesTolerance)
                                    {
                                        bDone = true;
                                        // The merged line goes into slot i and j is removed; since
                                        // j > i, index i stays correct.
                                        lCurves[i] = new Line(lCurves[i].StartPoint, lCurves[j].EndPoint);
                                        lCurves.RemoveAt(j);
                                        break;
                                    }
                                    else if (lCurves[j].EndPoint.DistanceTo(lCurves[i].StartPoint) < dSmallLinesTolerance)
                                    {
                                        bDone = true;
                                        // The mirror case, where j comes before i: (5,0)-(8,0) as
                                        // i and (0,0)-(5,0) as j also give (0,0)-(8,0).
                                        lCurves[i] = new Line(lCurves[j].StartPoint, lCurves[i].EndPoint);
                                        lCurves.RemoveAt(j);
                                        break;
                                    }
                                }
                                // lines outwards
                                else if (CustomLib3D.DistanceTo(vec0, -1.0 * vec1) < dSmallLinesTolerance)
                                {
                                    // The lines point apart from a shared start. For example, i =
                                    // (2,0)-(5,0) and j = (2,0)-(0,0) give (0,0)-(5,0).
                                    if (lCurves[i].StartPoint.DistanceTo(lCurves[j].StartPoint) < dSmallLinesTolerance)
                                    {
                                        bDone = true;
                                        lCurves[i] = new Line(lCurves[j].EndPoint, lCurves[i].EndPoint);
                                        lCurves.RemoveAt(j);
                                        break;
                                    }
                                    else if (lCurves[i].EndPoint.DistanceTo(lCurves[j].EndPoint) < dSmallLinesTolerance)
                                    {
                                        bDone = true;
                                        // The lines point toward a shared end. For example, i =
                                        // (0,0)-(2,0) and j = (5,0)-(2,0) give (0,0)-(5,0).
                                        lCurves[i] = new Line(lCurves[i].StartPoint, lCurves[j].StartPoint);
                                        lCurves.RemoveAt(j);
                                        break;
                                    }
                                }
                            }
                            #endregion Line-Line Joining
                            #region Circle-Circle Joining
                            if (lCurves[i].GetType().Name == "Circle" && lCurves[j].GetType().Name == "Circle")
                            {
                                c0 = lCurves[i] as Circle;
                                c1 = lCurves[j] as Circle;

                                // Circles with the same centre and radius are duplicates. c0 is
                                // always removed, and c1 is also removed when duplicates are
                                // deleted.
                                if (c0.Center.DistanceTo(c1.Center) < dSmallLinesTolerance &&
                                 Math.Abs(c0.Radius - c1.Radius) < dSmallLinesTolerance)
                                {
                                    lCurves.Remove(c0);
                                    bDone = true;
                                    if (!bDeleteDuplications)
                                    {
                                        break;
                                    }
                                    lCurves.Remove(c1);
                                    break;
                                }
                            }
                            #endregion Circle-Circle Joining
                            #region Arc-Arc Joining
                            if (lCurves[i].GetType().Name == "Arc" && lCurves[j].GetType().Name == "Arc")
                            {
                                a0 = lCurves[i] as Arc;
                                a1 = lCurves[j] as Arc;

                                // Arcs with the same midpoint and end points, in either direction,
                                // are the same arc drawn twice.
                                if (a1.MidPoint.DistanceTo(a0.MidPoint) < dSmallLinesTolerance)
                                {
                                    if ((lCurves[i].EndPoint.DistanceTo(lCurves[j].StartPoint) < dSmallLinesTolerance && lCurves[i].StartPoint.DistanceTo(lCurves[j].EndPoint)
                                    < dSmallLinesTolerance) || (lCurves[i].EndPoint.DistanceTo(lCurves[j].EndPoint) < dSmallLinesTolerance && lCurves[i].StartPoint.DistanceTo(
                                     lCurves[j].StartPoint) < dSmallLinesTolerance))
                                    {
                                        bDone = true;
                                        cRemove = lCurves[i];
                                        lCurves.RemoveAt(j);
                                        if (!bDeleteDuplications)
                                        {
                                            break;
                                        }
                                        lCurves.Remove(cRemove);
                                        break;
                                    }
                                }

                                // Join returns null unless the arcs share a centre and meet end to
                                // start; a non-null result replaces a0 in slot i.
                                arc = Join(a0, a1, dSmallLinesTolerance);

                                if (arc != null)
                                {
                                    bDone = true;
                                    lCurves[i] = arc;
                                    lCurves.RemoveAt(j);
                                    break;
                                }
                            }
                            #endregion Arc-Arc Joining
                        }
                    }

                    if (bDone)
                    {
                        break;
                    }
                }
                if (bDone)
                {
                    bDone = true;
                    continue;
                }

                break;
            }
        }

        /// <summary>
        /// Returns a Circle when the arcs close a full circle, one of the inputs when arc2 turns
        /// back along arc1, a new three-point Arc spanning both when they continue each other, and
        /// null otherwise. The return type is Circle, which also holds an Arc.
        /// </summary>
        public static Circle Join(Arc arc1, Arc arc2, double dTolerance)
        {
            Circle cRes = null;

            // The arcs must share a centre and have midpoints apart; arcs with coinciding
            // midpoints are left to the duplicate test in Simplify.
            if (arc1 != null && arc2 != null
                && arc1.Center.DistanceTo(arc2.Center) < dTolerance)
                if (arc2.MidPoint.DistanceTo(arc1.MidPoint) > dTolerance)
                {
                    if (arc1.EndPoint.DistanceTo(arc2.StartPoint) < dTolerance)
                    {
                        if (arc1.StartPoint.DistanceTo(arc2.EndPoint) < dTolerance)
                        {
                            // The arcs meet at both ends, so together they cover the whole circle.
                            cRes = new Circle(arc1.Plane, arc1.Center, arc1.Radius);
                        }
                        else if (SameDirection(-1d * arc1.EndTangent, arc2.StartTangent))
                        {
                            // When the reversed end tangent of arc1 matches arc2's start tangent,
                            // arc2 turns back along arc1, and the input with the larger sweep is
                            // returned as is.
                            cRes = arc1.AngleInRadians > arc2.AngleInRadians ? arc1 : arc2;
                        }
                        else
                        {
                            // The arc runs through arc1's start, the joint and arc2's end. For
                            // example, quarter arcs (10,0)-(0,10) and (0,10)-(-10,0) about the
                            // origin give the half circle through (10,0), (0,10) and (-10,0).
                            cRes = new Arc(arc1.StartPoint, arc1.EndPoint, arc2.EndPoint, false);
                        }
                    }
                    else if (arc1.StartPoint.DistanceTo(arc2.EndPoint) < dTolerance)
                    {
                        if (arc1.EndPoint.DistanceTo(arc2.StartPoint) < dTolerance)
                        {
                            cRes = new Circle(arc2.Plane, arc2.Center, arc2.Radius);
                        }
                        else if (SameDirection(arc1.StartTangent, -1d * arc2.EndTangent))
                        {
                            cRes = arc1.AngleInRadians > arc2.AngleInRadians ? arc1 : arc2;
                        }
                        else
                        {
                            // Mirror case where arc2 comes first: the new arc runs from arc2's
                            // start, through the joint at arc2's end, to arc1's end.
                            cRes = new Arc(arc2.StartPoint, arc2.EndPoint, arc1.EndPoint, false);
                        }
                    }
                }
            // Null means the arcs could not be joined, and the caller leaves both in place.
            return cRes;
        }

        /// <summary>
        /// Walks the chamfered contour in order and drops each curve that lies on the translated
        /// other side. The curves kept between dropped ones become separate composite curves, so
        /// curves A, B, C, D with B dropped give [A] and [C, D]. Returns an empty list if either
        /// input is null.
        /// </summary>
        public static List<CompositeCurve> CleanChamferContour(CompositeCurve ccChamfered, CompositeCurve ccOtherSideTranslated)
        {
            List<CompositeCurve> lRes = new List<CompositeCurve>();

            // End point matching here is ten times looser than _dTolerance, while the containment
            // test below uses UserMode._dChamferTolerance.
            double dChamferTolerance = 10.0 * _dTolerance;

            if (ccChamfered != null && ccOtherSideTranslated != null)
            {
                List<ICurve> lICChamfered = ccChamfered.CurveList;
                List<ICurve> lICOther = ccOtherSideTranslated.CurveList;

                List<ICurve> lCurve = new List<ICurve>();

                bool bRemove;
                bool bInsideStart;
                bool bInsideEnd;
                Segment3D segPipoOther;

                foreach (ICurve icChamfered in lICChamfered)
                {
                    bRemove = false;
                    foreach (ICurve icOther in lICOther)
                    {
                        if ((icChamfered.StartPoint.DistanceTo(icOther.StartPoint) < dChamferTolerance && icChamfered.EndPoint.DistanceTo(icOther.EndPoint) < dChamferTolerance)
                            || (icChamfered.StartPoint.DistanceTo(icOther.EndPoint) < dChamferTolerance && icChamfered.EndPoint.DistanceTo(icOther.StartPoint) < dChamferTolerance))
                        {
                            //2 edges, same position
                            bRemove = true;
                            break;
                        }
                        else if (icChamfered is Line && icOther is Line)
                        {
                            //2 segments 'inside' another segment
                            segPipoOther = new Segment3D(icOther.StartPoint, icOther.EndPoint);
                            // A chamfered line counts as covered when both its end points lie on
                            // one line of the other side.
                            bInsideStart = IsInsideSeg(icChamfered.StartPoint, segPipoOther, UserMode._dChamferTolerance);
                            bInsideEnd = IsInsideSeg(icChamfered.EndPoint, segPipoOther, UserMode._dChamferTolerance);
                            if (bInsideStart && bInsideEnd)
                            {
                                bRemove = true;
                                break;
                            }
                        }
                    }

                    if (bRemove)
                    {
                        // A dropped curve closes the current run; a run is emitted only if it
                        // holds at least one curve.
                        if (lCurve.Count > 0)
                        {
                            lRes.Add(CreateCompositeCurve(lCurve));
                            lCurve.Clear();
                        }
                    }
                    else
                    {
                        lCurve.Add(icChamfered);
                    }
                }

                // Emits the trailing run. Runs at the two ends of the list stay separate here even
                // when the contour is closed.
                if (lCurve.Count > 0)
                {
                    lRes.Add(CreateCompositeCurve(lCurve));
                }
            }
            return lRes;
        }

        /// <summary>
        /// Same splitting as the CompositeCurve overload, on CustomEdge lists. End points match
        /// within _dTolerance rather than ten times it, and edge type comes from IEdgeType. Each
        /// run keeps the chamfered contour's ContourType.
        /// </summary>
        public static List<CustomContour> CleanChamferContour(CustomContour ccChamfered, CustomContour ccOtherSideTranslated)
        {
            List<CustomContour> lRes = new List<CustomContour>();

            if (ccChamfered != null && ccOtherSideTranslated != null)
            {
                List<CustomEdge> lEdChamfered = ccChamfered.Edges;
                List<CustomEdge> lEdOther = ccOtherSideTranslated.Edges;

                List<CustomEdge> lEdges = new List<CustomEdge>();

                bool bRemove;
                bool bInsideStart;
                bool bInsideEnd;
                Segment3D segPipoOther;

                foreach (CustomEdge cEdChamfered in lEdChamfered)
                {
                    bRemove = false;
                    foreach (CustomEdge cEdOther in lEdOther)
                    {
                        if ((cEdChamfered.P0.DistanceTo(cEdOther.P0) < _dTolerance && cEdChamfered.P1.DistanceTo(cEdOther.P1) < _dTolerance)
                            || (cEdChamfered.P0.DistanceTo(cEdOther.P1) < _dTolerance && cEdChamfered.P1.DistanceTo(cEdOther.P0) < _dTolerance))
                        {
                            //2 edges, same position
                            bRemove = true;
                            break;
                        }
                        else if (cEdChamfered.IEdgeType == EdgeType.Line && cEdOther.IEdgeType == EdgeType.Line)
                        {
                            //2 segments 'inside' another segment
                            segPipoOther = new Segment3D(cEdOther.P0, cEdOther.P1);
                            bInsideStart = IsInsideSeg(cEdChamfered.P0, segPipoOther, UserMode._dChamferTolerance);
                            bInsideEnd = IsInsideSeg(cEdChamfered.P1, segPipoOther, UserMode._dChamferTolerance);
                            if (bInsideStart && bInsideEnd)
                            {
                                bRemove = true;
                                break;
                            }
                        }
                    }

                    if (bRemove)
                    {
                        if (lEdges.Count > 0)
                        {
                            lRes.Add(new CustomContour(lEdges, ccChamfered.ContourType));
                            lEdges.Clear();
                        }
                    }
                    else
                    {
                        lEdges.Add(cEdChamfered);
                    }
                }

                if (lEdges.Count > 0)
                {
                    // If the last run ends where the first run starts, the two are one run split
                    // by the wrap-around of a closed contour. For example, edges E0 to E4 with E2
                    // dropped give [E3, E4, E0, E1] instead of two runs.
                    if (lRes.Count > 0 && lRes[0].Edges.Count > 0 && lRes[0].Edges[0].P0.DistanceTo(lEdges.Last().P1) < _dTolerance)
                    {
                        List<CustomEdge> lEds = new List<CustomEdge>();
                        lEds.AddRange(lEdges);
                        // The trailing edges go first so that the merged run stays in traversal
                        // order.
                        lEds.AddRange(lRes[0].Edges);

                        lRes[0] = new CustomContour(lEds, ccChamfered.ContourType);
                    }
                    else
                    {
                        lRes.Add(new CustomContour(lEdges, ccChamfered.ContourType));
                    }
                }
            }
            return lRes;
        }

        /// <summary>
        /// Create a new line from the given points, falling back on the curve's own end points.
        /// </summary>
        /// <param name="inCurve"></param>
        /// <param name="pStart"></param>
        /// <param name="pEnd"></param>
        /// <returns></returns>
        private static ICurve Modify(ICurve inCurve, Point3D pStart, Point3D pEnd)
        {
            ICurve cOut = inCurve;

            if (inCurve != null)
            {
                // Only a Line is rebuilt; any other curve type comes back as the same object, and
                // a null input returns null.
                if (inCurve.GetType().Name == "Line")
                {
                    Point3D p0 = pStart != null ? pStart : inCurve.StartPoint;
                    Point3D p1 = pEnd != null ? pEnd : inCurve.EndPoint;
                    cOut = new Line(p0, p1);
                }
            }
            return cOut;
        }

        /// <summary>
        /// Try to approximate the normal direction using derivative of the shape at the closer point to the given point.
        /// </summary>
        /// <param name="cc"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        public static Vector3D NormalAt(CompositeCurve cc, Point3D point)
        {
            Vector3D nAt = null;
            if (cc != null && point != null)
            {

                // A lone circle's normal is the Z axis of its plane, whatever point is given.
                if (cc.CurveList.Count == 1 && cc.CurveList[0].GetType().Name == "Circle")
                {
                    Circle c = cc.CurveList[0] as Circle;

                    nAt = c.Plane.AxisZ;
                }
                else
                {
                    int index = -1;
                    // Curves whose end points are all 10000 or more away from the point are never
                    // picked, and the method then returns null.
                    double minDist = 10000;

                    for (int i = 0; i < cc.CurveList.Count; i++)
                    {
                        // Only end points are compared, so the chosen joint is the end of curve
                        // index and the start of the curve after it.
                        double dist = cc.CurveList[i].EndPoint.DistanceTo(point);
                        if (dist < minDist)
                        {
                            index = i;
                            minDist = dist;
                        }
                    }

                    Vector3D v0 = null;
                    Vector3D v1 = null;

                    if (index > -1)
                    {
                        v0 = cc.CurveList[index].EndTangent;

                        // The next curve wraps to 0 after the last one, so a closed contour is
                        // treated as cyclic.
                        int i2 = (index < cc.CurveList.Count - 1) ? index + 1 : 0;

                        // A zero cross product means the tangents are parallel, as at a straight
                        // joint. The loop moves on to later curves cyclically, up to Count
                        // attempts, ending with the chosen curve itself.
                        for (int i = 0; i < cc.CurveList.Count; i++)
                        {
                            v1 = cc.CurveList[i2].StartTangent;

                            // The sign follows the turn from v0 to v1: leaving along +X and
                            // continuing along +Y gives +Z.
                            nAt = Vector3D.Cross(v0, v1);

                            if (nAt != null && !nAt.IsZero)
                            {
                                // Only a non-zero cross product is normalized and kept as the unit
                                // normal.
                                nAt.Normalize();
                                break;
                            }

                            i2 = (i2 < cc.CurveList.Count - 1) ? i2 + 1 : 0;
                        }
                    }
                }
            }

            return nAt;
        }
    }
}
