using RalnefenUnfoldCore;
using GalaSoft.MvvmLight;

namespace CysaDex
{
    public class ViewModelTextBox : ViewModelBase, ITextBoxObserver
    {
        // the isvisible field and propertie indicates whether the last valided textboxes should be displayed or not.
        private bool _IsVisible;
        public bool IsVisible
        {
            get { return  (_IsVisible); }
            // Raises the change event on every set, even when the value is unchanged.
            set
            {
                _IsVisible = value;
                RaisePropertyChanged("IsVisible");
            }
        }


        /// <summary>
        /// Entry point for observer callbacks; goes through the property so the view updates.
        /// </summary>
        public void SetIsVisible(bool NewValue)
        {
            IsVisible = NewValue;
        }
    }
}
