/*
 * Sheet repositioning settings stored as machine parameters. Each property has a DefaultValue that
 * GetProperty hands to the machine lookup as the fallback value. The flags cover whether
 * repositioning is on, fixed position and length, forward-only moves and X offset management. The
 * two lengths default to 4000.
 */
using System.ComponentModel;

namespace CAMData.Data.Model
{
    public class RepositioningParameters : PGSubsetBase
    {
        [DefaultValue(false)]
        [MachineParameter("REPOSITIONNING")]
        public bool Repositionning { get => GetProperty<bool>(); set => SetProperty(value); }

        [DefaultValue(true)]
        [MachineParameter("REPOSITIONING_FIXED_POSITION")]
        public bool FixedPosition { get => GetProperty<bool>(); set => SetProperty(value); }

        [DefaultValue(true)]
        [MachineParameter("REPOSITIONING_FIXED_LENGTH")]
        public bool FixedLength { get => GetProperty<bool>(); set => SetProperty(value); }

        [DefaultValue(false)]
        [MachineParameter("REPOSITIONING_FORWARD_ONLY")]
        public bool ForwardOnly { get => GetProperty<bool>(); set => SetProperty(value); }

        [DefaultValue(false)]
        [MachineParameter("REPOSITIONING_OFFSET_X_MGT")]
        public bool OffsetXMgt { get => GetProperty<bool>(); set => SetProperty(value); }

        /// <summary>
        /// The d suffix matters: the base class unboxes this default as a double.
        /// </summary>
        [DefaultValue(4000d)]
        [MachineParameter("REPOSITIONING_LENGTH")]
        public double RepositioningLength { get => GetProperty<double>(); set => SetProperty(value); }

        [DefaultValue(4000d)]
        [MachineParameter("MAX_NOREP_LENGTH")]
        public double LMaxNoRepositioning { get => GetProperty<double>(); set => SetProperty(value); }
    }
}
