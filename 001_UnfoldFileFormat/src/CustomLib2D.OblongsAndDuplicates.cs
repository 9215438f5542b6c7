/*
 * Builds and cleans 2D profile geometry made of Eyeshot curves. A closed slot outline can be built
 * around an axis segment. A curve list can be cleaned by merging touching lines and arcs and
 * dropping duplicates. A closed contour can be sized by its largest extent. The cleanup edits the
 * caller's list in place and also returns a separate list of curves it flagged, so callers get two
 * results. Its distance tests all use 1.5 times the shared tolerance field.
 */
using log4net;
using ZalnoBex;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Text;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System.Windows.Forms;
using devDept.Eyeshot.Translators;
using UnfoldFileFormat;
using System.IO.Compression;
using System.Xml.Serialization;
using DraleRix;
using System.Net;
using UnfoldSettings;
using System.Security.Principal;

namespace UnfoldFileFormat
{
    public static partial class CustomLib2D
    {
        /// <summary>
        /// Copied from UserMode._dTolerance once, when the class is first initialized; because a
        /// double is copied by value, later changes to UserMode's value don't reach this field
        /// unless it is reassigned.
        /// </summary>
        public static double _dTolerance = UserMode._dTolerance;

        public static Segment3D segWeldLast = null;

        public static int iCptAngle = 0;
        /// <summary>
        /// Returns a closed obround whose straight sides run parallel to segAxis, half the width
        /// away on each side, and whose round caps reach half the width past each end, so the total
        /// length is the axis length plus dWidth. Example: axis (0,0,0)-(10,0,0), width 4, normal
        /// +Z gives v01 = (2,0,0), v01perp = (0,-2,0), caps through (-2,0) and (12,0), sides at y =
        /// ±2, overall 14 by 4.
        /// </summary>
        public static CompositeCurve CreateOblongInt(Segment3D segAxis, double dWidth, Vector3D vNormal)
        {
            double offset = dWidth / 2;

            Vector3D v01 = new Vector3D(segAxis.P0, segAxis.P1);
            v01.Length = offset;

            // The cross product of the axis direction and the normal lies in the drawing plane at
            // right angles to the axis. It needs an axis of non-zero length that is not parallel
            // to vNormal, or there is no sideways direction to scale.
            Vector3D v01perp = Vector3D.Cross(v01, vNormal);
            v01perp.Length = offset;

            // The cap apexes sit half the width beyond each end and are the middle points of the
            // three-point arcs below.
            Point3D a = segAxis.P0 - v01;
            Point3D b = segAxis.P1 + v01;

            Point3D c1 = segAxis.P0 + v01perp;
            Point3D c2 = segAxis.P0 - v01perp;

            Point3D d1 = segAxis.P1 + v01perp;
            Point3D d2 = segAxis.P1 - v01perp;

            // Pieces are ordered so each starts where the previous one ends: c1 to c2 round a, c2
            // to d2, d2 to d1 round b, then d1 back to c1, which closes the loop.
            Arc c2a = new Arc(c1, a, c2);
            Line c2d2 = new Line(c2, d2);
            Arc d2b = new Arc(d2, b, d1);
            Line d1c1 = new Line(d1, c1);

            return CreateCompositeCurve(new List<ICurve>() { c2a, c2d2, d2b, d1c1 });
        }

