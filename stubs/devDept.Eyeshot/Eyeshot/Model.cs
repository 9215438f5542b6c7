// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;

namespace devDept.Eyeshot
{
    /// <summary>
    /// The 3D document/viewport control. It draws nothing, but its active viewport's camera maps screen
    /// points to the world and back (an orthographic view), and the entity under the mouse is found from
    /// the geometry: the nearest entity whose projected curves or edges pass within a few pixels, or
    /// whose planar face holds the point.
    /// </summary>
    public class Model : Environment, ISupportInitialize
    {
        /// <summary>The viewports of the control; the first is the active one.</summary>
        public ViewportList Viewports { get; } = new ViewportList();

        public Viewport ActiveViewport
        {
            get
            {
                if (Viewports.Count == 0) Viewports.Add(new Viewport());
                return Viewports[0];
            }
        }

        /// <summary>
        /// The licence key would unlock the control. The stand-in accepts no key: the control stays
        /// unlicensed (and draws nothing anyway).
        /// </summary>
        public void Unlock(string serialNumber)
        {
        }

        public bool AntiAliasing { get; set; }
        public bool AskForAntiAliasing { get; set; }
        public bool AskForDirect3DLevel9_3 { get; set; }
        public bool AskForHardwareAcceleration { get; set; }

        public DisplayModeSettings Shaded { get; } = new DisplayModeSettings();
        public DisplayModeSettings Rendered { get; } = new DisplayModeSettings();
        public DisplayModeSettings Wireframe { get; } = new DisplayModeSettings();
        public DisplayModeSettings Flat { get; } = new DisplayModeSettings();
        public DisplayModeSettings HiddenLines { get; } = new DisplayModeSettings();

        /// <summary>Sets the active viewport to a standard view: the camera looks from above (Top) or from a corner.</summary>
        public void SetView(viewType type)
        {
            ActiveViewport.ViewType = type;
            Vector3D toEye = type == viewType.Top ? Vector3D.AxisZ : type == viewType.Isometric ? new Vector3D(-1, -1, 1) : new Vector3D(-1, -2, 1.5);
            toEye.Normalize();
            Vector3D right = type == viewType.Top ? Vector3D.AxisX : Vector3D.Cross(Vector3D.AxisZ, toEye);
            right.Normalize();
            ActiveViewport.Camera.Rotation = Camera.FromFrame(right, Vector3D.Cross(toEye, right), toEye);
        }

        /// <summary>The size in pixels the view maps to: the control's (a control not laid out yet counts as 800 x 600).</summary>
        private Size ViewSize => ClientSize.Width > 0 && ClientSize.Height > 0 ? ClientSize : new Size(800, 600);

        /// <summary>
        /// The screen point of a world point: X and Y in the control's pixels as the mouse gives them (Y down),
        /// Z the depth along the view (smaller is nearer the eye).
        /// </summary>
        public Point3D WorldToScreen(Point3D point)
        {
            Camera camera = ActiveViewport.Camera;
            camera.GetFrame(out Vector3D right, out Vector3D up, out Vector3D toEye);
            Vector3D d = point - (camera.Target ?? Point3D.Origin);
            Size size = ViewSize;
            return new Point3D(size.Width / 2.0 + Vector3D.Dot(d, right) * camera.ZoomFactor, size.Height / 2.0 - Vector3D.Dot(d, up) * camera.ZoomFactor, -Vector3D.Dot(d, toEye));
        }

        /// <summary>The world point under the mouse on the view plane through the camera's target.</summary>
        public Point3D ScreenToWorld(System.Drawing.Point mousePos)
        {
            Camera camera = ActiveViewport.Camera;
            camera.GetFrame(out Vector3D right, out Vector3D up, out Vector3D toEye);
            Size size = ViewSize;
            return (camera.Target ?? Point3D.Origin) + right * ((mousePos.X - size.Width / 2.0) / camera.ZoomFactor) + up * ((size.Height / 2.0 - mousePos.Y) / camera.ZoomFactor);
        }

