/*
 * Ties a point to a named processed surface object and an entity index. The default has no name, a
 * new point and index -1. The copy constructor clones the point, but the three-argument
 * constructor and the setter keep the instance they are given.
 */
using System.Drawing;
using System.Xml.Serialization;

using devDept.Eyeshot;
using devDept.Geometry;

namespace UnfoldFileFormat
{
   public class EditablePoint
   {
      private string _sProcSurfaceOjectName;
      private Point3D _Point;
      private int _iEntityIndex;
      public EditablePoint()
      {
         _sProcSurfaceOjectName = null;
         _Point = new Point3D();
         _iEntityIndex = -1;
      }
      public EditablePoint(string sProcSurfaceOjectName, Point3D point, int iEntityIndex)
      {
         _sProcSurfaceOjectName = sProcSurfaceOjectName;
         _Point = point;
         _iEntityIndex = iEntityIndex;
      }
      /// <summary>
      /// A null obj, or a null point inside it, throws here.
      /// </summary>
      public EditablePoint(EditablePoint obj)
      {
         _sProcSurfaceOjectName = obj._sProcSurfaceOjectName;
         _Point = obj._Point.Clone() as Point3D;
         _iEntityIndex = obj._iEntityIndex;
      }

      public string ProcSurfaceOjectName
      {
         get { return _sProcSurfaceOjectName; }
         set { _sProcSurfaceOjectName = value; }
      }

      public Point3D Point
      {
         get { return _Point; }
         set { _Point = value; }
      }

      public int EntityIndex
      {
         get { return _iEntityIndex; }
         set {_iEntityIndex = value; }
      }
   }
}
