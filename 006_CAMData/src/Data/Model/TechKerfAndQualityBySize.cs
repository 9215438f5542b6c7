/*
 * Holds kerf widths for three quality levels, the size limits that go with them, and minimum
 * radius and line settings, as TTSubsetBase properties stored through the inherited GetProperty
 * and SetProperty. The property names use Q5, Q4 and Q3, while the machine keys use no suffix, AVG
 * and SMALL; only the Q3 width declares an alternate key.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Dapper.Contrib.Extensions;

namespace CAMData.Data.Model
{
    public class TechKerfAndQualityBySize : TTSubsetBase
    {
        /// <summary>
        /// The Q5 width uses the plain CUTTINGWIDTH key and has no size limit property of its own
        /// in this class.
        /// </summary>
        [MachineParameter("CUTTINGWIDTH", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public double CuttingWidthQ5
        {
            get { return GetProperty<double>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// Q4 uses CUTTINGWIDTHAVG and Q3 CUTTINGWIDTHSMALL; Q3 reads CUTTINGWIDTHAVG while no
        /// small-contour width is stored.
        /// </summary>
        [MachineParameter("CUTTINGWIDTHAVG", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public double CuttingWidthQ4
        {
            get { return GetProperty<double>(); }
            set { SetProperty(value); }
        }

        [MachineParameter("CUTTINGWIDTHSMALL", AlternateName = "CUTTINGWIDTHAVG", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public double CuttingWidthQ3
        {
            get { return GetProperty<double>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// MaxQ4Size and MaxQ3Size pair with the AVG and SMALL widths through their MAXAVG and
        /// MAXSMALL keys; no ordering between the two limits is checked here.
        /// </summary>
        [MachineParameter("MAXAVG", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public double MaxQ4Size
        {
            get { return GetProperty<double>(); }
            set { SetProperty(value); }
        }

        [MachineParameter("MAXSMALL", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public double MaxQ3Size
        {
            get { return GetProperty<double>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// Stored as its own boolean key; nothing in this class applies it to MaxQ4Size or
        /// MaxQ3Size.
        /// </summary>
        [MachineParameter("MAXCTR_LASSOREQUAL", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public bool UseLessOrEqualForMax
        {
            get { return GetProperty<bool>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// RadiusMinOn is a boolean separate from MinRadius, so setting MinRadius does not switch
        /// it on.
        /// </summary>
        [MachineParameter("RADIUSMIN_ONOFF", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public bool RadiusMinOn
        {
            get { return GetProperty<bool>(); }
            set { SetProperty(value); }
        }
        
        [MachineParameter("MINRADIUS", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public double MinRadius
        {
            get { return GetProperty<double>(); }
            set { SetProperty(value); }
        }

        [MachineParameter("MINLINE", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public double MinLine
        {
            get { return GetProperty<double>(); }
            set { SetProperty(value); }
        }

    }
}
