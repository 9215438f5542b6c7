/*
 * Groups two curves with start and end points into one value.
 */
using GalviLia.Geometry;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace GalviLia.Geometry.Data
{
    public struct KSeg
    {
        public ICurve ic;
        public ICurve ic2;
        public Point2DOpt start;
        public Point2DOpt end;
    }
}
