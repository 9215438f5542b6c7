/*
 * Holds little-hole settings, a maximum hole size, a minimum symbol size and enum-valued action
 * and marking types, as TTSubsetBase properties stored through the inherited GetProperty and
 * SetProperty.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;

namespace CAMData.Data.Model
{
    public class TechLittleHoles : TTSubsetBase
    {
        /// <summary>
        /// MaxHoleSize and MinSymbolSize use separate keys and are not compared here.
        /// </summary>
        [MachineParameter("HLMAXSIZE", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public double MaxHoleSize
        {
            get { return GetProperty<double>(); }
            set { SetProperty(value); }
        }

        [MachineParameter("HLMKMINSIZE", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public double MinSymbolSize
        {
            get { return GetProperty<double>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// DefaultValue records Marking here and SingleMarkingCross below as metadata only; the
        /// attribute does not itself assign them, so a new instance reads whatever GetProperty
        /// returns.
        /// </summary>
        [DefaultValue(HoleActionType.Marking)]
        [MachineParameter("HLACTION", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public HoleActionType ActionType
        {
            get { return GetProperty<HoleActionType>(); }
            set { SetProperty(value); }
        }

        [DefaultValue(HoleMarkingType.SingleMarkingCross)]
        [MachineParameter("HLMKTYPE", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public HoleMarkingType MarkingType
        {
            get { return GetProperty<HoleMarkingType>(); }
            set { SetProperty(value); }
        }
    }
}
