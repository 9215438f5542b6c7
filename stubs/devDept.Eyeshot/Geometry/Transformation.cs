// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;

namespace devDept.Geometry
{
    /// <summary>A 4x4 affine/projective transformation, applied to column vectors (p' = M p).</summary>
    [Serializable]
    public class Transformation : ICloneable
    {
        protected double[,] m = new double[4, 4];

        public Transformation() { Identity(); }

        /// <summary>Uniform scaling by scale about the origin (1: the identity).</summary>
        public Transformation(double scale)
        {
            Identity();
            m[0, 0] = m[1, 1] = m[2, 2] = scale;
        }

        public Transformation(double[,] matrix)
        {
            for (int r = 0; r < 4; r++)
                for (int c = 0; c < 4; c++)
                    m[r, c] = matrix[r, c];
        }

        public Transformation(double[] matrix16)
        {
            for (int i = 0; i < 16; i++)
                m[i / 4, i % 4] = matrix16[i];
        }

        /// <summary>Maps the world axes onto the given frame: local (x,y,z) to origin + x*xAxis + y*yAxis + z*zAxis.</summary>
        public Transformation(Point3D origin, Vector3D xAxis, Vector3D yAxis, Vector3D zAxis)
        {
            Identity();
            m[0, 0] = xAxis.X; m[1, 0] = xAxis.Y; m[2, 0] = xAxis.Z;
            m[0, 1] = yAxis.X; m[1, 1] = yAxis.Y; m[2, 1] = yAxis.Z;
            m[0, 2] = zAxis.X; m[1, 2] = zAxis.Y; m[2, 2] = zAxis.Z;
            m[0, 3] = origin.X; m[1, 3] = origin.Y; m[2, 3] = origin.Z;
        }

        public Transformation(Transformation another) : this(another.m) { }

        public double this[int row, int column]
        {
            get { return m[row, column]; }
            set { m[row, column] = value; }
        }

        public double[,] Matrix
        {
            get { return (double[,])m.Clone(); }
            set { for (int r = 0; r < 4; r++) for (int c = 0; c < 4; c++) m[r, c] = value[r, c]; }
        }

        /// <summary>The 16 entries column after column (the first three are the image of the X axis).</summary>
        public double[] MatrixAsVectorByColumn
        {
            get
            {
                double[] v = new double[16];
                for (int c = 0; c < 4; c++)
                    for (int r = 0; r < 4; r++)
                        v[c * 4 + r] = m[r, c];
                return v;
            }
        }

        /// <summary>True when the linear part turns space over (negative determinant), as a mirror does.</summary>
        public bool IsReversed()
        {
            double det = m[0, 0] * (m[1, 1] * m[2, 2] - m[1, 2] * m[2, 1])
                       - m[0, 1] * (m[1, 0] * m[2, 2] - m[1, 2] * m[2, 0])
                       + m[0, 2] * (m[1, 0] * m[2, 1] - m[1, 1] * m[2, 0]);
            return det < 0;
        }

        public bool IsIdentity()
        {
            for (int r = 0; r < 4; r++)
                for (int c = 0; c < 4; c++)
                    if (Math.Abs(m[r, c] - (r == c ? 1 : 0)) > 1e-12) return false;
            return true;
        }

        public void Identity()
        {
            for (int r = 0; r < 4; r++)
                for (int c = 0; c < 4; c++)
                    m[r, c] = r == c ? 1 : 0;
        }

        /// <summary>Sets this to a rotation of angle (radians) about axis through center.</summary>
        public void Rotation(double angle, Vector3D axis, Point3D center)
        {
            Vector3D u = new Vector3D(axis.X, axis.Y, axis.Z);
            u.Normalize();
            double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c;
            double x = u.X, y = u.Y, z = u.Z;
            Identity();
            m[0, 0] = t * x * x + c; m[0, 1] = t * x * y - s * z; m[0, 2] = t * x * z + s * y;
            m[1, 0] = t * x * y + s * z; m[1, 1] = t * y * y + c; m[1, 2] = t * y * z - s * x;
            m[2, 0] = t * x * z - s * y; m[2, 1] = t * y * z + s * x; m[2, 2] = t * z * z + c;
            if (center != null)
            {
                // p' = R (p - c) + c
                m[0, 3] = center.X - (m[0, 0] * center.X + m[0, 1] * center.Y + m[0, 2] * center.Z);
                m[1, 3] = center.Y - (m[1, 0] * center.X + m[1, 1] * center.Y + m[1, 2] * center.Z);
                m[2, 3] = center.Z - (m[2, 0] * center.X + m[2, 1] * center.Y + m[2, 2] * center.Z);
            }
        }

