namespace UnfoldFileFormat
{
    /// <summary> Codes of the folding settings a fold keeps (Cota_startFace, NotchFoldingType).
    /// </summary>
    public static class ModifyFoldingSettings
    {
        /// <summary> Face the start of a fold is measured on (Cota_startFace; see MathUtils.GetOffset).</summary>
        public enum FoldFace : int
        {
            External = 2,
            MeanLine = 3,
            Internal = 4,
            InBend = 7
        }

        /// <summary> How the notch of a fold is measured (NotchFoldingType).</summary>
        public enum MeasureType : int
        {
            InternalFace = 1
        }
    }
}
