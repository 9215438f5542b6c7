/*
 * Holds a section-analysis product type with three measures named B, C and D, all in public
 * writable fields.
 */
using UnfoldSettings;

namespace UnfoldFileFormat
{
    public class BeamProfile
    {
        public SECTION_ANALYSIS_RESULT _productType;
        public double _dMeasureB;
        public double _dMeasureC;
        public double _dMeasureD;
        
        /// <summary>
        /// Arguments come in the order C, D, B, so callers must pass the B measure last.
        /// </summary>
        public BeamProfile(SECTION_ANALYSIS_RESULT productType, double dMeasureC, double dMeasureD, double dMeasureB)
        {
            _productType = productType;
            _dMeasureB = dMeasureB;
            _dMeasureC = dMeasureC;
            _dMeasureD = dMeasureD;
        }
    }
}
