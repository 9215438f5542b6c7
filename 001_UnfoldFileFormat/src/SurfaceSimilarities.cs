/*
 * Plain record of how two surfaces compare, with public fields that callers fill in. The
 * constructor starts from an unknown surface type, not coplanar, a default vector, and zero
 * distance and counts.
 */
using devDept.Eyeshot;
using devDept.Geometry;

namespace UnfoldFileFormat
{
   public class SurfaceSimilarities
   {
      public SurfaceType _surfType;
      public bool _bAreCoplanar;
      public Vector3D _vCoplanar;
      public double _dDistBetweenCenters;
      public bool _bSameHolesNumber;
      public bool _bSameEXTContour;
      public int _iEXTContourSimilarities; // nb similar lines
      public int _iEXTContourDifferences;  // nb lines different
      /// <summary>
      /// Counts lines whose directions appear in both surfaces.
      /// </summary>
      public int _iEXTLinesWithSameDirection; // nb lines that share the directions in both surfaces

      public SurfaceSimilarities()
      {
         _surfType = SurfaceType.UNKNOWN_SURFACE;
         _bAreCoplanar = false;
         _vCoplanar = new Vector3D();
         _dDistBetweenCenters = 0;
         _bSameHolesNumber = false;
         _bSameHolesNumber = false;
         _iEXTContourSimilarities = 0;
         _iEXTContourDifferences = 0;
         _iEXTLinesWithSameDirection = 0;
      }
   }
}
