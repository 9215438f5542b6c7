using GalaSoft.MvvmLight;

namespace CysaDex
{
    /// <summary>
    /// This class contains properties that a View can data bind to.
    /// <para>
    /// You can also use Blend to data bind with the tool's support.
    /// </para>
    /// <para>
    /// See http://www.galasoft.ch/mvvm
    /// </para>
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Bindable root view model; it holds no state of its own.
        /// </summary>
        public MainViewModel()
        {
        }
    }
}