        /// <summary>The point of the plane under the mouse; false when the plane is seen edge-on.</summary>
        public bool ScreenToPlane(System.Drawing.Point mousePos, Plane plane, out Point3D point)
        {
            point = null;
            ActiveViewport.Camera.GetFrame(out Vector3D right, out Vector3D up, out Vector3D toEye);
            double dDenominator = Vector3D.Dot(toEye, plane.AxisZ);
            if (Math.Abs(dDenominator) < 1e-9)
                return false;
            Point3D onView = ScreenToWorld(mousePos);
            point = onView + toEye * (Vector3D.Dot(plane.Origin - onView, plane.AxisZ) / dDenominator);
            return true;
        }

        /// <summary>Fits the camera to the box of the entities: its centre in the middle of the view, the box within the margin.</summary>
        internal void FitCamera(int marginPercent)
        {
            Point3D min = Entities.BoxMin, max = Entities.BoxMax;
            if (min == null)
                return;
            Camera camera = ActiveViewport.Camera;
            camera.GetFrame(out Vector3D right, out Vector3D up, out Vector3D toEye);
            Point3D centre = Point3D.MidPoint(min, max);
            double uMin = double.MaxValue, uMax = double.MinValue, vMin = double.MaxValue, vMax = double.MinValue;
            foreach (double x in new[] { min.X, max.X })
                foreach (double y in new[] { min.Y, max.Y })
                    foreach (double z in new[] { min.Z, max.Z })
                    {
                        Vector3D d = new Point3D(x, y, z) - centre;
                        double u = Vector3D.Dot(d, right), v = Vector3D.Dot(d, up);
                        uMin = Math.Min(uMin, u); uMax = Math.Max(uMax, u);
                        vMin = Math.Min(vMin, v); vMax = Math.Max(vMax, v);
                    }
            Size size = ViewSize;
            double dFree = 1 - 2 * marginPercent / 100.0;
            camera.Target = centre + right * ((uMin + uMax) / 2) + up * ((vMin + vMax) / 2);
            camera.ZoomFactor = Math.Min(size.Width * dFree / Math.Max(uMax - uMin, 1e-6), size.Height * dFree / Math.Max(vMax - vMin, 1e-6));
        }

        /// <summary>The item nearest the mouse (see GetAllItemsUnderMouseCursor), or null.</summary>
        public SelectedItem GetItemUnderMouseCursor(System.Drawing.Point mousePos, bool selectableOnly = true)
        {
            return GetAllItemsUnderMouseCursor(mousePos, selectableOnly).FirstOrDefault();
        }

        /// <summary>
        /// The visible entities under the mouse, nearest first (by pixels, then depth): those whose projected
        /// curves or edges pass within half the pick box, and planar faces that hold the point. Each item is the
        /// innermost entity, with the block references above it (the innermost on top, as the callers read it).
        /// </summary>
        public SelectedItem[] GetAllItemsUnderMouseCursor(System.Drawing.Point mousePos, bool selectableOnly = true)
        {
            List<Tuple<double, double, SelectedItem>> hits = new List<Tuple<double, double, SelectedItem>>();
            CollectHits(Entities, new Transformation(), new List<BlockReference>(), mousePos, selectableOnly, hits);
            return hits.OrderBy(h => h.Item1).ThenBy(h => h.Item2).Select(h => h.Item3).ToArray();
        }

