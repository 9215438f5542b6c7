// Stand-in for the ChangeTracking library: the status a tracked object starts with.
namespace ChangeTracking
{
    public enum ChangeStatus
    {
        Unchanged
    }
}
