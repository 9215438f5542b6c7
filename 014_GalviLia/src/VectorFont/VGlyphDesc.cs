/*
 * Stores one glyph of a vector font as Eyeshot curves in its own coordinates and rebuilds them as
 * drawing entities. SetGeometry first moves the supplied shapes so the base point sits at the
 * origin, then scales them. It keeps lines, arcs and circles, splits composite curves into their
 * members and replaces other shapes with segments through their vertices. It then calls
 * SetDimensions, which grows the box and derives width, ascent, descent and link points.
 * CreateTextEntities clones the stored curves through a placement transformation, applies colour,
 * line type and layer overrides, and can join consecutive strokes with connecting lines.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalviLia.VectorFont
{
    public class VGlyphDesc
    {
        public char Character { get; set; }
        public int CharCode { get; set; }
        /// <summary>
        /// Both corners start at the origin and are only ever widened. The box therefore always
        /// contains the base point and is not reset between SetGeometry calls.
        /// </summary>
        public Point3D BoxMin { get; set; }
        public Point3D BoxMax { get; set; }
        public double Ascent { get; set; }
        public double Descent { get; set; }
        public double Width { get; set; }
        /// <summary>
        /// Start of the first stored curve and end of the last one; null until SetDimensions sees
        /// geometry.
        /// </summary>
        public Point3D LinkStart { get; set; }
        public Point3D LinkEnd { get; set; }
        public List<Entity> Geometry { get; set; }

        /// <summary>
        /// _Tolerance is the regen tolerance used in SetDimensions. _RegenTolerance is the smallest
        /// gap CreateTextEntities bridges with a link line.
        /// </summary>
        private const double _Tolerance = 0.01;
        private const double _RegenTolerance = 0.1;

        public VGlyphDesc()
        {
            Geometry = new List<Entity>();
            BoxMin = new Point3D(0, 0);
            BoxMax = new Point3D(0, 0);
            CharCode = 0;
            Ascent = 0;
            Descent = 0;
        }
        /// <summary>
        /// When DoLink is set, every stored entity must be a curve, because its start and end
        /// points are read through ICurve. SetGeometry stores only lines, arcs and circles.
        /// </summary>
        public List<Entity> CreateTextEntities(Transformation transformation, System.Drawing.Color color, string LineTypeName, string LayerName, bool DoLink = false)
        {
            log.Debug("CreateTextEntities - Enter");
            List<Entity> textEntities = new List<Entity>();
            // End of the previous transformed curve, tracked only when linking. It is null before
            // the first curve, so no link precedes that curve.
            Point3D EndPrevious = null;

            foreach (Entity entity in Geometry)
            {
                Entity newEntity = entity.Clone() as Entity;
                newEntity.TransformBy(transformation);

                if (DoLink && EndPrevious != null)
                {
                    Point3D startNewEntity = (newEntity as ICurve).StartPoint;
                    // The gap is measured after transformation, so 0.1 is in output units. For
                    // example, a 0.05 glyph gap under a scale of 10 becomes 0.5 and is linked;
                    // gaps at or below 0.1 stay open.
                    if (EndPrevious.DistanceTo(startNewEntity) > _RegenTolerance)
                        
                    {
                        // The link is added before the curve it leads to, so the output keeps
                        // drawing order: curve, link, curve.
                        devDept.Eyeshot.Entities.Line link = new Line(EndPrevious.X, EndPrevious.Y, EndPrevious.Z,
                        startNewEntity.X, startNewEntity.Y, startNewEntity.Z);
                        // Color.Empty means the entity keeps its own colour. The link gets the
                        // same overrides as the glyph curves.
                        if (color != System.Drawing.Color.Empty)
                        {
                            link.ColorMethod = colorMethodType.byEntity;
                            link.Color = color;
                        }
                        if (!string.IsNullOrEmpty(LineTypeName))
                        {
                            link.LineTypeMethod = colorMethodType.byEntity;
                            link.LineTypeName = LineTypeName;
                        }
                        if (!string.IsNullOrEmpty(LayerName))
                            link.LayerName = LayerName;
                        textEntities.Add(link);
                    }
                }
                if (DoLink)
                    EndPrevious = (newEntity as ICurve).EndPoint;
                if (color != System.Drawing.Color.Empty)
                {
                    newEntity.ColorMethod = colorMethodType.byEntity;
                    newEntity.Color = color;
                }
                if (!string.IsNullOrEmpty(LineTypeName))
                {
                    newEntity.LineTypeMethod = colorMethodType.byEntity;
                    newEntity.LineTypeName = LineTypeName;
                }
                if (!string.IsNullOrEmpty(LayerName))
                    newEntity.LayerName = LayerName;

                textEntities.Add(newEntity);
            }
            log.Debug("CreateTextEntities - Exit");
            return textEntities;
        }

        public void SetGeometry(Point3D BasePoint, double Scale, List<Entity> newGeometry)
        {
            log.Debug(string.Format("Setting glyph geometry BP={0} Scale={1}", BasePoint, Scale));

            Geometry.Clear();

            // Scaling * Translation applies the translation first. Example: with base (10, 5) and
            // scale 0.5, the point (12, 9) moves to (2, 4) and then scales to (1, 2). Z is not
            // shifted.
            Transformation trans = new Translation(-BasePoint.X, -BasePoint.Y, 0);

            // A scale near zero is ignored instead of collapsing the glyph, so 0 keeps the
            // supplied size.
            if (Math.Abs(Scale) > 0.000001)
                trans = (Transformation)new Scaling(Scale) * trans;

            foreach (Entity entity in newGeometry)
            {
                Entity nEntity = null;
                if (entity is Line || entity is Arc || entity is Circle)
                {
                    nEntity = entity.Clone() as Entity;
                    nEntity.TransformBy(trans);
                    Geometry.Add(nEntity);
                }
                else if (entity is CompositeCurve)
                {
                    // Members of a composite curve are stored one by one, so link points and link
                    // lines follow its segment order.
                    foreach(var ent in (entity as CompositeCurve).CurveList)
                    {
                        Entity ee = ent as Entity;
                        if (ee is Line || ee is Arc || ee is Circle)
                        {
                            nEntity = ee.Clone() as Entity;
                            nEntity.TransformBy(trans);
                            Geometry.Add(nEntity);
                        }
                        else
                            Geometry.AddRange(GetApprox(ee, trans));
                    }
                }
                else
                    Geometry.AddRange(GetApprox(entity, trans));
            }
            SetDimensions();
        }
        /// <summary>
        /// Any other curve is approximated by straight segments between consecutive vertices, so n
        /// vertices give n − 1 lines. An entity whose Vertices are null contributes nothing, so it
        /// must be regenerated beforehand.
        /// </summary>
        private List<Entity> GetApprox(Entity curve, Transformation transformation)
        {
            List<Entity> transformedEntities = new List<Entity>();
            if (curve.Vertices != null)
            {
                for (int i = 1; i < curve.Vertices.Count(); i++)
                {
                    // The vertices are cloned, so transforming the line leaves the source entity's
                    // points in place.
                    Line line = new Line(curve.Vertices[i - 1].Clone() as Point3D, curve.Vertices[i].Clone() as Point3D);
                    line.TransformBy(transformation);
                    transformedEntities.Add(line);
                }
            }
            return transformedEntities;
        }
        public void SetDimensions()
        {
            foreach (Entity entity in Geometry)
            {
                // Regeneration fills each entity's BoxMin and BoxMax; boxes that stay null are
                // skipped.
                entity.Regen(_Tolerance);
                if (entity.BoxMin != null)
                {
                    if (entity.BoxMin.X < BoxMin.X)
                    {
                        BoxMin.X = entity.BoxMin.X;
                    }
                    if (entity.BoxMin.Y < BoxMin.Y)
                    {
                        BoxMin.Y = entity.BoxMin.Y;
                    }
                }
                if (entity.BoxMax != null)
                {
                    if (entity.BoxMax.X > BoxMax.X)
                    {
                        BoxMax.X = entity.BoxMax.X;
                    }
                    if (entity.BoxMax.Y > BoxMax.Y)
                    {
                        BoxMax.Y = entity.BoxMax.Y;
                    }
                }
            }
            // Example: curves spanning x from 0 to 0.6 and y from −0.2 to 0.7 give Width 0.6,
            // Ascent 0.7 and Descent 0.2. The box includes the origin, so Ascent is never
            // negative, and Descent is the depth below y = 0.
            Width = BoxMax.X - BoxMin.X;
            Ascent = BoxMax.Y;
            Descent = Math.Abs(BoxMin.Y);
            if (Geometry.Count > 0)
            {
                // The link points are cloned, so later edits to the curves do not move them.
                LinkStart = ((Geometry[0] as ICurve).StartPoint.Clone() as Point3D);
                LinkEnd = ((Geometry[Geometry.Count - 1] as ICurve).EndPoint.Clone() as Point3D);
            }
        }
        /// <summary>
        /// Logger named after the declaring type, which is found through reflection when the class
        /// initialises.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);


    }
}
