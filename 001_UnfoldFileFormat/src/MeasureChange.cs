namespace UnfoldFileFormat
{
    using devDept.Geometry;

    /// <summary> A dimension set by the user on an extruded (flat) object: the kind of measure and the
    /// points it was taken on, so that a later rebuild keeps it.
    /// </summary>
    public class MeasureChange
    {
        /// <summary> Name of the extruded object the measure belongs to.</summary>
        public string _sExtrudeObjName;

        /// <summary> Kind of measure (the end face setting, e.g. 8, 9, 14, 17 and 19 are exterior measures).</summary>
        public int _iMeasureType;

        /// <summary> True when the fold before the object is oriented toward the interior of its parent.</summary>
        public bool _bInteriorParent;

        /// <summary> Flat-pattern point of the fold that starts the object.</summary>
        public Point3D _pFoldingStartEpure;

        /// <summary> Second end of the edge the object starts on.</summary>
        public Point3D _pFoldingStartP2;

        /// <summary> Far end point of the extruded object.</summary>
        public Point3D _pExtrudedEndEpure;

        /// <summary> Same measure point taken on the other face of the sheet.</summary>
        /// <param name="mp">Measure point.</param>
        public static MeasurePoint Invert(MeasurePoint mp)
        {
            switch (mp)
            {
                case MeasurePoint.EpureEXT: return MeasurePoint.EpureINT;
                case MeasurePoint.EpureINT: return MeasurePoint.EpureEXT;
                case MeasurePoint.MidEXT: return MeasurePoint.MidINT;
                case MeasurePoint.MidINT: return MeasurePoint.MidEXT;
                case MeasurePoint.TanEXT: return MeasurePoint.Radius;
                case MeasurePoint.Radius: return MeasurePoint.TanEXT;
                default: return mp;
            }
        }
    }
}
