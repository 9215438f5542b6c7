// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
namespace devDept.Eyeshot
{
    /// <summary>Quality of realistic shadows.</summary>
    public enum realisticShadowQualityType
    {
        Low,
        High
    }
}
