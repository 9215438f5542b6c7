/*
 * Holds the automatic-fillet settings, a limit angle and inner and outer radii, as TTSubsetBase
 * properties stored through the inherited GetProperty and SetProperty.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Dapper.Contrib.Extensions;

namespace CAMData.Data.Model
{
    public class TechAutoFillet : TTSubsetBase
    {
        [MachineParameter("AUTOFLIMIT", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public double LimitAngle
        {
            get { return GetProperty<double>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// InRadius and OutRadius are separate keys, AUTOFINRADIUS and AUTOFOUTRADIUS, and nothing
        /// in this class relates one to the other or to LimitAngle.
        /// </summary>
        [MachineParameter("AUTOFINRADIUS", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public double InRadius
        {
            get { return GetProperty<double>(); }
            set { SetProperty(value); }
        }

        [MachineParameter("AUTOFOUTRADIUS", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public double OutRadius
        {
            get { return GetProperty<double>(); }
            set { SetProperty(value); }
        }
    }
}
