/*
 * Removes duplicated and overlapping edges from sets of 2D curves that arrive as whole contours or
 * as loose entities, then rebuilds what is left into CompositeCurve outlines. Both
 * DeleteDuplicates overloads split the input into groups, one per CompositeCurve and one per loose
 * curve, turn generic Curve objects into Line or other specific types, and call a
 * DeleteDuplicatesSub variant repeatedly. Each of those calls merges at most one pair of groups
 * that share edges, and the loop stops when a pass merges nothing or only one group is left.
 * Merged leftovers are rechained by CheckNewHoles, and the final groups become composites, with
 * open ones paired up when their union closes. Comparisons use the shared UserMode._dTolerance,
 * except CheckNewHoles, which is called with a fixed 0.1. DeleteDuplicatesOLD works on one flat
 * list, and GetMaximizedArc grows a single arc by absorbing arcs that continue it.
 */
namespace UnfoldFileFormat
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using UnfoldSettings;
    using devDept.Eyeshot.Entities;
    using devDept.Geometry;
    using System.Windows.Forms;

    public static partial class MathUtils
    {
        // Questa funzione elimina le entità duplicate e crea CompositeCurve con le rimanenti.
        // Se bRemoveAll == true vuol dire che la lista originale doveva avere taglio e riga continua uuntili.
        // Si dovrà quindi avere o un'unica CompositeCurve che sarà un contorno, oppure piu' CompositeCurve che dovranno essere tutti 
        // contenuti nell'unica CompositeCurve (contorno), che è la prima composta dalle CompositeCurve di lCCurves.
        public static int DeleteDuplicates(List<ICurve> lCCurves, out List<ICurve> lOutCurves, bool bRemoveAll)
        {
            // The output list is created before any check, so callers always get a non-null list;
            // an empty input returns -1 with that list empty.
            lOutCurves = new List<ICurve>();

            if (lCCurves.Count == 0)
            {
                return -1;
            }

            // Global tolerance used by every endpoint and midpoint comparison in the duplicate
            // passes below.
            double dTol = UserMode._dTolerance;

            List<ICurve> lTmpCurves = new List<ICurve>();
            List<List<ICurve>> llCurves = new List<List<ICurve>>();

            CompositeCurve ccTmp;
            // Each CompositeCurve becomes one group holding its CurveList, and any other curve
            // becomes a group of one, so a group stands for a contour that DeleteDuplicatesSub
            // compares against the others. Example: input [contour of 4 lines, loose arc] gives
            // two groups of sizes 4 and 1.
            for (int i = 0; i < lCCurves.Count; i++)
            {
                // The test uses the exact runtime type name, so a subclass of CompositeCurve falls
                // into the single-curve branch.
                if (lCCurves[i].GetType().Name == "CompositeCurve")
                {
                    ccTmp = lCCurves[i] as CompositeCurve;
                    llCurves.Add(ccTmp.CurveList);
                } else
                {
                    lTmpCurves = new List<ICurve>();
                    lTmpCurves.Add(lCCurves[i]);
                    llCurves.Add(lTmpCurves);
                }
            }

            List<List<int>> llIndex = new List<List<int>>();

            // Le curve promuovibili vanno promosse!
            for (int i = 0; i < llCurves.Count; i++)
            {
                lTmpCurves = llCurves[i];
                llIndex.Add(new List<int>());
                // Entries whose runtime type is exactly Curve are replaced in place: a straight
                // one becomes a Line, otherwise Promote is tried and its result is kept when
                // non-null. DeleteDuplicatesSub only compares pairs with the same type name, so a
                // straight edge stored as a generic Curve would never match a Line.
                for (int j = 0; j < lTmpCurves.Count; j++)
                {
                    if(lTmpCurves[j].GetType().Name == "Curve")
                    {
                        Curve cTmp = lTmpCurves[j] as Curve;
                        if(cTmp.IsLine)
                        {
                            lTmpCurves[j] = new Line(cTmp.StartPoint, cTmp.EndPoint);
                        } else
                        {
                            var lTmp = cTmp.Promote();
                            if(lTmp!=null)
                            {
                                lTmpCurves[j] = lTmp;
                            }
                        }
                    }
                }
            }

            bool cont = true;

            List<List<ICurve>> llOut = new List<List<ICurve>>();

            // Each call merges at most one pair of groups and returns true if it did, so calls
            // repeat until one returns false or a single group remains. Example: contours A, B and
            // C, where A shares an edge with B and B shares one with C, need more than one pass.
            while (cont && llCurves.Count > 1)
            {
                // bRemoveAll decides whether the matched edges of the earlier group are dropped as
                // well or kept; see the four-argument DeleteDuplicatesSub.
                cont = DeleteDuplicatesSub(llCurves, out llOut, dTol, bRemoveAll);
                llCurves = llOut;
            }

            // With bRemoveAll the remaining groups are expected to form contours: closed ones are
            // emitted as they are and open ones are paired up below.
            if (bRemoveAll)
            {
                // Come prima cosa creo i CompositeCurve.
                List<List<ICurve>> llCompositeCurves = new List<List<ICurve>>();
                for (int i = 0; i < llCurves.Count; i++)
                {
                    ccTmp = CustomLib2D.CreateCompositeCurve(llCurves[i]);
                    if (CustomLib2D.IsClosedCurve(ccTmp))
                    {
                        lOutCurves.Add(ccTmp);
                    }
                    else
                    {
                        llCompositeCurves.Add(llCurves[i]);
                    }
                }

                // Ora unisco quelle rimaste (che non sono chiuse) insieme.
                for (int i = 0; i < llCompositeCurves.Count; i++)
                {
                    // ccTmp is reset before the inner loop and after every failed try, so
                    // afterwards it is non-null only when group i plus some later group j closed
                    // up; j is then removed so it is not emitted again. Example: open groups [P,
                    // Q, R] where P+R closes give the outputs P+R and Q, and a group without a
                    // partner is emitted alone as an open composite.
                    ccTmp = null;
                    for (int j = i + 1; j < llCompositeCurves.Count; j++)
                    {
                        List<ICurve> tmpList = new List<ICurve>();
                        tmpList.AddRange(llCompositeCurves[i]);
                        tmpList.AddRange(llCompositeCurves[j]);
                        ccTmp = CustomLib2D.CreateCompositeCurve(tmpList);
                        if (CustomLib2D.IsClosedCurve(ccTmp))
                        {
                            llCompositeCurves.RemoveAt(j);
                            break;
                        }
                        ccTmp = null;
                    }
                    if (ccTmp == null)
                    {
                        lOutCurves.Add(CustomLib2D.CreateCompositeCurve(llCompositeCurves[i]));
                    }
                    else
                    {
                        lOutCurves.Add(ccTmp);
                    }
                }
            } else
            {
                // La lista di partenza aveva piu' parti disgiunte, quindi vanno tutte create e non unite insieme.
                foreach(var lTmp in llCurves)
                {
                    // A group of one is returned as the curve itself rather than wrapped in a
                    // composite, so in this mode callers can get Line, Arc or other curve types
                    // back.
                    if(lTmp.Count==1)
                    {
                        lOutCurves.Add(lTmp[0]);
                    } else
                    {
                        lOutCurves.Add(CustomLib2D.CreateCompositeCurve(lTmp));
                    }
                }
            }


            // 0 is returned for any non-empty input, whether or not anything was removed.
            return 0;
        }

        // Questa funzione elimina le entità duplicate e crea CompositeCurve con le rimanenti.
        public static int DeleteDuplicates(List<ICurve> lCCurves, out List<CompositeCurve> lOutCurves)
        {
            // Unlike the other overload, this one returns -1 both on empty input and when no pass
            // removed anything, leaving the output empty; that includes a single-group input, for
            // which the loop below never runs.
            lOutCurves = new List<CompositeCurve>();

            if (lCCurves.Count == 0)
            {
                return -1;
            }

            double dTol = UserMode._dTolerance;

            List<ICurve> lTmpCurves = new List<ICurve>();
            List<List<ICurve>> llCurves = new List<List<ICurve>>();

            CompositeCurve ccTmp;
            // Grouping and promotion repeat the other overload: one group per CompositeCurve or
            // loose curve, with generic Curve entries turned into Line or a promoted type so that
            // type-name matching works.
            for (int i = 0; i < lCCurves.Count; i++)
            {
                if (lCCurves[i].GetType().Name == "CompositeCurve")
                {
                    ccTmp = lCCurves[i] as CompositeCurve;
                    llCurves.Add(ccTmp.CurveList);
                }
                else
                {
                    lTmpCurves = new List<ICurve>();
                    lTmpCurves.Add(lCCurves[i]);
                    llCurves.Add(lTmpCurves);
                }
            }

            List<List<int>> llIndex = new List<List<int>>();

            // Le curve promuovibili vanno promosse!
            for (int i = 0; i < llCurves.Count; i++)
            {
                lTmpCurves = llCurves[i];
                llIndex.Add(new List<int>());
                for (int j = 0; j < lTmpCurves.Count; j++)
                {
                    if (lTmpCurves[j].GetType().Name == "Curve")
                    {
                        Curve cTmp = lTmpCurves[j] as Curve;
                        if (cTmp.IsLine)
                        {
                            lTmpCurves[j] = new Line(cTmp.StartPoint, cTmp.EndPoint);
                        }
                        else
                        {
                            var lTmp = cTmp.Promote();
                            if (lTmp != null)
                            {
                                lTmpCurves[j] = lTmp;
                            }
                        }
                    }
                }
            }

            bool cont = true;

            List<List<ICurve>> llOut = null;
            bool bDeleted = false;

            // The three-argument DeleteDuplicatesSub drops the matched edges of both groups;
            // bDeleted records whether any pass merged something.
            while (cont && llCurves.Count > 1)
            {
                cont = DeleteDuplicatesSub(llCurves, out llOut, dTol);
                llCurves = llOut;
                if(cont)
                {
                    bDeleted = true;
                }
            }

            if (!bDeleted)
            {
                return -1;
            }

            // Come prima cosa creo i CompositeCurve.
            List<List<ICurve>> llCompositeCurves = new List<List<ICurve>>();
            // Closed composites go straight to the output; open ones are collected for pairing, as
            // in the bRemoveAll branch of the other overload.
            for (int i = 0; i < llCurves.Count; i++)
            {
                ccTmp = CustomLib2D.CreateCompositeCurve(llCurves[i]);
                if (CustomLib2D.IsClosedCurve(ccTmp))
                {
                    lOutCurves.Add(ccTmp);
                }
                else
                {
                    llCompositeCurves.Add(llCurves[i]);
                }
            }
            
            // Ora unisco quelle rimaste (che non sono chiuse) insieme.
            for (int i = 0; i < llCompositeCurves.Count; i++)
            {
                // Same pairing as above: group i is joined with the first later group that makes
                // the union closed, that partner is removed, and otherwise group i is output alone
                // even if open.
                ccTmp = null;
                for (int j = i+1; j < llCompositeCurves.Count; j++)
                {
                    List<ICurve> tmpList = new List<ICurve>();
                    tmpList.AddRange(llCompositeCurves[i]);
                    tmpList.AddRange(llCompositeCurves[j]);
                    ccTmp = CustomLib2D.CreateCompositeCurve(tmpList);
                    if (CustomLib2D.IsClosedCurve(ccTmp))
                    {
                        llCompositeCurves.RemoveAt(j);
                        break;
                    }
                    ccTmp = null;
                }
                if(ccTmp==null)
                {
                    lOutCurves.Add(CustomLib2D.CreateCompositeCurve(llCompositeCurves[i]));
                } else
                {
                    lOutCurves.Add(ccTmp);
                }
            }

            return 0;
        }

        // Questa funzione elimina le ICurve duplicate.
        public static bool DeleteDuplicatesSub(List<List<ICurve>> llCurves, out List<List<ICurve>> llOutCurves, double dTolerance)
        {
            // A fresh list of groups is built for the next pass, but the partner group of a merge
            // is emptied in place through llCurves, so the list objects passed in are changed too.
            llOutCurves = new List<List<ICurve>>();

            List<ICurve> lCurves1;
            List<ICurve> lCurves2;

            ICurve c1, c2;

            List<int> lDeleted;
            List<int> lDeleted2;

            bool bDeleted = false;
            bool bFinish;

            // Group i is compared against each later group j; once a pair has been merged in this
            // pass (bDeleted), the remaining groups are only copied across, so one pass merges at
            // most one pair.
            for (int i = 0; i < llCurves.Count; i++)
            {
                lCurves2 = llCurves[i];

                // Copying skips empty groups, which includes the partner group cleared by the
                // merge.
                if (bDeleted)
                {
                    if (lCurves2.Count > 0)     // Può succedere con devdept...
                        llOutCurves.Add(lCurves2);
                    continue;
                }

                // lDeleted2 collects the indices in group i that matched something and lDeleted
                // the matched indices in group j; lDeleted is reset for each j, and the first j
                // with a match ends the search.
                lDeleted2 = new List<int>();
                for (int j = i+1; j < llCurves.Count; j++)
                {
                    lCurves1 = llCurves[j];

                    lDeleted = new List<int>();
                    // Every curve of group i is compared with every curve of group j, and only
                    // curves with the same runtime type name (Line, Arc or Curve) are tested;
                    // mixed pairs never match.
                    for (int k = 0; k < lCurves2.Count; k++)
                    {
                        c2 = lCurves2[k];

                        // The chord from start to end, used only by the line overlap test.
                        Segment3D seg1 = new Segment3D(c2.StartPoint, c2.EndPoint);
                        List<Line> lLinesToAdd = new List<Line>();

                        bFinish = false;

                        Segment3D sTmp;
                        List<Segment3D> lSegments;
                        for (int l = 0; l < lCurves1.Count; l++)
                        {
                            c1 = lCurves1[l];

                            if (c2.GetType().Name == "Line" && c1.GetType().Name == "Line")
                            {
                                // Two lines match when their endpoints coincide within tolerance
                                // in either direction, so a reversed copy counts as a duplicate.
                                if (c2.StartPoint.DistanceTo(c1.StartPoint) < dTolerance && c2.EndPoint.DistanceTo(c1.EndPoint) < dTolerance ||
                                    c2.StartPoint.DistanceTo(c1.EndPoint) < dTolerance && c2.EndPoint.DistanceTo(c1.StartPoint) < dTolerance)
                                {
                                    bFinish = true;
                                    lDeleted.Add(l);
                                } else if(CustomLib2D.AreColinearAndIntersected(seg1, new Segment3D(c1.StartPoint, c1.EndPoint), out sTmp, out lSegments, dTolerance))
                                {
                                    // Otherwise lines that CustomLib2D finds colinear and
                                    // overlapping also match; the segments it returns in lSegments
                                    // become new lines appended to group j after the inner loop,
                                    // so they survive the merge and are also tested against later
                                    // curves of group i.
                                    bFinish = true;
                                    lDeleted.Add(l);
                                    foreach (var s in lSegments)
                                    {
                                        lLinesToAdd.Add(new Line(s.P0, s.P1));
                                    }
                                }
                            }
                            else if (c2.GetType().Name == "Arc" && c1.GetType().Name == "Arc")
                            {
                                Arc a1 = c2 as Arc;
                                Arc a2 = c1 as Arc;

                                {
                                    // Arcs match only when the endpoints coincide in either
                                    // direction and the midpoints coincide too; the midpoint test
                                    // tells apart two arcs with the same ends that bulge to
                                    // opposite sides.
                                    if ((a1.StartPoint.DistanceTo(a2.StartPoint) < dTolerance && a1.EndPoint.DistanceTo(a2.EndPoint) < dTolerance ||
                                        a1.StartPoint.DistanceTo(a2.EndPoint) < dTolerance && a1.EndPoint.DistanceTo(a2.StartPoint) < dTolerance) &&
                                        a1.MidPoint.DistanceTo(a2.MidPoint) < dTolerance)
                                    {
                                        bFinish = true;
                                        lDeleted.Add(l);
                                    }
                                }
                            }
                            else if (c2.GetType().Name == "Curve" && c1.GetType().Name == "Curve")
                            {
                                // For generic curves, endpoints that coincide in either direction
                                // mark both curves as matched, whatever their shape.
                                if (c2.StartPoint.DistanceTo(c1.StartPoint) < dTolerance && c2.EndPoint.DistanceTo(c1.EndPoint) < dTolerance ||
                                    c2.StartPoint.DistanceTo(c1.EndPoint) < dTolerance && c2.EndPoint.DistanceTo(c1.StartPoint) < dTolerance)
                                {
                                    double dParam1 = 0;
                                    double dParam2 = 0;
                                    
                                    // The point at half the length of each curve is compared:
                                    // GetParamFromLength turns the length into a parameter and
                                    // PointAt evaluates it.
                                    c2.GetParamFromLength(c2.Length()/2, ref dParam1);
                                    c1.GetParamFromLength(c1.Length() / 2, ref dParam2);

                                    // If the midpoints differ, the two curves share only their
                                    // ends, so they are emitted together as a group of their own.
                                    // Example: an upper and a lower bulge between the same two
                                    // points become one two-curve group, and both are still
                                    // removed from the groups being merged.
                                    if (c2.PointAt(dParam1).DistanceTo(c1.PointAt(dParam2)) > dTolerance)
                                    {
                                        var lTmp = new List<ICurve>();
                                        lTmp.Add(c2);
                                        lTmp.Add(c1);
                                        llOutCurves.Add(lTmp);
                                    }

                                    bFinish = true;
                                    lDeleted.Add(l);
                                }
                            }
                        }

                        // Curve k is recorded once per j even if it matched several curves of
                        // group j, and leftover pieces from a line overlap are added only when
                        // there was a match.
                        if (bFinish)
                        {
                            lDeleted2.Add(k);
                            if (lLinesToAdd.Count > 0)
                            {
                                lCurves1.AddRange(lLinesToAdd);
                            }
                        }
                    }

                    if (lDeleted2.Count > 0)
                    {
                        // Setting bDeleted makes the rest of this pass copy groups without
                        // comparing them.
                        bDeleted = true;

                        // Aggiungo le Curve che non sono state cancellate.
                        var lTmp = new List<ICurve>();
                        for (int k = 0; k < lCurves2.Count; k++)
                        {
                            if (!lDeleted2.Contains(k))
                            {
                                lTmp.Add(lCurves2[k]);
                            }
                        }

                        // Prima di aggiungere la nuova lista faccio anche un fix con CheckNewHoles perchè le entità staccate potrebbero essersi unite e creare un nuovo contorno
                        // che deve essere aggiunto direttamente in llOutCurves.
                        for (int l = 0; l < lCurves1.Count; l++)
                        {
                            // Indices past the original end of group j are the appended leftover
                            // lines, which are never in lDeleted and so are always kept.
                            if (!lDeleted.Contains(l))
                            {
                                lTmp.Add(lCurves1[l]);
                            }
                        }

                        // CheckNewHoles gets a fixed 0.1 tolerance rather than dTolerance and is
                        // told to drop open leftovers, so a single unmatched open curve can
                        // disappear from the result.
                        var llTmp = CheckNewHoles(lTmp, 0.1, true);
                        llOutCurves.AddRange(llTmp);

                        // Non aggiungo piu' llCurves[j] perchè è stato unito con llCurves[i].
                        llCurves[j].Clear();

                        // Only the first matching j is merged with group i; later groups wait for
                        // the next pass.
                        break;
                    }
                }

                // A group with no match against any later group is carried to the next pass
                // unchanged.
                if (lDeleted2.Count == 0)
                {
                    llOutCurves.Add(lCurves2);
                }
            }

            // true tells the caller to run another pass.
            return bDeleted;
        }

        // Questa funzione elimina le ICurve duplicate.
        public static bool DeleteDuplicatesSub(List<List<ICurve>> llCurves, out List<List<ICurve>> llOutCurves, double dTolerance, bool bRemoveAll)
        {
            // Same single-merge pass as the three-argument overload, except that bRemoveAll
            // controls which matched edges are dropped and how leftovers are regrouped, and
            // generic curves follow a stricter rule.
            llOutCurves = new List<List<ICurve>>();

            List<ICurve> lCurves1;
            List<ICurve> lCurves2;

            ICurve c1, c2;

            List<int> lDeleted;
            List<int> lDeleted2;

            bool bDeleted = false;
            bool bFinish;

            for (int i = 0; i < llCurves.Count; i++)
            {
                lCurves2 = llCurves[i];

                if (bDeleted)
                {
                    // Empty groups, including the partner cleared by this pass's merge, are not
                    // carried forward.
                    if (lCurves2.Count > 0)     // Può succedere con devdept...
                        llOutCurves.Add(lCurves2);
                    continue;
                }

                lDeleted2 = new List<int>();
                for (int j = i + 1; j < llCurves.Count; j++)
                {
                    lCurves1 = llCurves[j];

                    lDeleted = new List<int>();
                    for (int k = 0; k < lCurves2.Count; k++)
                    {
                        c2 = lCurves2[k];

                        Segment3D seg1 = new Segment3D(c2.StartPoint, c2.EndPoint);
                        List<Line> lLinesToAdd = new List<Line>();

                        bFinish = false;

                        Segment3D sTmp;
                        List<Segment3D> lSegments;
                        for (int l = 0; l < lCurves1.Count; l++)
                        {
                            c1 = lCurves1[l];

                            if (c2.GetType().Name == "Line" && c1.GetType().Name == "Line")
                            {
                                // Line and arc tests are the same as in the three-argument
                                // overload: reversed copies and colinear overlaps of lines count
                                // as matches.
                                if (c2.StartPoint.DistanceTo(c1.StartPoint) < dTolerance && c2.EndPoint.DistanceTo(c1.EndPoint) < dTolerance ||
                                    c2.StartPoint.DistanceTo(c1.EndPoint) < dTolerance && c2.EndPoint.DistanceTo(c1.StartPoint) < dTolerance)
                                {
                                    bFinish = true;
                                    lDeleted.Add(l);
                                }
                                else if (CustomLib2D.AreColinearAndIntersected(seg1, new Segment3D(c1.StartPoint, c1.EndPoint), out sTmp, out lSegments, dTolerance))
                                {
                                    bFinish = true;
                                    lDeleted.Add(l);
                                    foreach (var s in lSegments)
                                    {
                                        lLinesToAdd.Add(new Line(s.P0, s.P1));
                                    }
                                }
                            }
                            else if (c2.GetType().Name == "Arc" && c1.GetType().Name == "Arc")
                            {
                                Arc a1 = c2 as Arc;
                                Arc a2 = c1 as Arc;

                                {
                                    if ((a1.StartPoint.DistanceTo(a2.StartPoint) < dTolerance && a1.EndPoint.DistanceTo(a2.EndPoint) < dTolerance ||
                                        a1.StartPoint.DistanceTo(a2.EndPoint) < dTolerance && a1.EndPoint.DistanceTo(a2.StartPoint) < dTolerance) &&
                                        a1.MidPoint.DistanceTo(a2.MidPoint) < dTolerance)
                                    {
                                        bFinish = true;
                                        lDeleted.Add(l);
                                    }
                                }
                            }
                            else if (c2.GetType().Name == "Curve" && c1.GetType().Name == "Curve")
                            {
                                // Here generic curves with shared endpoints match only when their
                                // half-length points also coincide; curves that differ in shape
                                // stay in their groups instead of being split off as a pair.
                                if (c2.StartPoint.DistanceTo(c1.StartPoint) < dTolerance && c2.EndPoint.DistanceTo(c1.EndPoint) < dTolerance ||
                                    c2.StartPoint.DistanceTo(c1.EndPoint) < dTolerance && c2.EndPoint.DistanceTo(c1.StartPoint) < dTolerance)
                                {
                                    double dParam1 = 0;
                                    double dParam2 = 0;

                                    c2.GetParamFromLength(c2.Length() / 2, ref dParam1);
                                    c1.GetParamFromLength(c1.Length() / 2, ref dParam2);

                                    if (c2.PointAt(dParam1).DistanceTo(c1.PointAt(dParam2)) < dTolerance)
                                    {
                                        bFinish = true;
                                        lDeleted.Add(l);
                                    }
                                }
                            }
                        }

                        if (bFinish)
                        {
                            lDeleted2.Add(k);
                            if (lLinesToAdd.Count > 0)
                            {
                                lCurves1.AddRange(lLinesToAdd);
                            }
                        }
                    }

                    if (lDeleted2.Count > 0)
                    {
                        bDeleted = true;

                        // Aggiungo le Curve che non sono state cancellate.
                        var lTmp = new List<ICurve>();
                        for (int k = 0; k < lCurves2.Count; k++)
                        {
                            // When bRemoveAll is false every curve of group i is kept, so only
                            // group j loses its copies of shared edges; with true both copies go.
                            // Example: two rectangles sharing one side lose that side entirely
                            // with true, leaving six lines, or keep it once with false, leaving
                            // seven.
                            if (!bRemoveAll || !lDeleted2.Contains(k))
                            {
                                lTmp.Add(lCurves2[k]);
                            }
                        }

                        // Prima di aggiungere la nuova lista faccio anche un fix con CheckNewHoles perchè le entità staccate potrebbero essersi unite e creare un nuovo contorno
                        // che deve essere aggiunto direttamente in llOutCurves.
                        for (int l = 0; l < lCurves1.Count; l++)
                        {
                            if (!lDeleted.Contains(l))
                            {
                                lTmp.Add(lCurves1[l]);
                            }
                        }

                        if (bRemoveAll)
                        {
                            // Only with bRemoveAll are the leftovers rechained by CheckNewHoles,
                            // with its fixed 0.1 tolerance and open pieces dropped.
                            var llTmp = CheckNewHoles(lTmp, 0.1, true);
                            llOutCurves.AddRange(llTmp);
                        } else
                        {
                            // Se bRemoveAll==false la lista di partenza può avere un taglio e aree separate, non devo unire tutto  ma lasciarle separate.
                            llOutCurves.Add(lTmp);
                        }

                        // Non aggiungo piu' llCurves[j] perchè è stato unito con llCurves[i].
                        llCurves[j].Clear();

                        break;
                    }
                }

                if (lDeleted2.Count == 0)
                {
                    llOutCurves.Add(lCurves2);
                }
            }

            return bDeleted;
        }

        /// <summary>
        /// Splits a list of curves into chains by joining the last end point of the current chain
        /// to the start or end of an unused curve within dTolerance. Chains of two or more curves
        /// are returned whether or not they close, as is a single closed curve. A curve joined by
        /// its end is reversed in place, so the caller's curve objects can change direction.
        /// </summary>
        public static List<List<ICurve>> CheckNewHoles(List<ICurve> lCurves, double dTolerance, bool bDeleteOpenContours)
        {
            List<List<ICurve>> llOut = new List<List<ICurve>>();

            // Without bDeleteOpenContours a lone curve is returned as its own group even when
            // open.
            if (!bDeleteOpenContours && lCurves.Count == 1)
            {
                llOut.Add(lCurves);
                return llOut;
            }

            // liUsedIndex holds the indices already placed in a chain and lTmp is the chain being
            // built; the loop runs until every curve is placed or a break below stops it.
            List<int> liUsedIndex = new List<int>();
            List<ICurve> lTmp = new List<ICurve>();
            while (liUsedIndex.Count != lCurves.Count)
            {
                bool bUnion = false;
                // Each scan restarts from index 0 after a join, so a chain grows by one curve per
                // outer iteration; an empty chain takes the first unused curve and the same scan
                // goes on looking for its successor.
                for (int i = 0; i < lCurves.Count; i++)
                {
                    if (liUsedIndex.Contains(i))
                        continue;

                    if (lTmp.Count == 0)
                    {
                        lTmp.Add(lCurves[i]);
                        liUsedIndex.Add(i);
                        continue;
                    }

                    if (lTmp.Last().EndPoint.DistanceTo(lCurves[i].StartPoint) < dTolerance)
                    {
                        lTmp.Add(lCurves[i]);
                        liUsedIndex.Add(i);
                        bUnion = true;
                        break;
                    }

                    // A curve that touches by its end is reversed so the chain stays oriented from
                    // start to end.
                    if (lTmp.Last().EndPoint.DistanceTo(lCurves[i].EndPoint) < dTolerance)
                    {
                        lCurves[i].Reverse();
                        lTmp.Add(lCurves[i]);
                        liUsedIndex.Add(i);
                        bUnion = true;
                        break;
                    }
                }

                // A scan with no join, or with every curve placed, ends the current chain.
                // Example: lines A→B, B→C and X→Y give the chain [A→B, B→C]; X→Y then starts a
                // chain that cannot grow, and it is handled by the branches below.
                if (!bUnion || liUsedIndex.Count == lCurves.Count)
                {
                    if (lTmp.Count > 1 || (lTmp.Count == 1 && lTmp[0].IsClosed))
                    {
                        llOut.Add(lTmp);
                        lTmp = new List<ICurve>();
                    }
                    else if (liUsedIndex.Count == lCurves.Count - 1)
                    {
                        break;
                    }
                    else if (!bUnion)
                    {
                        // With bDeleteOpenContours the loop stops here, so any curves not yet
                        // placed are left out as well; otherwise the whole input list is appended
                        // as one more group.
                        if (bDeleteOpenContours)
                        {
                            break;
                        }
                        else
                        {
                            llOut.Add(lCurves);
                            break;
                        }
                    }
                }
            }

            return llOut;
        }

        /// <summary>
        /// Removes duplicates from one flat list instead of from groups: a curve that matches
        /// another is left out together with its matches, and colinear line overlaps are replaced
        /// by the segments CustomLib2D reports. Curves that are neither Line nor Arc are copied to
        /// the output unchanged.
        /// </summary>
        public static List<ICurve> DeleteDuplicatesOLD(List<ICurve> lCurves)
        {
            List<ICurve> lOut = new List<ICurve>();

            double dTolerance = UserMode._dTolerance;

            for (int i = 0; i < lCurves.Count; i++)
            {
                // Straight generic curves are replaced by Line in the caller's list so that they
                // take part in the line comparisons.
                if (lCurves[i].GetType().Name == "Curve")
                {
                    Curve cTmp = lCurves[i] as Curve;
                    if(cTmp.IsLine)
                    {
                        lCurves[i] = new Line(cTmp.StartPoint, cTmp.EndPoint);
                    }
                }
            }

            bool bDeleted;

            List<int> liIndex = new List<int>();
            // liIndex marks curves already consumed as matches, so they are neither output nor
            // compared again; unlike the grouped version, every other index j is scanned, not only
            // later ones.
            for (int i = 0; i < lCurves.Count; i++)
            {
                if (liIndex.Contains(i))
                    continue;
                ICurve c1 = lCurves[i];
                bDeleted = false;
                if(c1.GetType().Name== "Line")
                {
                    Segment3D seg1 = new Segment3D(c1.StartPoint, c1.EndPoint);
                    for (int j = 0; j < lCurves.Count; j++)
                    {
                        if (lCurves[j].GetType().Name != "Line")
                            continue;
                        if (liIndex.Contains(j))
                            continue;
                        ICurve c2 = lCurves[j];
                        if (j != i)
                        {
                            // An equal line, possibly reversed, is consumed, and c1 is not output
                            // either, so both copies disappear. Example: two copies of the same
                            // edge leave no line in the output.
                            if (c1.StartPoint.DistanceTo(c2.StartPoint) < dTolerance && c1.EndPoint.DistanceTo(c2.EndPoint) < dTolerance 
                                || c1.StartPoint.DistanceTo(c2.EndPoint) < dTolerance && c1.EndPoint.DistanceTo(c2.StartPoint) < dTolerance)
                            {
                                bDeleted = true;
                                liIndex.Add(j);
                            } else
                            {
                                Segment3D seg2 = new Segment3D(c2.StartPoint, c2.EndPoint);
                                Segment3D segInt;
                                List<Segment3D> lSegments;
                                // On a colinear overlap the reported segments are output as new
                                // lines in place of both originals.
                                if (CustomLib2D.AreColinearAndIntersected(seg1, seg2, out segInt, out lSegments, dTolerance))
                                {
                                    bDeleted = true;


                                    foreach (var l in lSegments)
                                    {
                                        lOut.Add(new Line(l.P0, l.P1));
                                    }

                                    liIndex.Add(j);
                                }
                            }

                            

                        }
                    }
                }
                else if (c1.GetType().Name == "Arc")
                {
                    Arc a1 = c1 as Arc;
                    for (int j = 0; j < lCurves.Count; j++)
                    {
                        if (liIndex.Contains(j))
                            continue;
                        if (lCurves[j].GetType().Name != "Arc")
                            continue;
                        ICurve c2 = lCurves[j];
                        if (j != i)
                        {
                            // Arcs need matching endpoints in either direction plus matching
                            // midpoints, as in the grouped version.
                            if (c1.StartPoint.DistanceTo(c2.StartPoint) < dTolerance && c1.EndPoint.DistanceTo(c2.EndPoint) < dTolerance
                                || c1.StartPoint.DistanceTo(c2.EndPoint) < dTolerance && c1.EndPoint.DistanceTo(c2.StartPoint) < dTolerance)
                            {
                                Arc a2 = c2 as Arc;
                                if(a1.MidPoint.DistanceTo(a2.MidPoint)<dTolerance)
                                {
                                    bDeleted = true;
                                    liIndex.Add(j);
                                }
                            }
                        }
                    }
                }

                // c1 is output only if it matched nothing.
                if(!bDeleted)
                {
                    lOut.Add(c1);
                }
            }

            return lOut;
        }

        /// <summary>
        /// Starts from the first Arc in edges and keeps absorbing other arcs that continue it at
        /// one of its ends; non-arc edges are skipped, and null is returned when edges holds no
        /// Arc.
        /// </summary>
        public static Arc GetMaximizedArc(List<ICurve> edges, double dRadius)
        {
            Arc outArc = null;
            Point2D sTmp;
            Point2D eTmp;

            // Edges enter lAlreadyUsed when they are not arcs, when they become the seed, or when
            // they touch the current arc, so an arc that touched but failed the length test is not
            // tried again, while one that touched nothing is retried on the next pass.
            List<ICurve> lAlreadyUsed = new List<ICurve>();

            bool bConcatenated = true;

            double dTolerance = UserMode._dTolerance;

            // Passes repeat while the previous pass joined something, since an arc that touched
            // nothing earlier may touch the extended arc.
            while (bConcatenated)
            {
                bConcatenated = false;
                foreach (var v in edges)
                {
                    if (lAlreadyUsed.Contains(v))
                    {
                        continue;
                    }

                    if (v.GetType().Name != "Arc")
                    {
                        lAlreadyUsed.Add(v);
                        continue;
                    }

                    if (outArc == null)
                    {
                        outArc = v as Arc;
                        lAlreadyUsed.Add(v);
                        bConcatenated = true;
                        continue;
                    }

                    Arc a1 = v as Arc;

                    // The candidate's end points are projected to the plane of the current arc and
                    // mapped back with PointAt before the distance tests.
                    sTmp = outArc.Plane.Project(v.StartPoint);
                    eTmp = outArc.Plane.Project(v.EndPoint);

                    Arc aTmp = null;
                    try
                    {
                        // Whichever end of the candidate touches the current arc decides the new
                        // three-point arc: the candidate's other end is placed beside the touched
                        // end, together with the current arc's start and end points.
                        if (outArc.Plane.PointAt(sTmp).DistanceTo(outArc.StartPoint) < dTolerance)
                        {
                            aTmp = new Arc(outArc.Plane.PointAt(eTmp), outArc.StartPoint, outArc.EndPoint, false);
                        }
                        else if (outArc.Plane.PointAt(sTmp).DistanceTo(outArc.EndPoint) < dTolerance)
                        {
                            aTmp = new Arc(outArc.StartPoint, outArc.EndPoint, outArc.Plane.PointAt(eTmp), false);
                        }
                        else if (outArc.Plane.PointAt(eTmp).DistanceTo(outArc.StartPoint) < dTolerance)
                        {
                            aTmp = new Arc(outArc.Plane.PointAt(sTmp), outArc.StartPoint, outArc.EndPoint, false);
                        }
                        else if (outArc.Plane.PointAt(eTmp).DistanceTo(outArc.EndPoint) < dTolerance)
                        {
                            aTmp = new Arc(outArc.StartPoint, outArc.EndPoint, outArc.Plane.PointAt(sTmp), false);
                        }
                    }
                    catch (ArgumentException)
                    {
                        // An ArgumentException from the Arc constructor leaves aTmp null, so the
                        // candidate counts as not joining in this pass.
                        aTmp = null;
                    }

                    if (aTmp != null)
                    {
                        lAlreadyUsed.Add(v);
                        bConcatenated = true;
                        // The joined arc is kept only if its length equals the sum of both pieces
                        // within tolerance, which rejects candidates whose lengths do not add up,
                        // such as one on another circle or one overlapping the current arc.
                        // Example: a 90° and a 45° arc of radius 10 give 15.708 + 7.854 = 23.562,
                        // the length of a 135° arc.
                        if (Math.Abs(aTmp.Length() - a1.Length() - outArc.Length()) < dTolerance)
                        {
                            outArc = aTmp;
                        }
                    }
                }
            }

            return outArc;
        }
    }
}
