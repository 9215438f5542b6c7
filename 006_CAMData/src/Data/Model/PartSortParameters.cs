/*
 * Part sorting settings. Strategy and the X and Y sort directions are marked as the
 * space-separated fields 0, 1 and 2 of the single $PARTSORT parameter. The aspect ratio limit and
 * the multi-rule flag are ordinary parameters.
 */
namespace CAMData.Data.Model
{
    public class PartSortParameters : PGSubsetBase
    {
        [MachineParameter("$PARTSORT", SplitBy = " ", ValueIndex = 0)]
        public SortStrategy Strategy { get => GetProperty<SortStrategy>(); set => SetProperty(value); }
        /// <summary>
        /// The property is a short but is read through GetProperty&lt;int&gt;, because the base
        /// class handles int and not short.
        /// </summary>
        [MachineParameter("$PARTSORT", SplitBy = " ", ValueIndex = 1)]
        public short XSortDirection { get => (short)GetProperty<int>(); set => SetProperty(value); }
        [MachineParameter("$PARTSORT", SplitBy = " ", ValueIndex = 2)]
        public short YSortDirection { get => (short)GetProperty<int>(); set => SetProperty(value); }
        [MachineParameter("ASPECTRATIOLIMIT")]
        public double AspectRatioLimit { get => GetProperty<double>(); set => SetProperty(value); }
        [MachineParameter("ALLOWMULTIRULES")]
        public bool AllowMultiRules { get => GetProperty<bool>(); set => SetProperty(value); }
    }
}
