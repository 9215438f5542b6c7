// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
namespace devDept.Geometry
{
    /// <summary>A rotation as a unit quaternion (X, Y, Z, W).</summary>
    public class Quaternion
    {
        public Quaternion(double x, double y, double z, double w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public double W { get; set; }
    }
}
