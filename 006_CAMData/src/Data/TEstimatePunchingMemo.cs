using System;

namespace CAMData.Data
{

    /// <summary>
    /// Classe mappant la table TEstimatePunchingMemo
    /// </summary>

    public class TEstimatePunchingMemo
    {


        /// <summary>
        /// Each row records punching counts for one part of an estimate. LASER and TRAP are
        /// nullable flags, so null must be handled.
        /// </summary>
        public virtual Nullable<int> IDESTIMATE { get; set; }
        public virtual Nullable<int> IDPART { get; set; }
        public virtual Nullable<int> PILINE { get; set; }
        public virtual Nullable<bool> LASER { get; set; }
        public virtual Nullable<int> PUNCHINGNB { get; set; }
        public virtual Nullable<bool> TRAP { get; set; }

        /// <summary>
        /// Constructeur de la classe TEstimatePunchingMemo
        /// </summary>
        public TEstimatePunchingMemo()
        {
        }

    }
}
