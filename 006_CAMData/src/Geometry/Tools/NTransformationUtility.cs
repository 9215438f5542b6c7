/*
 * Splits an Eyeshot 4×4 transformation into planar translation, per-axis scale and rotation about
 * Z. The result comes either as separate transformation objects or as an NCPosition with the angle
 * in degrees. Both methods read the translation from the fourth column and take the scales as the
 * lengths of the first two columns. A mirrored matrix gets a negative scale on one axis, and the
 * angle is recovered from the first column divided by the X scale.
 */
using CAMData.CAMGeometry;
using devDept.Geometry;
using System;

namespace CAMData.Geometry.Tools
{
    class NTransformationUtility
    {
        /// <summary>
        /// Indexed by column instead of row
        /// </summary>
        public static bool Decompose2D(Transformation transformation, out Translation translation, out Rotation rotation, out Scaling scaling)
        {
            bool b_res = true;
            //Create result transformations with default values.
            translation = new Translation(transformation.Matrix[0, 3], transformation.Matrix[1, 3], transformation.Matrix[2, 3]);

            Vector3D ex = new Vector3D(transformation.MatrixAsVectorByColumn[0], transformation.MatrixAsVectorByColumn[1], transformation.MatrixAsVectorByColumn[2]);
            Vector3D ey = new Vector3D(transformation.MatrixAsVectorByColumn[4], transformation.MatrixAsVectorByColumn[5], transformation.MatrixAsVectorByColumn[6]);
            //No check on cross to verify if Y = X^AxisZ, hardly breakable, we assume it

            double scalex = ex.Length;
            double scaley = ey.Length;

            // A mirror puts the negative sign on X when m00 is negative, else on Y. Example: a
            // mirror across the Y axis has m00 = −1, so scalex = −1 and the cosine is −1 / −1 = 1,
            // giving angle 0.
            if (transformation.IsReversed())
            {
                if (Math.Sign(transformation.Matrix[0, 0]) == -1)
                    scalex *= -1.0;
                else
                    scaley *= -1.0;
            }

            // Identity scaling and zero rotation are assigned before the try, so the out values
            // are set even if the block is left early.
            scaling = new Scaling(1.0, 1.0, 1.0);
            rotation = new Rotation(0.0, Vector3D.AxisZ);

            try
            {
                double cosAngle = transformation.Matrix[0, 0] / scalex;
                double sinAngle = transformation.Matrix[1, 0] / scalex;
                // Acos only yields [0, π]; a negative sine flips the sign. For example, m00 = 0
                // and m10 = −1 give π/2, which becomes −π/2.
                double angle = Math.Acos(cosAngle);

                if (Math.Sign(sinAngle) == -1)
                    angle = -angle;

                scaling = new Scaling(scalex, scaley, 1.0);
                rotation = new Rotation(angle, Vector3D.AxisZ);
            }
            catch
            {
                b_res = false;
            }
            return b_res;
        }

        /// <summary>
        /// Indexed by column instead of row
        /// </summary>
        public static bool TransformationToPosition(Transformation transformation, out NCPosition position)
        {
            bool b_res = true;
            //Create result transformations with default values.
            position = new NCPosition() { Tx = 0, Ty = 0, Sx = 1.0, Sy = 1.0, Angle = 0.0 };

            position.Tx = transformation.Matrix[0, 3];
            position.Ty = transformation.Matrix[1, 3];

            Vector3D ex = new Vector3D(transformation.MatrixAsVectorByColumn[0], transformation.MatrixAsVectorByColumn[1], transformation.MatrixAsVectorByColumn[2]);
            Vector3D ey = new Vector3D(transformation.MatrixAsVectorByColumn[4], transformation.MatrixAsVectorByColumn[5], transformation.MatrixAsVectorByColumn[6]);
            //No check on cross to verify if Y = X^AxisZ, hardly breakable, we assume it

            position.Sx = ex.Length;
            position.Sy = ey.Length;

            if (transformation.IsReversed())
            {
                if (Math.Sign(transformation.Matrix[0, 0]) == -1)
                    position.Sx *= -1.0;
                else
                    position.Sy *= -1.0;
            }

            try
            {
                double cosAngle = transformation.Matrix[0, 0] / position.Sx;
                double sinAngle = transformation.Matrix[1, 0] / position.Sx;
                double angle = Math.Acos(cosAngle);

                if (Math.Sign(sinAngle) == -1)
                    angle = -angle;

                // Multiplies by 180/π to store the angle in degrees.
                angle *= 57.2957795130823208767981548141052;

                position.Angle = angle;
            }
            catch
            {
                b_res = false;
            }

            return b_res;
        }
    }
}
