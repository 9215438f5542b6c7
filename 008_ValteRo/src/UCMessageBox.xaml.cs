/*
 * Shows a modal-style message panel inside the window whenever CustomMessageBox raises its change
 * event, and hides it again on its close event or after the user answers. Load must run once
 * before anything works: it binds the shared ViewModelLogic, builds the XAML and subscribes the
 * two handlers. Showing and hiding both go through SetMessageBoxState, which toggles this control
 * and tells the view model. Each answer button forwards a DialogResult to the design viewport's
 * AutoSaveAnswer before closing.
 */
namespace ValteRo
{
    using RalnefenUnfoldCore;
    using CysaDex;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using DialogResult = System.Windows.Forms.DialogResult;
    using ZalnoBex;

    /// <summary>
    /// Logique d'interaction pour UCMessageBox.xaml
    /// </summary>
    public partial class UCMessageBox : UserControl
    {
        ///////////////////////////////////////////////////////////////////////////////////
        #region Attributes

        private UCFDesign DesignViewport;
        /// <summary>
        /// Declared but never assigned here; only DesignViewport is set, in Load.
        /// </summary>
        private UCFUnfold UnfoldViewport;
        private UCFObjectSelection ObjectSelectionViewport;
        #endregion

        ///////////////////////////////////////////////////////////////////////////////////
        #region Private

        // viewmodel
        private ViewModelLogic MainVM;

          // internal
          private bool _isLoaded;


        #endregion

        ///////////////////////////////////////////////////////////////////////////////////
        #region Load

        public void Load()
        {
            // Load is guarded so repeated calls never re-run InitializeComponent or subscribe the
            // event handlers a second time.
            if (_isLoaded)
                return;
            
            // binding viewmodel 
            ViewModelLocator mainLocator = new ViewModelLocator();
            // The DataContext is assigned before InitializeComponent, so bindings created while
            // the XAML loads already see this view model.
            DataContext = mainLocator.ViewModelLogicSettings;  // default binding, can be overridden by use of VMview.Datacontext

            InitializeComponent();

            // In the designer no view model, viewport or event wiring is set up, so MainVM and
            // DesignViewport stay null and every handler below does nothing.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                MainVM = DataContext as ViewModelLogic;

                if (MainVM != null)
                {
                    // Because DesignViewport is only set inside this null check, a non-null
                    // DesignViewport implies MainVM is non-null too, which the button handlers
                    // rely on when they call SetMessageBoxState.
                    DesignViewport = MainVM.currentUC;

                    // events
                    CustomMessageBox.MessageBoxChanged += DisplayMessageBox;
                    CustomMessageBox.MessageBoxClosed += CloseMessageBox;
                }
            }

            _isLoaded = true;
        }

        #endregion

        ///////////////////////////////////////////////////////////////////////////////////
        #region Constructor

        public UCMessageBox()
        {
            _isLoaded = false;
        }

        #endregion

        ///////////////////////////////////////////////////////////////////////////////////
        #region MessageBox ON/OFF

        private void CloseMessageBox(MessageBoxEventArgs args)
        {
            if (MainVM != null)
            {
                SetMessageBoxState(false);
            }

        }

        /// <summary>
        /// Configures the panel for the requested type. A null message keeps whatever text was
        /// shown last time, while the button captions and visibilities are reset on every call.
        /// </summary>
        private void DisplayMessageBox(MessageBoxEventArgs args)
        {
            if (MainVM != null)
            {
                SetMessageBoxState(true);

                if (args._sMessage != null)
                    Message.Content = args._sMessage;

                // eOK leaves a single button, and BtnYes is reused as the OK button, so its click
                // still reports DialogResult.Yes.
                if (args._eType == MessageBoxType.eOK)
                {
                    // Hidden rather than Collapsed keeps the space of the unused buttons reserved,
                    // so BtnYes does not move between layouts.
                    BtnNo.Visibility = Visibility.Hidden;
                    BtnCancel.Visibility = Visibility.Hidden;

                     BtnYes.Content = LocalizationResources.OK;
                }
                else if (args._eType == MessageBoxType.eYesNo)
                {
                    BtnNo.Visibility = Visibility.Visible;
                    BtnCancel.Visibility = Visibility.Hidden;

                    BtnYes.Content = LocalizationResources.Yes;
                    BtnNo.Content = LocalizationResources.No;

                }
                else
                {
                    // Any type other than eOK and eYesNo falls here and shows all three buttons.
                    BtnNo.Visibility = Visibility.Visible;
                    BtnCancel.Visibility = Visibility.Visible;

                    BtnYes.Content = LocalizationResources.Yes;
                    BtnNo.Content = LocalizationResources.No;
                    BtnCancel.Content = LocalizationResources.Cancel;
                }
            }
        }

        /// <summary>
        /// The only place that changes visibility, so this control and the view model's message-box
        /// flag stay in step. MainVM must be non-null here.
        /// </summary>
        private void SetMessageBoxState(bool bEnable)
        {
            // Collapsed removes the panel from layout entirely, and IsEnabled is cleared so the
            // hidden buttons cannot receive input.
            Visibility = bEnable ? Visibility.Visible : Visibility.Collapsed;
            IsEnabled = bEnable;

            MainVM.DisplayMessageBox(bEnable);
        }

		#endregion

        ///////////////////////////////////////////////////////////////////////////////////
        #region GUI

        /////////////////////// ANSWERS //////////////////////
        private void BtnYesClick(object sender, RoutedEventArgs e)
        {
            // If no design viewport was found, the click is ignored and the panel stays open.
            if (DesignViewport != null)
            {
                DesignViewport.AutoSaveAnswer(DialogResult.Yes);

                // close msg box
                SetMessageBoxState(false);
            }
        }
        /// <summary>
        /// Same flow as the Yes button, answering DialogResult.No.
        /// </summary>
        private void BtnNoClick(object sender, RoutedEventArgs e)
        {
            if (DesignViewport != null)
            {
                DesignViewport.AutoSaveAnswer(DialogResult.No);

                // close msg box
                SetMessageBoxState(false);
            }
        }
        /// <summary>
        /// Same flow as the Yes button, answering DialogResult.Cancel; the button is only visible
        /// for the three-button layout.
        /// </summary>
        private void BtnCancelClick(object sender, RoutedEventArgs e)
        {
            if (DesignViewport != null)
            {
                DesignViewport.AutoSaveAnswer(DialogResult.Cancel);

                // close msg box
                SetMessageBoxState(false);
            }
        }

        #endregion
    }
}
