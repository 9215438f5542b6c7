// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;
using System.Collections.Generic;

namespace devDept.Eyeshot.Entities
{
    /// <summary>AutoCAD data an entity carries that Eyeshot itself does not use: its extended data (group code, value).</summary>
    [Serializable]
    public class AutodeskMiscProperties
    {
        public AutodeskMiscProperties(List<KeyValuePair<short, object>> xData)
        {
            XData = xData ?? new List<KeyValuePair<short, object>>();
        }

        internal List<KeyValuePair<short, object>> XData { get; private set; }
    }
}
