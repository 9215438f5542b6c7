// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;

namespace devDept.Eyeshot
{
    /// <summary>Error raised by the library.</summary>
    public class EyeshotException : Exception
    {
    }
}
