/*
 * Rotation choices; RT90 and RT180 equal their degrees, other members are distinct codes.
 */
namespace CAMData.Data
{
    public enum RotationType
    {
        RTNone = 0,
        RT90 = 90,
        RT180 = 180,
        RT1AND180 = 1180,
        RTALL = 1,
    }
}
