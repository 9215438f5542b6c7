namespace UnfoldFileFormat
{
    /// <summary> A neighbour of a ProcSurfaceObject: its name and how it was detected.
    /// </summary>
    public class NeighboorDetection
    {
        /// <summary> Name of the neighbour object.</summary>
        private string _sNeighboorName;

        /// <summary> How the neighbour was detected.</summary>
        private DetectionType _eDetectionType;

        /// <summary> Gets or sets the name of the neighbour object.</summary>
        public string NeighboorName
        {
            get { return _sNeighboorName; }
            set { _sNeighboorName = value; }
        }

        /// <summary> Gets or sets how the neighbour was detected.</summary>
        public DetectionType DetectionType
        {
            get { return _eDetectionType; }
            set { _eDetectionType = value; }
        }

        /// <summary> Initializes a new instance of the [NeighboorDetection] class (serialization).</summary>
        public NeighboorDetection()
        {
            _eDetectionType = DetectionType.None;
        }

        /// <summary> Initializes a new instance of the [NeighboorDetection] class.</summary>
        /// <param name="sNeighboorName">Name of the neighbour object.</param>
        /// <param name="eDetectionType">How the neighbour was detected.</param>
        public NeighboorDetection(string sNeighboorName, DetectionType eDetectionType)
        {
            _sNeighboorName = sNeighboorName;
            _eDetectionType = eDetectionType;
        }
    }
}
