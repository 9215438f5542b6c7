/*
 * Maps one row of the MACHINE table for Dapper.Contrib, with IDMACHINE as the key and columns for
 * name, filters, current flag and export path. The related post-processor files, parameters and
 * rules are marked [Computed], so Insert and Update skip them.
 */
using System.Collections.Generic;
using Dapper.Contrib.Extensions;

namespace CAMData.Data
{

    /// <summary>
    /// Classe mappant la table TMachine
    /// </summary>
    [Table("MACHINE")]
    public class TMachine
    {
        #region Public Properties

        /// <summary>
        /// Dapper.Contrib treats [Key] as database-generated, so Insert leaves IDMACHINE out and
        /// returns the new id.
        /// </summary>
        [Key]
        public virtual int IDMACHINE { get; set; }
        public virtual string NAME { get; set; }
        public virtual string EXPORTFILTER { get; set; }
        public virtual string IMPORTFILTER { get; set; }
        public virtual bool? PCURRENT { get; set; }
        public virtual string EXPORTPATH { get; set; }

        [Computed]
        public IList<TPostProcessor> PostProcessorFiles { get; set; }

        [Computed]
        public Dictionary<string, TParameter> Parameters { get; set; }

        [Computed]
        public IList<TCutRule> Rules { get; set; }

        /// <summary>
        /// RemovedParameters and RemovedRules start as empty lists, whereas PostProcessorFiles,
        /// Parameters and Rules start null.
        /// </summary>
        [Computed]
        public List<TParameter> RemovedParameters { get; set; } = new List<TParameter>();

        [Computed]
        public List<TCutRule> RemovedRules { get; set; } = new List<TCutRule>();

        #endregion
    }
}
