/*
 * Holds one micro-joint on a contour: its two end points and parameters, its length, and whether
 * it is programmed.
 */
using devDept.Geometry;

namespace CAMData.CAMGeometry
{
    public class MicroJoint
    {
        public  double StartParameter { get; set; }
        public Point3D StartPoint { get; set; }
        public double EndParameter { get; set; }
        public Point3D EndPoint { get; set; }
        public double Length { get; set; }
        public bool IsProgrammed { get; set; }

        /// <summary>
        /// Programmed sets IsProgrammed; it defaults to false.
        /// </summary>
        public MicroJoint( Point3D Start, Point3D End,double longdef=0.0, bool Programmed =false)
        {
            this.StartPoint = Start;
            this.EndPoint = End;
            // longdef becomes Length, and it defaults to 0. The constructor leaves StartParameter
            // and EndParameter at 0.
            this.Length = longdef;
            this.IsProgrammed = Programmed;
        }
    }
}
