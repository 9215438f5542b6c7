/*
 * Holds one estimate line reference as plain nullable values: IDESTIMATE, REF and ORDERLINE, the
 * IDOPE, IDOP and IDPART links, an OPCONTEXT code and PRICEHT. It has no logic, and a new instance
 * has every member null.
 */
using System;

namespace CAMData.Data
{

    /// <summary>
    /// Classe mappant la table TEstimateRef
    /// </summary>

    public class TEstimateRef
    {


        public virtual Nullable<int> IDESTIMATE { get; set; }
        public virtual Nullable<int> REF { get; set; }
        public virtual Nullable<short> ORDERLINE { get; set; }
        public virtual Nullable<int> IDOPE { get; set; }
        public virtual Nullable<int> IDOP { get; set; }
        public virtual Nullable<short> OPCONTEXT { get; set; }
        public virtual Nullable<int> IDPART { get; set; }
        public virtual Nullable<float> PRICEHT { get; set; }

        /// <summary>
        /// Constructeur de la classe TEstimateRef
        /// </summary>
        public TEstimateRef()
        {
        }

    }
}
