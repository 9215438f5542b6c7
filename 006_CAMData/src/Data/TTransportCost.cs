/*
 * Pairs a weight id and a destination id with a COST held as a string, so callers must parse it
 * before doing arithmetic.
 */
using System;

namespace CAMData.Data
{
    public class TTransportCost
    {
        public virtual System.Nullable<System.Int32> IDWEIGHT { get; set; }

        public virtual System.Nullable<System.Int32> IDDESTINATION { get; set; }

        public virtual System.String COST { get; set; }
    }
}
