/*
 * Sheet cut distances and a flag that keeps the sheet cut out of the program, stored as machine
 * parameters. The distances default to 5 and the flag to false.
 */
using System.ComponentModel;

namespace CAMData.Data.Model
{
    public class SheetCutParameters : PGSubsetBase
    {
        /// <summary>
        /// Written as 5d because the base class unboxes double defaults directly.
        /// </summary>
        [DefaultValue(5d)]
        [MachineParameter("SHTCUT_INDIST")]
        public double SheetCutInDist { get => GetProperty<double>(); set => SetProperty(value); }
        [DefaultValue(5d)]
        [MachineParameter("SHTCUT_OUTDIST")]
        public double SheetCutOutDist { get => GetProperty<double>(); set => SetProperty(value); }
        [DefaultValue(5d)]
        [MachineParameter("SHTCUT_OUTDIST_OPPOSITE")]
        public double SheetCutOutDistOpposite { get => GetProperty<double>(); set => SetProperty(value); }
        [DefaultValue(false)]
        [MachineParameter("NOSHEETCUTINPRG")]
        public bool NoSheetCutinProgram { get => GetProperty<bool>(); set => SetProperty(value); }
    }
}
