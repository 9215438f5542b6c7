/*
 * Holds a destination name and site code under a nullable IDDESTINATION, plus a separate nullable
 * Int16 CODE.
 */
using System;

namespace CAMData.Data
{
    public class TTransportDestination
    {
        public virtual System.String CODESITE { get; set; }

        public virtual System.Int32? IDDESTINATION { get; set; }

        public virtual System.String DESTINATION { get; set; }

        public virtual System.Nullable<System.Int16> CODE { get; set; }
    }
}
