/*
 * Holds the technology of one cut rule for one material. The constructor reads the rule's minimum
 * and maximum thickness from the machine and keeps only this material's thicknesses inside that
 * range. It creates one ThicknessTechnology per kept thickness. Parameter access goes to the
 * machine's technology parameters, keyed by material id and rule id.
 */
using System.Collections.Generic;
using System.Linq;

namespace CAMData.Data.Model
{
    public class RuleTechnology
    {
        internal RuleTechnology()
        {

        }

        /// <summary>
        /// The two assignments must come before the thickness query, because MinThicknessFilter and
        /// MaxThicknessFilter read CurrentMaterialParameters and Rule through GetParameter.
        /// </summary>
        public RuleTechnology(MaterialParameters materialParameters, TCutRule rule, IEnumerable<TThickness> Thicknesses)
            :this()
        {
            this.CurrentMaterialParameters = materialParameters;
            Rule = rule;
            var thickList = Thicknesses.Where(x => x.IDMATERIAL == this.CurrentMaterialParameters.CurrentMaterial.IDMATERIAL && (double)x.THICKNESS >= MinThicknessFilter && (double)x.THICKNESS <= MaxThicknessFilter).OrderBy(x => x.THICKNESS);
            ThicknessesThechnologies = new Dictionary<TThickness, ThicknessTechnology>();
            foreach(var thick in thickList)
            {
                // Bounds are inclusive: with min 1 and max 10, thicknesses 1 and 10 are kept and
                // 0.5 is dropped.
                ThicknessesThechnologies.Add(thick, new ThicknessTechnology(this, thick));
            }
        }

        public MaterialParameters CurrentMaterialParameters { get; internal set; }

        public TCutRule Rule { get; internal set; }

        [MachineParameter("MINMATTHICKNESS", MaterialLinked = true, RuleLinked = true)]
        public double MinThicknessFilter { get { return GetParameter("MINMATTHICKNESS"); }  set { SetParameter("MINMATTHICKNESS", value); } }

        [MachineParameter("MAXMATTHICKNESS", MaterialLinked = true, RuleLinked = true)]
        public double MaxThicknessFilter { get { return GetParameter("MAXMATTHICKNESS"); } set { SetParameter("MAXMATTHICKNESS", value); } }

        public Dictionary<TThickness, ThicknessTechnology> ThicknessesThechnologies { get; set; }

        /// <summary>
        /// Returns 10 when there is no material context or machine. In that case min and max both
        /// read 10, so only a 10 thickness would pass the filter.
        /// </summary>
        public double GetParameter(string Name)
        {
            double val = 10;
            if (this.CurrentMaterialParameters != null && this.CurrentMaterialParameters.CurrentMachine != null)
            {
                val = this.CurrentMaterialParameters.CurrentMachine.GetTechnologyParameterAsDouble(Name, this.CurrentMaterialParameters.CurrentMaterial.IDMATERIAL, this.Rule.IDRule);
            }

            return val;
        }

        /// <summary>
        /// Does nothing without a machine. Like GetParameter, it uses the name given, not the
        /// attribute's.
        /// </summary>
        public void SetParameter(string Name, double Value)
        {
            if( this.CurrentMaterialParameters != null && this.CurrentMaterialParameters.CurrentMachine != null)
            {
                this.CurrentMaterialParameters.CurrentMachine.SetMaterialParameter(Name, Value, this.CurrentMaterialParameters.CurrentMaterial.IDMATERIAL, this.Rule.IDRule);
            }
        }


    }
}
