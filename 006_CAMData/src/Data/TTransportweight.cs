/*
 * Holds a nullable IDWEIGHT, the id type TTransportCost refers to, with two nullable
 * single-precision bounds, WEIGHTSUP and WEIGHTINF.
 */
using System;

namespace CAMData.Data
{
    public class TTransportweight
    {
        public virtual System.Nullable<System.Int32> IDWEIGHT { get; set; }

        public virtual System.Nullable<System.Single> WEIGHTSUP { get; set; }

        public virtual System.Nullable<System.Single> WEIGHTINF { get; set; }
    }
}
