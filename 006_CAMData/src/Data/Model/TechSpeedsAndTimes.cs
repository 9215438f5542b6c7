/*
 * Exposes, for one technology subset, the cutting, lead-in and marking speeds, the piercing times
 * and two event times at five quality levels, Q5 down to Q1. Each property reads or writes its
 * value through the base class GetProperty/SetProperty under a key equal to the property's own
 * name. ThicknessTechnology creates this subset by reflection because its property carries
 * TTSubSet, and it sets itself as the subset's Technology. Each property's MachineParameter
 * attribute ties it to a machine parameter name and marks it as linked to material, thickness and
 * rule.
 */
namespace CAMData.Data.Model
{
    /// <summary>
    /// Classe gérant les paramètres de vitesses et de temps pour les technologie, en fonction des qualités
    /// </summary>
    public class TechSpeedsAndTimes : TTSubsetBase
    {
        #region Properties

        #region Vitesse de coupe
        /// <summary>
        /// Vitesse de coupe en qualité 5
        /// </summary>
        [MachineParameter("AVCSP", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public double CuttingSpeedQ5
        {
            // The key literal matches the property name, so a rename must change both, or the
            // value is read and written under the old key.
            get
            {
                return this.GetProperty<double>("CuttingSpeedQ5");
            }
            set
            {
                // Writes on every assignment with no equality check, unlike the setters in
                // TechMicroJoint.
                this.SetProperty<double>(value,"CuttingSpeedQ5");
            }
        }
        /// <summary>
        /// Vitesse de coupe en qualité 4
        /// </summary>
        [MachineParameter("AVCSP1", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public double CuttingSpeedQ4
        {
            // The parameter suffix counts down the quality: Q5 has none, Q4 has 1, Q3 has 2, Q2
            // has 3 and Q1 has 4.
            get
            {
                return this.GetProperty<double>("CuttingSpeedQ4");
            }
            set
            {
                this.SetProperty<double>(value,"CuttingSpeedQ4");
            }
        }
        /// <summary>
        /// Vitesse de coupe en qualité 3
        /// </summary>
        [MachineParameter("AVCSP2", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public double CuttingSpeedQ3
        {
            get
            {
                // Q3 is the middle level and maps to suffix 2 under the same scheme.
                return this.GetProperty<double>("CuttingSpeedQ3");
            }
            set
            {
                this.SetProperty<double>(value,"CuttingSpeedQ3");
            }
        }
        /// <summary>
        /// Vitesse de coupe en qualité 2
        /// </summary>
        [MachineParameter("AVCSP3", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public double CuttingSpeedQ2
        {
            get
            {
                return this.GetProperty<double>("CuttingSpeedQ2");
            }
            set
            {
                this.SetProperty<double>(value,"CuttingSpeedQ2");
            }
        }
        /// <summary>
        /// Vitesse de coupe en qualité 1
        /// </summary>
        [MachineParameter("AVCSP4", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public double CuttingSpeedQ1
        {
            get
            {
                // Q1 carries the highest suffix, 4.
                return this.GetProperty<double>("CuttingSpeedQ1");
            }
            set
            {
                this.SetProperty<double>(value,"CuttingSpeedQ1");
            }
        }
        #endregion

        #region Vitesse de réapproche
        /// <summary>
        /// Vitesse de réapproche en qualité 5
        /// </summary>
        [MachineParameter("LICSP1", AlternateName = "AVCSP", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public double LeadInSpeedQ5
        {
            // Lead-in speeds number their suffixes 1 to 5 instead of none to 4. Each one names the
            // cutting speed of the same quality as its AlternateName, so the two suffixes differ
            // by one: Q5 pairs LICSP1 with AVCSP, and Q3 pairs LICSP3 with AVCSP2.
            get
            {
                return this.GetProperty<double>("LeadInSpeedQ5");
            }
            set
            {
                this.SetProperty<double>(value,"LeadInSpeedQ5");
            }
        }
        /// <summary>
        /// Vitesse de réapproche en qualité 4
        /// </summary>
        [MachineParameter("LICSP2", AlternateName = "AVCSP1", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public double LeadInSpeedQ4
        {
            get
            {
                // Q4 follows the offset: LICSP2 names AVCSP1.
                return this.GetProperty<double>("LeadInSpeedQ4");
            }
            set
            {
                this.SetProperty<double>(value,"LeadInSpeedQ4");
            }
        }
        /// <summary>
        /// Vitesse de réapproche en qualité 3
        /// </summary>
        [MachineParameter("LICSP3", AlternateName = "AVCSP2", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public double LeadInSpeedQ3
        {
            get
            {
                return this.GetProperty<double>("LeadInSpeedQ3");
            }
            set
            {
                this.SetProperty<double>(value,"LeadInSpeedQ3");
            }
        }
        /// <summary>
        /// Vitesse de réapproche en qualité 2
        /// </summary>
        [MachineParameter("LICSP4", AlternateName = "AVCSP3", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public double LeadInSpeedQ2
        {
            get
            {
                return this.GetProperty<double>("LeadInSpeedQ2");
            }
            set
            {
                this.SetProperty<double>(value,"LeadInSpeedQ2");
            }
        }
        /// <summary>
        /// Vitesse de réapproche en qualité 1
        /// </summary>
        [MachineParameter("LICSP5", AlternateName = "AVCSP4", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public double LeadInSpeedQ1
        {
            get
            {
                // Q1 ends the range: LICSP5 names AVCSP4.
                return this.GetProperty<double>("LeadInSpeedQ1");
            }
            set
            {
                this.SetProperty<double>(value,"LeadInSpeedQ1");
            }
        }
        #endregion

        #region Vitesse de marquage
        /// <summary>
        /// Vitesse de marquage en qualité 5
        /// </summary>
        [MachineParameter("AVMSP", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public double MarkingSpeedQ5
        {
            // Marking speeds use the same suffix scheme as cutting speeds and name no
            // AlternateName.
            get
            {
                return this.GetProperty<double>("MarkingSpeedQ5");
            }
            set
            {
                this.SetProperty<double>(value,"MarkingSpeedQ5");
            }
        }
        /// <summary>
        /// Vitesse de marquage en qualité 4
        /// </summary>
        [MachineParameter("AVMSP1", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public double MarkingSpeedQ4
        {
            get
            {
                return this.GetProperty<double>("MarkingSpeedQ4");
            }
            set
            {
                this.SetProperty<double>(value,"MarkingSpeedQ4");
            }
        }
        /// <summary>
        /// Vitesse de marquage en qualité 3
        /// </summary>
        [MachineParameter("AVMSP2", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public double MarkingSpeedQ3
        {
            get
            {
                // Q3 maps to suffix 2, as for cutting speeds.
                return this.GetProperty<double>("MarkingSpeedQ3");
            }
            set
            {
                this.SetProperty<double>(value,"MarkingSpeedQ3");
            }
        }
        /// <summary>
        /// Vitesse de marquage en qualité 2
        /// </summary>
        [MachineParameter("AVMSP3", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public double MarkingSpeedQ2
        {
            get
            {
                return this.GetProperty<double>("MarkingSpeedQ2");
            }
            set
            {
                this.SetProperty<double>(value,"MarkingSpeedQ2");
            }
        }
        /// <summary>
        /// Vitesse de marquage en qualité 1
        /// </summary>
        [MachineParameter("AVMSP4", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public double MarkingSpeedQ1
        {
            get
            {
                return this.GetProperty<double>("MarkingSpeedQ1");
            }
            set
            {
                this.SetProperty<double>(value,"MarkingSpeedQ1");
            }
        }
        #endregion
        #region Durée de piercing
        /// <summary>
        /// Durée de piercing en qualité 5
        /// </summary>
        [MachineParameter("PERTM", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public double PiercingTimeQ5
        {
            get
            {
                // Piercing times use the same suffix scheme, from no suffix at Q5 to 4 at Q1.
                return this.GetProperty<double>("PiercingTimeQ5");
            }
            set
            {
                this.SetProperty<double>(value,"PiercingTimeQ5");
            }
        }
        /// <summary>
        /// Temps de piercing en qualité 4
        /// </summary>
        [MachineParameter("PERTM1", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public double PiercingTimeQ4
        {
            get
            {
                // Only the summary wording differs from Q5; the storage pattern is the same.
                return this.GetProperty<double>("PiercingTimeQ4");
            }
            set
            {
                this.SetProperty<double>(value,"PiercingTimeQ4");
            }
        }
        /// <summary>
        /// Temps de piercing en qualité 3
        /// </summary>
        [MachineParameter("PERTM2", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public double PiercingTimeQ3
        {
            get
            {
                return this.GetProperty<double>("PiercingTimeQ3");
            }
            set
            {
                this.SetProperty<double>(value,"PiercingTimeQ3");
            }
        }
        /// <summary>
        /// Temps de piercing en qualité 2
        /// </summary>
        [MachineParameter("PERTM3", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public double PiercingTimeQ2
        {
            get
            {
                return this.GetProperty<double>("PiercingTimeQ2");
            }
            set
            {
                this.SetProperty<double>(value,"PiercingTimeQ2");
            }
        }
        /// <summary>
        /// Temps de piercing en qualité 1
        /// </summary>
        [MachineParameter("PERTM4", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public double PiercingTimeQ1
        {
            get
            {
                return this.GetProperty<double>("PiercingTimeQ1");
            }
            set
            {
                // Q1 writes under the key "PiercingTimeQ1" with no equality check, like the other
                // setters here.
                this.SetProperty<double>(value,"PiercingTimeQ1");
            }
        }
        #endregion
        #region Temps EVT
        /// <summary>
        /// Temps Pause Perfo
        /// </summary>
        [MachineParameter("TEVT600", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public string Evt600Time
        {
            get
            {
                // Unlike the timings above, the event times are strings and are stored with no
                // parsing or checks here. The comments in ThermalDissipationParameters tie its
                // parts switch to EVT600.
                return this.GetProperty<string>("Evt600Time");
            }
            set
            {
                this.SetProperty<string>(value,"Evt600Time");
            }
        }
        /// <summary>
        /// Temps Pause Perfo
        /// </summary>
        [MachineParameter("TEVT610", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public string Evt610Time
        {
            get
            {
                // This shares its summary with Evt600Time; only the key and the parameter name
                // tell them apart. The comments in ThermalDissipationParameters tie its holes
                // switch to EVT610.
                return this.GetProperty<string>("Evt610Time");
            }
            set
            {
                this.SetProperty<string>(value,"Evt610Time");
            }
        }
        #endregion
        #endregion
    }
}
