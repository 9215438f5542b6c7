/*
 * Builds the per-material technology view of a machine. The constructor keeps only this material's
 * thicknesses, sorted ascending, and creates one SpacingParameters per thickness. It then creates
 * one RuleTechnology per cut rule of the material, and the rule with the lowest IDRule becomes the
 * default. AddRule and RemoveRule change the machine's rule collection and the RulesTechnologies
 * dictionary together, so the two stay in step.
 */
using System.Collections.Generic;
using System.Linq;

namespace CAMData.Data.Model
{
    public class MaterialParameters
    {
        internal MaterialParameters()
        {

        }
        
        /// <summary>
        /// Precondition: machine must be non-null and expose DBMachine.Rules, because Initialize
        /// reads them straight away.
        /// </summary>
        public MaterialParameters(Machine machine, TMaterial material, IEnumerable<TThickness> Thicknesses)
            :this()
        {
            this.CurrentMachine = machine;
            this.CurrentMaterial = material;
            Initialize(Thicknesses);
        }


        /// <summary>
        /// Requires CurrentMachine and CurrentMaterial to be set already, as the constructor does,
        /// because every filter compares against them.
        /// </summary>
        private void Initialize(IEnumerable<TThickness> inThicknesses)
        {

            // Thicknesses for other materials are dropped here, so for example 3, 1 and 2 mm for
            // this material become the list 1, 2, 3.
            this.Thicknesses = inThicknesses.Where(x => x.IDMATERIAL == this.CurrentMaterial.IDMATERIAL).OrderBy(x => x.THICKNESS).ToList();
            
            
            this.SpacingSettings = new Dictionary<TThickness, SpacingParameters>();
            foreach (var thick in this.Thicknesses)
            {
                // Each thickness object is a dictionary key, so the same instance passed twice
                // makes Add throw.
                this.SpacingSettings.Add(thick, new SpacingParameters() { CurrentMaterialParameters = this, CurrentThickness = thick });
            }

            this.RulesTechnologies = new Dictionary<TCutRule, RuleTechnology>();

            // The query is deferred and is evaluated again by FirstOrDefault below. Both passes
            // see the same rules, ordered by IDRule.
            var rules = this.CurrentMachine.DBMachine.Rules
                .Where(x => x.IDMATERIAL== this.CurrentMaterial.IDMATERIAL)
                .OrderBy(x => x.IDRule);

            foreach (var rule in rules)
            {
                // The already-filtered Thicknesses list is passed, and RuleTechnology narrows it
                // further to the rule's thickness range.
                RulesTechnologies.Add(rule, new RuleTechnology(this, rule, Thicknesses));
            }

            // DefaultRule is null when the material has no rules.
            this.DefaultRule = rules.FirstOrDefault();
        }

        public Machine CurrentMachine { get; internal set; }

        public TMaterial CurrentMaterial { get; internal set; }

        public IList<TThickness> Thicknesses { get; private set; }

        public TCutRule DefaultRule { get; set; }
        public Dictionary<TCutRule, RuleTechnology> RulesTechnologies { get; set; }
        public Dictionary<TThickness, SpacingParameters> SpacingSettings { get; set; }

        /// <summary>
        /// Returns false without changing anything when a rule with this code already exists on the
        /// machine for any material, so rule codes stay unique per machine.
        /// </summary>
        public bool AddRule(string RuleName)
        {
            var result = false;
            // A duplicate name is rejected here.
            if (this.CurrentMachine.DBMachine.Rules.Any(x => x.RuleCode == RuleName)) { return result; }
            // When this material has no rules yet, the first rule gets id 1.
            int id = this.CurrentMachine.DBMachine.Rules.Where(x => x.IDMATERIAL == this.CurrentMaterial.IDMATERIAL).Select(x => x.IDRule).DefaultIfEmpty().Max() + 1;
            // The rule's only caption is created in the default language with the new id. It is
            // marked Added so RemoveRule can tell it apart from stored rules.
            TCutRule newRule = new TCutRule()
            {
                RuleCaptions = new TRule[] { new TRule()
                    {
                        IDMACHINE = this.CurrentMachine.DBMachine.IDMACHINE,
                        IDMATERIAL = this.CurrentMaterial.IDMATERIAL,
                        IDRULE = id,
                        LANGUAGECODE = IxreZa.IxreZa.DefaultSettings.PFLanguage,
                        RULECODE = RuleName
                    }
                },
                CurrentState = ChangeTracking.EntityState.Added

            };
            this.CurrentMachine.DBMachine.Rules.Add(newRule);
            // The technology is built against this material's thicknesses, the same as for rules
            // loaded in Initialize.
            this.RulesTechnologies.Add(newRule, new RuleTechnology(this, newRule, this.Thicknesses));
            result = true;
            return result;

        }

        /// <summary>
        /// Matches by RuleCode across every rule on the machine and returns true once one is
        /// removed. It returns false when no rule has that code.
        /// </summary>
        public bool RemoveRule(string RuleName)
        {
            bool result = false;
            if (this.CurrentMachine.DBMachine.Rules.Any(x => x.RuleCode == RuleName))
            {
                var rule = this.CurrentMachine.DBMachine.Rules.Where(x => x.RuleCode == RuleName).FirstOrDefault();
                if (rule != null)
                {
                    // Remove just returns false if the rule belongs to another material and so has
                    // no entry in this dictionary.
                    this.RulesTechnologies.Remove(rule);
                    this.CurrentMachine.DBMachine.Rules.Remove(rule);
                    // A rule added in this session and never saved is simply dropped. Any other
                    // rule is flagged Deleted and kept in RemovedRules.
                    if (rule.CurrentState != ChangeTracking.EntityState.Added)
                    {
                        rule.CurrentState = ChangeTracking.EntityState.Deleted;
                        this.CurrentMachine.DBMachine.RemovedRules.Add(rule);
                    }

                    result = true;
                }
            }

            return result;
        }
    }
}
