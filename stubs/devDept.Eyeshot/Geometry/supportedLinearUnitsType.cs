// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;

namespace devDept.Geometry
{
    /// <summary>Which units a reader can convert from (flags).</summary>
    [Flags]
    public enum supportedLinearUnitsType
    {
        All = 0x1FFFFF
    }
}
