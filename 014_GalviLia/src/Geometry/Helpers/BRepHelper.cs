/*
 * Flattens Eyeshot geometry into plain curve entities, and searches exploded block references for
 * the curve or point nearest to a given point. The Brep, Mesh and Region converters each return a
 * new list of line or curve entities that take the source's layer, color, line weight and line
 * type. BlockReferenceHelper explodes references against the model's block collection. Its segment
 * and entity searches pass each composite curve to CompositeCurveHelper, with a tolerance equal to
 * the pick box size divided by the camera zoom factor, and keep the single nearest candidate. All
 * methods are static and share no state.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot;

namespace GalviLia.Geometry.Helpers
{
    public class BRepHelper
    {
        /// <summary>
        /// Builds one entity per Brep edge whose curve is an Entity and skips edges with any other
        /// curve type. A null Brep gives an empty list rather than null.
        /// </summary>
        public static List<Entity> ConvertToSimpleEntities(Brep BR)
        {
            List<Entity> ents = new List<Entity>();
            if (BR != null)
            {
                foreach (Brep.Edge ed in BR.Edges) 
                { 
                    Entity e = ed.Curve as Entity;
                    if(e != null)
                    {
                        // The attribute changes below are made on the clone, not on the edge's own
                        // curve object.
                        Entity e1 = e.Clone() as Entity;
                        // With all three methods set to byEntity, the Color, LineWeight and
                        // LineTypeName copied below are what the entity displays instead of its
                        // layer's values, so each piece looks like the source Brep.
                        e1.ColorMethod = colorMethodType.byEntity;
                        e1.LineWeightMethod = colorMethodType.byEntity;
                        e1.LineTypeMethod = colorMethodType.byEntity;
                        e1.LayerName = BR.LayerName;
                        e1.Color = BR.Color;
                        e1.LineWeight = BR.LineWeight;
                        e1.LineTypeName = BR.LineTypeName;
                        ents.Add(e1);
                    }
                }
            }
            return ents;
        }
    }

    public class MeshHelper
    {
        /// <summary>
        /// Draws each triangle as the three lines V1-V2, V2-V3 and V3-V1, so the result holds three
        /// lines per triangle. An edge shared by two triangles appears twice, once from each
        /// triangle. A null mesh gives an empty list.
        /// </summary>
        public static List<Entity> ConvertToSimpleEntities(Mesh M)
        {
            List<Entity> ents = new List<Entity>();
            if (M != null)
            {
                foreach (IndexTriangle t in M.Triangles)
                {
                    // The triangle's indices select the end points from Vertices, and each of the
                    // three lines gets the mesh's layer and display attributes in the same way.
                    Line l = new Line(M.Vertices[t.V1], M.Vertices[t.V2]);
                    l.ColorMethod = colorMethodType.byEntity;
                    l.LineWeightMethod = colorMethodType.byEntity;
                    l.LineTypeMethod = colorMethodType.byEntity;
                    l.LayerName = M.LayerName;
                    l.Color = M.Color;
                    l.LineWeight = M.LineWeight;
                    l.LineTypeName = M.LineTypeName;

                    ents.Add(l);

                    l = new Line(M.Vertices[t.V2], M.Vertices[t.V3]);
                    l.ColorMethod = colorMethodType.byEntity;
                    l.LineWeightMethod = colorMethodType.byEntity;
                    l.LineTypeMethod = colorMethodType.byEntity;
                    l.LayerName = M.LayerName;
                    l.Color = M.Color;
                    l.LineWeight = M.LineWeight;
                    l.LineTypeName = M.LineTypeName;

                    ents.Add(l);

                    l = new Line(M.Vertices[t.V3], M.Vertices[t.V1]);
                    l.ColorMethod = colorMethodType.byEntity;
                    l.LineWeightMethod = colorMethodType.byEntity;
                    l.LineTypeMethod = colorMethodType.byEntity;
                    l.LayerName = M.LayerName;
                    l.Color = M.Color;
                    l.LineWeight = M.LineWeight;
                    l.LineTypeName = M.LineTypeName;

                    ents.Add(l);

                }
            }

            return ents;
        }
    }

    public class RegionHelper
    {
        /// <summary>
        /// Returns a copy of each region contour that is an Entity, styled from the region in the
        /// same way as the Brep edges. Other contour curves are skipped, and a null region gives an
        /// empty list.
        /// </summary>
        public static List<Entity> ConvertToContours(Region Rgn)
        {
            List<Entity> ents = new List<Entity>();

            if (Rgn != null)
            {
                foreach (ICurve cv in Rgn.ContourList)
                {
                    Entity e = cv as Entity;
                    if (e != null)
                    {
                        Entity e1 = e.Clone() as Entity;
                        e1.ColorMethod = colorMethodType.byEntity;
                        e1.LineWeightMethod = colorMethodType.byEntity;
                        e1.LineTypeMethod = colorMethodType.byEntity;
                        e1.LayerName = Rgn.LayerName;
                        e1.Color = Rgn.Color;
                        e1.LineWeight = Rgn.LineWeight;
                        e1.LineTypeName = Rgn.LineTypeName;
                        ents.Add(e1);
                    }
                }
            }

            return ents;
        }
    }

    public class BlockReferenceHelper
    {
        /// <summary>
        /// Keeps exploding until the list holds no BlockReference, so nested references at any
        /// depth end up as their plain entities. Take a reference to A, where A holds a line and a
        /// reference to B, and B holds two arcs: the first pass gives [line, B] and the second
        /// gives [line, arc, arc]. Entities that are not references keep their place, and the
        /// contents from each pass are appended at the end.
        /// </summary>
        public static List<Entity> ExplodeRecursively(BlockReference reference, BlockKeyedCollection modelBlocks)
        {
            List<Entity> Out = new List<Entity>();
            // Starting from the reference itself lets the same loop handle the first level. A null
            // reference gives a list holding one null entry.
            Out.Add(reference as Entity);

            while (Out.Any(x => x is BlockReference))
            {
                IEnumerable<BlockReference> BRefs = Out.Where(x => x is BlockReference).Select(x => x as BlockReference);
                List<Entity> New = new List<Entity>();
                foreach (BlockReference b in BRefs)
                { 
                    // The nested block definitions are looked up in modelBlocks while exploding.
                    New.AddRange(b.Explode(modelBlocks).ToList());
                }
                // Each exploded reference is removed before its contents are added, so it is not
                // exploded again on the next pass.
                Out.RemoveAll(x => BRefs.Contains(x));
                Out.AddRange(New);
            }

            return Out;
        }

        /// <summary>
        /// Explodes one level only. The candidates are the exploded Lines plus, for each
        /// CompositeCurve, its nearest Line within the pick tolerance; other entity types,
        /// including nested references, are not searched. The candidate nearest to current wins,
        /// and ties go to the earlier one. Null comes back when there is no candidate.
        /// </summary>
        public static Line FindClosestSegment(BlockReference BRef, Point3D current, devDept.Eyeshot.Model Model)
        {
            // PFDim references are excluded and give null.
            if (Model != null && BRef != null && current != null && !(BRef is UnfoldFileProcessing.Dimensions.PFDim))
            {
                List<Entity> exp = BRef.Explode(Model.Blocks).ToList();
                List<Line> l2Search = new List<Line>();
                foreach (Entity e in exp)
                { 
                    if(e is Line)
                    { 
                        l2Search.Add(e as Line);
                    }
                    else if(e is CompositeCurve)
                    {
                        // The tolerance is PickBoxSize divided by the camera ZoomFactor. A pick
                        // box of 10 at zoom factor 2 gives 5, so zooming in narrows how far a
                        // composite-curve line may lie from current.
                        Entity l = CompositeCurveHelper.FindClosestSegment(e as CompositeCurve, current, Model.PickBoxSize / Model.ActiveViewport.Camera.ZoomFactor);
                        if (l != null && l is Line)
                        {
                            l2Search.Add(l as Line);
                        }
                    }
                }
                // l2Search is never null here; the count check is what guards the read of element
                // 0.
                if(l2Search != null && l2Search.Count() > 0)
                {
                    Line closest = l2Search[0];
                    // ClosestPointTo yields a curve parameter, and PointAt turns it into the point
                    // whose distance is measured.
                    closest.ClosestPointTo(current, out double param);
                    Point3D thisClosest = closest.PointAt(param);
                    double distClosest = thisClosest.DistanceTo(current);

                    for (int i = 1; i < l2Search.Count(); i++)
                    {
                        l2Search[i].ClosestPointTo(current, out param);
                        thisClosest = l2Search[i].PointAt(param);

                        // The strict comparison keeps the first line found when two lines are
                        // equally near.
                        if (thisClosest.DistanceTo(current) < distClosest)
                        {
                            distClosest = thisClosest.DistanceTo(current);
                            closest = l2Search[i];
                        }
                    }

                    return closest;
                }
            }

            return null;
        }

        /// <summary>
        /// Unlike FindClosestSegment, this keeps any non-composite exploded entity as a candidate,
        /// but only ICurve candidates are measured. Composite curves still contribute only their
        /// nearest Line within the pick tolerance.
        /// </summary>
        public static Entity FindClosestEntity(BlockReference BRef, Point3D current, devDept.Eyeshot.Model Model)
        {
            if (Model != null && BRef != null && current != null && !(BRef is UnfoldFileProcessing.Dimensions.PFDim))
            {
                List<Entity> exp = BRef.Explode(Model.Blocks).ToList();
                List<Entity> l2Search = new List<Entity>();
                foreach (Entity e in exp)
                {
                    if (e is CompositeCurve)
                    {
                        Entity l = CompositeCurveHelper.FindClosestSegment(e as CompositeCurve, current, Model.PickBoxSize / Model.ActiveViewport.Camera.ZoomFactor);
                        if (l != null && l is Line)
                        {
                            l2Search.Add(l as Line);
                        }
                    }
                    else
                    {
                        l2Search.Add(e);
                    }
                }
                // Only runs when some candidate is a curve; the first curve seeds the minimum.
                if (l2Search != null && l2Search.Count() > 0 && l2Search.Any(x => x is ICurve))
                {
                    Entity closest = l2Search.First(x => x is ICurve);
                    (closest as ICurve).ClosestPointTo(current, out double param);
                    Point3D thisClosest = (closest as ICurve).PointAt(param);
                    double distClosest = thisClosest.DistanceTo(current);

                    // Starting at index 1 is enough, because element 0 is either the seed or not a
                    // curve. If the seed sits later in the list, it is met again but cannot
                    // replace itself under the strict test. For [text, line at 3, arc at 1], the
                    // line seeds, ties with itself at i = 1, and the arc wins at i = 2.
                    for (int i = 1; i < l2Search.Count(); i++)
                    {
                        if (l2Search[i] is ICurve)
                        {
                            (l2Search[i] as ICurve).ClosestPointTo(current, out param);
                            thisClosest = (l2Search[i] as ICurve).PointAt(param);

                            if (thisClosest.DistanceTo(current) < distClosest)
                            {
                                distClosest = thisClosest.DistanceTo(current);
                                closest = l2Search[i];
                            }
                        }
                    }

                    return closest;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the point on any exploded curve nearest to current, or null when nothing in the
        /// reference is a curve. PFDim references are not excluded here.
        /// </summary>
        public static Point3D FindClosestPointInBlockReference(Point3D current, BlockReference BRef, devDept.Eyeshot.Model Model)
        {
            // No pick tolerance is used here: every curve from a single-level explode competes. A
            // later curve replaces the current point only when it is strictly nearer.
            if (Model != null && BRef != null && current != null)
            {
                Point3D closest = null;

                List<Entity> exp = BRef.Explode(Model.Blocks).ToList();
                foreach(Entity e in exp)
                {
                    if(e is ICurve)
                    {
                        // The search runs on a clone of each curve.
                        ICurve c = e.Clone() as ICurve;
                        c.ClosestPointTo(current, out double param);
                        if(closest == null)
                        {
                            closest = c.PointAt(param);
                        }
                        else
                        {
                            Point3D thisClosest = c.PointAt(param);
                            if(current.DistanceTo(closest) > current.DistanceTo(thisClosest))
                            {
                                closest = thisClosest;
                            }
                        }
                    }
                }

                return closest;
            }

            return null;
        }
    }

    public class CompositeCurveHelper
    {
        /// <summary>
        /// Keeps only the Line members of the composite whose nearest point lies strictly within
        /// LimitDistance of P0, then returns the nearest of them, with the earliest winning on
        /// ties. With LimitDistance 5 and lines at 7, 3 and 3, the second line is returned. A zero
        /// or negative limit, or a null or empty composite, gives null.
        /// </summary>
        public static Entity FindClosestSegment(CompositeCurve CC, Point3D P0, double LimitDistance)
        {
            Entity seg = null;
            List<Tuple<Entity, double>> segs = new List<Tuple<Entity, double>>();
            double minimoProvisional = 0;

            if (CC != null && CC.CurveList != null && CC.CurveList.Count() > 0)
            {
                double provisional;
                double paramOut;
                //Recorrer los segmentos:
                foreach (ICurve lReal in CC.CurveList)
                {
                    // ... si el segmento es una línea:
                    if (lReal is Line)
                    {
                        Line l = lReal as Line;

                        // ... pedirle la distancia al punto P0:
                        paramOut = 0;
                        l.ClosestPointTo(P0, out paramOut);
                        provisional = l.PointAt(paramOut).DistanceTo(P0);

                        // ... si la distancia es menor del márgen de error posible (parámetro de entrada)... guardarla:
                        if (provisional < LimitDistance)
                        {
                            segs.Add(new Tuple<Entity, double>(l, provisional));
                        }

                    }
                }

                if (segs != null && segs.Count() > 0)
                {
                    // The first candidate seeds minimoProvisional; later candidates replace it
                    // only when strictly smaller.
                    for (int i = 0; i < segs.Count; i++)
                    {
                        if (i == 0)
                        {
                            minimoProvisional = segs[i].Item2;
                            seg = segs[i].Item1;
                        }
                        else if (segs[i].Item2 < minimoProvisional)
                        {
                            minimoProvisional = segs[i].Item2;
                            seg = segs[i].Item1;
                        }
                    }
                }
            }

            return seg;
        }

        /// <summary>
        /// Same search as FindClosestSegment, but over Arc members only, so lines in the composite
        /// are ignored.
        /// </summary>
        public static Entity FindClosestArc(CompositeCurve CC, Point3D P0, double LimitDistance)
        {
            Entity seg = null;
            List<Tuple<Entity, double>> segs = new List<Tuple<Entity, double>>();
            double minimoProvisional = 0;

            if (CC != null && CC.CurveList != null && CC.CurveList.Count() > 0)
            {
                double provisional;
                double paramOut;
                //Recorrer los segmentos:
                foreach (ICurve lReal in CC.CurveList)
                {
                    // ... si el segmento es un arco:
                    if (lReal is Arc)
                    {
                        Arc l = lReal as Arc;

                        // ... pedirle la distancia al punto P0:
                        paramOut = 0;
                        l.ClosestPointTo(P0, out paramOut);
                        provisional = l.PointAt(paramOut).DistanceTo(P0);

                        // ... si la distancia es menor del márgen de error posible (parámetro de entrada)... guardarla:
                        if (provisional < LimitDistance)
                        {
                            segs.Add(new Tuple<Entity, double>(l, provisional));
                        }

                    }
                }

                if (segs != null && segs.Count() > 0)
                {
                    for (int i = 0; i < segs.Count; i++)
                    {
                        if (i == 0)
                        {
                            minimoProvisional = segs[i].Item2;
                            seg = segs[i].Item1;
                        }
                        else if (segs[i].Item2 < minimoProvisional)
                        {
                            minimoProvisional = segs[i].Item2;
                            seg = segs[i].Item1;
                        }
                    }
                }
            }

            return seg;
        }

        /// <summary>
        /// Searches lines and arcs without the end restriction.
        /// </summary>
        public static Entity FindClosestCurve(CompositeCurve CC, Point3D P0, double LimitDistance) { return FindClosestCurve(CC, P0, LimitDistance, false); }

        /// <summary>
        /// Considers both Line and Arc members under the same strict LimitDistance test and tie
        /// rule as the single-type searches.
        /// </summary>
        public static Entity FindClosestCurve(CompositeCurve CC, Point3D P0, double LimitDistance, bool OnlyEnds)
        {
            Entity seg = null;
            List<Tuple<Entity, double>> segs = new List<Tuple<Entity, double>>();
            double minimoProvisional = 0;

            if (CC != null && CC.CurveList != null && CC.CurveList.Count() > 0)
            {
                double provisional;
                double paramOut;
                //Recorrer los segmentos:
                foreach (ICurve lReal in CC.CurveList)
                {
                    // ... si el segmento es una línea:
                    if (lReal is Line)
                    {
                        Line l = lReal as Line;

                        // ... pedirle la distancia al punto P0:
                        paramOut = 0;
                        l.ClosestPointTo(P0, out paramOut);
                        provisional = l.PointAt(paramOut).DistanceTo(P0);

                        // ... si la distancia es menor del márgen de error posible (parámetro de entrada)... guardarla:
                        if (provisional < LimitDistance)
                        {
                            segs.Add(new Tuple<Entity, double>(l, provisional));
                        }

                    }
                    else if (lReal is Arc)
                    {
                        Arc l = lReal as Arc;

                        // ... pedirle la distancia al punto P0:
                        paramOut = 0;
                        l.ClosestPointTo(P0, out paramOut);
                        provisional = l.PointAt(paramOut).DistanceTo(P0);

                        // ... si la distancia es menor del márgen de error posible (parámetro de entrada)... guardarla:
                        if (provisional < LimitDistance)
                        {
                            segs.Add(new Tuple<Entity, double>(l, provisional));
                        }
                    }
                }

                if (segs != null && segs.Count() > 0)
                {
                    for (int i = 0; i < segs.Count; i++)
                    {
                        if (i == 0)
                        {
                            minimoProvisional = segs[i].Item2;
                            seg = segs[i].Item1;
                        }
                        else if (segs[i].Item2 < minimoProvisional)
                        {
                            minimoProvisional = segs[i].Item2;
                            seg = segs[i].Item1;
                        }
                    }
                }
            }

            // With OnlyEnds, the nearest member is returned only when it is the first or last
            // entry of CurveList. In a four-member composite, a hit at index 2 gives null and a
            // hit at index 3 is returned. When nothing was found, seg stays null and null comes
            // back either way.
            if(OnlyEnds)
            {
                int indx = CC.CurveList.IndexOf(seg as ICurve);
                if (indx == 0 || indx == CC.CurveList.Count() - 1) return seg;
                else return null;
            }

            return seg;
        }
    }
}
