// Stand-in for the ChangeTracking library: what a tracked object offers besides its own members.
using System.ComponentModel;

namespace ChangeTracking
{
    public interface IChangeTrackable : IChangeTracking, INotifyPropertyChanged
    {
        object GetOriginalValue(string propertyName);
    }

    public interface IChangeTrackable<T> : IChangeTrackable
    {
    }
}