        public void Translation(double dx, double dy, double dz)
        {
            Identity();
            m[0, 3] = dx; m[1, 3] = dy; m[2, 3] = dz;
        }

        public void Scaling(Point3D center, double sx, double sy, double sz)
        {
            Identity();
            m[0, 0] = sx; m[1, 1] = sy; m[2, 2] = sz;
            m[0, 3] = center.X * (1 - sx); m[1, 3] = center.Y * (1 - sy); m[2, 3] = center.Z * (1 - sz);
        }

        /// <summary>Product a*b: b is applied first.</summary>
        internal static Transformation Multiply(Transformation a, Transformation b)
        {
            double[,] r = new double[4, 4];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                {
                    double s = 0;
                    for (int k = 0; k < 4; k++) s += a.m[i, k] * b.m[k, j];
                    r[i, j] = s;
                }
            return new Transformation(r);
        }

        public static Transformation operator *(Transformation a, Transformation b) { return Multiply(a, b); }

        public static Point3D operator *(Transformation t, Point3D p) { return t.Apply(p); }

        public static Vector3D operator *(Transformation t, Vector3D v) { return t.ApplyToVector(v); }

        /// <summary>Inverts this matrix in place (Gauss-Jordan with partial pivoting).</summary>
        public void Invert()
        {
            double[,] a = (double[,])m.Clone();
            double[,] inv = new double[4, 4];
            for (int i = 0; i < 4; i++) inv[i, i] = 1;
            for (int col = 0; col < 4; col++)
            {
                int piv = col;
                for (int r = col + 1; r < 4; r++)
                    if (Math.Abs(a[r, col]) > Math.Abs(a[piv, col])) piv = r;
                if (Math.Abs(a[piv, col]) < 1e-300)
                    throw new InvalidOperationException("Transformation is singular.");
                if (piv != col)
                    for (int c = 0; c < 4; c++)
                    {
                        double tmp = a[col, c]; a[col, c] = a[piv, c]; a[piv, c] = tmp;
                        tmp = inv[col, c]; inv[col, c] = inv[piv, c]; inv[piv, c] = tmp;
                    }
                double d = a[col, col];
                for (int c = 0; c < 4; c++) { a[col, c] /= d; inv[col, c] /= d; }
                for (int r = 0; r < 4; r++)
                {
                    if (r == col) continue;
                    double f = a[r, col];
                    if (f == 0) continue;
                    for (int c = 0; c < 4; c++) { a[r, c] -= f * a[col, c]; inv[r, c] -= f * inv[col, c]; }
                }
            }
            m = inv;
        }

        public Point3D Apply(Point3D p)
        {
            double x = m[0, 0] * p.X + m[0, 1] * p.Y + m[0, 2] * p.Z + m[0, 3];
            double y = m[1, 0] * p.X + m[1, 1] * p.Y + m[1, 2] * p.Z + m[1, 3];
            double z = m[2, 0] * p.X + m[2, 1] * p.Y + m[2, 2] * p.Z + m[2, 3];
            double w = m[3, 0] * p.X + m[3, 1] * p.Y + m[3, 2] * p.Z + m[3, 3];
            if (w != 1 && w != 0) { x /= w; y /= w; z /= w; }
            return new Point3D(x, y, z);
        }

        public Vector3D ApplyToVector(Vector3D v)
        {
            return new Vector3D(m[0, 0] * v.X + m[0, 1] * v.Y + m[0, 2] * v.Z,
                                m[1, 0] * v.X + m[1, 1] * v.Y + m[1, 2] * v.Z,
                                m[2, 0] * v.X + m[2, 1] * v.Y + m[2, 2] * v.Z);
        }

        /// <summary>Scale of the linear part along each axis (length of the image of the unit vector).</summary>
        public double ScaleFactorX => new Vector3D(m[0, 0], m[1, 0], m[2, 0]).Length;
        public double ScaleFactorY => new Vector3D(m[0, 1], m[1, 1], m[2, 1]).Length;
        public double ScaleFactorZ => new Vector3D(m[0, 2], m[1, 2], m[2, 2]).Length;

        /// <summary>True when a scale factor differs from 1.</summary>
        public bool IsScaled => Math.Abs(ScaleFactorX - 1) > 1e-9 || Math.Abs(ScaleFactorY - 1) > 1e-9 || Math.Abs(ScaleFactorZ - 1) > 1e-9;

        public virtual object Clone() { return new Transformation(this); }
    }
}
