/*
 * Computes the net area enclosed by closed contours in square meters. Each contour is regenerated
 * into vertices, and its area is taken with the shoelace formula. Contours sorted from largest to
 * smallest are then tested for bounding-box containment, so contained ones are subtracted as
 * holes. AreaEnclosedByEntities first joins loose curves into connected curves through
 * OptimizeCurve, splitting very large inputs into grids, and then passes the result to
 * EnclosedArea.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using GalviLia.Geometry.Data;
using GalviLia.Geometry.CurveConverters;
using Point = devDept.Eyeshot.Entities.Point;

namespace GalviLia.Geometry
{
    public class ContourArea
    {
        private Entity Ctr { get; set; }
        private double SurfValue { get; set; }
        private bool IsInside { get; set; }

        /// <summary>
        /// The shoelace sums treat the last vertex as a repeat of the first. Indices run only up to
        /// Length - 2, and that vertex then wraps back to index 0. Fewer than three vertices, or a
        /// missing entity, leave the area at zero.
        /// </summary>
        private ContourArea(Entity Contour)
        {
            Ctr = Contour as Entity;
            SurfValue = 0;
            IsInside = false;
            if (Ctr != null && Ctr.Vertices != null && Ctr.Vertices.Length >= 3)
            {
                double val1 = 0;
                double val2 = 0;
                for (int i = 0; i < Ctr.Vertices.Length - 2; ++i)
                {
                    val1 += Ctr.Vertices[i].X * Ctr.Vertices[i + 1].Y;
                }

                val1 += Ctr.Vertices[Ctr.Vertices.Length - 2].X * Ctr.Vertices[0].Y;

                for (int i = 0; i < Ctr.Vertices.Length - 2; ++i)
                {
                    val2 += Ctr.Vertices[i + 1].X * Ctr.Vertices[i].Y;
                }

                val2 += Ctr.Vertices[0].X * Ctr.Vertices[Ctr.Vertices.Length - 2].Y;

                // For example, a 100 × 100 square with vertices (0,0), (100,0), (100,100),
                // (0,100), (0,0) gives val1 = 20000 and val2 = 0. The area is therefore |0.5 ×
                // 20000| = 10000.
                SurfValue = Math.Abs(0.5 * (val1 - val2));
            }
        }

        public static double EnclosedArea(List<Entity> listContours)
        {
            double area = 0;
            // Open composite curves are removed from the caller's list itself before any area is
            // computed.
            listContours.RemoveAll(x => x is CompositeCurve && !(x as CompositeCurve).IsClosed);
            if (listContours == null || listContours.Count() == 0)
                return 0.0;

            List<ContourArea> listAreas = new List<ContourArea>();

            foreach (var ctr in listContours)
            {
                // Regen with a 0.1 tolerance fills Vertices, which the constructor reads.
                ctr.Regen(0.1);
                ContourArea cntA = new ContourArea(ctr);
                listAreas.Add(cntA);
            }

            // Sorting by descending area means any contour that can contain another comes earlier
            // in the list. The scan only needs to look backward.
            listAreas = listAreas.OrderByDescending(x => x.SurfValue).ToList();
            if (listAreas.Count() > 1)
            {
                for (int i = 1; i < listAreas.Count(); ++i)
                {
                    int j = i - 1;
                    bool End = false;
                    // Each contour is compared with the larger ones, nearest first, and stops at
                    // the first whose bounding box strictly encloses its own. Containment is
                    // tested on boxes only, and depth is not tracked, so every enclosed contour is
                    // subtracted.
                    while (j >= 0 && !End)
                    {
                        ContourArea Main = listAreas[j];
                        ContourArea Child = listAreas[i];
                        // si le child entity est complétement entouré par le main entity
                        if (Main.Ctr.BoxMin.X < Child.Ctr.BoxMin.X &&
                            Main.Ctr.BoxMin.Y < Child.Ctr.BoxMin.Y &&
                            Main.Ctr.BoxMax.X > Child.Ctr.BoxMax.X &&
                            Main.Ctr.BoxMax.Y > Child.Ctr.BoxMax.Y)
                        {
                            End = true;
                            Child.IsInside = true;
                            continue;
                        }
                        --j;
                    }
                }
            }

            foreach (var cntA in listAreas)
            {
                // For example, a 100 × 100 outline with a 20 × 20 hole gives 10000 − 400 = 9600
                // square units, which is returned as 0.0096.
                if (cntA.IsInside)
                    area -= cntA.SurfValue;
                else
                    area += cntA.SurfValue;
            }
            return area * 0.000001; // surface en m²
        }
        public static double AreaEnclosedByEntities(List<Entity> entities)
        {
            var result = 0.0;
            if (entities == null || entities.Count() == 0)
                return result;

            List<JointElement> lObjJointElts = new List<JointElement>();

            foreach (var entity in entities)
            {
                // Only curve entities take part, and points are excluded. An element counts as a
                // solid line only when its entity has no line type name.
                if ((entity as ICurve) != null && !(entity is Point))
                {
                    JointElement objJoinElt = new JointElement(entity as ICurve);
                    lObjJointElts.Add(objJoinElt);
                    objJoinElt.SolidLine = false;
                    if ((entity as Entity).LineTypeName == null)
                    {
                        objJoinElt.SolidLine = true;
                    }
                }
            }

            List<ICurve> listCurves = new List<ICurve>();

            // Above 50000 elements, the curves are first joined within separate grid cells at a
            // 0.01 tolerance. Anything left open is then rejoined in one pass at 0.001 together
            // with the elements GridList reports as not closed.
            if (lObjJointElts.Count > 50000)
            {
                List<JointElement> listNotClosed = null;

                var grilles = OptimizeCurve.GridList(lObjJointElts, ref listNotClosed);

                foreach (var gLst in grilles)
                {
                    listCurves.AddRange(OptimizeCurve.CreateListeConnectedCurves(gLst, 0.01, true));
                }

                lObjJointElts = new List<JointElement>();


                List<ICurve> list3 = new List<ICurve>();

                for (int i = 0; i < listCurves.Count(); i++)
                {
                    var curve = listCurves[i];
                    if (!curve.IsClosed)
                    {
                        JointElement je = new JointElement(curve);
                        je.Color = (curve as Entity).Color;
                        je.LineTypeName = (curve as Entity).LineTypeName;
                        je.SolidLine = true;

                        lObjJointElts.Add(je);
                        // Removing the open curve and stepping i back keeps the loop on the
                        // element that slid into this index.
                        listCurves.RemoveAt(i);
                        i--;
                    }
                    else
                    {
                        list3.Add(curve);
                    }
                }
                lObjJointElts.AddRange(listNotClosed);
                listCurves.AddRange(OptimizeCurve.CreateListeConnectedCurves(lObjJointElts, 0.001, true));
            }
            else
            {
                listCurves = OptimizeCurve.CreateListeConnectedCurves(lObjJointElts, 0.001, true);
            }

            // The joined curves go to EnclosedArea, which drops those still open and returns the
            // net area in square meters.
            result = EnclosedArea(listCurves.Select(x => x as Entity).ToList());

            return result;
        }

    }
}
