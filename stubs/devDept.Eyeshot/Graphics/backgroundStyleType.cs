// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
namespace devDept.Graphics
{
    /// <summary>How a viewport background is filled.</summary>
    public enum backgroundStyleType
    {
        SingleColor,
        LinearGradient,
        BottomToTopGradient
    }
}
