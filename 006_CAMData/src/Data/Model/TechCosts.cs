/*
 * Wraps a single machine cost value as a TTSubsetBase property tagged MCOST and linked to
 * material, thickness and rule.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Dapper.Contrib.Extensions;

namespace CAMData.Data.Model
{
    public class TechCosts : TTSubsetBase
    {
        [MachineParameter("MCOST", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public double MachineCost
        {
            get { return GetProperty<double>(); }
            set { SetProperty(value); }
        }
    }
}
