using System;

namespace CAMData.Data
{

    /// <summary>
    /// Classe mappant la table TLoginfo
    /// </summary>

    public class TLoginfo
    {


        public virtual string PUSER { get; set; }
        /// <summary>
        /// DDATE is a non-nullable DateTime, so it holds DateTime.MinValue unless it is assigned
        /// before saving.
        /// </summary>
        public virtual DateTime DDATE { get; set; }
        /// <summary>
        /// ACTION and ID are nullable ints.
        /// </summary>
        public virtual int? ACTION { get; set; }
        public virtual int? ID { get; set; }
        public virtual string USERCOMMENT { get; set; }
        public virtual string PFCOMMENT { get; set; }

        /// <summary>
        /// Constructeur de la classe TLoginfo
        /// </summary>
        public TLoginfo()
        {
        }

    }
}
