using System;
using System.Xml.Serialization;

namespace UnfoldFileFormat
{
    public enum ContourType : int
    {
		Default  					= 0,
		CounterSinkingInterior 		= 1,
		CounterSinkingExterior   	= 2,
		EngravingInterior       	= 3,
		EngravingExterior       	= 4,
		Stamped      				= 5,
		StampedDrawing     			= 6,
		ChamferInterior     		= 7,
		ChamferExterior    			= 8,
		TappingInterior   			= 9,
		TappingExterior  		    = 10,
		MarkingInterior  		    = 11,
		MarkingExterior 		    = 12
    };

    // Liste énumérée des différents niveaux d'opération possible en export
    public enum EntityLevelType : int
    {
        toSurfaces = 0,
        toObjects = 1,
        toFold = 2,
        toFoldParts = 3
    };


    /// <summary>
    /// Liste énumérée des types de sélection possible dans l'application
    /// </summary>
    public enum SelectionType : int
    {
        /// <summary>
        /// Défini le type de sélection viewport vers arborescence
        /// </summary>
        ViewportToGUI = 0,

        /// <summary>
        /// Défini le type de sélection arborescence vers viewport
        /// </summary>
        GUItoViewport = 1
    }


    // Liste énumérée des types de surface possible
    public enum SurfaceType : int
    {
        UNKNOWN_SURFACE     = 0,
        PLANAR_SURFACE      = 1,
        CYLINDRICAL_SURFACE = 2
    };


    // Liste énumérée des fonctions de transfert 3D
    public enum TransferFunction : int
    {
        AND_FUNCTION = 0
    };


    // Liste énumérée des différents types d'unité
    public enum MeasureType : int
    {
        Point2Point	= 0,
		AxisX		= 1,
		AxisY		= 2
    }

    /// <summary>
    /// Liste énumérée des différents points de mesure
    /// </summary>
    public enum MeasurePoint : int
	{
		EpureEXT	=  0,
		TanEXT		=  1,
        Radius		=  2,
        EpureINT	=  3,
		MidEXT		=  4,
		MidINT		=  5
	}

  // Liste énumérée des interventions persos
    public enum ActionType : int
    {
        Create = 0,

        Edit = 1,

        Delete = 2,

        /// <summary>
        /// Type d'intervention extrusion
        /// </summary>
        Extrude = 3,


        /// <summary>
        /// Type d'intervention editing
        /// </summary>
        Editing = 4
    }


    public enum EXPORT_TYPE : int
    {
        NONE = 0,
        DWG = 1,
        STEP = 2
    };

	/// <summary>
	/// Integer values are fixed and may be stored, so members must not be renumbered.
	/// </summary>
	public enum WarningInfo : int
    {
        OBJECT_SIZE_LESS_THAN_MIN_SIZE = 0,
		INVALID_SHEET_THICKNESS = 1,
		WELD_FORM = 2,
		HIGH_SHEET_THICKNESS = 3,
		STAMPED_SHEET = 4,
		BAD_3D_FOLD_MODELIZATION = 5,
		SHEET_THICKNESS_MODIFIED_BY_USER = 6
    };

	public enum ErrorInfo : int
    {
        SKIP_OBJ_DETECTED = 0,
        INVALID_SHEET_THICKNESS = 1,
        UNABLE_TO_CONVERT_OBJECT = 2,
        CHECK_PART_CONVERSION_FAILED = 3
    };

	/// <summary>
	/// Results of section analysis, from sheet metal to profile and bar shapes.
	/// </summary>
	public enum SECTION_ANALYSIS_RESULT : int
	{
		UNKNOWN = 0,
		SHEET_METAL = 1,
		TUBE_CIRCULAR = 2,
		TUBE_SQUARE = 3,
		TUBE_RECT = 4,
		BAD_CIRCULAR_SECTION = 5,
		BAD_RECT_SECTION = 6,
		UPN = 7,
		UAP = 8,
		CORNER_EQUAL_WINGS = 9,
		CORNER_UNEQUAL_WINGS = 10,
		ROUND = 11,
		HEA = 12,
		HEB = 13,
		IPE = 14,
		IPN = 15,
		SQUARE_BAR = 16,
		TEE_EQUAL_WINGS = 17
	};

	/// <summary>
	/// How a weld pair was created; MANUAL is the default in both WeldingObjectsPair constructors.
	/// </summary>
	public enum WeldingCreationType : int
	{
		MANUAL = 0,
		SEMIAUTO = 1,
	};

	// Object type codes kept in ProcSurfaceObject.ObjectType
	public enum ENUM_OBJECT_TYPE : int
	{
		NONE = 0,
		WITHOUT_RADIUS = 2,
		CONIC_WITHOUT_EXTRUDED_PART = 3,
		CYLINDRICAL_OUTER = 4,
		CYLINDRICAL_INNER = 6,
		FROM_HOLE = 6
	};

	// Indexes of the PF texts (IxreZa GetText) read by the readers
	public enum TextPFIndex : int
	{
		TEXT_INDEX_PREPARE = 854,
		TEXT_INDEX_APPLYTOVIEW = 4553,
		TEXT_INDEX_PARSING = 4554,
		TEXT_INDEX_LOAD = 4555
	};

	// Indexes of the PF drawing styles (IxreZa DrawingStyles)
	public enum UnfoldingStylesIndexes : int
	{
		Default = 0,
		Marking = 3,
		Tapping = 13,
		Milling = 15,
		Bending = 16
	};

}
