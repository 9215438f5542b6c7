/*
 * Pairs a category string with a nullable single-precision rate under an integer id.
 */
using System;

namespace CAMData.Data
{
    public class TTimerate
    {
        public virtual Int32 IDTIMERATE { get; set; }

        public virtual System.String CATEGORY { get; set; }

        public virtual System.Nullable<System.Single> TIMERATE { get; set; }
    }
}
