/*
 * Pairs an Eyeshot ICurve with a ContourType tag. The tag defaults to ContourType.Default and the
 * curve defaults to null. The list constructor first merges its curves into one composite through
 * CustomLib2D.CreateCompositeCurve. Both values stay settable afterwards.
 */
using devDept.Eyeshot.Entities;

namespace UnfoldFileFormat
{
    public class CustomICurve
    {
        ICurve _Curve;
        ContourType _eContourType;

        public CustomICurve()
        {
            _Curve = null;
            _eContourType = ContourType.Default;
        }

        public CustomICurve(ICurve curve)
        {
            _Curve = curve;
            _eContourType = ContourType.Default;
        }

        public CustomICurve(ICurve curve, ContourType eContourType)
        {
            _Curve = curve;
            _eContourType = eContourType;
        }

        /// <summary>
        /// bRevert reverses the merged composite once, after merging, rather than each input curve.
        /// </summary>
        public CustomICurve(System.Collections.Generic.List<ICurve> lCurves, ContourType eContourType, bool bRevert = false)
        {
            _Curve = CustomLib2D.CreateCompositeCurve(lCurves);

            if (bRevert)
                _Curve.Reverse();

            _eContourType = eContourType;
        }

        public ICurve Curve
        {
            get { return _Curve; }
            set { _Curve = value; }
        }

        public ContourType ContourType
        {
            get { return _eContourType; }
            set { _eContourType = value; }
        }
    }
}
