/*
 * Holds common-cut machine settings, each read and written through the inherited GetProperty and
 * SetProperty helpers and tagged with a MachineParameter code. Every property declares a default:
 * TwoPiercings for the mode, 0.8 for the two PARAM1x values, 5 for the two PARAM2x values and
 * false for CC_NOCUT.
 */
using System.ComponentModel;
using System.Reflection;

namespace CAMData.Data.Model
{
    public class CommonCutParameters : PGSubsetBase
    {
        [DefaultValue(CommonCutType.TwoPiercings)]
        [MachineParameter("COMMONCUTMODE")]
        public CommonCutType CCType
        {
            get { return this.GetProperty<CommonCutType>(); }
            set { this.SetProperty(value); }
        }

        [DefaultValue(0.8)]
        [MachineParameter("COMMONCUTPARAM11")]
        public double Param11
        {
            get { return this.GetProperty<double>(); }
            set { this.SetProperty(value); }
        }

        [DefaultValue(0.8)]
        [MachineParameter("COMMONCUTPARAM12")]
        public double Param12
        {
            get { return this.GetProperty<double>(); }
            set { this.SetProperty(value); }
        }

        /// <summary>
        /// The d suffix makes the attribute store a double, matching the property type; a bare 5
        /// would select the int constructor and box an int instead.
        /// </summary>
        [DefaultValue(5d)]
        [MachineParameter("COMMONCUTPARAM21")]
        public double Param21
        {
            get { return this.GetProperty<double>(); }
            set { this.SetProperty(value); }
        }

        [DefaultValue(5d)]
        [MachineParameter("COMMONCUTPARAM22")]
        public double Param22
        {
            get { return this.GetProperty<double>(); }
            set { this.SetProperty(value); }
        }

        [DefaultValue(false)]
        [MachineParameter("CC_NOCUT")]
        public bool DoNotCutCommonCut
        {
            get { return this.GetProperty<bool>(); }
            set { this.SetProperty(value); }
        }
    }
}
