/*
 * Holds a drawing's start and end points. The constructor stores clones of the points it is given,
 * but the setters store the given instances.
 */
using System.Xml.Serialization;

using devDept.Eyeshot;
using devDept.Geometry;


namespace UnfoldFileFormat
{
   public class DrawingPoint
   {
      private Point3D _DrawingStartPoint;
      private Point3D _DrawingEndPoint;

      public Point3D DrawingStartPoint
      {
         get { return _DrawingStartPoint; }
         set { _DrawingStartPoint = value; }
      }

      public Point3D DrawingEndPoint
      {
         get { return _DrawingEndPoint; }
         set { _DrawingEndPoint = value; }
      }

      /// <summary>
      /// A null pStart or pEnd throws here, because Clone is called on it.
      /// </summary>
      public DrawingPoint(Point3D pStart, Point3D pEnd)
      {
         _DrawingStartPoint = pStart.Clone() as Point3D;
         _DrawingEndPoint = pEnd.Clone() as Point3D;
      }
   }
}
