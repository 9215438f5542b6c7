// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
namespace devDept.Eyeshot.Entities
{
    /// <summary>How an offset joins neighbouring pieces at a corner.</summary>
    public enum cornerType
    {
        Sharp,
        Round
    }
}
