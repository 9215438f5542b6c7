// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
namespace devDept.Eyeshot.Entities
{
    /// <summary>Where an entity takes an attribute (colour, line type, line weight) from.</summary>
    public enum colorMethodType
    {
        byLayer,
        byEntity,
        byParent
    }
}
