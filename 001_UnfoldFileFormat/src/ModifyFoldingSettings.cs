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

        /// <summary> How the notch of a fold is measured (NotchFoldingType). Its own value: 0, 1 and 2 are
        /// the notch kinds (Press As Bend, Notch Fold, Relief Bend), and only the external start
        /// face's rule in ComputeVectorFromFoldingMeasureType gives a fold this one.</summary>
        public enum MeasureType : int
        {
            InternalFace = 3
        }
    }
}
