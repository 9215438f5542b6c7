/*
 * Declares enums for CAM settings: angle correction, chamfer reference contour, clamp side,
 * common-cut piercing, height control, hole handling, contour sort order, lead-in search and size
 * reduction, loop shape, reference head, special tools and table corner.
 */
namespace CAMData.Data.Model
{
    public enum AngleCorrectionType
    {
        None = 0,
        WithCorrectedAngle = 1,
        WithReferenceAngle = 2


    }
    public enum ChamferReferenceContour
    {
        UP = 0,
        DOWN = 1,
        EXT = 2



    }
    public enum ClampPosition
    {
        LEFT = 0, RIGHT, TOP, BOTTOM,
    }
    public enum CommonCutType
    {
        TwoPiercings = 0,
        OnePiercingNoCrossingPath,
        OnePiercingCrossingPath
    }
    public enum HeightControlType
    {
        Standard,
        Mechanical,
        Sequential
    }
    public enum HoleActionType
    {
        None = 0,
        PointPiercing = 1,
        PointMarking = 2,
        Marking = 3,
        UseTool600 = 4,
        UseTool610 = 5
    }
    public enum HoleMarkingType
    {
        Contour = 0,
        Cross,
        SingleMarkingCross,
        PiercingSymbol,
    }
    /// <summary>
    /// Numbering is not contiguous: after 2 it jumps to 10, 11 and 12, so stored integer values
    /// must use these numbers, not member positions.
    /// </summary>
    public enum InternalcontourSortStrategy
    {
        VerticalOneDirection = 0,
        VerticalAlternateDirection = 1,
        HorizontalOneDirection = 2,
        HorizontalAlternateDirection = 10,
        VerticalZigZag = 11,
        HorizontalZigZag = 12,
    }

    public enum KACType
    {
        None = 0,
        Type1,
        Type2,
    }
    public enum LeadInPositionSearchStrategy
    {
        VertexFirst, MidpointFirst, Nearest
    }
    public enum LeadInSizeReductionStrategy
    {
        AfterOneTurn, EachPosition

    }
    /// <summary>
    /// Starts at 1, so a default zero value matches no named member.
    /// </summary>
    public enum LoopType
    {
        Triangle = 1,
        SegmentArcMinimumSize = 2,
        SegmentArcTangent = 3,
    }
    public enum ReferenceHead
    {
        UP = 0,
        DOWN = 1,
    }
    /// <summary>
    /// Shares names with InternalcontourSortStrategy, but HorizontalAlternateDirection is 3 here
    /// and 10 there, so converting between the two by number mismatches that member.
    /// </summary>
    public enum SortStrategy
    {
        VerticalOneDirection = 0,
        VerticalAlternateDirection = 1,
        HorizontalOneDirection = 2,
        HorizontalAlternateDirection = 3
    }
    public enum SpecialTool
    {
        Drilling = 0, Tapping = 1, PointPiercng = 2, PointMarking = 3


    }
    public enum TableCorner
    {
        LL = 0, LR, UL, UR
    }
}
