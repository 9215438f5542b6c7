/*
 * Holds a planar contour as an ordered list of CustomEdge values and rebuilds an Eyeshot
 * CompositeCurve from that list on demand. Type 0 edges run straight from P0 to P1, type 1 edges
 * are arcs through P0, an interior point PM and P1, and type 3 edges carry a list of Points.
 * Constructors turn Eyeshot entities or curves into edges. Editing methods move points, insert,
 * extend, replace, reorder or reverse edges, mostly in place. Query methods test closure,
 * self-intersection, orientation and the likeness of circular holes. Edges are expected head to
 * tail, each P1 meeting the next P0 and the last P1 meeting the first P0 when the contour is
 * closed.
 */
namespace UnfoldFileFormat
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Serialization;
    using devDept.Eyeshot.Entities;
    using devDept.Geometry;
    using UnfoldSettings;

    /// <summary> Class for manage a contour.
    /// </summary> 
    public class CustomContour
    {
        #region Membres

        /// <summary> List of edges.
        /// </summary> 
        private List<CustomEdge> _edges;

        /// <summary> ContourType.
        /// </summary> 
        private ContourType _eContourType;

        /// <summary> Value associated to [_eContourType]
        /// </summary> 
        private double _dValue;

        /// <summary> Curve.
        /// </summary> 
        private CompositeCurve _CompositeCurve;

        /// <summary> Gets or sets value associated to [_eContourType]
        /// </summary> 
        public double DValue
        {
            get { return _dValue; }
            set { _dValue = value; }
        }

        /// <summary> Gets or sets type of the end of refinement.
        /// </summary> 
        public ContourType ContourType
        {
            get { return _eContourType; }
            set { _eContourType = value; }
        }

        #endregion

        #region Constructeurs

        /// <summary> Initializes a new instance of the [CustomContour] class. 
        /// </summary>
        public CustomContour()
        {
            // Starts with an empty, non-null edge list, so every method that walks _edges works at
            // once. ContourType.Default and DValue 0 stay until a caller sets them through the
            // properties.
            this._edges = new List<CustomEdge>();
            this._eContourType = ContourType.Default;
            this._dValue = 0;
        }

        /// <summary> Initializes a new instance of the [CustomContour] class. 
        /// </summary>
        /// <param name="eContourType">Type of the contour.</param>
        public CustomContour(ContourType eContourType)
        {
            this._edges = new List<CustomEdge>();
            this._eContourType = eContourType;
            this._dValue = 0;
        }

        /// <summary> Initializes a new instance of the [CustomContour] class. 
        /// </summary>
        /// <param name="obj">Contour.</param>
        public CustomContour(CustomContour obj)
        {
            // The copy gets a new list whose entries are new CustomEdge objects built from the
            // source edges. Reordering, adding or removing edges in one contour therefore never
            // changes the other's list. _CompositeCurve is not carried over, so the copy rebuilds
            // its curve from its own edges.
            this._eContourType = obj.ContourType;
            this._edges = new List<CustomEdge>();
            foreach (CustomEdge edge in obj._edges)
                this._edges.Add(new CustomEdge(edge));
            this._dValue = obj._dValue;
        }

        /// <summary> Initializes a new instance of the [CustomContour] class. 
        /// </summary>
        /// <param name="edges">Edges of the contour.</param>
        /// <param name="ccType">Type of the end of refinement.</param>
        public CustomContour(List<CustomEdge> edges, ContourType ccType)
        {
            this._eContourType = ccType;
            this._edges = new List<CustomEdge>();
            // A null edge list gives an empty contour instead of throwing. Otherwise each given
            // edge is rebuilt through the CustomEdge copy constructor, so the caller's list object
            // is not kept here.
            if (edges != null)
                foreach (CustomEdge edge in edges)
                    this._edges.Add(new CustomEdge(edge));
            this._dValue = 0;
        }

        /// <summary> Initializes a new instance of the [CustomContour] class. 
        /// </summary>
        /// <param name="curve">Curve of the contour.</param>
        public CustomContour(CompositeCurve curve, Plane P)
        {
            // Explode(true) breaks the composite into its member entities, which the Entity
            // overload of CreateSub maps to edges. That overload throws NotImplementedException
            // for anything other than Line, Arc, Circle or EllipticalArc, so a composite holding a
            // free-form curve cannot be loaded this way.
            this._eContourType = ContourType.Default;
            Entity[] lstEntities = curve.Explode(true);
            this.CreateSub(lstEntities.ToList());
            this._dValue = 0;
        }

        /// <summary>
        /// Projects the NURBS control points, not points sampled on the curve, onto plane P and
        /// sums (x[i+1]-x[i])*(y[i+1]+y[i]) around the closed polygon, the shoelace form of twice
        /// the signed area with the sign flipped. A positive sum means the points run clockwise in
        /// P's 2D axes. Zero, as for collinear points, counts as not clockwise.
        /// </summary>
        private bool IsPlanarCurveOrientedClockwise(CompositeCurve curve, Plane P)
        {
            bool bResult = false;
            List<Point2D> points = new List<Point2D>();
            foreach (Point4D point in curve.GetNurbsForm().ControlPoints)
            {
                points.Add(P.Project(point));
            }
            double sum = 0;
            for (int i = 0; i < points.Count - 1; i++)
            {
                sum += (points[i + 1].X - points[i].X) * (points[i + 1].Y + points[i].Y);
            }

            // Closes the polygon from the last point back to the first. For the square
            // (0,0),(1,0),(1,1),(0,1) the terms are 0, 0, -2 and this closing 0, giving -2, so the
            // counterclockwise square returns false. If the first and last control points
            // coincide, this closing term adds 0.
            sum += (points[0].X - points[points.Count - 1].X) * (points[0].Y + points[points.Count - 1].Y);

            if (sum > 0)
            {
                bResult = true;
            }
            return bResult;
        }

        /// <summary> Initializes a new instance of the [CustomContour] class. 
        /// </summary>
        /// <param name="curve">Curve of the contour.</param>
        public CustomContour(CompositeCurve curve, ContourType contourType)
        {
            // When the curve or its CurveList is null the whole body is skipped. _edges then stays
            // null, and the Edges getter and every method that walks _edges see null instead of an
            // empty list. Callers of this overload need a populated curve.
            if(curve != null &&
                curve.CurveList != null )
            {
                // Regen with the shared tolerance computes the tessellation when Vertices has not
                // been filled yet, before the member curves are converted to edges.
                if(curve.Vertices == null)
                {
                    curve.Regen(UserMode._dTolerance);
                }
                this._eContourType = contourType;
                this.CreateSub(curve.CurveList);
                this._dValue = 0;
            }
        }

        public CustomContour(List<ICurve> contour, ContourType contourType)
        {
            this._eContourType = contourType;
            // Null entries inside the list are skipped by CreateSub. CompositeCurve members are
            // flattened into their own curves there.
            this.CreateSub(contour);
            this._dValue = 0;
        }
        #endregion

        #region Méthodes privées

        /// <summary> Create a contour from a list of curves.
        /// </summary> 
        /// <param name="lstElems">List of curves.</param>
        /// <returns>Operation result.</returns>
        private int CreateSub(List<Entity> lstElems)
        {
            // Rebuilds _edges from scratch, so anything added earlier is discarded. Each Line
            // becomes a type 0 edge. Each Arc becomes a type 1 edge with its own MidPoint as the
            // interior point. Each Circle goes through AddEdge(Circle) and becomes two half arcs.
            // Each EllipticalArc is replaced by a sampled point list, because the edge model has
            // no elliptical type.
            this._edges = new List<CustomEdge>();
            foreach (Entity entity in lstElems)
            {
                if (entity is Line)
                {
                    Line line = entity as Line;
                    CustomEdge edge = new CustomEdge(0, line.StartPoint, line.EndPoint, null);
                    this._edges.Add(edge);
                }
                else if (entity is Arc)
                {
                    Arc arc = entity as Arc;
                    CustomEdge edge = new CustomEdge(1, arc.StartPoint, arc.EndPoint, arc.MidPoint);
                    this._edges.Add(edge);
                }
                else if (entity is Circle)
                {
                    Circle circle = entity as Circle;
                    this.AddEdge(circle);
                }
                else if (entity is EllipticalArc)
                {
                    EllipticalArc ellipArc = entity as EllipticalArc;
                    List<Point3D> lstPoints = new List<Point3D>();

                    Interval dom = ellipArc.Domain;
                    // Samples 150 equal parameter steps and then the exact domain end, so each
                    // elliptical arc becomes 151 points. For a domain of [0, 3] the step is 0.02,
                    // the samples fall at 0, 0.02, …, 2.98, and the last point is taken at 3.
                    double dIncremant = (dom.Max - ellipArc.Domain.Min) / 150;
                    for (int iInd = 0; iInd < 150; iInd++)
                    {
                        lstPoints.Add(ellipArc.PointAt(ellipArc.Domain.Min + iInd * dIncremant));
                    }
                    lstPoints.Add(ellipArc.PointAt(ellipArc.Domain.Max));

                    CustomEdge edge = new CustomEdge(lstPoints);
                    this._edges.Add(edge);
                }
                else
                {
                    // Unlike CreateEntity, which returns no edge for an unknown curve type, this
                    // overload aborts the whole conversion. Edges added before the failing entity
                    // stay in the new _edges list.
                    throw new NotImplementedException("Customcontour does not support edges of type:" + entity.GetType().Name);
                }
            }

            // Returns 0 on every path that does not throw.
            return 0;
        }

        /// <summary> Create a contour from a list of curves.
        /// </summary> 
        /// <param name="lstElems">List of curves.</param>
        /// <returns>Operation result.</returns>
        private int CreateSub(List<ICurve> lstElems)
        {
            // Rebuilds _edges from scratch. A CompositeCurve in the list is opened one level and
            // each member goes to CreateEntity. Any other curve goes to CreateEntity directly,
            // which can return zero, one or two edges per curve.
            this._edges = new List<CustomEdge>();
            foreach (ICurve entity in lstElems)
            {
                if (entity != null)
                {
                    if(entity is CompositeCurve)
                    {
                        CompositeCurve compositeCurve = entity as CompositeCurve;
                        if(compositeCurve.CurveList != null)
                        {
                            foreach(ICurve curve in compositeCurve.CurveList)
                            {
                                // A composite nested inside this composite reaches CreateEntity,
                                // which matches none of its type tests and contributes no edge.
                                this._edges.AddRange(this.CreateEntity(curve));
                            }
                        }
                    }
                    else
                        this._edges.AddRange(this.CreateEntity(entity));
                }
            }

            return 0;
        }

        /// <summary>
        /// Takes the first curve's start as a fixed reference pFirst. For each later curve i, it
        /// forms vectors from that curve's start to pFirst and to its end. The first non-zero cross
        /// product decides the answer: true unless it is farther than the tolerance from the
        /// normalized vNormalRef.
        /// </summary>
        private bool IsCounterClockWise(List<ICurve> lCurves,Vector3D vNormalRef)
        {
            bool bRes = true;
            double dTolerance = UserMode._dTolerance;
            if(lCurves != null)
            {
                Point3D pFirst = null, pRef = null, pNext = null;
                Vector3D vCross = null;
                for(Int32 i=0; i<lCurves.Count; i++)
                {
                    if(pFirst == null)
                    {
                        pFirst = lCurves[i].StartPoint;
                    }
                    else
                    {
                        pRef = lCurves[i].StartPoint;
                        pNext = lCurves[i].EndPoint;
                    }
                    if(pFirst != null && pRef != null && pNext != null)
                    {
                        Vector3D v1 = new Vector3D(pRef, pFirst);
                        Vector3D v2 = new Vector3D(pRef, pNext);
                        // Cross(v2, v1) runs from the curve's direction toward pFirst, so its sign
                        // flips when the curves turn the other way around pFirst. A zero result
                        // means the three points are collinear; vCross is cleared and the next
                        // curve is tried.
                        vCross = Vector3D.Cross(v2, v1);
                        if(!vCross.IsZero)
                        {
                            break;
                        }
                        else
                        {
                            vCross = null;
                        }
                    }
                }
                

                // With a null list, or when every tested corner is collinear so vCross ends up
                // null, the method answers true without looking at vNormalRef.
                if(vCross != null)
                {
                    Vector3D v3 = vNormalRef.Clone() as Vector3D;
                    v3.Normalize();
                    if(CustomLib3D.DistanceTo(v3,vCross) > dTolerance)//convention est antitrigonométrique
                    {
                        bRes = false;
                    }
                }
                
            }
            return bRes;
        }

        /// <summary> Create edge.
        /// </summary>
        /// <param name="ent">Curve.</param>
        /// <returns>List of CustomEdge.</returns>
        private List<CustomEdge> CreateEntity(ICurve ent)
        {
            // Converts one curve into edges and returns an empty list for any type it does not
            // recognise, including a CompositeCurve. The caller appends the result with AddRange,
            // so an empty result simply adds nothing.
            List<CustomEdge> lstEdges = new List<CustomEdge>();

            if (ent is Line)
            {
                Line line = ent as Line;
                lstEdges.Add(new CustomEdge(0, line.StartPoint, line.EndPoint, null));
            }
            else if (ent is Arc)
            {
                Arc arc = ent as Arc;
                // A three-point arc whose start and end coincide does not fix a single circle, so
                // a closed arc is split at its domain midpoint into two type 1 edges. Each half
                // takes the point a quarter of the domain in from its own end as PM.
                if (CustomLib2D.IsClosedCurve(arc))  //Cercle fermé
                {
                    // For a domain [0, 2π] the first half runs from the start point to the point
                    // at π with PM at π/2. The second half runs from the point at π back to the
                    // start point with PM at 3π/2, so the pair closes head to tail.
                    lstEdges.Add(new CustomEdge(1, arc.StartPoint, arc.PointAt(arc.Domain.Mid), arc.PointAt(arc.Domain.t0 + arc.Domain.Length / 4)));
                    lstEdges.Add(new CustomEdge(1, arc.PointAt(arc.Domain.Mid), arc.StartPoint, arc.PointAt(arc.Domain.t1 - arc.Domain.Length / 4)));
                }
                else
                {
                    lstEdges.Add(new CustomEdge(1, arc.StartPoint, arc.EndPoint, arc.MidPoint));
                }
            }
            else if (ent is Circle)
            {
                Circle circle = ent as Circle;
                // A Circle is split exactly like a closed Arc. This two-half-arc form is also what
                // AddEdge(Circle) writes, and what IsSimilar and the CompositeCurve getter look
                // for.
                lstEdges.Add(new CustomEdge(1, circle.StartPoint, circle.PointAt(circle.Domain.Mid), circle.PointAt(circle.Domain.t0 + circle.Domain.Length/4)));
                lstEdges.Add(new CustomEdge(1, circle.PointAt(circle.Domain.Mid), circle.StartPoint, circle.PointAt(circle.Domain.t1 - circle.Domain.Length/4)));
            }
            else if (ent is Curve)
            {
                Curve curve = ent as Curve;
                // A free-form Curve is stored as its tessellation vertices, so it becomes one
                // point-list edge. Regen runs first when Vertices is still null, because ToList on
                // a null array would throw.
                if (curve.Vertices == null)
                {
                    curve.Regen(UserMode._dTolerance);
                }
                lstEdges.Add(new CustomEdge(curve.Vertices.ToList()));
            }
            else if (ent is EllipticalArc)
            {
                EllipticalArc ellipArc = ent as EllipticalArc;

                List<Point3D> lstPoints = new List<Point3D>();

                Interval dom = ellipArc.Domain;
                // Same 150-step sampling as in the Entity overload of CreateSub, giving 151 points
                // per elliptical arc.
                double dIncremant = (dom.Max - ellipArc.Domain.Min) / 150;
                for (int iInd = 0; iInd < 150; iInd++)
                {
                    lstPoints.Add(ellipArc.PointAt(ellipArc.Domain.Min + iInd * dIncremant));
                }
                lstPoints.Add(ellipArc.PointAt(ellipArc.Domain.Max));

                lstEdges.Add(new CustomEdge(lstPoints));
            }
            return lstEdges;
        }
        #endregion

        #region Méthodes publiques
        /// <summary> Add edge.
        /// </summary>
        /// <param name="edge">Custom edge.</param>
        public void AddEdge(CustomEdge edge)
        {
            // Null edges and edges whose curve is no longer than the shared tolerance are ignored,
            // so near-zero pieces never enter the contour. Accepted edges are stored as the given
            // object, not a copy, and the cached composite curve is dropped.
            if (edge != null)
            {
                double dTolerance = UserMode._dTolerance;
                if (edge.GetCurve().Length() > dTolerance)
                {
                    if (edge.IEdgeType == 1)
                    {
                        Vector3D vObjectToMid = new Vector3D(edge.P0, edge.PM);
                        Vector3D vCenterToStart = new Vector3D(edge.P0, edge.P1);
                        vObjectToMid.Normalize();
                        vCenterToStart.Normalize();
                        // Vectors from P0 to PM and from P0 to P1 point the same way only when the
                        // three points are collinear. That arc is degenerate, so it is stored as a
                        // straight type 0 edge from P0 to P1 and PM is dropped.
                        if (Vector3D.AreParallel(vObjectToMid, vCenterToStart) || CustomLib3D.AngleBetween(vObjectToMid, vCenterToStart) < 0.0001) //edge droit
                        {
                            this._edges.Add(new CustomEdge(0, edge.P0, edge.P1, null));
                        }
                        else
                        {
                            this._edges.Add(edge);
                        }
                    }
                    else
                    {
                        this._edges.Add(edge);
                    }
                    this._CompositeCurve = null;
                }

            }
        }

        public void AddEdges(List<Point3D> points)
        {
            // Fewer than two points add nothing. Otherwise consecutive points are merged into as
            // few straight type 0 edges as the linearity test allows, and the new edges are
            // appended after any existing ones.
            if(points != null && points.Count() > 1)
            {
                for(Int32 i=0; i<points.Count() - 1; i++)
                {
                    if(i == points.Count() - 1)
                    {
                        this._edges.Add(new CustomEdge(0,points[i-1], points[i], null));
                    }
                    else if (i == points.Count() - 2)
                    {
                        this._edges.Add(new CustomEdge(0, points[i], points[i+1], null));
                    }
                    else
                    {
                        List<Point3D> poly = new List<Point3D>();
                        poly.Add(points[i]);
                        // Greedy merge: points are added while the chain stays straight within 0.1
                        // for IsLinear. At the first point that bends, or at the last point, a
                        // line from points[i] to points[j-1] is emitted.
                        poly.Add(points[i + 1]);
                        for(Int32 j=i+2; j<points.Count(); j++)
                        {
                            poly.Add(points[j]);
                            // Each trial builds a degree-2 Curve through the points gathered so
                            // far and asks IsLinear with a fixed tolerance of 0.1, not the shared
                            // UserMode tolerance.
                            ICurve polyline = new Curve(2, poly);
                            Segment3D linearSegment;
                            Boolean isLine = polyline.IsLinear(0.1, out linearSegment);
                            if (isLine == false || j == points.Count() - 1)
                            {
                                this._edges.Add(new CustomEdge(0, points[i], points[j - 1], null));
                                // Setting i to j-2 makes the loop's increment resume at j-1, the
                                // end point of the line just written, so successive lines share
                                // endpoints. With A, B, C collinear and D off the line: j=3 fails,
                                // line A→C is added, i becomes 2, and the Count-2 branch adds C→D.
                                // With only A, B, C collinear, j=2 is the last point, so A→B is
                                // added and then B→C.
                                i = j-2;
                                break;
                            } 
                        }
                    }
                }
                this._CompositeCurve = null;
            }
        }

        /// <summary> Translate contour.
        /// </summary>
        /// <param name="vector">Translation vector.</param>
        public void Translate(Vector3D vector)
        {
            // Each edge is copied before it is moved and the copies replace the list, so
            // CustomEdge objects a caller took from Edges earlier keep their old positions.
            List<CustomEdge> lstNewEdge = new List<CustomEdge>();
            foreach (CustomEdge edge in this._edges)
            {
                CustomEdge newEdge = new CustomEdge(edge);
                newEdge.Translate(vector);
                lstNewEdge.Add(newEdge);
            }
            // Clear empties the old list object before the field is pointed at the new one. A
            // caller still holding the list returned by Edges will see it empty, not translated.
            this._edges.Clear();
            this._edges = lstNewEdge;
            this._CompositeCurve = null;
        }

        /// <summary> Transform contour.
        /// </summary>
        /// <param name="trans">Transformation matrix.</param>
        public void Transform(Transformation trans)
        {
            // Same copy-then-swap scheme as Translate, applying the transformation matrix to each
            // copied edge instead of a vector.
            List<CustomEdge> lstNewEdge = new List<CustomEdge>();
            foreach (CustomEdge edge in this._edges)
            {
                CustomEdge newEdge = new CustomEdge(edge);
                newEdge.Transform(trans);
                lstNewEdge.Add(newEdge);
            }
            this._edges.Clear();
            this._edges = lstNewEdge;
            this._CompositeCurve = null;
        }

        /// <summary> Get point of edge which is bissectrice of the point pCornerPoint and pOther.
        /// </summary>
        /// <param name="pCornerPoint">Point of corner.</param>
        /// <param name="pOther">Other point.</param>
        /// <returns>Point.</returns>
        public Point3D GetBisPoint(Point3D pCornerPoint, Point3D pOther)
        {
            // Scans for the first edge with one endpoint at pCornerPoint and the other not at
            // pOther, and returns a clone of that other endpoint. When that endpoint lies straight
            // back through the corner from pOther, the neighbouring edge's far point is returned
            // instead. Returns null when no edge touches the corner.
            double dTolerance = UserMode._dTolerance;
            for (int i = 0; i < this._edges.Count; i++)
            {
                CustomEdge edge = this._edges[i];
                if (edge.P0.DistanceTo(pCornerPoint) < dTolerance && edge.P1.DistanceTo(pOther) > dTolerance)
                {
                    Vector3D vFirstBisVector = new Vector3D(pCornerPoint, pOther);
                    Vector3D vSecondBisVector = new Vector3D(edge.P1, pCornerPoint); 

                    vFirstBisVector.Normalize();
                    vSecondBisVector.Normalize();

                    // vFirst points from the corner to pOther and vSecond from the edge's far end
                    // to the corner, so they are equal when pOther, the corner and the far end are
                    // collinear with the corner between. For example, with the corner at (0,0,0),
                    // pOther at (-1,0,0) and P1 at (2,0,0), both normalize to (-1,0,0), so the
                    // next edge's P1 is used.
                    if (vFirstBisVector.Equals(vSecondBisVector))
                    {
                        if(i >= this._edges.Count - 1)
                        {
                            // The last edge wraps around to the first, treating the contour as
                            // closed.
                            return this._edges.First().P1.Clone() as Point3D;
                        }
                        return this._edges[i+1].P1.Clone() as Point3D;
                    }
                    else
                    {
                        return edge.P1.Clone() as Point3D;
                    }
                }
                else if (edge.P1.DistanceTo(pCornerPoint) < dTolerance && edge.P0.DistanceTo(pOther) > dTolerance)
                {
                    Vector3D vFirstBisVector = new Vector3D(pCornerPoint, pOther);
                    Vector3D vSecondBisVector = new Vector3D(edge.P0, pCornerPoint);

                    vFirstBisVector.Normalize();
                    vSecondBisVector.Normalize();

                    if (vFirstBisVector.Equals(vSecondBisVector))
                    {
                        // Mirror of the P0 case: the previous edge's P0 is used, and the first
                        // edge wraps back to the last.
                        if(i <= 0)
                        {
                            return this._edges.Last().P0.Clone() as Point3D;
                        }
                        return this._edges[i-1].P0.Clone() as Point3D;
                    }
                    else
                    {
                        return edge.P0.Clone() as Point3D;
                    }
                }
            }
            return null;
        }

        /// <summary> Retrieve the median edge.
        /// </summary>
        /// <returns>Median edge.</returns>
        public Segment3D GetEndEdge()
        {
            Segment3D result = null;
            if(this._edges != null)
            {
                // Picks index round(n/2)-1. Math.Round rounds halves to even by default: n=4 gives
                // 1, n=5 gives round(2.5)=2 and so index 1, n=7 gives round(3.5)=4 and so index 3.
                // Only the straight chord P0→P1 of that edge is returned, even for arcs and point
                // lists.
                int direction = (int)Math.Round(this._edges.Count() / 2.0) - 1;
                result =  new Segment3D(this._edges[direction].P0, this._edges[direction].P1);
            }
            return result;
        }

        /// <summary> Return status of intersect with another contour.
        /// </summary>
        /// <returns>Status of intersect with another contour.</returns>
        public bool IntersectWithOpenContour(CustomContour openContour, double dTolerance)
        {
            // Returns false when the other contour is null, has no composite curve, or is closed.
            // For an open contour, only its start and end points are compared with the endpoints
            // of this contour's edges. A touch within dTolerance counts as a hit, with no test of
            // crossings along the edges.
            bool bRes = false;
            if(openContour != null && openContour.CompositeCurve != null)
            {
                if(!CustomLib2D.IsClosedCurve(openContour.CompositeCurve))
                {
                    
                    Segment3D s1 = new Segment3D(openContour.CompositeCurve.StartPoint, openContour.CompositeCurve.EndPoint);
                    foreach (CustomEdge edge in this._edges)
                    {
                        Segment3D s2 = new Segment3D(edge.P0, edge.P1);
                        if(s1.P0.DistanceTo(edge.P0) < dTolerance || 
                            s1.P0.DistanceTo(edge.P1) < dTolerance ||
                            s1.P1.DistanceTo(edge.P0) < dTolerance ||
                            s1.P1.DistanceTo(edge.P1) < dTolerance)
                        {
                            bRes = true;
                            break;
                        }
                    }
                }
            }
            return bRes;
        }

        /// <summary> Retrieve the opposite edge. 
        /// </summary>
        /// <returns>Opposite edge.</returns>
        public Segment3D GetOppositeEdge(Point3D point1, Point3D point2, Vector3D vDepthDirection)
        {
            // Finds the edge whose straight chord passes within tolerance of both point1 and
            // point2, first in place and then shifted by vDepthDirection. It then looks among the
            // remaining edges for one parallel to point1→point2. Returns null when no edge matches
            // or no other edge is parallel.
            double dTolerance = UserMode._dTolerance;
            CustomEdge minEdge = null;
            Segment3D oppositeEdge = null;
            Vector3D vMinBisVector = null;

            int iOrigin = -1;
            foreach (CustomEdge edge in this._edges)
            {
                Segment3D s = new Segment3D(edge.P0, edge.P1);
                double dPoint1 = s.ClosestPointTo(point1);
                double dPoint2 = s.ClosestPointTo(point2);
                if (s.PointAt(dPoint1).DistanceTo(point1) < dTolerance &&
                    s.PointAt(dPoint2).DistanceTo(point2) < dTolerance)
                {
                    iOrigin = 0;
                    minEdge = new CustomEdge(edge);
                    break;
                }
                
                // The shifted test lets points taken from the extruded copy of the contour, offset
                // by vDepthDirection, match an edge of this contour. The first edge passing either
                // test ends the search.
                s = new Segment3D(edge.P0 + vDepthDirection, edge.P1 + vDepthDirection);
                dPoint1 = s.ClosestPointTo(point1);
                dPoint2 = s.ClosestPointTo(point2);
                if (s.PointAt(dPoint1).DistanceTo(point1) < dTolerance &&
                    s.PointAt(dPoint2).DistanceTo(point2) < dTolerance)
                {
                    iOrigin = 1;
                    minEdge = new CustomEdge(edge);
                    break;
                }
                

            }

            if(iOrigin > -1)
            {
                // Works on a copy, shifted along with minEdge when the match came from the shifted
                // test. The returned segment is then in the same space as point1 and point2, and
                // this contour is left unchanged.
                CustomContour ct = new CustomContour(this);
                if(iOrigin == 1)
                {
                    ct.Translate(vDepthDirection);
                    minEdge.Translate(vDepthDirection);
                }
                foreach (CustomEdge edge in ct._edges)
                {
                    // The matched edge is skipped whether it appears in its own direction or
                    // reversed.
                    if (!(edge.P0.DistanceTo(minEdge.P0) < dTolerance &&
                        edge.P1.DistanceTo(minEdge.P1) < dTolerance))
                    {
                        if (!(edge.P1.DistanceTo(minEdge.P0) < dTolerance &&
                            edge.P0.DistanceTo(minEdge.P1) < dTolerance))
                        {
                            // Among the parallel edges, the one nearest to point1 is returned.
                            Vector3D vPoints = new Vector3D(point1, point2);
                            Vector3D vEdge = new Vector3D(edge.P0, edge.P1);

                            Vector3D v = Vector3D.Cross(vPoints, vEdge);
                            // A zero cross product between point1→point2 and the edge direction
                            // means the edge is parallel to the matched edge, including edges
                            // running the opposite way.
                            if (v.IsZero)
                            {
                                Segment3D sEdge = new Segment3D(edge.P0, edge.P1);
                                // Distance is measured from point1 to the point ClosestPointTo
                                // reports on the candidate's chord, so arcs and point lists are
                                // judged by their straight P0→P1 segment.
                                Vector3D vToEdge = new Vector3D(point1, sEdge.PointAt(sEdge.ClosestPointTo(point1)));
                                if (vMinBisVector == null)
                                {
                                    vMinBisVector = vToEdge.Clone() as Vector3D;
                                    oppositeEdge = new Segment3D(edge.P0, edge.P1);
                                }
                                else
                                {
                                    if (vToEdge.Length < vMinBisVector.Length)
                                    {
                                        vMinBisVector = vToEdge.Clone() as Vector3D;
                                        oppositeEdge = new Segment3D(edge.P0, edge.P1);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return oppositeEdge;
        }

        /// <summary> List of edges.
        /// </summary>
        public List<CustomEdge> Edges
        {
            // Returns the live list, so changes made through it bypass the cache reset. Assigning
            // stores the given list itself, not a copy, and drops the cached composite curve.
            get { return this._edges; }
            set { this._edges = value; this._CompositeCurve = null; }
        }

        /// <summary> Dispose.
        /// </summary>
        public void Dispose()
        {
            // Empties the list in place, so any caller holding the list from Edges sees it
            // emptied. The contour stays usable with no edges.
            this._edges.Clear();
            this._CompositeCurve = null;
        }

        /// <summary> SplineCurve.
        /// </summary>
        [XmlIgnore]
        public CompositeCurve CompositeCurve
        {
            get
            {
                // The stored _CompositeCurve is returned only when non-null. Otherwise a new
                // composite is built from the current edges.
                if (this._CompositeCurve != null)
                {
                    return this._CompositeCurve;
                }

                CompositeCurve compositeCurve;

                List<ICurve> lstiCurve = new List<ICurve>();

                // Exactly two arcs are how circles are stored by AddEdge(Circle) and CreateEntity.
                // If both arcs share a centre within tolerance, the pair is emitted as one Circle
                // through the first arc's three points. Otherwise the two arcs are kept.
                if (this.Edges.Count == 2 && this.Edges[0].IEdgeType == 1 && this.Edges[1].IEdgeType == 1)
                {
                    Arc firstArc = new Arc(this.Edges[0].P0, this.Edges[0].PM, this.Edges[0].P1, false);

                    Arc secondArc = new Arc(this.Edges[1].P0, this.Edges[1].PM, this.Edges[1].P1, false);


                    if(firstArc.Center.DistanceTo(secondArc.Center) < UserMode._dTolerance)
                    {
                        lstiCurve.Add(new Circle(this.Edges[0].P0, this.Edges[0].PM, this.Edges[0].P1));
                    }
                    else
                    {
                        lstiCurve.Add(firstArc);
                        lstiCurve.Add(secondArc);
                    }
                }
                else
                {
                    foreach (CustomEdge edge in this.Edges)
                    {
                        // Each edge maps to one Eyeshot curve: type 0 to a Line, type 1 to a
                        // three-point Arc, type 3 to a degree-2 Curve through its Points. Edges
                        // with any other type value produce no curve.
                        if (edge.IEdgeType == 0)
                            lstiCurve.Add(new Line(edge.P0, edge.P1));
                        else if (edge.IEdgeType == 1)
                            lstiCurve.Add(new Arc(edge.P0, edge.PM, edge.P1, false));
                        else if (edge.IEdgeType == 3)
                            lstiCurve.Add(new Curve(2, edge.Points));
                    }

                }

                // The built curve is returned without being stored in _CompositeCurve. Callers
                // that read the property several times, such as DistanceTo or AreSimilarHoles, get
                // a newly built curve on each read.
                compositeCurve = CustomLib2D.CreateCompositeCurve(lstiCurve);


                return compositeCurve;
            }
        }

        public double DistanceTo(Point3D pt)
        {
            // Projects pt onto the rebuilt composite and returns the distance to the projected
            // point. When there is no curve, it has no members, or Project reports failure, the
            // result is double.MaxValue, which callers can treat as "not near".
            double dRes = double.MaxValue;
            if(this.CompositeCurve != null &&
                this.CompositeCurve.CurveList != null &&
                this.CompositeCurve.CurveList.Count > 0)
            {
                double t = 0;
                if(this.CompositeCurve.Project(pt, out t))
                {
                    dRes = this.CompositeCurve.PointAt(t).DistanceTo(pt);
                }
            }
            return dRes;
        }

        /// <summary> Return status to know if this contains point.
        /// </summary>
        /// <param name="prevPoint">Point to verify.</param>
        /// <returns>Status.</returns>
        public bool Contains(Point3D prevPoint)
        {
            double dTolerance = UserMode._dTolerance;
            // Only each edge's start point P0 is tested. In a closed contour this covers every
            // vertex, but points inside an edge, including the interior points of a point-list
            // edge, are not found.
            foreach (CustomEdge edge in this.Edges)
            {
                if (edge.P0.DistanceTo(prevPoint) < dTolerance)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary> Get nearest point.
        /// </summary>
        /// <param name="pRef">Reference point.</param>
        /// <returns>Nearest point.</returns>
        public Point3D Nearest(Point3D pRef)
        {
            double dTolerance = UserMode._dTolerance;
            // Only edge endpoints are candidates, not points along an edge, and the search starts
            // from a cap of 1000000. A caller needs at least one endpoint closer than that,
            // because pRes is otherwise still null when Clone is called. The result is a clone, so
            // moving it does not move the contour.
            double dMinD = 1000000;
            Point3D pRes = null;
            foreach (CustomEdge edge in this.Edges)
            {
                double dDist = edge.P0.DistanceTo(pRef);
                if (dDist < dMinD)
                {
                    dMinD = dDist;
                    pRes = edge.P0;
                }
                dDist = edge.P1.DistanceTo(pRef);
                if (dDist < dMinD)
                {
                    dMinD = dDist;
                    pRes = edge.P1;
                }
            }
            return pRes.Clone() as Point3D;
        }

        /// <summary> Extend edge.
        /// </summary>
        /// <param name="segOrig">Original edge.</param>
        /// <param name="newSeg">New edge.</param>
        public void Extend(Segment3D segOrig, Segment3D newSeg, out Segment3D realSegInter)
        {
            double dTolerance = UserMode._dTolerance;
            // Locates the edge matching segOrig, in either direction, and drops it. Its cyclic
            // neighbours are trimmed to the line of newSeg, or joined to it by connector lines. A
            // bridging line is then inserted between them. When several edges match, the last one
            // found wins, and nothing changes when none matches.
            int iIndex = -1;
            realSegInter = null;
            for (int i = 0; i < this._edges.Count; i++)
            {
                CustomEdge edge = this._edges[i];
                if (edge.P0.DistanceTo(segOrig.P0) < dTolerance && edge.P1.DistanceTo(segOrig.P1) < dTolerance)
                {
                    iIndex = i;
                }
                else if (edge.P0.DistanceTo(segOrig.P1) < dTolerance && edge.P1.DistanceTo(segOrig.P0) < dTolerance)
                {
                    iIndex = i;
                    // segOrig is flipped to run the same way as the matched edge, so segOrig.P0
                    // stays on the previous-neighbour side and segOrig.P1 on the next-neighbour
                    // side.
                    segOrig = new Segment3D(segOrig.P1, segOrig.P0);
                }
            }

            if (iIndex > -1)
            {
                // newSeg is oriented so its P0 is the end closer to segOrig.P0. The connector
                // lines and the bridge then do not cross.
                if (segOrig.P0.DistanceTo(newSeg.P0) > segOrig.P0.DistanceTo(newSeg.P1))
                {
                    newSeg = new Segment3D(newSeg.P1, newSeg.P0);
                }
                Line origOrig = new Line(newSeg.P0, newSeg.P1);
                List<CustomEdge> lstEdges = new List<CustomEdge>();
                // Neighbours are taken cyclically, treating the contour as closed. The previous
                // edge of index 0 is the last edge, and the next edge of the last index is 0.
                int iTrimIndexP0 = iIndex == 0 ? this._edges.Count - 1 : iIndex - 1;
                int iTrimIndexP1 = iIndex == this._edges.Count - 1 ? 0 : iIndex + 1;
                // A null result from Trim means that neighbour could not be trimmed against the
                // line of newSeg. It is then kept whole and joined to newSeg by a straight
                // connector from segOrig's end to newSeg's end.
                CustomEdge edgeTrimP0 = this._edges[iTrimIndexP0].Trim(origOrig, true);
                CustomEdge edgeTrimP1 = this._edges[iTrimIndexP1].Trim(origOrig, true);

                List<CustomEdge> lstEdge1 = new List<CustomEdge>();

                if (edgeTrimP0 == null)
                {
                    lstEdge1.Add(this._edges[iTrimIndexP0]);
                    lstEdge1.Add(new CustomEdge(0, segOrig.P0, newSeg.P0, null));
                }
                else
                {
                    lstEdge1.Add(edgeTrimP0);
                }

                List<CustomEdge> lstEdge2 = new List<CustomEdge>();
                if (edgeTrimP1 == null)
                {
                    lstEdge2.Add(new CustomEdge(0, newSeg.P1, segOrig.P1, null));
                    lstEdge2.Add(this._edges[iTrimIndexP1]);
                }
                else
                {
                    lstEdge2.Add(edgeTrimP1);
                }

                // The new list keeps cyclic order. With edges e0..e3 and iIndex 2, the result is
                // e0, the previous part, the bridge, the next part. With iIndex 0 the previous
                // neighbour is e3, so the result is the next part, e2, the previous part, the
                // bridge, which still closes head to tail around the loop.
                for (int i = 0; i < this._edges.Count; i++)
                {
                    if (i == iTrimIndexP0)
                    {
                        lstEdges.AddRange(lstEdge1);
                        // realSegInter runs from the end of the previous part to the start of the
                        // next part. It is also returned to the caller as the segment that
                        // actually replaced segOrig.
                        realSegInter = new Segment3D(lstEdge1.Last().P1, lstEdge2.First().P0);
                        lstEdges.Add(new CustomEdge(0, realSegInter.P0, realSegInter.P1, null));
                    }
                    else if (i == iTrimIndexP1)
                    {
                        lstEdges.AddRange(lstEdge2);
                    }
                    else if (i != iIndex)
                    {
                        lstEdges.Add(this._edges[i]);
                    }
                }
                this._edges = lstEdges;
            }
        }

        /// <summary> Replace the old CustomEdge by a new shape.
        /// </summary>
        /// <param name="oldEdge">Old Edge.</param>
        /// <param name="lNewEdges">List of new edges.</param>
        public void Replace(CustomEdge oldEdge, List<CustomEdge> lNewEdges)
        {
            // The first edge whose start matches oldEdge.P0 or whose end matches oldEdge.P1 is
            // taken as the old edge; either endpoint is enough. lNewEdges must hold at least one
            // edge, because its first and last entries are read. Neighbour edges are changed in
            // place.
            int iIndex = -1;
            for (int i = 0; i < this._edges.Count; i++)
            {
                if (this._edges[i].P0.DistanceTo(oldEdge.P0) < UserMode._dTolerance ||
                    this._edges[i].P1.DistanceTo(oldEdge.P1) < UserMode._dTolerance)
                {
                    iIndex = i;
                    break;
                }
            }
            if (iIndex > -1)
            {
                List<CustomEdge> lstResultEdges = new List<CustomEdge>();
                for (int i = 0; i < iIndex; i++)
                {
                    // The edge just before the replaced one has its end moved to the start of the
                    // new chain. It is dropped when its own start already lies on that point,
                    // since it would then have zero length.
                    if (i == iIndex - 1)
                    {
                        if (this._edges[i].P0.DistanceTo(lNewEdges[0].P0) > UserMode._dTolerance)
                        {
                            this._edges[i].P1 = lNewEdges[0].P0.Clone() as Point3D;
                            lstResultEdges.Add(this._edges[i]);
                        }
                    }
                    else
                    {
                        lstResultEdges.Add(this._edges[i]);
                    }
                }
                lstResultEdges.AddRange(lNewEdges);
                for (int i = iIndex + 1; i < this._edges.Count; i++)
                {
                    // The edge just after the replaced one gets its start moved to the end of the
                    // new chain. It is dropped when its end already lies there.
                    if (i == iIndex + 1)
                    {
                        if (this._edges[i].P1.DistanceTo(lNewEdges.Last().P1) > UserMode._dTolerance)
                        {
                            this._edges[i].P0 = lNewEdges.Last().P1.Clone() as Point3D;
                            lstResultEdges.Add(this._edges[i]);
                        }
                    }
                    else if (i == this._edges.Count - 1)
                    {
                        // The final edge is snapped back to the start of the rebuilt list, keeping
                        // the loop closed after a replacement at index 0. It is dropped if that
                        // would leave it with zero length.
                        if (this._edges[i].P0.DistanceTo(lstResultEdges.First().P0) > UserMode._dTolerance)
                        {
                            this._edges[i].P1 = lstResultEdges.First().P0.Clone() as Point3D;
                            lstResultEdges.Add(this._edges[i]);
                        }
                    }
                    else
                    {
                        lstResultEdges.Add(this._edges[i]);
                    }
                }
                // When the last edge was replaced, the first edge is the wrap-around neighbour
                // after the new chain. The reference check confirms it was not dropped. Its start
                // is then moved to the chain's end, or it is removed if it would become zero
                // length.
                if (iIndex == this._edges.Count - 1 &&
                    object.ReferenceEquals(lstResultEdges.First(), this._edges[0]))
                {
                    if (this._edges[0].P1.DistanceTo(lNewEdges.Last().P1) > UserMode._dTolerance)
                    {
                        this._edges[0].P0 = lNewEdges.Last().P1.Clone() as Point3D;
                    }
                    else
                    {
                        lstResultEdges.RemoveAt(0);
                    }
                }
                this._edges = lstResultEdges;
            }
        }

        /// <summary> Replace the old point by a new point.
        /// </summary>
        /// <param name="prevPoint">Old point.</param>
        /// <param name="newPoint">New point.</param>
        public void Replace(Point3D prevPoint, Point3D newPoint)
        {
            // Moves one vertex of the contour and reshapes the edges meeting there. Nothing
            // happens when the two points coincide within tolerance or either point is not valid.
            double dTolerance = UserMode._dTolerance;
            if(prevPoint.DistanceTo(newPoint) < dTolerance ||
                !prevPoint.IsValid() || !newPoint.IsValid())
            {
                return;
            }
            // Existence is judged on edge start points only, which in a closed contour covers
            // every vertex.
            bool bNewPtExist = false;
            bool bPrevPtExist = false;
            this._CompositeCurve = null;
            foreach (CustomEdge edge in this._edges)
            {
                if (edge.P0.DistanceTo(newPoint) < dTolerance)
                {
                    bNewPtExist = true;
                }
                if(edge.P0.DistanceTo(prevPoint) < dTolerance)
                {
                    bPrevPtExist = true;
                }
            }
            // If prevPoint is not a vertex, it is snapped to the nearest edge start, within
            // 100000, and newPoint is shifted by the same offset so the requested displacement is
            // kept. For example, prevPoint (10,0,0), nearest start (10.5,0,0) and newPoint
            // (12,0,0) become (10.5,0,0) and (12.5,0,0).
            if (!bPrevPtExist)
            {
                if (this._edges.Count() > 0)
                {
                    Point3D pClose = null;
                    double dDist = 100000;
                    foreach (CustomEdge edge2 in this._edges)
                    {
                        double dDist2 = edge2.P0.DistanceTo(prevPoint);
                        if (dDist2 < dDist)
                        {
                            pClose = edge2.P0;
                            dDist = dDist2;
                        }
                    }
                    if (pClose != null)
                    {
                        Vector3D vEcart = new Vector3D(prevPoint,pClose);
                        prevPoint = pClose.Clone() as Point3D;
                        newPoint += vEcart;
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    return;
                }
            }
            // When newPoint already coincides with a vertex this overload leaves every edge as it
            // is. Merging onto an existing vertex is done by ReplaceAndRemoveExistingPoint.
            if (!bNewPtExist)
            {
                for (int i = 0; i < this._edges.Count(); i++)
                {
                    CustomEdge edge = this._edges[i];

                    if(edge.IEdgeType == 0)
                    {
                        // A straight edge simply has its matching endpoint moved. The neighbouring
                        // edge that shares the vertex is handled when the loop reaches it.
                        if (edge.P0.DistanceTo(prevPoint) < dTolerance)
                        {
                            edge.P0 = newPoint.Clone() as Point3D;
                        }
                        else if (edge.P1.DistanceTo(prevPoint) < dTolerance)
                        {
                            edge.P1 = newPoint.Clone() as Point3D;
                        }
                    }
                    else if(edge.IEdgeType == 1)
                    {
                        if(edge.P0.DistanceTo(prevPoint) < dTolerance)
                        {
                            // An arc is moved rigidly instead of reshaped. Its offsets from P0 to
                            // P1 and to PM are kept and re-applied at newPoint, so its radius and
                            // sweep stay the same and its far end moves too.
                            Vector3D vCenterToOld = new Vector3D(edge.P0,edge.P1);
                            Vector3D vCenterToMid = new Vector3D(edge.P0, edge.PM);
                            Point3D pOrig = edge.P1.Clone() as Point3D;

                            this._edges[i] = new CustomEdge(1,newPoint.Clone() as Point3D,
                                newPoint + vCenterToOld,
                                newPoint + vCenterToMid);

                            // The original arc was already replaced in _edges[i]. The offsets
                            // below come from the neighbour being rebuilt.
                            for (int j = 0;j<this._edges.Count();j++)
                            {
                                if(this._edges[j].P0.DistanceTo(pOrig) < dTolerance)
                                {
                                    if(this._edges[j].IEdgeType == 1)
                                    {
                                        Vector3D vOldToOther = new Vector3D(this._edges[j].P0, this._edges[j].P1);
                                        Vector3D vOldToOtherMid = new Vector3D(this._edges[j].P0, this._edges[j].PM);
                                        Point3D pxOrig = this._edges[j].P1.Clone() as Point3D;

                                        // A following arc is also translated whole to start at the
                                        // moved end. Any edge that began at that arc's old far end
                                        // is given the arc's new far end as its start. The shift
                                        // can thus ripple two edges down the chain.
                                        this._edges[j] = new CustomEdge(1,newPoint+vCenterToOld,newPoint+vCenterToOld+vOldToOther,
                                            newPoint+vCenterToOld+vOldToOtherMid);
                                        for (int k = 0; k < this._edges.Count(); k++)
                                        {
                                            if (this._edges[k].P0.DistanceTo(pxOrig) < dTolerance)
                                            {
                                                this._edges[k].P0 = newPoint + vCenterToOld + vOldToOther;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A following straight or point-list edge only has its
                                        // start moved to the arc's new far end, so it stretches
                                        // instead of moving.
                                        this._edges[j].P0 = newPoint + vCenterToOld;
                                    }
                                }
                            }
                        }
                        else if(edge.P1.DistanceTo(prevPoint) < dTolerance)
                        {
                            // Mirror of the P0 case: the arc is moved so its end lands on
                            // newPoint. The edges ending at its old start are shifted or stretched
                            // the same way, working backwards.
                            Vector3D vCenterToOld = new Vector3D(edge.P1, edge.P0);
                            Vector3D vCenterToMid = new Vector3D(edge.P1, edge.PM);
                            Point3D pOrig = edge.P0.Clone() as Point3D;

                            this._edges[i] = new CustomEdge(1, newPoint + vCenterToOld,
                                newPoint.Clone() as Point3D, 
                                newPoint + vCenterToMid);


                            for (int j = 0; j < this._edges.Count(); j++)
                            {
                                if (this._edges[j].P1.DistanceTo(pOrig) < dTolerance)
                                {
                                    if (this._edges[j].IEdgeType == 1)
                                    {
                                        Vector3D vOldToOther = new Vector3D(this._edges[j].P1, this._edges[j].P0);
                                        Vector3D vOldToOtherMid = new Vector3D(this._edges[j].P1, this._edges[j].PM);
                                        Point3D pxOrig = this._edges[j].P0.Clone() as Point3D;

                                        this._edges[j] = new CustomEdge(1, newPoint + vCenterToOld + vOldToOther,
                                            newPoint + vCenterToOld,
                                            newPoint + vCenterToOld + vOldToOtherMid);
                                        for (int k = 0; k < this._edges.Count(); k++)
                                        {
                                            if (this._edges[k].P1.DistanceTo(pxOrig) < dTolerance)
                                            {
                                                this._edges[k].P1 = newPoint + vCenterToOld + vOldToOther;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        this._edges[j].P1 = newPoint + vCenterToOld;
                                    }
                                }
                            }
                        }
                    }
                    else if(edge.IEdgeType == 3)
                    {
                        // A point-list edge touching the moved vertex is replaced by a two-point
                        // edge. Its interior points are discarded and only the untouched end is
                        // kept.
                        if (edge.P0.DistanceTo(prevPoint) < dTolerance)
                        {
                            List<Point3D> lstPoints = new List<Point3D>();
                            lstPoints.Add(newPoint.Clone() as Point3D);
                            lstPoints.Add(edge.Points.Last().Clone() as Point3D);
                            this._edges[i] = new CustomEdge(lstPoints);
                        }
                        else if (edge.P1.DistanceTo(prevPoint) < dTolerance)
                        {
                            List<Point3D> lstPoints = new List<Point3D>();
                            lstPoints.Add(edge.Points.First().Clone() as Point3D);
                            lstPoints.Add(newPoint.Clone() as Point3D);
                            this._edges[i] = new CustomEdge(lstPoints);
                        }
                    }
                }
            }
        }

        /// <summary> Replace the old point by a new point.
        /// </summary>
        /// <param name="prevPoint">Old point.</param>
        /// <param name="newPoint">New point.</param>
        public void ReplaceAndRemoveExistingPoint(Point3D prevPoint, Point3D newPoint)
        {
            double dTolerance = UserMode._dTolerance;
            // Unlike Replace(Point3D, Point3D), null points return early here. When newPoint is
            // already a vertex the two vertices are merged instead of leaving the contour
            // unchanged.
            if (prevPoint == null || newPoint == null)
            {
                return;
            }
            if (prevPoint.DistanceTo(newPoint) < dTolerance ||
                !prevPoint.IsValid() || !newPoint.IsValid())
            {
                return;
            }
            bool bNewPtExist = false;
            bool bPrevPtExist = false;
            this._CompositeCurve = null;
            foreach (CustomEdge edge in this._edges)
            {
                if (edge.P0.DistanceTo(newPoint) < dTolerance)
                {
                    bNewPtExist = true;
                }
                if (edge.P0.DistanceTo(prevPoint) < dTolerance)
                {
                    bPrevPtExist = true;
                }
            }
            if (!bPrevPtExist)
            {
                if (this._edges.Count() > 0)
                {
                    Point3D pClose = null;
                    // Same snapping as in Replace: prevPoint goes to the nearest edge start within
                    // 100000 and newPoint is shifted by the same offset.
                    double dDist = 100000;
                    foreach (CustomEdge edge2 in this._edges)
                    {
                        double dDist2 = edge2.P0.DistanceTo(prevPoint);
                        if (dDist2 < dDist)
                        {
                            pClose = edge2.P0;
                            dDist = dDist2;
                        }
                    }
                    Vector3D vEcart = new Vector3D(prevPoint, pClose);
                    if (pClose != null)
                    {
                        prevPoint = pClose.Clone() as Point3D;
                        newPoint += vEcart;
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    return;
                }
            }
            // newPoint is already a vertex, so prevPoint is merged onto it and edges that would
            // become degenerate are removed instead of being reshaped.
            if (bNewPtExist)
            {
                Point3D pPrevious = null;
                List<CustomEdge> lstNewEdges = new List<CustomEdge>();
                if (bPrevPtExist)
                {
                    // Each edge has at most one endpoint moved, P0 taking precedence. With edges
                    // A→B, B→C, C→A, prevPoint B and newPoint C, A→B becomes A→C and B→C becomes
                    // C→C; the filter below then leaves A→C, C→A.
                    foreach (CustomEdge edge in this._edges)
                    {
                        if (edge.P0.DistanceTo(prevPoint) < dTolerance)
                        {
                            edge.P0 = newPoint;
                        }
                        else if (edge.P1.DistanceTo(prevPoint) < dTolerance)
                        {
                            edge.P1 = newPoint;
                        }
                    }
                    foreach (CustomEdge edge in this._edges)
                    {
                        // Edges shorter than the tolerance after the merge are dropped. The
                        // survivors are copies, so the returned list holds new objects.
                        if (edge.P0.DistanceTo(edge.P1) > dTolerance)
                        {
                            lstNewEdges.Add(new CustomEdge(edge));
                        }
                    }
                    this._edges.Clear();
                    this._edges = lstNewEdges;
                    return;
                }
                // Without the vertex flag, the edge ending at prevPoint is dropped and its start
                // remembered. The edge joining prevPoint to newPoint is rebuilt from that start to
                // newPoint, and an edge starting at prevPoint is moved to start at newPoint. The
                // joining edge is kept only if the dropped edge came earlier in the list.
                foreach (CustomEdge edge in this._edges)
                {
                    if ((edge.P0.DistanceTo(prevPoint) < dTolerance && edge.P1.DistanceTo(newPoint) < dTolerance) ||
                        (edge.P1.DistanceTo(prevPoint) < dTolerance && edge.P0.DistanceTo(newPoint) < dTolerance))
                    {
                        if (pPrevious != null)
                        {
                            edge.P0 = pPrevious.Clone() as Point3D;
                            edge.P1 = newPoint.Clone() as Point3D;
                            lstNewEdges.Add(edge);
                        }
                    }
                    else if (edge.P1.DistanceTo(prevPoint) < dTolerance)
                    {
                        pPrevious = edge.P0;
                    }
                    else if (edge.P0.DistanceTo(prevPoint) < dTolerance)
                    {
                        edge.P0 = newPoint.Clone() as Point3D;
                        lstNewEdges.Add(edge);
                    }
                    else
                    {
                        lstNewEdges.Add(edge);
                    }
                }
                this._edges.Clear();
                this._edges = lstNewEdges;
                return;
            }
            // Same reshaping as Replace(Point3D, Point3D): lines move an endpoint, arcs move
            // rigidly with their neighbours, and point lists shrink to two points.
            if (!bNewPtExist)
            {
                for (int i = 0; i < this._edges.Count(); i++)
                {
                    CustomEdge edge = this._edges[i];

                    if (edge.IEdgeType == 0)
                    {
                        if (edge.P0.DistanceTo(prevPoint) < dTolerance)
                        {
                            edge.P0 = newPoint.Clone() as Point3D;
                        }
                        else if (edge.P1.DistanceTo(prevPoint) < dTolerance)
                        {
                            edge.P1 = newPoint.Clone() as Point3D;
                        }
                    }
                    else if (edge.IEdgeType == 1)
                    {
                        if (edge.P0.DistanceTo(prevPoint) < dTolerance)
                        {
                            Vector3D vCenterToOld = new Vector3D(edge.P0, edge.P1);
                            Vector3D vCenterToMid = new Vector3D(edge.P0, edge.PM);
                            Point3D pOrig = edge.P1.Clone() as Point3D;

                            this._edges[i] = new CustomEdge(1, newPoint.Clone() as Point3D,
                                newPoint + vCenterToOld,
                                newPoint + vCenterToMid);

                            for (int j = 0; j < this._edges.Count(); j++)
                            {
                                if (this._edges[j].P0.DistanceTo(pOrig) < dTolerance)
                                {
                                    if (this._edges[j].IEdgeType == 1)
                                    {
                                        Vector3D vOldToOther = new Vector3D(this._edges[j].P0, this._edges[j].P1);
                                        Vector3D vOldToOtherMid = new Vector3D(this._edges[j].P0, this._edges[j].PM);
                                        Point3D pxOrig = this._edges[j].P1.Clone() as Point3D;

                                        this._edges[j] = new CustomEdge(1, newPoint + vCenterToOld, newPoint + vCenterToOld + vOldToOther,
                                            newPoint + vCenterToOld + vOldToOtherMid);
                                        for (int k = 0; k < this._edges.Count(); k++)
                                        {
                                            if (this._edges[k].P0.DistanceTo(pxOrig) < dTolerance)
                                            {
                                                this._edges[k].P0 = newPoint + vCenterToOld + vOldToOther;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        this._edges[j].P0 = newPoint + vCenterToOld;
                                    }
                                }
                            }
                        }
                        else if (edge.P1.DistanceTo(prevPoint) < dTolerance)
                        {
                            Vector3D vCenterToOld = new Vector3D(edge.P1, edge.P0);
                            Vector3D vCenterToMid = new Vector3D(edge.P1, edge.PM);
                            Point3D pOrig = edge.P0.Clone() as Point3D;

                            this._edges[i] = new CustomEdge(1, newPoint + vCenterToOld,
                                newPoint.Clone() as Point3D,
                                newPoint + vCenterToMid);


                            for (int j = 0; j < this._edges.Count(); j++)
                            {
                                if (this._edges[j].P1.DistanceTo(pOrig) < dTolerance)
                                {
                                    if (this._edges[j].IEdgeType == 1)
                                    {
                                        Vector3D vOldToOther = new Vector3D(this._edges[j].P1, this._edges[j].P0);
                                        Vector3D vOldToOtherMid = new Vector3D(this._edges[j].P1, this._edges[j].PM);
                                        Point3D pxOrig = this._edges[j].P0.Clone() as Point3D;

                                        this._edges[j] = new CustomEdge(1, newPoint + vCenterToOld + vOldToOther,
                                            newPoint + vCenterToOld,
                                            newPoint + vCenterToOld + vOldToOtherMid);
                                        for (int k = 0; k < this._edges.Count(); k++)
                                        {
                                            if (this._edges[k].P1.DistanceTo(pxOrig) < dTolerance)
                                            {
                                                this._edges[k].P1 = newPoint + vCenterToOld + vOldToOther;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        this._edges[j].P1 = newPoint + vCenterToOld;
                                    }
                                }
                            }
                        }
                    }
                    else if (edge.IEdgeType == 3)
                    {
                        if (edge.P0.DistanceTo(prevPoint) < dTolerance)
                        {
                            List<Point3D> lstPoints = new List<Point3D>();
                            lstPoints.Add(newPoint.Clone() as Point3D);
                            lstPoints.Add(edge.Points.Last().Clone() as Point3D);
                            this._edges[i] = new CustomEdge(lstPoints);
                        }
                        else if (edge.P1.DistanceTo(prevPoint) < dTolerance)
                        {
                            List<Point3D> lstPoints = new List<Point3D>();
                            lstPoints.Add(edge.Points.First().Clone() as Point3D);
                            lstPoints.Add(newPoint.Clone() as Point3D);
                            this._edges[i] = new CustomEdge(lstPoints);
                        }
                    }
                }
            }
        }

        /// <summary> Insert a new point between a segment.
        /// </summary>
        /// <param name="currentSeg">Segment.</param>
        /// <param name="newPoint">New point.</param>
        public void Insert(Segment3D currentSeg, Point3D newPoint)
        {
            // Splits one edge in two at newPoint. The edge must match currentSeg in its own
            // direction, P0 to P1. Nothing changes when no edge matches or newPoint already
            // coincides with an edge start.
            double dTolerance = UserMode._dTolerance;
            bool bNewPtExist = false;
            bool bOldPtExist = false;
            this._CompositeCurve = null;
            foreach (CustomEdge edge in this._edges)
            {
                if (edge.P0.DistanceTo(newPoint) < dTolerance)
                {
                    bNewPtExist = true;
                }
                else if (edge.P0.DistanceTo(currentSeg.P0) < dTolerance && edge.P1.DistanceTo(currentSeg.P1) < dTolerance)
                {
                    bOldPtExist = true;
                }
            }
            if (!bOldPtExist)
            {
                return;
            }
            if (!bNewPtExist)
            {
                List<CustomEdge> lstNewEdges = new List<CustomEdge>();
                foreach (CustomEdge edge in this._edges)
                {
                    if (edge.P0.DistanceTo(currentSeg.P0) < dTolerance && edge.P1.DistanceTo(currentSeg.P1) < dTolerance)
                    {
                        // Both halves are straight type 0 edges, so an arc or point list split
                        // this way loses its curvature and its interior points.
                        lstNewEdges.Add(new CustomEdge(0,edge.P0, newPoint, null));
                        lstNewEdges.Add(new CustomEdge(0, newPoint, edge.P1, null));
                    }
                    else
                    {
                        lstNewEdges.Add(edge);
                    }
                }
                this._edges.Clear();
                this._edges = lstNewEdges;
            }
        }

        /// <summary> Retrieve normal to the expectant contour.
        /// </summary>
        /// <returns>Normal.</returns>
        public Vector3D GetNormal()
        {
            // Uses the second edge's start as the pivot and crosses the vector toward each later
            // start with the vector toward the first start; the first non-zero result is returned.
            // It is not normalized and its length depends on the edge lengths. For starts (0,0,0),
            // (1,0,0), (1,1,0), counterclockwise in XY, it gives (0,0,1). Returns null with two
            // edges or fewer, or when all starts are collinear.
            if (this._edges.Count > 2)
            {
                Vector3D vFirst = new Vector3D(this._edges[1].P0, this._edges[0].P0);
                Vector3D vResult = null;
                Vector3D vSecond = null;
                for (int i = 2; i < this._edges.Count; i++)
                {
                    vSecond = new Vector3D(this._edges[1].P0, this._edges[i].P0);
                    vResult = Vector3D.Cross(vSecond, vFirst);
                    if(!vResult.IsZero)
                    {
                        return vResult;
                    }
                }
            }
            return null;
        }

        /// <summary> Retrieve if the contour is closed and does not intersect itself.
        /// </summary>
        /// <returns>True if the contour is valid.</returns>
        public bool IsValid()
        {
            // A contour is valid only when closed. Every ordered pair of different edges is then
            // checked through their straight chords. Arcs and point lists are judged only by
            // P0→P1, so a bulge that crosses another edge is not detected.
            if (!IsClosed())
            {
                return false;
            }
            double dTolerance = UserMode._dTolerance;
            Vector3D vReference = this.GetNormal(); // get the axis of plane in which contour is
            foreach (CustomEdge edge1 in this._edges)
            {
                foreach (CustomEdge edge2 in this._edges)
                {
                    if (!edge1.Equals(edge2))
                    {
                        Segment3D s1 = new Segment3D(edge1.P0, edge1.P1);
                        Segment3D s2 = new Segment3D(edge2.P0, edge2.P1);
                        // Any intersection reported by CustomLib2D.IntersectWith at 0.0001, or one
                        // chord contained in the other, marks the contour invalid at once.
                        if (CustomLib2D.IntersectWith(s1, s2, false, 0.0001) != null)
                        {
                            return false;
                        }
                        if (CustomLib2D.AreIncluded(s2, edge1.P0, edge1.P1)) //cas de courbe sécantes
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary> Retrieve if contour is closed.
        /// </summary>
        /// <returns>True if contour is closed.</returns>
        public bool IsClosed()
        {
            // Checks each edge's end against the next edge's start, and the last edge's end
            // against the first edge's start. An empty contour counts as closed. A single edge is
            // closed only when its own P1 meets its P0.
            double dTolerance = UserMode._dTolerance;
            for (int i = 0; i < this._edges.Count(); i++)
            {
                if( i != this._edges.Count()-1)
                {
                    if (this._edges[i].P1.DistanceTo(this._edges[i + 1].P0) > dTolerance)
                    {
                        return false;
                    }
                }
                else if (this._edges[i].P1.DistanceTo(this._edges[0].P0) > dTolerance)
                {
                    return false;
                }
            }
            return true;
        }

        public bool IsSimilar(CustomContour candidateContour)
        {
            double dTolerance = UserMode._dTolerance;
            // Only the two-half-arc circle form is compared. Both contours must be concentric
            // pairs, share the same centre, and have equal radii, all within the shared tolerance;
            // every other shape returns false.
            if (this._edges.Count == 2 && candidateContour._edges.Count == 2 &&
                this._edges[0].IEdgeType == 1 && this._edges[1].IEdgeType == 1 &&
                candidateContour._edges[0].IEdgeType == 1 && candidateContour._edges[1].IEdgeType == 1)
            {
                Arc firstArc = new Arc(this._edges[0].P0, this._edges[0].PM, this._edges[0].P1, false);

                Arc secondArc = new Arc(this._edges[1].P0, this._edges[1].PM, this._edges[1].P1, false);

                Arc otherFiratArc = new Arc(candidateContour._edges[0].P0, candidateContour._edges[0].PM, candidateContour._edges[0].P1, false);
                Arc otherSecondArc = new Arc(candidateContour._edges[1].P0, candidateContour._edges[1].PM, candidateContour._edges[1].P1, false);

                if (firstArc.Center.DistanceTo(secondArc.Center) < dTolerance &&
                    otherFiratArc.Center.DistanceTo(otherSecondArc.Center) < dTolerance &&
                    firstArc.Center.DistanceTo(otherFiratArc.Center) < dTolerance)

                {
                    double dStdDevRadiusFirst = Math.Abs(firstArc.Radius - secondArc.Radius);
                    double dStdDevRadiusSecond = Math.Abs(otherFiratArc.Radius - otherSecondArc.Radius);
                    double dStdDevRadiusThird = Math.Abs(firstArc.Radius - otherFiratArc.Radius);

                    if(dStdDevRadiusFirst < dTolerance && 
                        dStdDevRadiusSecond < dTolerance &&
                        dStdDevRadiusThird < dTolerance)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary> Get similar hole that have same radius than this.
        /// </summary>
        /// <param name="lOtherContours">Other contours.</param>
        /// <param name="lSameContours">Same contours.</param>
        /// <param name="lSameCenter">Same contours with another radius.</param>
        public bool GetSimilarHole(List<CustomContour> lOtherContours, out List<CustomContour> lSameContours,
            out List<CustomContour> lContoursWithSameEdges,
            out List<CustomContour> lSameCenter, double dTolerance)
        {
            // Sorts each other contour into one of three lists by matching its edges against this
            // contour's edges with the given dTolerance. Arcs match on the same centre and radius.
            // Other edges match on the same type and both endpoints, in either direction. The
            // return value is true when any match was found in any contour.
            bool bRes = false;
            lSameContours = new List<CustomContour>();
            lContoursWithSameEdges = new List<CustomContour>();
            lSameCenter = new List<CustomContour>();

            foreach (var item in lOtherContours)
            {
                List<CustomEdge> lStartEdge = new List<CustomEdge>();
                List<CustomEdge> lCenterEdge = new List<CustomEdge>();
                foreach (var otherEdge in item._edges)
                {
                    if(otherEdge.IEdgeType == 1)
                    {
                        Arc otherArc = new Arc(otherEdge.P0, otherEdge.PM, otherEdge.P1, false);
                        Point3D otherCenter = otherArc.Center;
                        foreach (var edge in this._edges)
                        {
                            if (edge.IEdgeType == 1)
                            {
                                Arc arc = new Arc(edge.P0, edge.PM, edge.P1, false);
                                Point3D center = arc.Center;
                                if (center.DistanceTo(otherCenter) < dTolerance)
                                {
                                    double dMaxDiam = Math.Abs(arc.Radius - otherArc.Radius);
                                    if (dMaxDiam < dTolerance)
                                    {
                                        lStartEdge.Add(otherEdge);
                                        bRes = true;
                                        break;
                                    }
                                    else
                                    {
                                        lCenterEdge.Add(otherEdge);
                                        // bRes turns true for any same-centre arc, whatever its
                                        // radius, or a straight match.
                                        bRes = true;
                                    }
                                }
                            }
                        }
                        
                    }
                    else
                    {
                        foreach (var edge in this._edges)
                        {
                            if(edge.IEdgeType == otherEdge.IEdgeType)
                            {
                                // Non-arc edges match when both ends are within tolerance, in
                                // either direction.
                                if((otherEdge.P0.DistanceTo(edge.P0) < dTolerance &&
                                    otherEdge.P1.DistanceTo(edge.P1) < dTolerance) ||
                                    (otherEdge.P1.DistanceTo(edge.P0) < dTolerance &&
                                    otherEdge.P0.DistanceTo(edge.P1) < dTolerance))
                                {
                                    lStartEdge.Add(otherEdge);
                                    bRes = true;
                                    break;
                                }
                            }
                        }
                    }

                }

                // Counts are taken over the other contour's matched edges. Two circles of equal
                // radius and centre each match both arcs, giving 2 of 2, so the contour goes to
                // lSameContours. Fewer matches send it to lContoursWithSameEdges. A concentric
                // circle of another radius has no exact match and goes to lSameCenter.
                if(lStartEdge.Count > 0)
                {
                    if(lStartEdge.Count == this._edges.Count)
                    {
                        lSameContours.Add(item);
                    }
                    else
                    {
                        lContoursWithSameEdges.Add(item);
                    }
                }
                else if (lCenterEdge.Count > 0)
                {
                    lSameCenter.Add(item);
                }

            }

            return bRes;
        }

        /// <summary> Get similar hole that have same radius than this.
        /// </summary>
        /// <param name="lOtherContours">Other contours.</param>
        /// <param name="lSameContours">Same contours.</param>
        /// <param name="lSameCenter">Same contours with another radius.</param>
        public bool GetSimilarHoleOLD(List<CustomContour> lOtherContours, out List<CustomContour> lSameContours, out List<CustomContour> lSameCenter, double dTolerance)
        {
            // Older form limited to two-arc circles. Only the first arc of each contour is
            // compared: the same centre puts the other contour in lSameContours or lSameCenter,
            // depending on whether the radii agree.
            bool bRes = false;
            lSameContours = new List<CustomContour>();
            lSameCenter = new List<CustomContour>();

            if(this._edges.Count == 2 && this._edges[0].IEdgeType == 1 &&
                this._edges[1].IEdgeType == 1)
            {
                Arc firstArc = new Arc(this._edges[0].P0, this._edges[0].PM, this._edges[0].P1, false);

                Point3D center = firstArc.Center;

                foreach (var item in lOtherContours)
                {
                    if(item._edges.Count == 2 && item._edges[0].IEdgeType == 1 &&
                        item._edges[1].IEdgeType == 1)
                    {
                        Arc otherFirstArc = new Arc(item._edges[0].P0, item._edges[0].PM, item._edges[0].P1, false);
                        Point3D otherCenter = otherFirstArc.Center;
                        if(center.DistanceTo(otherCenter) < dTolerance)
                        {
                            double dMaxDiam = Math.Abs(firstArc.Radius - otherFirstArc.Radius);
                            if(dMaxDiam < dTolerance)
                            {
                                lSameContours.Add(item);
                            }
                            else
                            {
                                lSameCenter.Add(item);
                            }
                            bRes = true;
                        }
                    }
                }
            }

            return bRes;
        }

        /// <summary> Change the start point.
        /// </summary>
        /// <param name="pStart">New start point.</param>
        public void ChangeStartPoint(Point3D pStart)
        {
            // Rotates the list so the first edge starting at pStart comes first. For e0..e3 with a
            // match at index 2 the order becomes e2, e3, e0, e1. Edge objects and their directions
            // are unchanged, and nothing happens when no start matches.
            int iIndex = -1;
            double dTolerance = UserMode._dTolerance;
            for (int i = 0; i < this._edges.Count; i++)
            {
                if (this._edges[i].P0.DistanceTo(pStart) < dTolerance)
                {
                    iIndex = i;
                    break;
                }
            }
            if (iIndex > -1)
            {
                List<CustomEdge> lstEdges = new List<CustomEdge>();
                for (int i = iIndex; i < this._edges.Count; i++)
                {
                    lstEdges.Add(this._edges[i]);
                }
                for (int i = 0; i < iIndex; i++)
                {
                    lstEdges.Add(this._edges[i]);
                }
                this._edges = lstEdges;
            }
        }

        /// <summary> Reverse contour.
        /// </summary>
        public void Reverse()
        {
            // Reverses the order of the edges and the direction of each. Lines and arcs swap P0
            // and P1; an arc keeps the same PM, which still lies on the reversed arc. Point lists
            // reverse their points. A→B, B→C becomes C→B, B→A.
            List<CustomEdge> lstCustomEdges = new List<CustomEdge>();
            for (int i = this.Edges.Count() - 1; i >= 0; i--)
            {
                if (this.Edges[i].IEdgeType == 3)
                {
                    List<Point3D> lstPoints = new List<Point3D>();
                    for (int j = _edges[i].Points.Count() - 1; j >= 0; j--)
                    {
                        lstPoints.Add(_edges[i].Points[j]);
                    }
                    CustomEdge cEdge = new CustomEdge(lstPoints);
                    lstCustomEdges.Add(cEdge);
                }
                else
                {
                    CustomEdge cEdge = new CustomEdge(this.Edges[i].IEdgeType, this.Edges[i].P1, this.Edges[i].P0, this.Edges[i].PM);
                    lstCustomEdges.Add(cEdge);
                }
            }
            this._edges = lstCustomEdges;
        }

        /// <summary> Reverse contour.
        /// </summary>
        public void Reverse2()
        {
            // Reverses the edges while leaving the original last edge at the end. For e0, e1, e2
            // the result is e1, e0, e2, each reversed, so the contour keeps its final edge in last
            // place and runs the other way.
            List<CustomEdge> lstCustomEdges = new List<CustomEdge>();
            for (int i = this.Edges.Count() - 1; i >= 0; i--)
            {
                if (i != this.Edges.Count()-1)
                {
                    if (this.Edges[i].IEdgeType == 3)
                    {
                        List<Point3D> lstPoints = new List<Point3D>();
                        for (int j = _edges[i].Points.Count() - 1; j >= 0; j--)
                        {
                            lstPoints.Add(_edges[i].Points[j]);
                        }
                        CustomEdge cEdge = new CustomEdge(lstPoints);
                        lstCustomEdges.Add(cEdge);
                    }
                    else
                    {
                        CustomEdge cEdge = new CustomEdge(this.Edges[i].IEdgeType, this.Edges[i].P1, this.Edges[i].P0, this.Edges[i].PM);
                        lstCustomEdges.Add(cEdge);
                    }
                    if (i == 0)
                    {
                        int iLastIndex = this.Edges.Count()-1;
                        CustomEdge cEdge = new CustomEdge(this.Edges[iLastIndex].IEdgeType, this.Edges[iLastIndex].P1, this.Edges[iLastIndex].P0, this.Edges[iLastIndex].PM);
                        lstCustomEdges.Add(cEdge);
                    }
                }
            }
            this._edges = lstCustomEdges;
        }

        /// <summary> Check if contrain curve has three parts with one interruption.
        /// </summary>
        /// <param name="pExtrudedOrigEdgeP1">First point of the extruded edge.</param>
        /// <param name="pExtrudedOrigEdgeP2">Second point of the extruded edge.</param>
        public void CheckStartChild(Point3D pExtrudedOrigEdgeP1, Point3D pExtrudedOrigEdgeP2)
        {
            // Makes sure the contour has an edge starting at each of the two given points. A point
            // that is not an edge start but lies among the points of a point-list edge causes that
            // edge to be split there.
            double dTolerance = UserMode._dTolerance;
            int iChild1 = -1, iChild2 = -1;
            for (int i = 0; i < this._edges.Count; i++)
            {
                CustomEdge cEdge = this.Edges[i];
                if (cEdge.P0.DistanceTo(pExtrudedOrigEdgeP1) < dTolerance)
                {
                    iChild1 = i;
                }
                else if (cEdge.P0.DistanceTo(pExtrudedOrigEdgeP2) < dTolerance)
                {
                    iChild2 = i;
                }
            }
            // Entered when either point was not found as an edge start, or was found only at index
            // 0. Only the points still at -1 are then searched inside point lists.
            if(iChild1 <= 0 || iChild2 <= 0)
            {
                if (iChild1 == -1)
                {
                    List<Point3D> lInitPoints = null;
                    List<Point3D> lMidPoints = null;
                    for (int i = 0; i < this._edges.Count; i++)
                    {
                        CustomEdge cEdge = this.Edges[i];
                        if (cEdge.IEdgeType == 3 &&
                            cEdge.Points != null)
                        {
                            for (int j = 0; j < cEdge.Points.Count; j++)
                            {
                                if(cEdge.Points[j].DistanceTo(pExtrudedOrigEdgeP1) < dTolerance)
                                {
                                    iChild1 = i;
                                    lInitPoints = new List<Point3D>();
                                    // The split point is kept in both halves, so they still join
                                    // head to tail. For Points [a, b, c, d] with the target at c,
                                    // the edge becomes [a, b, c] and [c, d]. If several point
                                    // lists contain the point, the last one found is split.
                                    for (int k = 0; k < j+1; k++)
                                    {
                                        lInitPoints.Add(cEdge.Points[k]);
                                    }
                                    lMidPoints = new List<Point3D>();
                                    for (int k = j; k < cEdge.Points.Count; k++)
                                    {
                                        lMidPoints.Add(cEdge.Points[k]);
                                    }
                                    break;
                                }
                            }
                        }
                    }
                    if(iChild1 > -1)
                    {
                        List<CustomEdge> lNewEdges = new List<CustomEdge>();
                        for (int i = 0; i < this._edges.Count; i++)
                        {
                            if (i == iChild1)
                            {
                                if (lInitPoints != null)
                                {
                                    lNewEdges.Add(new CustomEdge(lInitPoints));
                                }
                                if (lMidPoints != null)
                                {
                                    lNewEdges.Add(new CustomEdge(lMidPoints));
                                }
                            }
                            else
                            {
                                lNewEdges.Add(this._edges[i]);
                            }
                        }
                        this._edges = lNewEdges;
                    }
                }
                // The second search runs over the list already changed by the first split, so
                // indices found here refer to the updated edges.
                if (iChild2 == -1)
                {
                    List<Point3D> lInitPoints = null;
                    List<Point3D> lMidPoints = null;
                    for (int i = 0; i < this._edges.Count; i++)
                    {
                        CustomEdge cEdge = this.Edges[i];
                        if (cEdge.IEdgeType == 3 &&
                            cEdge.Points != null)
                        {
                            for (int j = 0; j < cEdge.Points.Count; j++)
                            {
                                if (cEdge.Points[j].DistanceTo(pExtrudedOrigEdgeP2) < dTolerance)
                                {
                                    iChild2 = i;
                                    lInitPoints = new List<Point3D>();
                                    for (int k = 0; k < j + 1; k++)
                                    {
                                        lInitPoints.Add(cEdge.Points[k]);
                                    }
                                    lMidPoints = new List<Point3D>();
                                    for (int k = j; k < cEdge.Points.Count; k++)
                                    {
                                        lMidPoints.Add(cEdge.Points[k]);
                                    }
                                    break;
                                }
                            }
                        }
                    }
                    if (iChild2 > -1)
                    {
                        List<CustomEdge> lNewEdges = new List<CustomEdge>();
                        for (int i = 0; i < this._edges.Count; i++)
                        {
                            if (i == iChild2)
                            {
                                if (lInitPoints != null)
                                {
                                    lNewEdges.Add(new CustomEdge(lInitPoints));
                                }
                                if (lMidPoints != null)
                                {
                                    lNewEdges.Add(new CustomEdge(lMidPoints));
                                }
                            }
                            else
                            {
                                lNewEdges.Add(this._edges[i]);
                            }
                        }
                        this._edges = lNewEdges;
                    }
                }
            }
        }

        /// <summary> Check if contrain curve has three parts with one interruption.
        /// </summary>
        /// <param name="pOrigP1">First point of the contour.</param>
        /// <param name="pOrigP2">Last point of the contour.</param>
        public bool CheckLastCurve(Point3D pOrigP1, Point3D pOrigP2)
        {
            // Reports true when the first edge no longer starts at pOrigP1 or the last edge no
            // longer starts at pOrigP2. Only the second case rebuilds anything: everything from
            // pOrigP2 onward is collapsed into one point-list edge placed last.
            bool hasBeenModified = false;
            double dTolerance = UserMode._dTolerance;
            if(this.Edges != null && this.Edges.Count()>1)
            {
                if(this.Edges[0].P0.DistanceTo(pOrigP1) > dTolerance)
                {
                    hasBeenModified = true;
                }
                if (this.Edges[this.Edges.Count()-1].P0.DistanceTo(pOrigP2) > dTolerance)
                {
                    hasBeenModified = true;
                    int iFind = -1;
                    int iLastPointFound = 0;
                    List<Point3D> lPointToTest = new List<Point3D>();
                    List<CustomEdge> lNewEdges = new List<CustomEdge>();
                    for (int i = 0; i < this.Edges.Count(); i++)
                    {
                        // The first edge starting at pOrigP2 begins the tail. Before any hit, a
                        // point-list edge can also supply the start from one of its interior
                        // points. Edges before the tail are kept unchanged.
                        if(this.Edges[i].P0.DistanceTo(pOrigP2) < dTolerance)
                        {
                            iFind = i;
                            lPointToTest.Add(this.Edges[i].P0);
                        }
                        else if (iFind == -1 && this.Edges[i].IEdgeType == 3)
                        {
                            for (int j = 0; j < this.Edges[i].Points.Count(); j++)
                            {
                                if (this.Edges[i].Points[j].DistanceTo(pOrigP2) < dTolerance)
                                {
                                    iFind = i;
                                    lPointToTest.Add(this.Edges[i].Points[j]);
                                    iLastPointFound = j;
                                    break;
                                }
                            }
                        }

                        if(iFind > -1)
                        {
                            // Tail edges contribute their points: lines give P1, arcs give PM and
                            // P1, and point lists give their points after the found one. An arc in
                            // the tail is therefore reduced to two straight steps. For a line tail
                            // starting at pOrigP2 followed by an arc, the tail is P0, P1, PM, P1.
                            if(this.Edges[i].IEdgeType == 0)
                            {
                                lPointToTest.Add(this.Edges[i].P1);
                            }
                            else if(this.Edges[i].IEdgeType == 1)
                            {
                                lPointToTest.Add(this.Edges[i].PM);
                                lPointToTest.Add(this.Edges[i].P1);
                            }
                            else if(this.Edges[i].IEdgeType == 3)
                            {
                                for (int j = iLastPointFound+1; j < this.Edges[i].Points.Count(); j++)
                                {
                                    lPointToTest.Add(this.Edges[i].Points[j]);
                                }
                                // When pOrigP2 was found inside a point list, the part of that
                                // list up to and including the point is kept as its own edge
                                // before the collected tail.
                                if(iLastPointFound > 0 && iLastPointFound < this.Edges[i].Points.Count())
                                {
                                    List<Point3D> lEdgePoints = new List<Point3D>();
                                    for (int j = 0; j < iLastPointFound+1; j++)
                                    {
                                        lEdgePoints.Add(this.Edges[i].Points[j]);
                                    }
                                    lNewEdges.Add(new CustomEdge(lEdgePoints));
                                }
                                iLastPointFound = 0;
                            }
                        }
                        else
                        {
                            lNewEdges.Add(this.Edges[i]);
                        }
                    }
                    if (iFind > -1)
                    {
                        lNewEdges.Add(new CustomEdge(lPointToTest));
                        this.Edges = lNewEdges; 
                    }
                }
            }
            return hasBeenModified;
        }

        /// <summary> Détermine si cercle par rapoort à un autre cercle.
        /// </summary>
        /// <param name="candidate">Candidate.</param>
        public bool AreSimilarHoles(CustomContour candidate)
        {
            // Compares the contours through their rebuilt composite curves: type and curve count
            // must agree. Then a lone Circle on each side, or the first of two Arcs, is handed to
            // CustomLib2D.AreSimilar. Each read of CompositeCurve rebuilds it, so this method
            // builds several curves per call.
            bool bRes = false;
            if(this.ContourType == candidate.ContourType &&
                this.CompositeCurve.CurveList.Count == candidate.CompositeCurve.CurveList.Count)
            {
                if(this.CompositeCurve.CurveList.Count == 1)
                {
                    // Types are matched by their exact runtime name, so a curve whose class is
                    // derived from Circle but named differently does not count as a circle here.
                    if (this.CompositeCurve.CurveList[0].GetType().Name == "Circle"
                    && candidate.CompositeCurve.CurveList[0].GetType().Name == "Circle"
                    && CustomLib2D.AreSimilar(this.CompositeCurve.CurveList[0] as Circle, candidate.CompositeCurve.CurveList[0] as Circle))
                    {
                        return true;
                    }
                } 
                else if(this.CompositeCurve.CurveList.Count == 2)
                {
                    if (this.CompositeCurve.CurveList[0].GetType().Name == "Arc"
                    && candidate.CompositeCurve.CurveList[0].GetType().Name == "Arc"
                    && CustomLib2D.AreSimilar(this.CompositeCurve.CurveList[0] as Circle, candidate.CompositeCurve.CurveList[0] as Circle))
                    {
                        return true;
                    }
                }
            }
            return bRes;
        }

        /// <summary> Clean edges and if circle the remains circle.
        /// </summary>
        public void CleanEdges()
        {
            // Counts the edges from the start that are arcs, stopping at the first edge that is
            // not one. A circle is only attempted when there are more than two arcs and nothing
            // else.
            Int32 dCount = 0;
            foreach (var item in this._edges)
            {
                if(item.IEdgeType != 1)
                {
                    break;
                }
                dCount++;
            }
            
            if(dCount > 2 && dCount == this._edges.Count)
            {
                List<ICurve> arcs = new List<ICurve>();
                foreach (var item in this._edges)
                {
                    arcs.Add(item.GetCurve());
                }
                // When the arcs fit one circle within the shared tolerance, they are replaced by
                // the standard two-half-arc form. For example, four quarter arcs become two
                // halves. A null result leaves the edges untouched.
                Circle c = CustomLib2D.ConvertToCircle(arcs, UserMode._dTolerance);
                if(c != null)
                {
                    this._edges.Clear();
                    this.AddEdge(c);
                }
            }
        }

        /// <summary> Add a circle in the edges.
        /// </summary>
        /// <param name="circle">Circle.</param>
        public void AddEdge(Circle circle)
        {
            // Appends, rather than replaces, two type 1 half arcs split at the domain midpoint. PM
            // is taken a quarter of the domain in from each half's own end, the same layout
            // CreateEntity uses. A null circle adds nothing.
            if(circle != null)
            {
                CustomEdge edgeFirstArc = new CustomEdge(1, circle.StartPoint, circle.PointAt(circle.Domain.Mid),
                    circle.PointAt(circle.Domain.t0 + circle.Domain.Length / 4));
                this._edges.Add(edgeFirstArc);
                CustomEdge edgeSecondArc = new CustomEdge(1, circle.PointAt(circle.Domain.Mid), circle.StartPoint,
                    circle.PointAt(circle.Domain.t1 - circle.Domain.Length / 4));

                this._edges.Add(edgeSecondArc);
            }
        }

        /// <summary> Get center.
        /// </summary>
        /// <returns>Center.</returns>
        public Point3D GetCenter()
        {
            // Returns the middle of the bounding box diagonal of the rebuilt curves. This is the
            // true centre for a circle but only the box centre for other shapes. Null comes back
            // when no curve can be built or the box has no corners.
            Point3D pRes = null;
            if(this.CompositeCurve != null)
            {
                CustomBoundingBox box = new CustomBoundingBox(this.CompositeCurve.CurveList);
                if (box._pA != null && box._pB != null)
                {
                    pRes = new Segment3D(box._pA, box._pB).MidPoint;
                }
            }
            return pRes;
        }
        #endregion
    }
}
