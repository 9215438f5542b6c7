/*
 * Two perfect-hole settings, an enable flag and a lead threshold, stored as machine parameters.
 */
namespace CAMData.Data.Model
{
    public class PerfectHoleParameters : PGSubsetBase
    {
        [MachineParameter("ALLOWPERFECTHOLE")]
        public bool AllowPerfectHole { get => GetProperty<bool>(); set => SetProperty(value); }
        [MachineParameter("LEADCENTERHOLEEXCEEDS")]
        public double LeadCenterHoleExceeds { get => GetProperty<double>(); set => SetProperty(value); }
    }
}
