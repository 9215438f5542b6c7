/*
 * Carries one nullable date, Limit, which may stay null.
 */
using System;

namespace CAMDBMgt.DataRepository
{
    class SingleDateQueryParam
    {
        public DateTime? Limit { get; set; }
    }
}