        /// <summary>
        /// Cleans lCurves in place and returns the curves it flags. The returned list can hold
        /// curves still in lCurves (flagged in the first pass) and curves already taken out (one of
        /// each coincident pair). Type tests compare the exact runtime type name, so subclasses of
        /// Line, Arc or Circle don't match.
        /// </summary>
        public static List<ICurve> DetectDuplicate(List<ICurve> lCurves)
        {
            // Every distance comparison below uses this widened tolerance; a shared tolerance of
            // 0.01 gives 0.015.
            double dStrictTolerance = _dTolerance * 1.5;

            List<ICurve> lCurvesToRemove = new List<ICurve>();
            // First pass: each entry is normalized or flagged without changing the list length, so
            // the indices stay stable during this loop.
            for (int i = 0; i < lCurves.Count(); i++)
            {
                if (lCurves[i].GetType().Name == "Curve")
                {
                    // Converted first so the Arc and Line tests below run on the converted result.
                    lCurves[i] = CustomLib2D.Convert(lCurves[i], _dTolerance);

                }

                //SPECIFIC REPAIR FOR DIMENSIONS DOUBLE SPLIT or ANGLE MEASURES
                if (lCurves[i].GetType().Name == "Arc")
                {
                    Arc a = lCurves[i] as Arc;
                    // Arcs with enough radius and sweep are kept. A closed one becomes a circle so
                    // the circle-pair test in the second pass can compare it.
                    if (a.Radius > UserMode._dMinRadius && a.AngleInDegrees > _dTolerance)
                    {
                        if (lCurves[i].IsClosed)
                        {
                            lCurves[i] = CustomLib2D.Circle(a);
                        }
                    }
                    else
                    {
                        // Reached for arcs at or below the minimum radius or with almost no sweep.
                        // A near-flat arc whose chord exceeds the strict tolerance becomes a
                        // straight line; anything else, including a small-radius arc of any larger
                        // sweep, is flagged.
                        if (a.AngleInDegrees < _dTolerance && a.StartPoint.DistanceTo(a.EndPoint) > dStrictTolerance)
                        {
                            lCurves[i] = new Line(a.StartPoint, a.EndPoint);
                        }
                        else
                        {
                            // Flagged only: the arc stays in lCurves and still takes part in the
                            // second pass.
                            lCurvesToRemove.Add(lCurves[i]);
                        }

                    }
                }
                else
                {
                    // Lines shorter than the strict tolerance are flagged only when the list holds
                    // more than four curves. Like flagged arcs, they stay in lCurves.
                    if (lCurves[i].GetType().Name == "Line" && lCurves[i].Length() < dStrictTolerance && lCurves.Count > 4)
                    {
                        lCurvesToRemove.Add(lCurves[i]);

                    }

                }

            }

            // Second pass: repeats a full pairwise scan until one scan makes no change. Every
            // change breaks out of both for loops and restarts, because removals and replacements
            // shift the indices under the loops.
            bool bLoop = true;
            while (bLoop)
            {
                bLoop = false;
                for (int index1 = 0; index1 < lCurves.Count(); index1++)
                {
                    // Each pair is visited twice, once in each role, so one-sided tests such as
                    // "end of first meets start of second" also catch the reverse order.
                    for (int index2 = 0; index2 < lCurves.Count(); index2++)
                    {
                        if (index1 != index2)
                        {
                            if (lCurves[index1].GetType().Name == "Line" && lCurves[index2].GetType().Name == "Line")
                            {

                                //COLINEAR AND CONSECUTIVE TEST
                                if (lCurves[index1].EndPoint.DistanceTo(lCurves[index2].StartPoint) < dStrictTolerance &&
                                     lCurves[index1].StartPoint.DistanceTo(lCurves[index2].EndPoint) < dStrictTolerance && lCurves.Count > 2 ||
                                    lCurves[index1].EndPoint.DistanceTo(lCurves[index2].EndPoint) < dStrictTolerance &&
                                     lCurves[index1].StartPoint.DistanceTo(lCurves[index2].StartPoint) < dStrictTolerance)
                                {
                                    //attention ça peut être un trou entier de 360 degrés
                                    bLoop = true;

                                    //L'element tolerable sans trou dans le resultat final
                                    ICurve iCurveToDelete = lCurves[index1];

                                    // Coincident lines, traced either way round. Because && binds
                                    // tighter than ||, the reversed-direction case needs more than
                                    // two curves in the list, while the same-direction case does
                                    // not. The first line is recorded and both leave lCurves.
                                    lCurvesToRemove.Add(iCurveToDelete);
                                    // index2 is removed by position and the other by reference,
                                    // because the RemoveAt shifts index1 down whenever index2 is
                                    // smaller.
                                    lCurves.RemoveAt(index2);
                                    lCurves.Remove(iCurveToDelete);

                                    break;
                                }

                                ICurve iCurve1 = lCurves[index1];
                                ICurve iCurve2 = lCurves[index2];

                                Segment3D segment31 = new Segment3D(iCurve1.StartPoint, iCurve1.EndPoint);
                                Segment3D segment32 = new Segment3D(iCurve2.StartPoint, iCurve2.EndPoint);

                                Segment3D segResult;
                                List<Segment3D> lSegResult;
                                // The straight chords of both lines go to
                                // AreColinearAndIntersected with the strict tolerance. When it
                                // reports a segResult, both lines are replaced by the segments in
                                // lSegResult.
                                AreColinearAndIntersected(segment31, segment32, out segResult, out lSegResult, dStrictTolerance);

                                if (segResult != null)
                                {
                                    // A list of exactly two lines with no returned pieces is left
                                    // alone, so the list is not emptied here. In that case the
                                    // scan falls through to the parallel tests.
                                    if (lCurves.Count != 2 || lSegResult.Count != 0)
                                    {
                                        bLoop = true;
                                        lCurves.Remove(iCurve1);
                                        lCurves.Remove(iCurve2);

                                        foreach (Segment3D seg in lSegResult)
                                        {
                                            lCurves.Add(new Line(seg.P0, seg.P1));
                                        }
                                        break;

                                    }

                                }

                                Vector3D v1 = new Vector3D(lCurves[index1].StartPoint, lCurves[index1].EndPoint);
                                Vector3D v2 = new Vector3D(lCurves[index2].StartPoint, lCurves[index2].EndPoint);

                                // Normalizing makes the comparison depend on direction only: lines
                                // of length 3 and 7 along +X both give (1,0,0).
                                v1.Normalize();
                                v2.Normalize();

                                //Detecter que les lignes sont paralleles
                                if (CustomLib3D.DistanceTo(v1, v2) < dStrictTolerance)
                                {
                                    //Ex "_ _": on passe à un "----" en remontant Start à End de curve2
                                    if (lCurves[index1].EndPoint.DistanceTo(lCurves[index2].StartPoint) < dStrictTolerance)
                                    {
                                        bLoop = true;
                                        // Same direction, with the first line's end touching the
                                        // second's start. They merge from the first start to the
                                        // second end, so (0,0)-(5,0) and (5,0)-(9,0) give
                                        // (0,0)-(9,0). The merged line takes index1's slot.
                                        lCurves[index1] = new Line(lCurves[index1].StartPoint, lCurves[index2].EndPoint);
                                        lCurves.RemoveAt(index2);
                                        break;
                                    }
                                    if (lCurves[index2].EndPoint.DistanceTo(lCurves[index1].StartPoint) < dStrictTolerance)
                                    {
                                        bLoop = true;
                                        // Mirror case: the second line ends where the first
                                        // starts, so the merge runs from the second's start to the
                                        // first's end.
                                        lCurves[index1] = new Line(lCurves[index2].StartPoint, lCurves[index1].EndPoint);
                                        lCurves.RemoveAt(index2);
                                        break;
                                    }
                                }
                                //Ex "_ _": on passe à un "----" à l'INVERSE
                                else if (CustomLib3D.DistanceTo(v1, -1 * v2) < dStrictTolerance)
                                {
                                    if (lCurves[index1].StartPoint.DistanceTo(lCurves[index2].StartPoint) < dStrictTolerance)
                                    {
                                        bLoop = true;
                                        // Opposite directions sharing a start point keep the far
                                        // ends: (5,0)-(9,0) and (5,0)-(0,0) give (0,0)-(9,0).
                                        lCurves[index1] = new Line(lCurves[index2].EndPoint, lCurves[index1].EndPoint);
                                        lCurves.RemoveAt(index2);
                                        break;
                                    }
                                    if (lCurves[index1].EndPoint.DistanceTo(lCurves[index2].EndPoint) < dStrictTolerance)
                                    {
                                        bLoop = true;
                                        // Opposite directions sharing an end point: (0,0)-(5,0)
                                        // and (9,0)-(5,0) give (0,0)-(9,0), keeping index1's
                                        // direction.
                                        lCurves[index1] = new Line(lCurves[index1].StartPoint, lCurves[index2].StartPoint);
                                        lCurves.RemoveAt(index2);
                                        break;
                                    }
                                }

                            }
                            else
                            {

                                if (lCurves[index1].GetType().Name == "Circle" && lCurves[index2].GetType().Name == "Circle")
                                {
                                    Circle c1 = lCurves[index1] as Circle;
                                    Circle c2 = lCurves[index2] as Circle;
                                    // Circles with matching centre and radius are both taken out
                                    // of lCurves, and neither is added to the returned list.
                                    if (c1.Center.DistanceTo(c2.Center) < dStrictTolerance && Math.Abs(c1.Radius - c2.Radius) < dStrictTolerance)
                                    {
                                        lCurves.Remove(c1);
                                        lCurves.Remove(c2);

                                        bLoop = true;

                                        break;
                                    }
                                }
                                else
                                {

                                    if (lCurves[index1].GetType().Name == "Arc" && lCurves[index2].GetType().Name == "Arc")
                                    {
                                        Arc a2 = lCurves[index2] as Arc;
                                        Arc a1 = lCurves[index1] as Arc;

                                        //Cas Arc identique -> supprimer l'un des deux
                                        if (a1.MidPoint.DistanceTo(a2.MidPoint) < dStrictTolerance)
                                        {
                                            //Les deux sont a la suite => enlever les deux
                                            if (lCurves[index1].EndPoint.DistanceTo(lCurves[index2].StartPoint) < dStrictTolerance && lCurves[index1].StartPoint.DistanceTo(lCurves[index2].EndPoint) < dStrictTolerance ||
                                                lCurves[index1].EndPoint.DistanceTo(lCurves[index2].EndPoint) < dStrictTolerance && lCurves[index1].StartPoint.DistanceTo(lCurves[index2].StartPoint) < dStrictTolerance)
                                            {
                                                //attention ça peut être un trou entier de 360 degrés
                                                bLoop = true;

                                                //L'element tolerable sans trou dans le resultat final
                                                ICurve iCurveToDelete = lCurves[index1];


                                                // Handled like coincident lines: arcs with matching
                                                // midpoints whose endpoints match in either
                                                // direction count as one. The first is recorded,
                                                // index2 goes by position and the first by
                                                // reference.
                                                lCurvesToRemove.Add(iCurveToDelete);

                                                lCurves.RemoveAt(index2);
                                                lCurves.Remove(iCurveToDelete);

                                                break;
                                            }
                                        }
                                        // Arcs on a shared centre with different midpoints are
                                        // candidates for joining. The radius is not compared
                                        // directly; touching endpoints around the same centre
                                        // imply it.
                                        if (a2.Center.DistanceTo(a1.Center) < dStrictTolerance &&
                                             a1.MidPoint.DistanceTo(a2.MidPoint) > dStrictTolerance)
                                        {
                                            if (a2.EndPoint.DistanceTo(a1.StartPoint) < dStrictTolerance)
                                            {
                                                bLoop = true;
                                                // If the other ends also meet, the two arcs cover a
                                                // full turn and a2 becomes a circle on its own
                                                // plane, centre and radius.
                                                if (a2.StartPoint.DistanceTo(a1.EndPoint) < dStrictTolerance)
                                                {
                                                    //Ex :
                                                    //          ___________
                                                    //        /             \
                                                    //        \__            /
                                                    //          __\_________/   
                                                    //        /
                                                    //a2      a1
                                                    lCurves[index2] = new Circle(a2.Plane, a2.Center, a2.Radius);
                                                }
                                                else
                                                {
                                                    //Les deux sont a la suite : idée = concatener
                                                    //Ex:a2 + a1 =>      ccw    / ccw        
                                                    //                /  <----  
                                                    //                 \        \
                                                    //                 /
                                                    lCurves[index2] = new Arc(a2.StartPoint, a2.EndPoint, a1.EndPoint);

                                                }

                                                // The joined curve is a three-point arc stored in
                                                // a2's slot, running from a2's start through the
                                                // junction to a1's end, so a1 is dropped.
                                                lCurves.RemoveAt(index1);

                                                break;
                                            }
                                            // Opposite touching order: a1 keeps its slot, extended
                                            // as an arc from its start through the junction to
                                            // a2's end, and a2 is dropped.
                                            if (a2.StartPoint.DistanceTo(a1.EndPoint) < dStrictTolerance)
                                            {
                                                bLoop = true;

                                                if (a2.EndPoint.DistanceTo(a1.StartPoint) < dStrictTolerance)
                                                {
                                                    //Ex : meilleur cas                 _______
                                                    //                                 /       \
                                                    //                                 \_       \
                                                    //lCurves[index1].StartPoint       _\      /
                                                    //                                   \    /
                                                    //  lCurves[index2].EndPoint      a2     \ /  a1   
                                                    //                                        lCurves[index1].EndPoint

                                                    lCurves[index1] = new Circle(a1.Plane, a1.Center, a1.Radius);
                                                }
                                                else
                                                {
                                                    //Ex:       a1     _______
                                                    //                         \
                                                    //  a1.StartPoint <-        \
                                                    //                       ->  /
                                                    //               a2     /   
                                                    //  a2.EndPoint

                                                    //Les deux sont a la suite : idée = concatener

                                                    lCurves[index1] = new Arc(a1.StartPoint, a1.EndPoint, a2.EndPoint);

                                                }

                                                lCurves.RemoveAt(index2);

                                                break;
                                            }

                                        }


                                    }


                                }
                            }
                        }

                    }
                    // Passes the inner break outward so the while loop restarts the scan from the
                    // first pair.
                    if (bLoop)
                    {
                        break;
                    }
                }
            }
            // The cleaned geometry is what now remains in lCurves; only the flagged curves are
            // returned.
            return lCurvesToRemove;
        }


