using System;
using System.Linq;
using devDept.Geometry;

namespace GalviLia.Geometry
{
    /// <summary>
    /// Utility methods for handling 2D transformations.
    /// WARNING : these methods apply to 2D only, and don't take Z axis/translation into account for transformation evaluation !
    /// </summary>
    public class TransformationUtility
    {
        // methods :
        /// <summary>
        /// Attempts to decompose a 2D transformation into a translation, a rotation and a scaling
        /// Scaling contains the unshared part of the X and Y scaling factor
        /// Rotation is provided in radians
        /// </summary>
        /// <param name="transformation"></param>
        /// <param name="translation"></param>
        /// <param name="rotation"></param>
        /// <param name="scaling"></param>
        /// <returns></returns>
        public static bool Decompose2D(Transformation transformation, out Translation translation, out Rotation rotation, out Scaling scaling)
        {
            // The result is true unless the angle step throws; a NaN angle or infinite ratio from
            // a zero scale does not throw, so true does not prove the values are usable.
            bool RetVal = true;
            // get the translation from the transformation matrix
            translation = new Translation(transformation.Matrix[0, 3], transformation.Matrix[1, 3], transformation.Matrix[2, 3]);
            // get the scaling factors and the current transformation axes
            Vector3D TransformedX = new Vector3D(transformation.MatrixAsVectorByColumn[0], transformation.MatrixAsVectorByColumn[1], transformation.MatrixAsVectorByColumn[2]);
            Vector3D TransformedY = new Vector3D(transformation.MatrixAsVectorByColumn[4], transformation.MatrixAsVectorByColumn[5], transformation.MatrixAsVectorByColumn[6]);
            // Scale factors are the lengths of the transformed X and Y basis columns, e.g. column
            // (0, 2, 0) gives ScaleX = 2 with a 90 degree turn.
            double ScaleX = TransformedX.Length;
            double ScaleY = TransformedY.Length;
            // A reversed matrix has a mirror; its sign is put on one axis only, so ScaleX * ScaleY
            // keeps the sign of the determinant.
            if (transformation.IsReversed())
            {
                // A negative [0,0] is read as an X mirror, otherwise the mirror goes to Y; a pure
                // 180 degree turn with a Y mirror also has negative [0,0], so the split is one
                // valid choice, not unique.
                if (Math.Sign(transformation.Matrix[0, 0]) == -1) // on X Axis
                {
                    ScaleX = -ScaleX;
                }
                else // on Y Axis
                {
                    ScaleY = -ScaleY;
                }
            }
            // Identity defaults are set before the try so the out values are assigned even when
            // the angle step fails.
            scaling = new Scaling(1.0, 1.0, 1.0);
            rotation = new Rotation(0.0, Vector3D.AxisZ);
            try
            {
                // Dividing by the signed ScaleX undoes both scale and X mirror, leaving cosine and
                // sine of the turn, e.g. [0,0]=0, [1,0]=2, ScaleX=2 gives c=0, s=1, angle +pi/2.
                double c = transformation.Matrix[0, 0] / ScaleX;
                double s = transformation.Matrix[1, 0] / ScaleX;
                // Acos only returns 0..pi, so the sign of the sine picks the half turn; rounding
                // can push c just past 1 and give NaN without any exception.
                double AngleRad = Math.Acos(c);
                if (Math.Sign(s) == -1)
                {
                    AngleRad = -AngleRad;
                }
                scaling = new Scaling(ScaleX, ScaleY, 1);
                rotation = new Rotation(AngleRad, Vector3D.AxisZ);
            }
            catch
            {
                RetVal = false;
            }
            return RetVal;
        }
        /// <summary>
        /// Tries to convert a 2D transformation matrix to an "EntityPosition" structure
        /// </summary>
        /// <param name="transformation"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        public static bool TransformationToPosition(Transformation transformation, out EntityPosition position)
        {
            bool RetVal = true;
            // Starts from an identity position so every field has a value if the angle step fails.
            position = new EntityPosition { Tx = 0.0, Ty = 0.0, Sx = 1.0, Sy = 1.0, Angle = 0.0 };
            position.Tx = transformation.Matrix[0, 3];
            position.Ty = transformation.Matrix[1, 3];
            Vector3D TransformedX = new Vector3D(transformation.MatrixAsVectorByColumn[0], transformation.MatrixAsVectorByColumn[1], transformation.MatrixAsVectorByColumn[2]);
            Vector3D TransformedY = new Vector3D(transformation.MatrixAsVectorByColumn[4], transformation.MatrixAsVectorByColumn[5], transformation.MatrixAsVectorByColumn[6]);
            position.Sx = TransformedX.Length;
            position.Sy = TransformedY.Length;
            // Same mirror rule as Decompose2D: the sign goes on Sx for a negative [0,0], otherwise
            // on Sy.
            if (transformation.IsReversed())
            {
                if (Math.Sign(transformation.Matrix[0, 0]) == -1) // on X Axis
                {
                    position.Sx *= -1.0;
                }
                else // on Y Axis
                {
                    position.Sy *= -1.0;
                }
            }
            try
            {
                double c = transformation.Matrix[0,0] / position.Sx;
                double s = transformation.Matrix[1, 0] / position.Sx;
                double AngleRad = Math.Acos(c);
                if (Math.Sign(s) == -1)
                {
                    AngleRad = -AngleRad;
                }
                // Angle is stored in degrees here, unlike Decompose2D which returns radians, e.g.
                // pi/2 gives 90.
                double AngleDeg = AngleRad * (180.0 / Math.PI);
                position.Angle = AngleDeg;
            }
            catch
            {
                RetVal = false;
            }
            return RetVal;
        } // TransformationToPosition()
    } // class TransformationUtility
}
