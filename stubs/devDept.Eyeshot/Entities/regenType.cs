// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
namespace devDept.Eyeshot.Entities
{
    /// <summary>Whether an entity needs regenerating (None: up to date).</summary>
    public enum regenType
    {
        None,
        CompileOnly,
        RegenAndCompile,
        RegenOnDemandAndForciblyAtEditTime
    }
}
