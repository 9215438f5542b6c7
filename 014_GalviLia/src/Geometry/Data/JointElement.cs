/*
 * Wraps a curve as a joint element. It caches the curve's endpoints as 2D points and, when the
 * curve is an Entity, turns its color and line type name into integer codes. Color and
 * LineTypeName read and write through to the wrapped entity. PFColor and PFLinePattern are
 * computed only once, in the constructor, so later changes through those properties leave the
 * codes as they were. Point2DOpt supplies plane distances and a signed angle test.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Linq;

namespace GalviLia.Geometry.Data
{
    public class JointElement
    {
        public ICurve Ic;
        /// <summary>
        /// start and end drop the Z coordinate of the curve's endpoints.
        /// </summary>
        public Point2DOpt start;
        public Point2DOpt end;

        public int PFColor; // ACI
        public int PFLinePattern; 

        public JointElement(devDept.Eyeshot.Entities.ICurve IC)
        {
            Ic = IC;
            start = new Point2DOpt(IC.StartPoint);
            end = new Point2DOpt(IC.EndPoint);
            SolidLine = false;

            // A curve that is not an Entity leaves PFColor and PFLinePattern at 0.
            if(IC is Entity entity)
            {
                PFColor = PFCADSettings.ColorMgrInstance.GetACIFromColor(entity.Color, false);
                PFLinePattern = 0;

                // A null name gives 1, the four listed names give 2 to 5, and any other name keeps
                // 0.
                if (entity.LineTypeName == null) PFLinePattern = 1;
                else if (entity.LineTypeName == "BigStipples") PFLinePattern = 2;
                else if (entity.LineTypeName == "SmallStipples") PFLinePattern = 3;
                else if (entity.LineTypeName == "OneBigOneSmallStipples") PFLinePattern = 4;
                else if (entity.LineTypeName == "OneBigTwoSmallStipples") PFLinePattern = 5;

            }
        }

        public System.Boolean SolidLine { get; set; }
        public System.Drawing.Color Color
        {
            get
            {
                // A non-Entity curve reads as Black here, but the setter below throws instead of
                // storing a color.
                if (Ic != null && Ic is devDept.Eyeshot.Entities.Entity)
                    return (Ic as devDept.Eyeshot.Entities.Entity).Color;
                else
                    return System.Drawing.Color.Black;
            }
            set
            {
                if (Ic != null && Ic is devDept.Eyeshot.Entities.Entity)
                    (Ic as devDept.Eyeshot.Entities.Entity).Color = value;
                else
                    throw new Exception("undefined underlying curve");
            }
        }
        public String LineTypeName
        {
            get
            {
                if (Ic != null && Ic is devDept.Eyeshot.Entities.Entity)
                    return (Ic as devDept.Eyeshot.Entities.Entity).LineTypeName;
                else
                    return null;
            }
            set
            {
                // Changing the name here does not recompute PFLinePattern.
                if (Ic != null && Ic is devDept.Eyeshot.Entities.Entity)
                    (Ic as devDept.Eyeshot.Entities.Entity).LineTypeName = value;
                else
                    throw new Exception("undefined underlying curve");
            }
        }

        /// <summary>
        /// Gives the straight distance between the curve's 3D start and end points, not the length
        /// along the curve, so a closed curve gives 0.
        /// </summary>
        public double Length()
        {
            return this.Ic.StartPoint.DistanceTo(this.Ic.EndPoint);
        }
    }

    public struct Point2DOpt
    {
        public double X;
        public double Y;

        // Constructor takes points in cartesian space.
        public Point2DOpt(double x, double y)
        {
            this.X = x;
            this.Y = y;
        }
        // Custom copy constructor.
        public Point2DOpt(Point2DOpt other)
        {
            this.X = other.X;
            this.Y = other.Y;
        }
        public Point2DOpt(Point3D ESPoint)
        {
            this.X = ESPoint.X;
            this.Y = ESPoint.Y;
          }

        // Calculate the distance between, two X values
        // and two Y values from two point _objects_
        public double DistanceTo(Point2DOpt point)
        {
            return Math.Sqrt((this.X - point.X) * (this.X - point.X) + (this.Y - point.Y) * (this.Y - point.Y));
        }
        // Calculate the squared distance between, two X values
        // and two Y values from two point _objects_
        public double DistanceSquarredTo(Point2DOpt point)
        {
            return (this.X - point.X) * (this.X - point.X) + (this.Y - point.Y) * (this.Y - point.Y);
        }
        /// <summary>
        /// Clamps cosines that rounding pushed out of range: 1 or more gives 0, and -1 or less
        /// gives (-1-1)*-PI/2 = PI, so Math.Acos only gets inputs inside its domain.
        /// </summary>
        private static double SecureACOS(double value)
        {
            if (Math.Abs(value) < 1.0)
                return Math.Acos(value);
            else
                return (Math.Sign(value) - 1) * -Math.PI / 2.0;
        }

        /// <summary>
        /// Returns the signed angle at iP1 from the vector to iP2 to the vector to iP3, in radians
        /// within [-PI, PI]. The dot product gives the size and the cross product gives the sign.
        /// For example, iP1=(0,0), iP2=(1,0), iP3=(0,1) gives dot 0, angle PI/2 and cross 1, so the
        /// result is PI/2. With iP3=(0,-1) the cross is -1 and the result is -PI/2.
        /// </summary>
        public static double Convexite(Point2DOpt iP1, Point2DOpt iP2, Point2DOpt iP3)
        {
            Point3D v1 = new Point3D();
            Point3D v2 = new Point3D();
            double d1, d2, rep = 0.0, determinant;
            v1.X = iP2.X - iP1.X;
            v1.Y = iP2.Y - iP1.Y;
            d1 = Math.Sqrt(v1.X * v1.X + v1.Y * v1.Y);
            v2.X = iP3.X - iP1.X;
            v2.Y = iP3.Y - iP1.Y;
            d2 = Math.Sqrt(v2.X * v2.X + v2.Y * v2.Y);
            // If either vector has zero or near-zero length, the angle stays 0 and no division by
            // zero happens.
            if (Math.Abs(d1 * d2) > 1e-12)
                rep = SecureACOS((v1.X * v2.X + v1.Y * v2.Y) / (d1 * d2));
            determinant = v1.X * v2.Y - v2.X * v1.Y;
            // A cross product within 0.0001 of zero keeps the positive sign, so nearly collinear
            // points report the unsigned angle.
            if (determinant < 0.0 && Math.Abs(determinant) > 0.0001)
                rep = -rep;
            return rep;
        }
    }
}
