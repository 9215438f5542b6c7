/*
 * Turns a TableCorner into its member name, the text stored as a corner parameter.
 */
using System;

namespace CAMData.Data.Model
{
    public static class TableCornerExt
    {
        public static string DBParameterValue(this TableCorner EnumValue)
        {
            return Enum.GetName(typeof(TableCorner), EnumValue);
        }
    }
}
