namespace UnfoldFileFormat
{
    /// <summary>
    /// Sampling cases seen at folds and corners; values are fixed integers.
    /// </summary>
    public enum SamplingDetection : int
    {
        /// <summary>
        /// None
        /// </summary>
        None = 0,

        /// <summary>
        /// P1Corner
        /// </summary>
        P1Corner = 1,

        /// <summary>
        /// P2 Corner
        /// </summary>
        P2Corner = 2,

        /// <summary>
        /// P1P2Corners
        /// </summary>
        P1P2Corners = 3,

        /// <summary>
        /// FoldWithHoles
        /// </summary>
        FoldWithHoles = 4,

        /// <summary>
        /// FoldInMultiParts
        /// </summary>
        FoldInMultiParts = 5,

        /// <summary>
        /// TrimedFold
        /// </summary>
        TrimedFold = 6,

        /// <summary>
        /// ConicalObject
        /// </summary>
        ConicalObject = 7

    }


	/// <summary>
	/// Liste énumérée des différentes méthodes de detection possibles dans l'application
	/// </summary>
	public enum DetectionType : int
	{
		None			= 0,
		StandardCorner  = 1,
		BissectorInt	= 2,
		BissectorExt	= 3,
		OppositeSideDetection = 4,
        Adaptation4 = 5,
        Adaptation4Trimer = 6,
		UpDown = 7,
        RealIntersection = 8,
        Extend = 9,
        ExtendDT = 10,
        UpDownDT = 11,
        Extend2 = 12,
        ExtendDT2 = 13,
        ParentChildrenFoldingAdaptation = 14,
		CornerAdjustment = 15,
		ManualOverlap = 16,
		ManualOverlap_Up = 17
	};


	/// <summary>
    /// Liste énumérée des différentes étapes possibles lors du process
    /// </summary>
    public enum ProcessType : int
    {
        LUF_FORMAT = 0,
        EXPLODE_GEOMETRY = 1,
        EDIT_RADIUS = 2,
        EXTRACT_DATA = 3,
        ANALYSE_DATA = 4,
        PREPARE_IDENTIFICATION = 5,
        EXPORT_STEP = 6,
    };
  

}
