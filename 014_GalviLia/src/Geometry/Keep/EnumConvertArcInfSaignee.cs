/*
 * Lists three choices: none, a warning, or replacing by segments.
 */
namespace GalviLia.Geometry.Keep
{
    public enum EnumConvertArcInfSaignee
    {
        None = 0,
        Warning = 1,
        ReplaceBySegs = 2
    }
}
