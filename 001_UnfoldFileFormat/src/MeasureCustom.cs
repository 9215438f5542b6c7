namespace UnfoldFileFormat
{
    /// <summary>
    /// The MeasureCustom class defines a custom measure
    /// </summary>
    public class MeasureCustom
    {
        /// <summary>
        /// Member variables
        /// </summary>
        private MeasurePoint _mpStart;
        /// <summary>
        /// Start and end are stored as given; null is accepted.
        /// </summary>
        private MeasurePoint _mpEnd;
        private MeasureType _mtMeasure;

        /// <summary>
        /// The Start MeasurePoint
        /// </summary>
        public MeasurePoint Start
        {
            get { return _mpStart; }
            set { _mpStart = value; }
        }
        /// <summary>
        /// The End MeasurePoint
        /// </summary>
        public MeasurePoint End
        {
            get { return _mpEnd; }
            set { _mpEnd = value; }
        }
        /// <summary>
        /// The MeasureType
        /// </summary>
        public MeasureType Measure
        {
            get { return _mtMeasure; }
            set { _mtMeasure = value; }
        }

        /// <summary>
        /// MeasureCustom constructor
        /// </summary>
        /// <param name="mpStart"></param>
        /// <param name="mpEnd"></param>
        /// <param name="mtMeasure"></param>
        public MeasureCustom(MeasurePoint mpStart, MeasurePoint mpEnd, MeasureType mtMeasure)
        {
            // References are stored, not copied.
            _mpStart = mpStart;
            _mpEnd = mpEnd;
            _mtMeasure = mtMeasure;
        }

        /// <summary>
        /// MeasureCustom constructor
        /// </summary>
        /// <param name="mcMeasure"></param>
        public MeasureCustom(MeasureCustom mcMeasure)
        {
            // Copies references only, so the new measure shares its MeasurePoint objects with the
            // source; a null source throws.
            _mpStart = mcMeasure._mpStart;
            _mpEnd = mcMeasure._mpEnd;
            _mtMeasure = mcMeasure._mtMeasure;
        }
    }
}
