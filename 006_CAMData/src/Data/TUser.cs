/*
 * Holds a user record of three strings, PUSER, COMMENT and PFSERIAL, with no key attribute.
 */
using System;

namespace CAMData.Data
{
    public class TUser
    {
        public virtual System.String PUSER { get; set; }

        public virtual System.String COMMENT { get; set; }

        public virtual System.String PFSERIAL { get; set; }
    }
}
