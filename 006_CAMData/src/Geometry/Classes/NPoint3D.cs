/*
 * A 3D point type whose Clone keeps the NPoint3D type, with static tolerance comparisons that
 * NCompositeCurve uses to match curve end points. The comparison tests each axis separately
 * against the tolerance.
 */
using CAMData.Geometry.Interfaces;
using devDept.Geometry;
using System;

namespace CAMData.Geometry.Classes
{
    /// <summary>
    /// Implements a N point 3d geometry
    /// </summary>
    public class NPoint3D : Point3D, INEntity
    {
        #region Constructor

        /// <summary>
        /// Constructor that sets the point position to 0 , 0 , 0.
        /// </summary>
        public NPoint3D() { }
        public NPoint3D(double[] coords) : base(coords)
        {
        }

        /// <summary>
        /// Protected copy constructors, used by Clone; outside code creates points from
        /// coordinates.
        /// </summary>
        protected NPoint3D(Point3D another) : base(another)
        {
        }

        protected NPoint3D(NPoint3D another) : base(another)
        {
        }

        public NPoint3D(double x, double y) : base(x, y) 
        {

        }

        public NPoint3D(double x, double y, double z) : base(x, y, z)
        {
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// Returns a new NPoint3D with the same coordinates through the protected copy constructor.
        /// </summary>
        public override object Clone()
        {
            return new NPoint3D(this);
        }
        /// <summary>
        /// The two-argument overloads use NTolerance.Tolerance; when both arguments are typed
        /// NPoint3D, the NPoint3D overload below is chosen.
        /// </summary>
        public static bool ArePointsEqual(NPoint3D pt1, NPoint3D pt2)
        {
            return ArePointsEqual(pt1, pt2, NTolerance.Tolerance);
        }

        public static bool ArePointsEqual(Point3D pt1, Point3D pt2)
        {
            return ArePointsEqual(pt1, pt2, NTolerance.Tolerance);
        }

        public static bool ArePointsEqual(NPoint3D pt1, NPoint3D pt2, double Tol)
        {
            bool res = false;
            double d = Math.Abs(pt1.X - pt2.X);
            if (d < Tol)
            {
                d = Math.Abs(pt1.Y - pt2.Y);
                if (d < Tol)
                {
                    d = Math.Abs(pt1.Z - pt2.Z);
                    if (d < Tol)
                    {
                        res = true;
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Points are equal when every axis differs by strictly less than Tol, so this checks a box
        /// and not a sphere. With Tol 0.01, offsets of 0.005 on each axis give true, although the
        /// distance is about 0.0087, and a difference of exactly 0.01 gives false. A null argument
        /// throws on its first coordinate read.
        /// </summary>
        public static bool ArePointsEqual(Point3D pt1, Point3D pt2, double Tol)
        {
            bool res = false;
            double d = Math.Abs(pt1.X - pt2.X);
            if (d < Tol)
            {
                d = Math.Abs(pt1.Y - pt2.Y);
                if (d < Tol)
                {
                    d = Math.Abs(pt1.Z - pt2.Z);
                    if (d < Tol)
                    {
                        res = true;
                    }
                }
            }
            return res;
        }
        #endregion
    }
}
