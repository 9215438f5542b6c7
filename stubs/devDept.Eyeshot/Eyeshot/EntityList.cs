// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;
using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace devDept.Eyeshot
{
    /// <summary>The entities of a document or block, with their overall bounding box.</summary>
    [Serializable]
    public class EntityList : List<Entity>
    {
        /// <summary>The document that owns the list (its blocks serve Explode); null for a block's list.</summary>
        [NonSerialized]
        internal Control.Workspace Owner;

        /// <summary>Chordal error used by Regen().</summary>
        internal const double DefaultChordalErr = 0.01;

        public Point3D BoxMin { get; private set; }
        public Point3D BoxMax { get; private set; }

        /// <summary>The size of the overall box of the entities as they are now (the box is brought up to date first).</summary>
        public Size3D BoxSize
        {
            get
            {
                UpdateBoundingBox();
                return BoxMin == null ? new Size3D() : new Size3D(BoxMin, BoxMax);
            }
        }

        /// <summary>Adds the entity on the given layer.</summary>
        public void Add(Entity entity, string layerName)
        {
            entity.LayerName = layerName;
            Add(entity);
        }

        /// <summary>Adds the entities on the given layer.</summary>
        public void AddRange(IEnumerable<Entity> entities, string layerName)
        {
            foreach (Entity entity in entities) Add(entity, layerName);
        }

        /// <summary>Adds the entity on the given layer with its own colour.</summary>
        public void Add(Entity entity, string layerName, System.Drawing.Color color)
        {
            entity.LayerName = layerName;
            entity.Color = color;
            entity.ColorMethod = colorMethodType.byEntity;
            Add(entity);
        }

        public void ClearSelection()
        {
            foreach (Entity e in this) e.Selected = false;
        }

        /// <summary>Regenerates every entity that needs it, then the overall box.</summary>
        public void Regen()
        {
            RegenParams data = new RegenParams(DefaultChordalErr, Owner);
            foreach (Entity e in this)
                if (e.RegenMode != regenType.None || e.BoxMin == null)
                    e.Regen(data);
            UpdateBoundingBox();
        }

        /// <summary>The box of all visible entities (the ones already regenerated).</summary>
        public void UpdateBoundingBox()
        {
            List<Point3D> corners = new List<Point3D>();
            foreach (Entity e in this)
            {
                if (!e.Visible) continue;
                if (e.BoxMin == null) e.Regen(new RegenParams(DefaultChordalErr, Owner));
                if (e.BoxMin != null) { corners.Add(e.BoxMin); corners.Add(e.BoxMax); }
            }
            if (corners.Count == 0) { BoxMin = BoxMax = null; return; }
            Utility.ComputeBoundingBox(corners, out Point3D min, out Point3D max);
            BoxMin = min; BoxMax = max;
        }

        /// <summary>The entities of the block the reference places, moved by its transformation (one level).</summary>
        public Entity[] Explode(BlockReference reference)
        {
            if (Owner == null) return new Entity[0];
            return reference.Explode(Owner.Blocks);
        }
    }
}
