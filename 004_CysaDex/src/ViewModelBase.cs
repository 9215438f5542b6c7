using System.ComponentModel;

namespace CysaDex
{
    /// <summary>
    /// MVVM Light's ViewModelBase with the RaisePropertyChanging the view models call: the
    /// served MvvmLightLibs 5.4.1.1 has it only in its WPF-bound net40 build, so the view models
    /// take it from here on top of the net45 build.
    /// </summary>
    public class ViewModelBase : GalaSoft.MvvmLight.ViewModelBase, INotifyPropertyChanging
    {
        public event PropertyChangingEventHandler PropertyChanging;

        protected void RaisePropertyChanging(string propertyName)
        {
            PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));
        }
    }
}
