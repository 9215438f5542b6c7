/*
 * Exposes two double machine parameters, COCHT and SUCHA, read and written through the
 * PGSubsetBase parameter lookup.
 */
using IxreZa;

namespace CAMData.Data.Model
{
    public class MachineCosts : PGSubsetBase
    {
        [MachineParameter("COCHT")]
        public double Cocht { get => GetProperty<double>(); set => SetProperty(value); }
        [MachineParameter("SUCHA")]
        public double Sucha { get => GetProperty<double>(); set => SetProperty(value); }
    }

}
