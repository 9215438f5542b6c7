/*
 * Builds one planar surface from a list of contours through an Eyeshot Region, optionally placed
 * on a given plane. Returns null for a null or empty list, when the first contour is a point, or
 * when the converted surface's runtime type is not named exactly PlanarSurface.
 */
using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using GalviLia.Geometry.Data;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace GalviLia.Geometry.Helpers
{
    public class SurfaceHelper
    {
        public static PlanarSurface CreatePlanarSurface(List<ICurve> lContours, Plane currentPlane = null)
        {
            //Create a set of surface based on list of contour
            PlanarSurface output = null;

            // Only the first contour is checked with IsPoint; all the others go to Region as
            // given.
            if (lContours != null && (lContours.Count > 0) && !(lContours[0].IsPoint))
            {
                Region region;
                if (currentPlane == null)
                {
                    region = new Region(lContours);
                }
                else
                {
                    region = new Region(lContours, currentPlane, false);
                }

                if (region != null)
                {
                    Surface temp = region.ConvertToSurface();
                    if (temp != null)
                    {
                        if (temp.GetType().Name == "PlanarSurface")
                        {
                            output = temp as PlanarSurface;
                        }
                    }
                }
            }
            return output;
        }
    }
}
