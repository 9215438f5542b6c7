/*
 * Holds three skeleton-cut machine settings on a PGSubsetBase, each property reading and writing
 * through the inherited GetProperty and SetProperty and tagged with the machine parameter name it
 * maps to.
 */
using System.ComponentModel;
using Dapper.Contrib.Extensions;
using System.ComponentModel.DataAnnotations.Schema;

namespace CAMData.Data.Model
{
    public class SkeletonCutParameters : PGSubsetBase
    {
        public SkeletonCutParameters() : base()
        {
        }

        /// <summary>
        /// DefaultValue only records -1.0 as metadata and does not assign it, so a new instance
        /// reads whatever GetProperty returns.
        /// </summary>
        [MachineParameter("STOPCUTSKEL")]
        [DefaultValue(-1.0)]
        public double StopCutSkel
        {
            get { return GetProperty<double>(); }
            set { SetProperty(value); }
        }

        [MachineParameter("SUPPCUTSKEL")]
        [DefaultValue(0.0)]
        public double SuppCutSkel
        {
            get { return GetProperty<double>(); }
            set { SetProperty(value); }
        }

        [MachineParameter("PIERCEINKERF")]
        [DefaultValue(true)]
        public bool PierceInKerf
        {
            get { return GetProperty<bool>(); }
            set { SetProperty(value); }
        }
    }

}
