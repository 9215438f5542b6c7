// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
namespace devDept.Eyeshot
{
    /// <summary>Outcome of a surface trim or intersection.</summary>
    public enum ssiFailureType
    {
        NoFailure,
        Ok2D,
        Failed,
        NoIntersection,
        CurvesOverlap,
        PartialOverlap,
        SurfacesCoincide,
        InputRefObjNotFound,
        signal,
        snappingDidNotWork
    }
}
