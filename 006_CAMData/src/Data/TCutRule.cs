/*
 * Wraps the caption rows of one cut rule and reads the machine, material and rule identifiers from
 * the first row. Each of these gives 0 when the array is null or empty, or when the value is null.
 * RuleCode chooses a caption row for the current language.
 */
using CAMData.Data.ChangeTracking;
using CAMData.General;
using System.Linq;

namespace CAMData.Data
{
    public class TCutRule : IChangeTracker
    {
        public EntityState CurrentState { get; set; }

        public TRule[] RuleCaptions { get; set; }

        public int IDMACHINE
        {
            get
            {
                int rc = 0;

                if (RuleCaptions != null && RuleCaptions.Length > 0)
                {
                    if (RuleCaptions[0].IDMACHINE.HasValue)
                    {
                        rc = RuleCaptions[0].IDMACHINE.Value;
                    }
                }
                return rc;
            }
        }

        public int IDMATERIAL
        {
            get
            {
                int rc = 0;
                if (RuleCaptions != null && RuleCaptions.Length > 0)
                {
                    if (RuleCaptions[0].IDMATERIAL.HasValue)
                    {
                        rc = RuleCaptions[0].IDMATERIAL.Value;
                    }
                }
                return rc;
            }
        }

        public int IDRule
        {
            get
            {
                int rc = 0;
                if (RuleCaptions != null && RuleCaptions.Length > 0)
                {
                    if (RuleCaptions[0].IDRULE.HasValue)
                    {
                        rc = RuleCaptions[0].IDRULE.Value;
                    }
                }
                return rc;
            }
        }

        public string RuleCode
        {
            get
            {
                // The identifier as text is the fallback, so a rule with no usable caption and
                // IDRULE 12 gives "12".
                string rc = IDRule.ToString();
                if (RuleCaptions != null && RuleCaptions.Length > 0)
                {
                    TRule t = null;
                    // The row matching GlobalContext.LanguageCode is tried first, then the row
                    // coded "e", then the first row.
                    t = RuleCaptions.FirstOrDefault(x => x.LANGUAGECODE == GlobalContext.LanguageCode);
                    if (t == null)
                    {
                        t = RuleCaptions.FirstOrDefault(x => x.LANGUAGECODE == "e");
                    }
                    if (t == null)
                    {
                        t = RuleCaptions[0];
                    }
                    // A chosen row whose LANGUAGECODE is null or empty is ignored, and the
                    // identifier text is kept.
                    if (t != null && !string.IsNullOrEmpty(t.LANGUAGECODE))
                    {
                        rc = t.RULECODE;
                    }
                }
                return rc;
            }
        }
    }
}
