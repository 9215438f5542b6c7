/*
 * Holds one user's estimate settings as a plain record of contact strings, offsets, cutting steps,
 * paths and switches. Several members share names and types with TEstimateMemoparam, such as
 * PATHBATCH, ACTIVEBATCH, PATHPARTBMP and MATERIALTEXT. No code here copies or merges the two
 * records, so any choice between them is made by the caller. The empty constructor leaves every
 * property null.
 */
using System;

namespace CAMData.Data
{

    /// <summary>
    /// Classe mappant la table TEstimateMemoparamsUser
    /// </summary>

    public class TEstimateMemoparamsUser
    {


        public virtual string PUSER { get; set; }
        public virtual string EMAIL { get; set; }
        /// <summary>
        /// OFFXMIN through OFFSET, and POFFSET, are float? here, but OFFXMIN, OFFYMIN, OFFXMAX,
        /// OFFYMAX and OFFSET are short? on TEstimatePart, so moving a value across needs an
        /// explicit cast that truncates: 2.75f becomes 2.
        /// </summary>
        public virtual Nullable<float> OFFXMIN { get; set; }
        public virtual Nullable<float> OFFYMIN { get; set; }
        public virtual Nullable<float> OFFXMAX { get; set; }
        public virtual Nullable<float> OFFYMAX { get; set; }
        public virtual Nullable<float> OFFSET { get; set; }
        public virtual Nullable<float> POFFSET { get; set; }
        public virtual string SALESREPRESENTATIVE { get; set; }
        public virtual string SALESREPRESENTATIVETEL { get; set; }
        public virtual string PATHBATCH { get; set; }
        public virtual Nullable<bool> ACTIVEBATCH { get; set; }
        public virtual Nullable<float> LGSTEPCUTTINGSHEET { get; set; }
        public virtual Nullable<float> HTSTEPCUTTINGSHEET { get; set; }
        public virtual string PATHPARTBMP { get; set; }
        public virtual Nullable<bool> CHECKPARTBMP { get; set; }
        public virtual Nullable<short> PARTBMPSIZE { get; set; }
        public virtual Nullable<bool> CHECKNOCOMBOMATERIAL { get; set; }
        public virtual Nullable<bool> CHECKCUTSPEEDPERCENT { get; set; }
        public virtual Nullable<bool> CHECKRELOADFORM { get; set; }
        public virtual Nullable<bool> CHECKNOSAVEDXF { get; set; }
        public virtual Nullable<bool> CHECKBTNQUALITY { get; set; }
        public virtual Nullable<bool> CHECKVIEWSUPPINFO { get; set; }
        public virtual string MATERIALTEXT { get; set; }
        public virtual Nullable<short> CUTSPEEDPERCENT { get; set; }
        public virtual string SALESREPRESENTATIVEFAX { get; set; }
        public virtual string SALESREPRESENTATIVEMAIL { get; set; }

        /// <summary>
        /// Constructeur de la classe TEstimateMemoparamsUser
        /// </summary>
        public TEstimateMemoparamsUser()
        {
        }

    }
}