        private void CollectHits(IEnumerable<Entity> entities, Transformation toWorld, List<BlockReference> parents, System.Drawing.Point mousePos, bool selectableOnly, List<Tuple<double, double, SelectedItem>> hits)
        {
            double dTolerance = PickBoxSize / 2.0;
            foreach (Entity entity in entities)
            {
                if (entity == null || !entity.Visible || (selectableOnly && !entity.Selectable))
                    continue;
                BlockReference reference = entity as BlockReference;
                if (reference != null)
                {
                    if (!Blocks.Contains(reference.BlockName))
                        continue;
                    Block block = Blocks[reference.BlockName];
                    List<BlockReference> inner = new List<BlockReference>(parents) { reference };
                    CollectHits(block.Entities, toWorld * reference.Transformation * new Translation(-block.BasePoint.X, -block.BasePoint.Y, -block.BasePoint.Z), inner, mousePos, selectableOnly, hits);
                    continue;
                }

                double dBest = double.MaxValue, dDepth = double.MaxValue;
                List<Point3D[]> loops = new List<Point3D[]>();
                Surface surface = entity as Surface;
                if (surface != null)
                {
                    foreach (ICurve edge in surface.Edges)
                        loops.Add(ToScreen(((Entity)edge).Tessellate(EntityList.DefaultChordalErr), toWorld));
                }
                else if (entity is ICurve)
                    loops.Add(ToScreen(entity.Tessellate(EntityList.DefaultChordalErr), toWorld));
                else
                    loops.AddRange((ToScreen(entity.Tessellate(EntityList.DefaultChordalErr), toWorld) ?? new Point3D[0]).Select(p => new[] { p }));

                foreach (Point3D[] loop in loops.Where(l => l != null && l.Length > 0))
                {
                    for (int i = 0; i < Math.Max(1, loop.Length - 1); i++)
                    {
                        Point3D a = loop[i], b = loop[Math.Min(i + 1, loop.Length - 1)];
                        double dx = b.X - a.X, dy = b.Y - a.Y, dLen2 = dx * dx + dy * dy;
                        double t = dLen2 < 1e-12 ? 0 : Math.Max(0, Math.Min(1, ((mousePos.X - a.X) * dx + (mousePos.Y - a.Y) * dy) / dLen2));
                        double px = a.X + t * dx - mousePos.X, py = a.Y + t * dy - mousePos.Y, d = Math.Sqrt(px * px + py * py);
                        if (d < dBest || (d == dBest && a.Z + t * (b.Z - a.Z) < dDepth))
                        {
                            dBest = d;
                            dDepth = a.Z + t * (b.Z - a.Z);
                        }
                    }
                }

                // Inside a planar face that is not seen edge-on: the even-odd rule over its loops.
                Plane plane;
                if (surface != null && dBest > 0 && surface.IsPlanar(0, out plane) && loops.Count > 0)
                {
                    Plane worldPlane = (Plane)plane.Clone();
                    worldPlane.TransformBy(toWorld);
                    Point3D onPlane;
                    bool bInside = false;
                    if (ScreenToPlane(mousePos, worldPlane, out onPlane))
                    {
                        foreach (Point3D[] loop in loops.Where(l => l != null && l.Length > 2))
                            for (int i = 0, j = loop.Length - 1; i < loop.Length; j = i++)
                                if ((loop[i].Y > mousePos.Y) != (loop[j].Y > mousePos.Y) &&
                                    mousePos.X < loop[j].X + (loop[i].X - loop[j].X) * (mousePos.Y - loop[j].Y) / (loop[i].Y - loop[j].Y))
                                    bInside = !bInside;
                        if (bInside)
                        {
                            dBest = 0;
                            dDepth = WorldToScreen(onPlane).Z;
                        }
                    }
                }

                if (dBest <= dTolerance)
                {
                    Stack<BlockReference> stack = new Stack<BlockReference>();
                    foreach (BlockReference parent in parents)
                        stack.Push(parent);
                    hits.Add(Tuple.Create(dBest, dDepth, new SelectedItem(stack, entity)));
                }
            }
        }

        /// <summary>The points in screen coordinates (see WorldToScreen), moved to the world first.</summary>
        private Point3D[] ToScreen(Point3D[] points, Transformation toWorld)
        {
            return points?.Select(p => WorldToScreen(toWorld * p)).ToArray();
        }

        /// <summary>Would fit the camera's clipping planes to the scene; nothing is drawn here.</summary>
        public void AdjustNearAndFarPlanes()
        {
        }

        /// <summary>Draws over the scene after it is drawn; the stand-in never draws, so nothing calls it.</summary>
        protected virtual void DrawOverlay(DrawSceneParams myParams)
        {
        }

        /// <summary>Would draw a text on the overlay at (x, y) in pixels, aligned to that corner.</summary>
        protected void DrawText(int x, int y, string text, Font textFont, Color textColor, Color fillColor, ContentAlignment textAlign)
        {
        }

        void ISupportInitialize.BeginInit()
        {
        }

        void ISupportInitialize.EndInit()
        {
        }
    }
}
