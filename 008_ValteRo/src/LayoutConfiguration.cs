/*
 * Holds layout visibility flags and raises PropertyChanged from their setters, so bound UI
 * elements update when a flag is assigned.
 */
using System.ComponentModel;

namespace ValteRo
{
    public class LayoutConfiguration : INotifyPropertyChanged
    {
        protected void OnPropertyChanged(string name)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot cause a NullReferenceException.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        private bool _IsMenuVisible = true;
        public bool IsMenuVisible
        {
            get => _IsMenuVisible;
            // The event fires on every assignment, even when the new value equals the old one.
            set { _IsMenuVisible = value; OnPropertyChanged("IsMenuVisible"); }
        }

        private bool _IsUnfoldedTabVisible = true;
        public bool IsUnfoldedTabVisible
        {
            get => _IsUnfoldedTabVisible;
            set { _IsUnfoldedTabVisible = value;  OnPropertyChanged("IsUnfoldedTabVisible"); }
        }

        private bool _UseActiveX = false;
        public bool UseActiveX
        {
            get => _UseActiveX;
            // Unlike the other setters, this one raises no PropertyChanged, so bindings do not see
            // later changes to UseActiveX.
            set { _UseActiveX = value; }
        }

        private bool _IsQuitMenuItemVisible = true;
        public bool IsQuitMenuItemVisible
        {
            get => _IsQuitMenuItemVisible;
            set { _IsQuitMenuItemVisible = value; OnPropertyChanged("IsQuitMenuItemVisible"); }
        }

        private bool _IsReturnMenuItemVisible = false;
        public bool IsReturnMenuItemVisible
        {
            get => _IsReturnMenuItemVisible;
            set { _IsReturnMenuItemVisible= value; OnPropertyChanged("IsReturnMenuItemVisible"); }
        }
    }
}