        /// <summary>
        /// Returns 0 for null. A lone circle gives its exact diameter; any other contour gives the
        /// largest side of its bounding box.
        /// </summary>
        public static double GetDiameter(CompositeCurve cc)
        {
            //Rajout d'une variable de retour pour un cas specifique
            //_dRealDiameter est récupérer des que l'on est sur des cercles connexes
            double _dRealDiameter = 0;
            if (cc != null)
            {
                // Only a single-curve contour whose exact type is Circle takes this branch; a
                // circle split into arcs falls through to the bounding box.
                if (cc.CurveList.Count == 1 && cc.CurveList[0].GetType().Name == "Circle")
                {

                    Circle c = cc.CurveList[0] as Circle;
                    _dRealDiameter = c.Diameter;

                }

                //sinon boundingbox
                else
                {
                    CustomBoundingBox boundingBoxDetecter = new CustomBoundingBox(cc.CurveList);

                    List<double> lDiameter = new List<double>() { boundingBoxDetecter._dBoxSizeX, boundingBoxDetecter._dBoxSizeY, boundingBoxDetecter._dBoxSizeZ };
                    // Sorting ascending puts the largest extent at index 2, so box sizes 14, 4 and
                    // 0 become [0, 4, 14] and give 14, whatever axis it lies on.
                    lDiameter.Sort();
                    _dRealDiameter = lDiameter[2];
                }


            }

            return _dRealDiameter;

        }

        
      
    }
}
