/*
 * Converts a ChamferReferenceContour value to the name of its enum member using Enum.GetName,
 * which gives null for a value with no defined member.
 */
using System;
using CAMData.Data.PartMetaData;

namespace CAMData.Data.Model
{
    public static class ChamferReferenceContourExt
    {
        public static string DBParameterValue(this ChamferReferenceContour EnumValue)
        {
            return Enum.GetName(typeof(ChamferReferenceContour), EnumValue);
        }
    }
}
