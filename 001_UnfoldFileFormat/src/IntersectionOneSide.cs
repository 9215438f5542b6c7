/*
 * Collects, for one index A, the intersections found with other indices; each one is kept as
 * matching entries across parallel lists holding partner index, start and end trim segments, Y
 * vector, new radius and a processed flag.
 */
using System.Collections.Generic;
using devDept.Geometry;

namespace UnfoldFileFormat
{
    public class IntersectionOneSide
    {
        public int _indexA;
        public List<int> _lIndexB;
        public List<Segment3D> _lStartTrim;
        public List<Segment3D> _lEndTrim;
        public List<Vector3D> _lvY;
        public List<double> _lNewRadius;
        public List<double> _lYScale;
        public List<bool> _lProcessed;

        public IntersectionOneSide(int indexA)
        {
            _indexA = indexA;
            _lIndexB = new List<int>();
            _lStartTrim = new List<Segment3D>();
            _lEndTrim = new List<Segment3D>();
            _lvY = new List<Vector3D>();
            _lNewRadius = new List<double>();
            _lYScale = new List<double>();
            _lProcessed = new List<bool>();
        }

        /// <summary>
        /// Appends to the six lists it touches in one step, so position i in each of them describes
        /// the same intersection; the processed flag starts false.
        /// </summary>
        public void AddIntersection(int indexB, Segment3D startTrim, Segment3D endTrim, Vector3D vY, double dNewRadius)
        {
            _lIndexB.Add(indexB);
            _lStartTrim.Add(startTrim);
            _lEndTrim.Add(endTrim);
            _lvY.Add(vY);
            _lNewRadius.Add(dNewRadius);
            _lProcessed.Add(false);
        }
    }
}
