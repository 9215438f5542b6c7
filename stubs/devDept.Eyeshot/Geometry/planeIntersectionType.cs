// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
namespace devDept.Geometry
{
    /// <summary>
    /// How two planes meet (Plane.Intersection). The callers name some cases two or more ways;
    /// those names share one value.
    /// </summary>
    public enum planeIntersectionType
    {
        /// <summary>The planes cross along a line.</summary>
        Intersection,
        Default = Intersection,
        /// <summary>Parallel and apart.</summary>
        Parallel,
        AreParallel = Parallel,
        /// <summary>No line in common (parallel).</summary>
        None = Parallel,
        /// <summary>The same plane.</summary>
        Coincident,
        Coplanar = Coincident,
        Same = Coincident,
        Equal = Coincident,
        OnNegativeSide
    }
}
