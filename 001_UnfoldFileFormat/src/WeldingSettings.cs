/*
 * Holds welding configuration as static values. It also defines two small data holders: a selected
 * face (solid, owning block reference, face index) and a pair of planes with their intersection
 * curve.
 */
using devDept.Eyeshot.Entities;
using devDept.Eyeshot;
using devDept.Geometry;
using UnfoldFileFormat.AI;

namespace UnfoldFileFormat
{
    public class WeldingSettings
    {
        /// <summary>
        /// Minimum defaults are 2.0 for sheet thickness, 0.5 for welding thickness and 1.0 for
        /// welding length. The fields below have no initializer and so start at 0.
        /// </summary>
        public static double _dWeldingConfig_MinSheetThickness = 2.0;
        public static double _dWeldingConfig_MinWeldingThickness = 0.5;
        public static double _dWeldingConfig_MinWeldingLength = 1.0;


        public static double _dWeldingThickness;
        public static double _dWeldingLength;
        public static double _dWeldingSpacing;
    }

    /// <summary>
    /// The face index refers to a face of _solid, which is shown through _parent.
    /// </summary>
    public class WeldingfaceSelection
    {
        public Brep _solid;
        public BlockReference _parent;
        public int _iFace;

        public WeldingfaceSelection(Brep solid, BlockReference parent, int iFace)
        {
            _solid = solid;
            _parent = parent;
            _iFace = iFace;
        }
    }

    public class WeldingIntersection
    {
        public Plane _plane1;
        public Plane _plane2;
        public ICurve _curve;

        public WeldingIntersection(Plane plane1, Plane plane2, ICurve curve)
        {
            _plane1 = plane1;
            _plane2 = plane2;
            _curve = curve;

        }
    }
}
