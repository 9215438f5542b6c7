/*
 * Groups the hole waste-cut settings, a size window, a lead-in description and X and Y distances,
 * as TTSubsetBase properties stored through the inherited GetProperty and SetProperty. Every key
 * carries the HC_ prefix and is flagged as linked to material, thickness and rule.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Dapper.Contrib.Extensions;

namespace CAMData.Data.Model
{
    public class TechHoleWasteCut : TTSubsetBase
    {
        /// <summary>
        /// MinSize and MaxSize are independent properties; this class does not check that MinSize
        /// stays at or below MaxSize.
        /// </summary>
        [MachineParameter("HC_MINSIZE", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public double MinSize
        {
            get { return GetProperty<double>(); }
            set { SetProperty(value); }
        }

        [MachineParameter("HC_MAXSIZE", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public double MaxSize
        {
            get { return GetProperty<double>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// LeadInType is held as a double rather than an enum, so any numeric value set here is
        /// stored as given.
        /// </summary>
        [MachineParameter("HC_LITYPE", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public double LeadInType
        {
            get { return GetProperty<double>(); }
            set { SetProperty(value); }
        }

        [MachineParameter("HC_LILENGTH", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public double LeadInLength
        {
            get { return GetProperty<double>(); }
            set { SetProperty(value); }
        }

        [MachineParameter("HC_LIRADIUS", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public double LeadInRadius
        {
            get { return GetProperty<double>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// XDistance and YDistance map to HC_XDIST and HC_YDIST and are read and written
        /// independently.
        /// </summary>
        [MachineParameter("HC_XDIST", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public double XDistance
        {
            get { return GetProperty<double>(); }
            set { SetProperty(value); }
        }

        [MachineParameter("HC_YDIST", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public double YDistance
        {
            get { return GetProperty<double>(); }
            set { SetProperty(value); }
        }
    }
}
