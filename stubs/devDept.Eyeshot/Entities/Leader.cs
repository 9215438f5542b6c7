// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;

namespace devDept.Eyeshot.Entities
{
    /// <summary>A leader entity; the project only tests for its type.</summary>
    [Serializable]
    public class Leader : Entity
    {
        public Leader(Leader another) : base(another) { }

        public override object Clone() { return new Leader(this); }
    }
}
