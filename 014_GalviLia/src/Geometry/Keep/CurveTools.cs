/*
 * Helpers that turn Eyeshot curve entities into the program's own segment and joint records, and
 * that detect regions from closed contours. Each method works alone on the list it is given and
 * keeps no state between calls. Region detection also gives the regions a fixed entity color.
 */
using System.Collections.Generic;
using GalviLia.Geometry.Data;
using System.Linq;
using System.Windows.Media.Media3D;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;


namespace GalviLia.Geometry.Keep
{
    public class CurveTools
    {
        /// <summary>
        /// Wraps each ICurve entity in a JointElement and skips all other entities. Order follows
        /// the input list.
        /// </summary>
        public List<JointElement> GetConnectedCurves(List<Entity> AllLst, Model DevDeptModel)
        {
            List<JointElement> RetVal = new List<JointElement>();
            foreach (Entity tmp in AllLst)
            {
                if (tmp is ICurve )
                {
                    JointElement vertex = new JointElement(tmp as ICurve);
                    RetVal.Add(vertex);
                    // A curve counts as solid when it has no line type name, or when its named
                    // line type in the model has an empty dash pattern. Any other pattern marks it
                    // dashed.
                    vertex.SolidLine = false;
                    if (tmp.LineTypeName == null)
                        vertex.SolidLine = true;
                    else
                    if (DevDeptModel.LineTypes[tmp.LineTypeName].Pattern.Length == 0)
                        vertex.SolidLine = true;
                }
            }    
            
            return RetVal;
        }
        /// <summary>
        /// Builds one KSeg per curve with its ends ordered by Y. For example, a curve from (0,5) to
        /// (2,1) gets start (2,1) and end (0,5). When both Y values are equal, the curve's end
        /// point becomes start.
        /// </summary>
        public List<KSeg> GetTabSegCurves(List<ICurve> AllLst)
        {
            List<KSeg> RetVal = new List<KSeg>();
            Point2DOpt a, b;
            foreach (Entity tmp in AllLst)
            {
              if (tmp is ICurve )
              {
                KSeg vertex = new KSeg();
                vertex.ic = (tmp as ICurve);
                {
                    a = new Point2DOpt((tmp as ICurve).StartPoint);
                    b = new Point2DOpt((tmp as ICurve).EndPoint);
                    if (a.Y < b.Y)
                    {
                        vertex.start = a;
                        vertex.end = b;
                    }
                    else
                    {
                        vertex.start = b;
                        vertex.end = a;
                    }
                    RetVal.Add(vertex);
                }
              }
            } //foreach
            // Sorts by the lower end's Y. OrderBy is stable, so segments with the same start Y
            // keep their input order.
            RetVal = RetVal.OrderBy(A => A.start.Y).ToList();
            return RetVal;
        }

        /// <summary>
        /// Returns the detected regions with entity-level Aquamarine color. The contours themselves
        /// are left unchanged.
        /// </summary>
        public Region[] AddRegionFromCompositeCurves(List<ICurve> Contours)
        {
            // Auto-create regions from Contours list (using min tolerance)
            Region[] rl = UtilityEx.DetectRegionsFromContours(Contours, 0.010);

            // Change color and color method of resulting regions
            foreach (Region lpr in rl)
            {
                lpr.ColorMethod = colorMethodType.byEntity;
                lpr.Color = System.Drawing.Color.Aquamarine;
            }

            return rl;
        } // AddRegionFromCompositeCurves()
    }
}
