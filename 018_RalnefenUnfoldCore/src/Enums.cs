namespace RalnefenUnfoldCore
{
    /// <summary>
    /// Quick measure presets of the profile mode (the iCota_endFace0/1/2 triples of Settings).
    /// </summary>
    public enum QuickMeasureType
    {
        Custom,
        AB,
        AV,
        AR,
        CD,
        GD,
    };

    public enum HoleShapeType
    {
        NONE,
        CIRCLE,
        OVAL,
        RECTANGLE,
        SLOT,
        POLYGON,
        ELLIPTICAL,
        DXF,
        DXFTUBE,
    };

    /// <summary>
    /// Hole parameters sent by the hole view models to UCFDesign.SetHoleParameter; the copy
    /// parameters come as LogitraceUnfoldCore.HoleParameterType to the same method.
    /// </summary>
    public enum HoleParameterType
    {
        MovePointX,
        MovePointY,
        CreateShapeType,
        CreateDiameter,
        CreateAngle,
        CreateLength,
        CreateWidth,
        CreateHeight,
        CreateRadius,
        CreateHoleAngle,
        CreateSides,
        HoleType_OvalDiameter,
        HoleType_OvalLength,
        HoleType_OvalAngle,
        HoleType_RectangleWidth,
        HoleType_RectangleHeight,
        HoleType_RectangleAngle,
    };

    public enum MessageBoxType
    {
        eOK,
        eYesNo,
        eYesNoCancel,
    };
}

namespace LogitraceUnfoldCore
{
    public enum HoleParameterType
    {
        DIAMETER1,
        DIAMETER2,
        DIAMETER3,
        RADIUS,
        ANGLE,
        ORIENTATION_ANGLE,
        SIDES,
        COPIES,
        COPY_TYPE,
        COPY_DIRECTION,
        COPY_DISTANCE,
        COPY_DISTANCE_2,
        COPY_ANGLE,
        COPY_CENTER_X,
        COPY_CENTER_Y,
        HOLES_PER_LINE,
    };

    public enum HoleCopyType
    {
        NONE,
        LINEAR,
        CIRCULAR,
        MATRIX,
    };
}
