namespace CAMData.Geometry.Interfaces
{
    /// <summary>
    /// Marks the N* geometry types (points, vectors, curves) of the CAM model.
    /// </summary>
    public interface INEntity
    {
    }
}
