// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;

namespace devDept.Geometry
{
    /// <summary>The linear units a file reader accepts, one bit per unit.</summary>
    [Flags]
    public enum supportedLinearUnitsType
    {
        All = 0x1FFFFF
    }
}
