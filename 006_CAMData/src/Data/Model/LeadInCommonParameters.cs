
/*
 * Holds lead-in placement settings as typed properties over machine parameters, each read and
 * written through the inherited GetProperty and SetProperty helpers. Six properties share the
 * ALTERNATIVEPARAMS code and differ only by ValueIndex 0 to 5, while the hole position and the two
 * minimum sizes have codes of their own.
 */
namespace CAMData.Data.Model
{
    public class LeadInCommonParameters : PGSubsetBase
    {
        [MachineParameter("HOLELEADINPOS")]
        public double HoleLeadinPosition
        {
            get { return this.GetProperty<double>(); }
            set { this.SetProperty(value); }
        }

        /// <summary>
        /// Indexes 0 to 4 follow declaration order, but index 5 is declared last, after the two
        /// separate codes; each index is used once, so a new ALTERNATIVEPARAMS value needs an
        /// unused index.
        /// </summary>
        [MachineParameter("ALTERNATIVEPARAMS", ValueIndex = 0)]
        public bool SearchOtherLeadIn
        {
            get { return this.GetProperty<bool>(); }
            set { this.SetProperty(value); }
        }

        [MachineParameter("ALTERNATIVEPARAMS", ValueIndex = 1)]
        public bool SearchVertices
        {
            get { return this.GetProperty<bool>(); }
            set { this.SetProperty(value); }
        }

        [MachineParameter("ALTERNATIVEPARAMS", ValueIndex = 2)]
        public bool SearchMidPoint
        {
            get { return this.GetProperty<bool>(); }
            set { this.SetProperty(value); }
        }

        /// <summary>
        /// "ALTERNATIVEPARAMS",3
        /// </summary>
        [MachineParameter("ALTERNATIVEPARAMS", ValueIndex = 3)]
        public LeadInPositionSearchStrategy PositionStrategy
        {
            get { return this.GetProperty<LeadInPositionSearchStrategy>(); }
            set { this.SetProperty(value); }
        }

        [MachineParameter("ALTERNATIVEPARAMS", ValueIndex = 4)]
        public bool AllowSizeReduction
        {
            get { return this.GetProperty<bool>(); }
            set { this.SetProperty(value); }
        }

        /// <summary>
        /// Like its internal counterpart below, this has its own code rather than an
        /// ALTERNATIVEPARAMS index, and it declares no default.
        /// </summary>
        [MachineParameter("ALTERNATIVE_EXTMIN")]
        public double MinExternalLeadInSizePct
        {
            get { return GetProperty<double>(); }
            set { SetProperty(value); }
        }

        [MachineParameter("ALTERNATIVE_INTMIN")]
        public double MinInternalLeadInSizePct
        {
            get { return GetProperty<double>(); }
            set { SetProperty(value); }
        }

        [MachineParameter("ALTERNATIVEPARAMS", ValueIndex = 5)]
        public LeadInSizeReductionStrategy SizeReductionStrategy
        {
            get { return this.GetProperty<LeadInSizeReductionStrategy>(); }
            set { this.SetProperty(value); }
        }
    }
}
