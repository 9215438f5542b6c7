// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System.Collections.Generic;
using devDept.Eyeshot.Control;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace devDept.Eyeshot
{
    /// <summary>The document class WorkUnits report to; Model derives from it.</summary>
    public class Environment : Workspace
    {
        /// <summary>The box of the given entities (regenerated first when they have none); null points when empty.</summary>
        public static void EvaluateBoundingBox(IList<Entity> entities, out Point3D boxMin, out Point3D boxMax)
        {
            List<Point3D> corners = new List<Point3D>();
            foreach (Entity e in entities)
            {
                if (e.BoxMin == null || e.RegenMode != regenType.None) e.Regen(new RegenParams(EntityList.DefaultChordalErr));
                if (e.BoxMin != null) { corners.Add(e.BoxMin); corners.Add(e.BoxMax); }
            }
            if (corners.Count == 0) { boxMin = boxMax = null; return; }
            Utility.ComputeBoundingBox(corners, out boxMin, out boxMax);
        }
    }
}
