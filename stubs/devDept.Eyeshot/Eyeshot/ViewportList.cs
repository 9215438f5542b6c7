// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System.Collections.Generic;

namespace devDept.Eyeshot
{
    /// <summary>The viewports of a workspace layout.</summary>
    public class ViewportList : List<Viewport>
    {
    }
}
