/*
 * Declares entity change states and an interface exposing an object's current state.
 */
namespace CAMData.Data.ChangeTracking
{
    public enum EntityState
    {
        Unchanged,
        Added,
        Modified,
        Deleted,
    }

    public interface IChangeTracker
    {
        EntityState CurrentState { get; set; }
    }
}
