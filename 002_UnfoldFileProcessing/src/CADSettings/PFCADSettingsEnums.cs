/*
 * Option sets for dimension arrows, text placement and alignment.
 */
namespace UnfoldFileProcessing.CADSettings
{
    public enum ArrowType
    {
        Classic,
        Triangle,
        FilledTriangle,
        Dot,
        FilledDot,
        Tick
    }

    public enum DimensionTextPosition
    {
        Centered,
        Free,
        LeftBelow,
        RightAbove
    }

    public enum LinearDimAlignType
    {
        /// <summary>
        /// Auto is member zero, the default of an unset field.
        /// </summary>
        Auto,
        Aligned,
        Horizontal,
        Vertical
    }
}
