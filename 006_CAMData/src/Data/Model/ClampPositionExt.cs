/*
 * Gives a ClampPosition's declared member name as its stored text, or null for undefined values.
 */
using System;

namespace CAMData.Data.Model
{
    public static class ClampPositionExt
    {
        public static string DBParameterValue(this ClampPosition EnumValue)
        {
            return Enum.GetName(typeof(ClampPosition), EnumValue);
        }
    }
}
