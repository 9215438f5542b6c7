using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System.Collections.Generic;

namespace GalviLia.Geometry.Data
{
    /// <summary>
    /// Struct containing all information about one "defect"
    /// </summary>
    public struct Defect
    {
        /// <summary>
        /// Defect type
        /// </summary>
        public int DefectType;

        /// <summary>
        /// Defect Name
        /// </summary>
        public string DefectName;

        /// <summary>
        /// Number of defects
        /// </summary>
        public int NbDefect;

        /// <summary>
        /// All curves of the defect
        /// </summary>
        public List<ICurve> curves;

        /// <summary>
        /// All points of the defect
        /// </summary>
        public List<Point3D> listDots;
    }
}
