/*
 * Computes the area enclosed by planar contours. Each closed curve is filled with an XY planar
 * surface, triangulated, and the triangle areas are summed. EnclosedSurface does this for a single
 * entity. Surface repeats the same computation for each contour, takes the contour with the
 * largest bounding-box footprint as the outer boundary, and subtracts the others as holes. Both
 * methods return 0 instead of throwing when an entity is not a curve or no triangles are produced.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using GalviLia.Geometry.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalviLia.Geometry
{
    public class Computations
    {
        /// <summary>
        /// Calcule l'aire d'un contour.
        /// </summary>
        /// <param name="Contour"> L'entité représentant le contour. </param>
        /// <returns cref="double"></returns>
        public static double EnclosedSurface(Entity Contour)
        {
            double surface = 0;
            // An entity that is not a curve gives null here, and the method then returns 0.
            ICurve contour = Contour as ICurve;

            if (contour != null)
            {
                // Regenerates the contour with tolerance 0.1 before building the surface, so
                // curved edges are approximated by the resulting triangles and the area is only as
                // accurate as that tolerance.
                Contour.Regen(0.1);
                PlanarSurface surf = SurfaceHelper.CreatePlanarSurface(new List<ICurve> { contour }, Plane.XY);

                // A null surface or an empty triangle array leaves the result at 0.
                if (surf != null)
                {
                    surf.Regen(0.1);
                    IndexTriangle[] tris = surf.Triangles;

                    if (tris != null && tris.Length > 0)
                    {
                        foreach (IndexTriangle tri in tris)
                        {
                            Point3D P1 = surf.Vertices[tri.V1];
                            Point3D P2 = surf.Vertices[tri.V2];
                            Point3D P3 = surf.Vertices[tri.V3];

                            if (P1 != null && P2 != null && P3 != null)
                            {
                                // Triangle area is base times height over 2. The base is P1-P2,
                                // and the height is the distance from P3 to its projection on that
                                // line. For example, P1(0,0), P2(4,0) and P3(1,3) project to
                                // (1,0), giving 4 × 3 / 2 = 6.
                                Line segment = new Line(P1, P2);
                                double param = 0;
                                segment.Project(P3, out param);

                                Point3D heightPoint = segment.PointAt(param);

                                surface += P1.DistanceTo(P2) * P3.DistanceTo(heightPoint) / 2;
                            }
                        }
                    }
                }
            }

            return surface;
        }

        /// <summary>
        /// Calcule la surface totale des contours imbriqués (le contour extérieur étant celui de plus grande boîte englobante)
        /// </summary>
        /// <returns> Retourne la surface calculée. </returns>
        public static double Surface(IEnumerable<Entity> Contours)
        {
            double surface = 0;
            // Only closed curves are kept, so open ones add nothing. If none remain, the result is
            // 0.
            IEnumerable<Entity> contours = Contours.Where(x => x is ICurve && (x as ICurve).IsClosed == true);

            if (contours == null || contours.Count() == 0) { return 0; }

            List<Tuple<Entity, double>> list = new List<Tuple<Entity, double>>();
            foreach (Entity ent in contours)
            {
                ICurve contour = ent as ICurve;
                ent.Regen(0.1);
                PlanarSurface surf = SurfaceHelper.CreatePlanarSurface(new List<ICurve> { contour }, Plane.XY);
                double surface1 = 0;

                if (surf != null)
                {
                    surf.Regen(0.1);
                    IndexTriangle[] tris = surf.Triangles;

                    if (tris != null && tris.Length > 0)
                    {
                        foreach (IndexTriangle tri in tris)
                        {
                            Point3D P1 = surf.Vertices[tri.V1];
                            Point3D P2 = surf.Vertices[tri.V2];
                            Point3D P3 = surf.Vertices[tri.V3];

                            if (P1 != null && P2 != null && P3 != null)
                            {
                                Line segment = new Line(P1, P2);
                                double param = 0;
                                segment.Project(P3, out param);

                                Point3D heightPoint = segment.PointAt(param);

                                surface1 += P1.DistanceTo(P2) * P3.DistanceTo(heightPoint) / 2;
                            }
                        }
                    }
                }

                // Each closed contour is paired with its own triangulated area, in input order.
                Tuple<Entity, double> tuple = new Tuple<Entity, double>(ent, surface1);
                list.Add(tuple);
            }

            list.OrderBy(x => x.Item2);

            // The outer contour is chosen by bounding-box X × Y, not by computed area. The strict
            // comparison keeps the first contour on ties.
            double temp = double.MinValue;
            int index = 0;
            int j = 0;

            foreach (Tuple<Entity, double> items in list)
            {
                if (items.Item1 is ICurve)
                {
                    if (temp < items.Item1.BoxSize.X * items.Item1.BoxSize.Y)
                    {
                        temp = items.Item1.BoxSize.X * items.Item1.BoxSize.Y;
                        index = j;
                    }
                    j++;
                }
            }

            // The outer contour's area is added and every other contour's area is subtracted. For
            // example, an outer 100 with holes of 10 and 5 gives 85.
            for (int i = 0; i < list.Count; i++)
            {
                if (i != index)
                {
                    surface -= list[i].Item2;
                }
                else
                {
                    surface += list[i].Item2;
                }
            }


            return surface;
        }
    }
}
