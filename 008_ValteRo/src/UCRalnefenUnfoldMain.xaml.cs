/*
 * Hosts three WinForms viewports (design, unfold and object selection) inside this WPF control. It
 * wires their events to the toolbar, the side panels and the tab flags on the view model. It also
 * turns global keyboard hook events into viewport commands and routes incoming file paths by the
 * current LufMode. The constructor queues the design viewport load on the dispatcher and loads the
 * unfold viewport at once. The object selection viewport is built lazily by Load_UCOS the first
 * time a command or import needs it. Loaded starts the keyboard hook and imports the startup file,
 * and Unloaded disposes the hook. State shared across handlers lives in the viewport fields, the
 * modifier-key flags, the hover flag and the saved default brush.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using log4net;
using RalnefenUnfoldCore;
using CysaDex;
using ZalnoBex;
using MouseKeyboardActivityMonitor;
using MouseKeyboardActivityMonitor.WinApi;
using DraleRix;
using UnfoldFileFormat;
using UnfoldSettings;
using Xceed.Wpf.Toolkit;

namespace ValteRo
{
	/// <summary>
	/// Interaction logic for UCRalnefenUnfoldMain.xaml
	/// </summary>
	public partial class UCRalnefenUnfoldMain : UserControl
	{
		private static readonly ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Ralnefen Gemini 2 configuration layout
		/// </summary>
		public LayoutConfiguration CtrlConfiguration
		{
			// Backed by the dependency property below so it can be bound; the constructor assigns
			// a fresh LayoutConfiguration, and UCThis_Loaded reads its UseActiveX flag when
			// deciding whether the second tab gets a layout pass.
			get { return (LayoutConfiguration)GetValue(CtrlConfigurationProperty); }
			set { SetValue(CtrlConfigurationProperty, value); }
		}

		/// <summary>
		/// Identifies the CtrlConfiguration dependency property.
		/// </summary>
		public static readonly DependencyProperty CtrlConfigurationProperty =
			DependencyProperty.Register("CtrlConfiguration", typeof(LayoutConfiguration), typeof(UCRalnefenUnfoldMain));

		/// <summary>
		/// Null until the queued Load_UCFDesign runs after the constructor; some handlers check for
		/// null, while the keyboard handlers and several click handlers assume it is loaded.
		/// </summary>
		private UCFDesign DesignViewport;
		/// <summary>
		/// Set synchronously by the constructor through Load_UCUnfold, except in the designer.
		/// </summary>
		private UCFUnfold UnfoldViewport;
		/// <summary>
		/// Stays null until Load_UCOS first runs while UCObjectSelection._isLoaded is false;
		/// handlers that may run before that check it for null.
		/// </summary>
		private UCFObjectSelection ObjectSelectionViewport;
		private ViewModelLogic MainVM;
		/// <summary>
		/// True while a hover delay over the corners-editing button is pending; leaving the button
		/// or the panel clears it, which cancels the delayed display.
		/// </summary>
		private bool _bTempoSPCornerEditing;
		/// <summary>
		/// Captured from BtnMeshMeasure at design load, before any highlight; used to undo the
		/// yellow toggle highlight and the orange quotation-pause colour.
		/// </summary>
		private Brush _defaultBrush;

		/// <summary>
		/// Left and right modifiers are tracked separately by the hook handlers, so releasing one
		/// Ctrl key leaves BCtrlKey true while the other is still held.
		/// </summary>
		private bool LeftCtrlDown;
		private bool RightCtrlDown;
		private bool LeftShiftDown;
		private bool RightShiftDown;

		/// <summary>
		/// Created in UCThis_Loaded and disposed in UCThis_Unloaded.
		/// </summary>
		private KeyboardHookListener _KeyBoardListener;

		#region Viewports

		/// <summary>
		/// Has the view model build the design viewport and takes it from MainVM.currentUC. When
		/// one is produced, it goes into its host and this control subscribes to its toolbar, tab,
		/// button, reset and import events. Collapsing the corners panel, capturing the default
		/// brush and subscribing to computing changes happen even when no viewport was produced.
		/// </summary>
		private void Load_UCFDesign()
		{
			MainVM.Init_UCFDesign();
			DesignViewport = MainVM.currentUC;
			if (DesignViewport != null)
			{
				DesignViewport.LTRToolbarIconsVisibilityChanged += new ToolbarVisibilityEventHandler(_currentUC_LTRToolbarIconsVisibilityChanged);
				DesignViewPortHost.Child = DesignViewport;

				DesignViewport.FoldProcess += new FoldProcessEventHandler(TabControlFoldChanged);
				DesignViewport._ButtonChanged += new ButtonEventHandler(ButtonChanged);
				DesignViewport.resetProcess += new ResetEventHandler(ResetViewports);

				DesignViewport.Import3DFileChanged += new Import3DFileEventHandler(_Import3DFile);
				DesignViewport.Import3DFileListChanged += _Import3DFileList;
				DesignViewport.Import3DProfilesChanged += _Import3DProfiles;

				// Shows for example "V 3.2 (x64)", built from the viewport's core component
				// version and the architecture string from GetInfos.
				TBComponentVersion.Text = string.Format("V {0} ({1})", DesignViewport.CoreComponentVersion, DraleRix.GetInfos.GetArchitecture());
			}

			SPCornersEditing.Visibility = Visibility.Collapsed;

			_defaultBrush = BtnMeshMeasure.Background;

			// Core computation start and end arrive through this static event;
			// CoreComputingChanges turns them into wait or arrow cursors.
			UserMode._ComputingEH += new ComputingEventHandler(CoreComputingChanges);
		}

		/// <summary>
		/// Has the view model build the unfold viewport and puts it into its host without a null
		/// check, so Init_UCUnfold must produce one.
		/// </summary>
		private void Load_UCUnfold()
		{
			MainVM.Init_UCUnfold();
			UnfoldViewport = MainVM.currentUF;
			UnfoldViewPortHost.Child = UnfoldViewport;

			// With the unfold tab hidden, an unfold-process signal selects the fold tab instead,
			// so the user is never sent to a tab that cannot be seen.
			if (UserMode.IsUnfoldTabVisible)
				UnfoldViewport.UnfoldProcess += new RalnefenUnfoldCore.UnfoldProcessEventHandler(TabControlUnfoldChanged);
			else
				UnfoldViewport.UnfoldProcess += new RalnefenUnfoldCore.UnfoldProcessEventHandler(TabControlFoldChanged);
		}

		/// <summary>
		/// Builds the object selection viewport on first need. The callers are file imports, the
		/// load and preview menus, recent files and the design viewport's import events. Everything
		/// is skipped once UCObjectSelection reports itself loaded. UCObjectSelection.Load() runs
		/// last, after all subscriptions are in place.
		/// </summary>
		private void Load_UCOS()
		{
			if (!UCObjectSelection._isLoaded)
			{
				MainVM.Init_UCOS();
				ObjectSelectionViewport = MainVM.currentUC_OS;
				ObjectSelectionViewPortHost.Child = ObjectSelectionViewport;

				ObjectSelectionViewport.FoldProcess += new FoldProcessEventHandler(TabControlFoldChanged);
				ObjectSelectionViewport.TabEnable += new TabOSEventHandler(TabControlObjectSelectionChanged);
				ObjectSelectionViewport._ButtonChanged += new ButtonEventHandler(ButtonChanged);
				ObjectSelectionViewport._QuotationCounterChanged += UpdateQuotationCounter;
				ObjectSelectionViewport._Multi3DFilesVisibilityChanged += UpdateMulti3DFilesVisibility;
				ObjectSelectionViewport._BatchModeVisibilityChanged += UpdateBatchModeVisibility;

				// QuotationMode raises this static event to colour the process-current-and-next
				// button while a pause is active.
				QuotationMode._QuotationPauseChanged += new BoolEventHandler(UpdateQuotationPause);

				// The welding mode button is shown only when the development options contain this
				// exact key.
				BtnWeldingMode.Visibility = SettingsManager.DevelopmentOptions.Contains("Unfold_dev_2025_AA") ? Visibility.Visible : Visibility.Collapsed;

				// The side panel starts in the view matching the current part-detection state; a
				// null _PartDetection counts as disabled.
				ChangeOSDisplayModeButtonVisualStyle(ObjectSelection._PartDetection != null && ObjectSelection._PartDetection._bEnable);

				UCObjectSelection.Load();
			}
		}
		#endregion

		#region Public methods

		/// <summary>
		/// The design and unfold viewports must already be loaded; the object selection viewport is
		/// optional because it is created lazily.
		/// </summary>
		public void Reinit(bool initCreateMode = true)
		{
			VPDesign.Reinit(initCreateMode);
			VPUnfold.Reinit();
			if (VPObjectSelection != null)
				VPObjectSelection.Reinit();
		}

		
		public UCFDesign VPDesign
		{
			get
			{
				return DesignViewport;
			}
		}

		
		public UCFUnfold VPUnfold
		{
			get
			{
				return UnfoldViewport;
			}
		}

		public UCFObjectSelection VPObjectSelection
		{
			get
			{
				return ObjectSelectionViewport;
			}
		}

		#endregion

		/// <summary>
		/// Constructor
		/// </summary>
		public UCRalnefenUnfoldMain()
		{
			LogCustomManager.WriteLog("UCRalnefenUnfoldMain: start", true);
			CtrlConfiguration = new LayoutConfiguration();

			// The DataContext is the locator's ViewModelLogicSettings; MainVM is that same object
			// cast to ViewModelLogic, so it stays null if the cast fails.
			var locator = new ViewModelLocator();
			this.DataContext = locator.ViewModelLogicSettings;
			_bTempoSPCornerEditing = false;

			// Must run before any named element such as MainTabs or IUDGridStep is touched below.
			InitializeComponent();

			GUIExecute.InitializeWithDispatcher();  // singleton instance for GUI execution

			// In the designer no viewport is created and no mode-dependent layout is applied; the
			// grid step and printing menu below are still set.
			if (!DesignerProperties.GetIsInDesignMode(this))
			{
				MainVM = this.DataContext as ViewModelLogic;

				// Only queues the design load, so DesignViewport is still null when the
				// constructor returns, whereas the unfold viewport is loaded synchronously on the
				// next line.
				InitUCDesign();

				Load_UCUnfold();

				UnfoldViewportTab.Visibility = UserMode.IsUnfoldTabVisible ? Visibility.Visible : Visibility.Collapsed;

				// The automated modes get a tab-only layout: menu, file name and bottom grid
				// hidden, and the progress bar shown at a width of 177.
				if ((SettingsManager._eLufMode == LufMode.MULTI_3D_FILES) ||
					(SettingsManager._eLufMode == LufMode.BatchMode) ||
					(SettingsManager._eLufMode == LufMode.ReadULF))
				{
					MainMenu.Visibility = Visibility.Collapsed;
					MainTabs.Visibility = Visibility.Visible;
					TBFileName.Visibility = Visibility.Collapsed;
					GridBottom.Visibility = Visibility.Collapsed;
					Progressbar.Width = 177;
					Progressbar.Visibility = Visibility.Visible;
				}

				// In quotation mode the three return buttons say they return to the quotation
				// instead of the CAD, and DEVID_D_Panel is shown; every other mode hides it.
				if (SettingsManager._eLufMode == LufMode.QuotationMode)
				{
					MainMenu.Visibility = Visibility.Collapsed;
					BtnReturnUCD.ToolTip = LocalizationResources.ReturnToQuotation; 
					BtnReturnUCUF.ToolTip = LocalizationResources.ReturnToQuotation; 
					BtnReturnUCOS.ToolTip = LocalizationResources.ReturnToQuotation;

					DEVID_D_Panel.Visibility = Visibility.Visible;
				}
				else
				{
					BtnReturnUCD.ToolTip = LocalizationResources.ReturnToCAD;
					BtnReturnUCUF.ToolTip = LocalizationResources.ReturnToCAD;
					BtnReturnUCOS.ToolTip = LocalizationResources.ReturnToCAD;

					DEVID_D_Panel.Visibility = Visibility.Collapsed;
				}
			}

			// Set outside the designer guard, so the grid step control is initialised in both
			// cases.
			IUDGridStep.Value = UserMode.GetGridStep();

			MenuItemPrinting.IsEnabled = true;

			LogCustomManager.WriteLog("UCRalnefenUnfoldMain: end", true);
		}

		#region Event handlers

		/// <summary>
		/// Initialization of the Design Viewport
		/// </summary>
		private void InitUCDesign()
		{
			// BeginInvoke returns at once; Send is the highest dispatcher priority, so the design
			// viewport and message box load ahead of other queued work but only after the
			// constructor has finished.
			Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(delegate
			{
				Load_UCFDesign();
				UCMessageBox1.Load();
			}));
		}

		/// <summary>
		/// Initialization of the Unfold Viewport
		/// </summary>
		private void InitUCUnfold()
		{
			// Defers Load_UCUnfold to SystemIdle, the lowest priority, so it runs only when the
			// dispatcher has nothing else queued.
			Dispatcher.BeginInvoke(DispatcherPriority.SystemIdle, new Action(delegate
			{
				Load_UCUnfold();
			}));
		}

		/// <summary>
		/// Show the Part Analyzer window
		/// </summary>
		/// <param name="args"></param>
		private void PartAnalyzer_AnalyserVisibilityChanged(VisibilityEventArgs args)
		{
			// Opens the analysis window modeless, so a new window is created on each event.
			WAnalyse win = new WAnalyse();
			if (win != null)
				win.Show();
		}

		/// <summary>
		/// Event handler triggered by a modification on GridStep
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e">Old and new GridStep Value</param>
		private void GridStepValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			// NewValue arrives boxed and is cast to int. In trim or profile mode, a step of 5
			// leads to GridSlot.Init(DesignViewport, 5), and the grid is rebuilt on a new
			// background thread kept in the static GridSlot.gridThread. In other modes the
			// viewport handles the change directly on the UI thread.
			if (DesignViewport != null && e.NewValue != null)
			{
				if ((UserMode.EDesignMode == ModeType.TrimMode) || (UserMode.EDesignMode == ModeType.ProfilMode))
				{
					GridSlot.Init(DesignViewport, (int)e.NewValue);
					GridSlot.gridThread = new System.Threading.Thread(new System.Threading.ThreadStart(GridSlot.Start));
					GridSlot.gridThread.Start();
				}
				else
				{
					DesignViewport.OnGridStepChange((int)e.NewValue);
				}
			}
		}

		/// <summary>
		/// Event handler triggered by a modification on the width of selected object (ES file)
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e">Old and new object width value</param>
		private void ObjectWidthEnterKey(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			// NewValue is passed through "as string", so a non-string value reaches SetObjectWidth
			// as null.
			if (DesignViewport != null)
			{
				DesignViewport.SetObjectWidth(e.NewValue as string, false);
			}
		}

		/// <summary>
		/// Event handler triggered by activation of Magnetic Mode
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void MagneticModeChecked(object sender, RoutedEventArgs e)
		{
			// Magnetic mode is applied to both viewports that exist, while adaptation mode below
			// only reaches the design viewport.
			if (DesignViewport != null)
			{
				DesignViewport.MagneticModeChecked(true);
			}
			if (ObjectSelectionViewport != null)
			{
				ObjectSelectionViewport.MagneticModeChecked(true);
			}
		}

		/// <summary>
		/// Event handler triggered by deactivation of Magnetic Mode
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void MagneticModeUnchecked(object sender, RoutedEventArgs e)
		{
			if (DesignViewport != null)
			{
				DesignViewport.MagneticModeChecked(false);
			}
			if (ObjectSelectionViewport != null)
			{
				ObjectSelectionViewport.MagneticModeChecked(false);
			}
		}

		/// <summary>
		/// Event handler triggered by activation of Adaptation Mode
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void AdaptationModeChecked(object sender, RoutedEventArgs e)
		{
			if (DesignViewport != null)
			{
				DesignViewport.AdaptationModeChecked(true);
			}
		}

		/// <summary>
		/// Event handler triggered by deactivation of Adaptation Mode
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void AdaptationModeUnchecked(object sender, RoutedEventArgs e)
		{
			if (DesignViewport != null)
			{
				DesignViewport.AdaptationModeChecked(false);
			}
		}

		/// <summary>
		/// Switch to the design or object selection viewport when the tab is selected
		/// </summary>
		/// <param name="args"></param>
		private void TabControlFoldChanged(BoolEventArgs args)
		{
			// The three tab handlers act only on a true value and only ever select their tab by
			// setting a view-model flag; a false value is ignored rather than deselecting.
			if (MainVM != null && args._bValue)
			{
				MainVM.FoldTabIsSelected = true;
			}
		}

		/// <summary>
		/// Switch to the design or object selection viewport when the tab is selected
		/// </summary>
		/// <param name="args"></param>
		private void TabControlUnfoldChanged(BoolEventArgs args)
		{
			if (MainVM != null && args._bValue)
			{
				MainVM.UnFoldTabIsSelected = true;
			}
		}

		/// <summary>
		/// Switch to the design or object selection viewport when the tab is selected
		/// </summary>
		/// <param name="args"></param>
		private void TabControlObjectSelectionChanged(BoolEventArgs args)
		{
			if (MainVM != null && args._bValue)
			{
				MainVM.OSTabIsSelected = true;
			}
		}

		/// <summary>
		/// Call the RalnefenUnfold exit method
		/// </summary>
		/// <returns></returns>
		public int OnClose()
		{
			// Quit and the host's disposal both close the control: after a Quit, nothing is left
			// to do.
			if (_bClosed)
				return 0;

			// The unfold viewport's exit step runs before the design exit; it runs even when the
			// design exit is later cancelled.
			if ((UnfoldViewport != null))
				UnfoldViewport.OnApplicationExit();


			if (DesignViewport != null)
			{
				// Its result is returned unchanged; MenuItemQuit_Click treats a negative value as
				// the user cancelling, and a missing design viewport yields 0, which lets the quit
				// go ahead.
				return DesignViewport.ExitButton(DesignViewport, ObjectSelectionViewport, UnfoldViewport);
			}
			else
				return 0;
		}

		/// <summary>
		/// Set only by MenuItemQuit_Click after a successful OnClose; a later OnClose from the host
		/// then returns 0 without running the exit steps again.
		/// </summary>
		private bool _bClosed;

		/// <summary>
		/// Quit: OnClose asks to save the design, clears the autosave and releases the unfold
		/// resources; unless the user cancelled, the window holding the control is closed (a WPF
		/// window, else the form of the WinForms host).
		/// </summary>
		private void MenuItemQuit_Click(object sender, RoutedEventArgs e)
		{
			if (OnClose() < 0)
				return;
			// Set before any window is closed, so an OnClose triggered by that closing finds the
			// control already shut down.
			_bClosed = true;

			Window window = Window.GetWindow(this);
			if (window != null)
			{
				window.Close();
				return;
			}
			// Without a WPF window the control sits in a WinForms host; the HwndSource handle is
			// mapped with FromChildHandle to the WinForms control containing it, and that
			// control's form is closed.
			HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
			System.Windows.Forms.Control host = (source != null) ? System.Windows.Forms.Control.FromChildHandle(source.Handle) : null;
			if (host != null && host.FindForm() != null)
			{
				host.FindForm().Close();
			}
		}

		/// <summary>
		/// Set Automatic method to AutoSave items
		/// </summary>
		public bool IsCheckAutoSaveAutomatic
		{
			get
			{
				return UnfoldSettings.UserMode.IsCheckAutoSaveAutomatic;
			}
			set
			{
				UnfoldSettings.UserMode.IsCheckAutoSaveAutomatic = value;
			}
		}

		/// <summary>
		/// Dispatcher.Invoke is synchronous, so a caller on another thread waits until the autosave
		/// check has run on the UI thread; nothing happens without a current design viewport.
		/// </summary>
		public void CheckAutoSave()
		{
			Action action = new Action(() =>
			{
				ViewModelLogic viewModel = this.DataContext as ViewModelLogic;
				if ((viewModel != null) && (viewModel.currentUC != null))
				{
					// Init autosave check
					viewModel.currentUC.CheckAutosave();
				}
			});

			Dispatcher.Invoke(DispatcherPriority.Normal, action);
		}

		/// <summary>
		/// Routes one path by LufMode. Automated modes send it through BatchMode as a one-item
		/// list. Quotation mode treats it as a list source and loads its first file. Otherwise a
		/// path containing ".ulf" (case-insensitive) is expanded by FileManagement.ReadULF and its
		/// files batched, whatever their number, and any other path is imported alone. Nothing
		/// happens while currentUC is null.
		/// </summary>
		public void LaunchFileImport(string FilePath)
		{
			// Runs on the UI thread through Dispatcher.Invoke, so a caller on another thread
			// blocks until the import has been started.
			System.Action action = new System.Action(() =>
			{
				ViewModelLogic viewModel = this.DataContext as ViewModelLogic;

				if ((viewModel != null) && (viewModel.currentUC != null))
				{
					// Loaded before the branches because the batch and quotation paths both take
					// currentUC_OS from the view model.
					Load_UCOS();
					if ((SettingsManager._eLufMode == LufMode.MULTI_3D_FILES) || (SettingsManager._eLufMode == LufMode.BatchMode) || (SettingsManager._eLufMode == LufMode.ReadULF) || (SettingsManager._eLufMode == LufMode.AutoprocessMode))
					{
						List<string> lFileNames = new List<string>();
						lFileNames.Add(FilePath);
						// Even a single path goes through BatchMode here, wrapped in a one-element
						// list.
						BatchMode.Init(viewModel.currentUC_OS, true);
						BatchMode.ImportMultiFiles(lFileNames, viewModel.currentUC);
					}
					else
					{
						if (SettingsManager._eLufMode == LufMode.QuotationMode)
						{
							QuotationMode.Init(FilePath, viewModel.currentUC, viewModel.currentUC_OS);
							string sFilePath = QuotationMode.NextFile();
							QuotationMode.Load(sFilePath);
							// Null arguments are acceptable because UpdateQuotationCounter reads
							// only QuotationMode's static list and index.
							UpdateQuotationCounter(null, null);
						}
						else
						{
							// The test is a substring match on the lower-cased path, not an
							// extension check, so ".ulf" anywhere in the path selects this branch.
							if (FilePath.ToLower().Contains(".ulf"))
							{
								List<string> fileNames = FileManagement.ReadULF(FilePath);
								// The fourth flag, true here, is the only argument that differs
								// from the single-file call below.
								viewModel.currentUC.LauchImportFromFileType(fileNames, false, false, true, false);
							}
							else
							{
								List<string> lFileNames = new List<string>();
								lFileNames.Add(FilePath);
								viewModel.currentUC.LauchImportFromFileType(lFileNames, false, false, false, false);
							}
						}
					}
				}
			});

			Dispatcher.Invoke(DispatcherPriority.Normal, action);
		}

		/// <summary>
		/// Handle Reset event
		/// </summary>
		/// <param name="args">Event Argument</param>
		private void ResetViewports(ResetEventArgs args)
		{
			// A false bReset leaves every viewport unchanged.
			if (args.bReset)
				EraseAllViewports();
		}

		#endregion

		#region private methods

		/// <summary>
		/// Erase all viewports
		/// </summary>
		/// <returns></returns>
		public bool EraseAllViewports()
		{
			// The design viewport is saved before it is reset. The result is always true, so the
			// callers' checks in CommonHandler always go on to start mode.
			if (DesignViewport != null)
			{
				DesignViewport.SaveViewport();
				DesignViewport.ResetViewport();
			}
			if (UnfoldViewport != null)
			{
				UnfoldViewport.ResetViewport();
			}
			if (ObjectSelectionViewport != null)
			{
				ObjectSelectionViewport.ResetViewport();
			}
			return true;
		}

		public void ForceMenuItemClick(string MenuItemName)
		{
			// Looks the name up in LayoutRoot's name scope; an unknown name or an element that is
			// not a MenuItem does nothing. A bound command is executed directly without consulting
			// CanExecute; otherwise the Click event is raised so XAML handlers such as
			// CommonHandler receive it.
			var sel = LayoutRoot.FindName(MenuItemName);
			MenuItem mi = sel as MenuItem;
			if (mi != null)
			{
				if (mi.Command != null)
					mi.Command.Execute(mi.CommandParameter);
				else
					mi.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
			}
		}

		//Do the same as the menu item method
		public void ForceButtonClick(string ButtonName)
		{
			var sel = LayoutRoot.FindName(ButtonName);
			Button btn = sel as Button;
			if (btn != null)
			{
				if (btn.Command != null)
					btn.Command.Execute(btn.CommandParameter);
				else
					btn.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
			}
		}

		/// <summary>
		/// Dispatches on the Name of e.Source. "New" from the menu or the toolbar clears all
		/// viewports and restarts the design in start mode, "Save" saves the design, and any other
		/// name is ignored.
		/// </summary>
		private void CommonHandler(object sender, RoutedEventArgs e)
		{
			var item = e.Source as System.Windows.Controls.MenuItem;
			var btn = e.Source as System.Windows.Controls.Button;

			if (item != null)
			{
				switch (item.Name)
				{
					case "MenuItemNew":
						if (EraseAllViewports())
						{
							DesignViewport.StartModeButton();
						}
						break;

					case "MenuItemSave":
						DesignViewport.SaveButton();
						break;

					default:
						break;
				}
			}
			else if (btn != null)
			{
				switch (btn.Name)
				{
					case "BtnNewDesign":

						if (EraseAllViewports())
						{
							DesignViewport.StartModeButton();
						}
						break;

					default:
						break;
				}
			}
		}

		private void UCThis_Loaded(object sender, RoutedEventArgs e)
		{
			ActivateHooks();

			// Selects each tab in turn and forces a layout pass so every tab's content is measured
			// once, then restores the saved selection. With three tabs and tab 0 selected, tabs 0,
			// 1 and 2 are visited and tab 0 is reselected. Tab 1 is not laid out when UseActiveX
			// is set and the unfold tab is hidden.
			int memo = MainTabs.SelectedIndex;
			for (int i = 0; i < MainTabs.Items.Count; ++i)
			{
				MainTabs.SelectedIndex = i;
				if (i != 1 || !CtrlConfiguration.UseActiveX || UserMode.IsUnfoldTabVisible)
				{
					MainTabs.UpdateLayout();
				}
			}
			MainTabs.SelectedIndex = memo;

			//QUS25-1588 : Si fichier en cours d'utilisation... (cas ou on supprime local x bureau)
			if (!string.IsNullOrEmpty(ApplicationContext.InputFilePath) && System.IO.File.Exists(ApplicationContext.InputFilePath))
			{
				// Called on the UI thread, so its Dispatcher.Invoke runs the import immediately
				// instead of queuing it.
				LaunchFileImport(ApplicationContext.InputFilePath);
			}
		}

		#region Hooking methods
		private void ActivateHooks()
		{
			// Key events arrive from the hook as WinForms KeyEventArgs rather than through WPF
			// routing, so they reach these handlers whichever hosted viewport has focus.
			_KeyBoardListener = new KeyboardHookListener(new AppHooker()) { Enabled = true };
			_KeyBoardListener.KeyDown += new System.Windows.Forms.KeyEventHandler(_KeyBoardListener_KeyDown);
			_KeyBoardListener.KeyUp += new System.Windows.Forms.KeyEventHandler(_KeyBoardListener_KeyUp);
		}

		private void DeactivateHooks()
		{
			// Assumes ActivateHooks has already run in Loaded.
			_KeyBoardListener.Dispose();
		}

		private void SetFocusOnHoleDesignFields()
		{
			// Deferred to ContextIdle so the focus move happens after the current key processing.
			// Shift moves to the previous hole field; when the hole panel has no further field,
			// the tab is handed to the design viewport with the same direction.
			this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(delegate
			{
				bool findNextControl = false;
				if (RightShiftDown || LeftShiftDown)
				{
					findNextControl = UCHole.SetFocusOnPrevControl();
				}
				else
				{
					findNextControl = UCHole.SetFocusOnNextControl();
				}

				if (findNextControl == false)
				{
					DesignViewport.TabPressed(!(RightShiftDown || LeftShiftDown));
				}
			}));
		}

		private void _KeyBoardListener_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			string key;
			switch (e.KeyCode)
			{
				// Tab goes to the design viewport first when it has focus; only if it declines and
				// the hole panel is visible does focus move through the hole fields, and the key
				// is then always marked handled.
				case System.Windows.Forms.Keys.Tab:
					if (DesignViewport.HasFocus)
					{
						e.Handled = DesignViewport.TabPressed((!(RightShiftDown || LeftShiftDown)));
					}
					if (e.Handled == false && UCHole.Visibility == Visibility.Visible)
					{
						SetFocusOnHoleDesignFields();
						e.Handled = true;
					}
					break;
				case System.Windows.Forms.Keys.LControlKey: LeftCtrlDown = true; DesignViewport.BCtrlKey = true; break;
				case System.Windows.Forms.Keys.RControlKey:
				// The generic ControlKey is counted as the right Ctrl; only the right or generic
				// key turns on object multiple selection, while the left key only sets BCtrlKey.
				case System.Windows.Forms.Keys.ControlKey: RightCtrlDown = true; DesignViewport.BCtrlKey = true; ObjectSelection.BMultipleSelection = true; break;
				case System.Windows.Forms.Keys.LShiftKey: LeftShiftDown = true; break;
				case System.Windows.Forms.Keys.RShiftKey:
				case System.Windows.Forms.Keys.ShiftKey: RightShiftDown = true; break;
				case System.Windows.Forms.Keys.Escape:
					if (MainVM != null)
					{
						// Escape goes to whichever of the fold or object selection tabs is flagged
						// as selected; with neither, it is left unhandled.
						if (MainVM.FoldTabIsSelected)
							e.Handled = DesignViewport.EscapePressed();
						else if (MainVM.OSTabIsSelected && ObjectSelectionViewport != null)
							e.Handled = ObjectSelectionViewport.EscapePressed();
					}
					break;
				case System.Windows.Forms.Keys.Return:
					// Return is consumed only on the object selection tab while transformation
					// mode is active.
					if (ObjectSelectionViewportTab.IsSelected && ObjectTransformationMode.IsEnable)
					{
						e.Handled = ObjectTransformationMode.OnEnterKey();
					}
					break;
				case System.Windows.Forms.Keys.Delete:
					if (ObjectSelectionViewportTab.IsSelected && ObjectSelectionViewport != null)
					{
						e.Handled = ObjectSelectionViewport.DeleteSelectedBlocks();
					}
					break;
				case System.Windows.Forms.Keys.Left:
				case System.Windows.Forms.Keys.Right:
				case System.Windows.Forms.Keys.Up:
				case System.Windows.Forms.Keys.Down:
				case System.Windows.Forms.Keys.Space:
					// Arrows and Space always go to the design viewport, whatever tab is selected,
					// with the key code passed as an int.
					e.Handled = DesignViewport.ArrowKey((System.Int32)e.KeyValue);
					break;
				case System.Windows.Forms.Keys.Prior:
				case System.Windows.Forms.Keys.Next:
				case System.Windows.Forms.Keys.Home:
				case System.Windows.Forms.Keys.End:
				// Home and End have no case of their own and only act together with Ctrl, where
				// they fall into the unmapped letter path below.
				default:
					key = "";
					if (LeftCtrlDown || RightCtrlDown)
					{
						if (e.KeyCode == System.Windows.Forms.Keys.D)
						{
							if (MainVM != null)
							{
								if (MainVM.FoldTabIsSelected)
									e.Handled = DesignViewport.CommandKeyPressed("D", "CTRL");
								else if (MainVM.OSTabIsSelected && ObjectSelectionViewport != null)
								{
									// On the object selection tab, Ctrl+D acts like the
									// display-mode toolbar button.
									ObjectSelectionViewport.DisplayModeToolbarButtonClick(null, null);
									e.Handled = true;
								}
							}
						}
						else if (e.KeyCode == System.Windows.Forms.Keys.E)
						{
							if (MainVM != null)
							{
								if (MainVM.FoldTabIsSelected)
									e.Handled = DesignViewport.CommandKeyPressed("E", "CTRL");
								else if (MainVM.OSTabIsSelected && ObjectSelectionViewport != null)
									e.Handled = ObjectSelectionViewport.DisplayNormals((ObjectSelectionViewport.NormalsAreShowed()) ? false : true);
							}
						}
						else if (e.KeyCode == System.Windows.Forms.Keys.I)
						{
							if (MainVM != null)
							{
								if (MainVM.OSTabIsSelected && ObjectSelectionViewport != null && ObjectSelectionViewport._OneSideMode != null)
									ObjectSelectionViewport._OneSideMode.InvertNormalsOnSelection();
							}
							e.Handled = true;
						}
						else
						{
							if (e.KeyCode == System.Windows.Forms.Keys.Z) key = "Z";
							else if (e.KeyCode == System.Windows.Forms.Keys.Y) key = "Y";
							else if (e.KeyCode == System.Windows.Forms.Keys.S) key = "S";
							else if (e.KeyCode == System.Windows.Forms.Keys.N) key = "N";
							else if (e.KeyCode == System.Windows.Forms.Keys.O) key = "O";
							else if (e.KeyCode == System.Windows.Forms.Keys.L) key = "L";
							else if (e.KeyCode == System.Windows.Forms.Keys.W) key = "W";
							else if (e.KeyCode == System.Windows.Forms.Keys.Q) key = "Q";

							// Ctrl+Z sends "Z"; an unmapped key such as Ctrl+A, Ctrl+Home or
							// Ctrl+End sends an empty key string, leaving the design viewport to
							// decide whether it is handled.
							e.Handled = DesignViewport.CommandKeyPressed(key, "CTRL");
						}
					}
					else if (e.KeyCode == System.Windows.Forms.Keys.Prior || e.KeyCode == System.Windows.Forms.Keys.Next)
					{
						// Page Up and Page Down without Ctrl are forwarded to the active tab's
						// viewport and always marked handled once forwarded.
						if (MainVM != null)
						{
							if (MainVM.FoldTabIsSelected)
							{
								DesignViewport.OnKeyDown(sender, e);
								e.Handled = true;
							}
							else if (MainVM.OSTabIsSelected && ObjectSelectionViewport != null)
							{
								ObjectSelectionViewport.OnKeyDown(sender, e);
								e.Handled = true;
							}
						}
					}
					break;
			}
		}

		private void _KeyBoardListener_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
				// After releasing one Ctrl key, BCtrlKey keeps the other's state: with both held,
				// releasing left leaves it true because RightCtrlDown is still set.
				case System.Windows.Forms.Keys.LControlKey: LeftCtrlDown = false; DesignViewport.BCtrlKey = RightCtrlDown; break;
				case System.Windows.Forms.Keys.RControlKey:
				// Releasing the right or generic Ctrl key clears multiple selection even if the
				// left key is still held.
				case System.Windows.Forms.Keys.ControlKey: RightCtrlDown = false; DesignViewport.BCtrlKey = LeftCtrlDown; ObjectSelection.BMultipleSelection = false; break;
				case System.Windows.Forms.Keys.LShiftKey: LeftShiftDown = false; break;
				case System.Windows.Forms.Keys.RShiftKey:
				case System.Windows.Forms.Keys.ShiftKey: RightShiftDown = false; break;
				default:
					break;
			}
		}
		#endregion

		private void UCThis_Unloaded(object sender, RoutedEventArgs e)
		{
			DeactivateHooks();
		}

		private void CMDHardwareAcceleration(object sender, RoutedEventArgs e)
		{
			MessageBoxResult msgBoxResult;

			msgBoxResult = System.Windows.MessageBox.Show(LocalizationResources.QuestionHardwareAcceleration, LocalizationResources.Warning, System.Windows.MessageBoxButton.YesNo);
			if (msgBoxResult == MessageBoxResult.Yes)
			{
				// The hardware acceleration, Direct3D 9.3 and antialiasing settings all take the
				// same new value, derived only from the hardware acceleration setting; the menu
				// header then names the next action.
				bool newValue = !SettingsManager.AskForHardwareAcceleration;
				SettingsManager.AskForHardwareAcceleration = newValue;
				SettingsManager.AskForDirect3DLevel9_3 = newValue;
				SettingsManager.AskForAntiAliasing = newValue;

				MenuItemAcceleration.Header = newValue ? LocalizationResources.DisableHardwareAcceleration : LocalizationResources.EnableHardwareAcceleration;
			}
		}

		private void BatchStopButtonClick(object sender, RoutedEventArgs e)
		{
			// The prompt appears only while a batch is running; otherwise the click does nothing.
			if (UserMode.BatchModeIsRunning)
			{
				MessageBoxResult msgBoxResult = System.Windows.MessageBox.Show(LocalizationResources.AbortBatchMode, LocalizationResources.Warning, System.Windows.MessageBoxButton.YesNo);
				if (msgBoxResult == MessageBoxResult.Yes)
				{
					BatchMode.AbortProcess();
				}
			}
		}

		/// <summary>
		/// Propagate Core Computing switch state to UI
		/// </summary>
		/// <param name="args"></param>
		private void CoreComputingChanges(BoolEventArgs args)
		{
			if (args != null)
			{
				// The WPF control gets a WPF cursor while the hosted viewports get WinForms
				// cursors; the unfold viewport is skipped while its tab is hidden.
				this.Cursor = (args._bValue ? System.Windows.Input.Cursors.Wait : System.Windows.Input.Cursors.Arrow);
				if (DesignViewport != null)
					DesignViewport.Cursor = (args._bValue ? System.Windows.Forms.Cursors.WaitCursor : System.Windows.Forms.Cursors.Default);
				if (UnfoldViewport != null && UserMode.IsUnfoldTabVisible)
					UnfoldViewport.Cursor = (args._bValue ? System.Windows.Forms.Cursors.WaitCursor : System.Windows.Forms.Cursors.Default);
				if (ObjectSelectionViewport != null)
					ObjectSelectionViewport.Cursor = (args._bValue ? System.Windows.Forms.Cursors.WaitCursor : System.Windows.Forms.Cursors.Default);
			}
		}

		private void MenuItemOptions_Click(object sender, RoutedEventArgs e)
		{
			// Shown modally, so the handler waits until the options window closes.
			WOptions win = new WOptions();
			if (win != null)
				win.ShowDialog();
		}

		private void _currentUC_LTRToolbarIconsVisibilityChanged(ToolbarVisibilityEventArgs e)
		{
			// The visibility code drives the toolbar. Code 1 enables all nine buttons, code 2
			// enables only unfold, delete and measure, and any other value disables them all.
			// Enabled buttons have opacity 1 and disabled ones 0.5. With code 2 in DEFAULT mode,
			// for example, Pull is disabled at 0.5 while Unfold stays enabled at 1. Modes other
			// than DEFAULT and QuotationMode leave the toolbar untouched.
			if (SettingsManager._eLufMode == LufMode.DEFAULT)
			{
				// Pull toolbar button
				BtnPull.IsEnabled = (e.visibility == 1);
				BtnEdit.IsEnabled = (e.visibility == 1);
				BtnCornersEditing.IsEnabled = (e.visibility == 1);
				BtnNotch.IsEnabled = (e.visibility == 1);
				BtnTrim.IsEnabled = (e.visibility == 1);
				BtnHole.IsEnabled = (e.visibility == 1);
				BtnUnfold.IsEnabled = (e.visibility == 1 || e.visibility == 2);
				BtnDelete.IsEnabled = (e.visibility == 1 || e.visibility == 2);
				BtnMeasure.IsEnabled = (e.visibility == 1 || e.visibility == 2);

				// Toolbar button appearance
				BtnPull.Opacity = (e.visibility == 1) ? 1 : 0.5;
				BtnEdit.Opacity = (e.visibility == 1) ? 1 : 0.5;
				BtnCornersEditing.Opacity = (e.visibility == 1) ? 1 : 0.5;
				BtnNotch.Opacity = (e.visibility == 1) ? 1 : 0.5;
				BtnTrim.Opacity = (e.visibility == 1) ? 1 : 0.5;
				BtnHole.Opacity = (e.visibility == 1) ? 1 : 0.5;
				BtnUnfold.Opacity = (e.visibility == 1 || e.visibility == 2) ? 1 : 0.5;
				BtnDelete.Opacity = (e.visibility == 1 || e.visibility == 2) ? 1 : 0.5;
				BtnMeasure.Opacity = (e.visibility == 1 || e.visibility == 2) ? 1 : 0.5;
			}
			else if (SettingsManager._eLufMode == LufMode.QuotationMode)
			{
				// Pull toolbar button
				BtnPull.IsEnabled = false;
				BtnEdit.IsEnabled = false;
				BtnCornersEditing.IsEnabled = false;
				BtnNotch.IsEnabled = false;
				BtnTrim.IsEnabled = false;
				BtnHole.IsEnabled = false;
				BtnUnfold.IsEnabled = (e.visibility == 1 || e.visibility == 2);
				BtnDelete.IsEnabled = false;
				BtnMeasure.IsEnabled = (e.visibility == 1 || e.visibility == 2);

				// Toolbar button appearance
				BtnPull.Opacity = 0.5;
				BtnEdit.Opacity = 0.5;
				BtnCornersEditing.Opacity = 0.5;
				BtnNotch.Opacity = 0.5;
				BtnTrim.Opacity = 0.5;
				BtnHole.Opacity = 0.5;
				BtnUnfold.Opacity = (e.visibility == 1 || e.visibility == 2) ? 1 : 0.5;
				BtnDelete.Opacity = 0.5;
				BtnMeasure.Opacity = (e.visibility == 1 || e.visibility == 2) ? 1 : 0.5;
			}
		}

		private void OnMouseEnterSPCornersEditing(object sender, MouseEventArgs e)
		{
			// Starts a one-shot 600 ms timer, since a period of -1 means no repeat. The callback
			// runs on a thread-pool thread, so it posts back to the dispatcher. There the panel is
			// shown only if the flag is still set, meaning the mouse has not left in the meantime.
			if (!_bTempoSPCornerEditing)
			{
				_bTempoSPCornerEditing = true;
				System.Threading.TimerCallback callback = null;
				if (callback == null)
				{
					callback = new System.Threading.TimerCallback((object o) =>
					{
						this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(delegate
						{
							if (_bTempoSPCornerEditing)
							{
								DisplaySPCornersEditing(true);
								_bTempoSPCornerEditing = false;
							}
						}));
					});
				}
				new System.Threading.Timer(callback, null, 600, -1);
			}
		}

		private void OnMouseLeaveSPCornersEditing(object sender, MouseEventArgs e)
		{
			// Leaving the panel hides it and restores the toolbar; leaving the button below only
			// cancels a pending display.
			_bTempoSPCornerEditing = false;
			DisplaySPCornersEditing(false);
		}

		private void OnMouseLeaveCornersEditing(object sender, MouseEventArgs e)
		{
			_bTempoSPCornerEditing = false;
		}

		/// <summary>
		/// Showing the corners panel disables all nine toolbar buttons at opacity 0.25. Hiding it
		/// replays visibility code 1, which restores the fully enabled DEFAULT state whatever the
		/// toolbar showed before; in quotation mode only unfold and measure come back enabled.
		/// </summary>
		private void DisplaySPCornersEditing(bool bVisible)
		{
			if (bVisible)
			{
				// Display corners editing methods
				SPCornersEditing.Visibility = Visibility.Visible;

				// Grayed corner editing button
				BtnPull.IsEnabled = false;
				BtnEdit.IsEnabled = false;
				BtnCornersEditing.IsEnabled = false;
				BtnNotch.IsEnabled = false;
				BtnTrim.IsEnabled = false;
				BtnHole.IsEnabled = false;
				BtnUnfold.IsEnabled = false;
				BtnDelete.IsEnabled = false;
				BtnMeasure.IsEnabled = false;

				// Toolbar button appearance
				BtnPull.Opacity = 0.25;
				BtnEdit.Opacity = 0.25;
				BtnCornersEditing.Opacity = 0.25;
				BtnNotch.Opacity = 0.25;
				BtnTrim.Opacity = 0.25;
				BtnHole.Opacity = 0.25;
				BtnUnfold.Opacity = 0.25;
				BtnDelete.Opacity = 0.25;
				BtnMeasure.Opacity = 0.25;
			}
			else
			{
				// Hide corners editing methods
				SPCornersEditing.Visibility = Visibility.Collapsed;

				// Restore corner editing state
				ToolbarVisibilityEventArgs args = new ToolbarVisibilityEventArgs();
				args.visibility = 1;
				_currentUC_LTRToolbarIconsVisibilityChanged(args);
			}
		}

		private void MenuItemPrinting_Click(object sender, RoutedEventArgs e)
		{
			WPrinting win = new WPrinting();
			if (win != null)
				win.ShowDialog();
		}

		/// <summary>
		/// Yellow marks an active toggle; _defaultBrush must already be captured, otherwise the
		/// background is set to null.
		/// </summary>
		void ChangeButtonVisualStyle(Button button, bool bEnable)
		{
			button.Background = bEnable ? Brushes.Yellow : _defaultBrush;
		}

		/// <summary>
		/// Part detection shows the tree view and enables the one-side button; without it the part
		/// detection view is shown and the one-side button is disabled.
		/// </summary>
		private void ChangeOSDisplayModeButtonVisualStyle(bool bPartDetectionEnable)
		{
			if (bPartDetectionEnable)
			{
				TreeViewViewbox.Visibility = Visibility.Visible;
				PartDetectionViewBox.Visibility = Visibility.Collapsed;
				BtnOneSide.IsEnabled = true;
			}
			else
			{
				TreeViewViewbox.Visibility = Visibility.Collapsed;
				PartDetectionViewBox.Visibility = Visibility.Visible;
				BtnOneSide.IsEnabled = false;
			}
		}

		private void BtnMeasure_Click(object sender, RoutedEventArgs e)
		{
			DesignViewport.MeasureModeButton();
		}

		/// <summary>
		/// Maps a button name sent by a viewport to its toolbar button and side panel. The panel is
		/// shown or hidden with bEnable, and the button is then highlighted or restored. Unknown
		/// names change nothing. ClipPlane and PartDetection leave the button null, so no highlight
		/// is applied for them.
		/// </summary>
		private void ButtonChanged(string sButtonName, bool bEnable)
		{
			Button button = null;
			if (sButtonName == "Pull")
			{
				button = BtnPull;
			}
			else if (sButtonName == "Edit")
			{
				button = BtnEdit;
				// The edit panel is loaded on every call, including when it is being hidden.
				UCEditGeometry.Load();
				UCEditGeometry.Visibility = bEnable? Visibility.Visible:Visibility.Collapsed;
			}
			else if (sButtonName == "CornersEditing")
			{
				button = BtnCornersEditing;
			}
			else if (sButtonName == "Notch")
			{
				button = BtnNotch;
			}
			else if (sButtonName == "Trim")
			{
				button = BtnTrim;
			}
			else if (sButtonName == "Hole")
			{
				button = BtnHole;

				UCHole.Visibility = bEnable ? Visibility.Visible : Visibility.Collapsed;
			}
			else if (sButtonName == "Delete")
			{
				button = BtnDelete;
			}
			else if (sButtonName == "UCDMeshMeasure")
			{
				UCMeshMeasureOptionsFOLD.Load();
				button = BtnMeasure;
				UCMeshMeasureOptionsFOLD.Visibility = bEnable ? Visibility.Visible : Visibility.Collapsed;
			}
			else if (sButtonName == "UCOSMeshMeasure")
			{
				UCMeshMeasureOptionsOS.Load();
				button = BtnMeshMeasure;
				UCMeshMeasureOptionsOS.Visibility = bEnable ? Visibility.Visible : Visibility.Collapsed;
			}
			else if (sButtonName == "OneSide")
			{
				button = BtnOneSide;
				if (bEnable)
				{
					// The one-side panel is loaded and reset only when it is enabled; disabling
					// just swaps the visibility back.
					UCOneSide.Load();
					UCObjectSelection.Visibility = Visibility.Collapsed;
					UCOneSide.ResetGUI();
					UCOneSide.Visibility = Visibility.Visible;
				}
				else
				{
					UCObjectSelection.Visibility = Visibility.Visible;
					UCOneSide.Visibility = Visibility.Collapsed;
				}
			}
			else if (sButtonName == "WeldingMode")
			{
				button = BtnWeldingMode;
				if (bEnable)
				{
					UCObjectSelection.UCWeldingMode.Load();
					UCObjectSelection.UCWeldingMode.ResetGUI();
					UCObjectSelection.MainOptions.Visibility = Visibility.Collapsed;
					UCObjectSelection.UCWeldingMode.Visibility = Visibility.Visible;
				}
				else
				{
					UCObjectSelection.UCWeldingMode.Visibility = Visibility.Collapsed;
					UCObjectSelection.MainOptions.Visibility = Visibility.Visible;
				}
			}
			else if (sButtonName == "ClipPlane")
			{
				// The clip plane button is set by its own method	
			}
			else if (sButtonName == "ProtectiveFilm_UCD")
			{
				button = BtnProtectiveFilm_UCD;
			}
			else if (sButtonName == "ProtectiveFilm_UCOS")
			{
				button = BtnProtectiveFilm_UCOS;
			}
			else if (sButtonName == "PartDetection")
			{
				UCObjectSelection.ModifyGUIPartDetection();
				ChangeOSDisplayModeButtonVisualStyle(bEnable);
			}

			if (button != null)
			{
				ChangeButtonVisualStyle(button, bEnable);
			}
		}


		private void BtnMeshMeasure_Click(object sender, RoutedEventArgs e)
		{
			ObjectSelectionViewport.MeasureModeButton();
		}

		private void ButtonMeshMeasureChanged(bool bEnable)
		{
			// Unlike ButtonChanged, these single-purpose helpers also change panel or button
			// visibility without loading anything.
			ChangeButtonVisualStyle(BtnMeshMeasure, bEnable);
			UCMeshMeasureOptionsOS.Visibility = bEnable ? Visibility.Visible : Visibility.Collapsed;
		}

		private void ButtonDeleteChanged(bool bEnable)
		{
			ChangeButtonVisualStyle(BtnDelete, bEnable);
			BtnDelete.Visibility = bEnable ? Visibility.Visible : Visibility.Collapsed;
		}

		private void BtnClipPlane_Click(object sender, RoutedEventArgs e)
		{
			ObjectSelectionViewport.ClipPlaneButton(false);
			// The menu item's bold weight is toggled on each click, independently of the
			// viewport's clip plane state.
			MenuItemClipPlane.FontWeight = (MenuItemClipPlane.FontWeight == FontWeights.Normal) ? FontWeights.Bold : FontWeights.Normal;
		}

		private void BtnEditGeometry_Click(object sender, RoutedEventArgs e)
		{
			// Edit geometry is a toggle held by the object selection viewport, which must already
			// be loaded; the panel swap and the bold menu item follow the new value.
			bool bEditGeometry = !VPObjectSelection.EditGeometryMode;
			VPObjectSelection.EditGeometryMode = bEditGeometry;

			if (bEditGeometry)
			{
				UCObjectSelection.EditGeometry.Visibility = Visibility.Visible;
				UCObjectSelection.MainOptions.Visibility = Visibility.Collapsed;
				VPObjectSelection.UpdateStatusBar();
			}
			else
			{
				UCObjectSelection.EditGeometry.Visibility = Visibility.Collapsed;
				UCObjectSelection.MainOptions.Visibility = Visibility.Visible;
			}
			MenuItemEditGeometry.FontWeight = (bEditGeometry == true) ? FontWeights.Bold : FontWeights.Normal;
		}

		private void BtnProtectiveFilm_UCD_Click(object sender, RoutedEventArgs e)
		{
			DesignViewport.ProtectiveFilmButton();
		}

		private void BtnProtectiveFilm_UCOS_Click(object sender, RoutedEventArgs e)
		{
			ObjectSelectionViewport.ProtectiveFilmButton();
		}

		private void BtnOneSideMode_Click(object sender, RoutedEventArgs e)
		{
			ObjectSelectionViewport.OneSideModeButton();
		}

		private void ButtonOneSideChanged(bool bEnable)
		{
			ChangeButtonVisualStyle(BtnOneSide, bEnable);
			if (bEnable)
			{
				UCObjectSelection.Visibility = Visibility.Collapsed;
				UCOneSide.ResetGUI();
				UCOneSide.Visibility = Visibility.Visible;
			}
			else
			{
				UCObjectSelection.Visibility = Visibility.Visible;
				UCOneSide.Visibility = Visibility.Collapsed;
			}
		}

		private void BtnPartDetectionClick(object sender, RoutedEventArgs e)
		{
			// Does nothing until the object selection viewport has been loaded.
			if (ObjectSelectionViewport != null)
				ObjectSelectionViewport.OSDisplayModeButton(0);
		}

		private void MenuItemAcceleration_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			bool hardwareAccelerationSetting = SettingsManager.AskForHardwareAcceleration;

			// The header is refreshed whenever the item's visibility changes, so it reflects the
			// current setting each time the menu opens.
			MenuItemAcceleration.Header = hardwareAccelerationSetting ? LocalizationResources.DisableHardwareAcceleration : LocalizationResources.EnableHardwareAcceleration;
		}

		private void BTnFirstFile_Click(object sender, RoutedEventArgs e)
		{
			QuotationMode.LoadFirstFile();
		}

		private void BTnPreviousFile_Click(object sender, RoutedEventArgs e)
		{
			QuotationMode.LoadPreviousFile();
		}

		private void BTnNextFile_Click(object sender, RoutedEventArgs e)
		{
			QuotationMode.LoadNextFile();
		}

		private void BtnCurrentAndNextFile_Click(object sender, RoutedEventArgs e)
		{
			QuotationMode.ProcessCurrentAndNextFile();
		}

		private void BtnMultiFilesExit_Click(object sender, RoutedEventArgs e)
		{
			// Hides the multi-file panel through the same handler the viewport uses, then returns
			// to DEFAULT mode.
			VisibilityEventArgs args = new VisibilityEventArgs();
			args.visibility = false;
			UpdateMulti3DFilesVisibility(args);
			SettingsManager._eLufMode = LufMode.DEFAULT;
		}

		private void UpdateQuotationCounter(object sender, System.EventArgs e)
		{
			// The shown position is one-based. With 5 files and index 0 the text is "1 / 5", first
			// and previous are disabled and next is enabled; at index 4 it shows "5 / 5" and next
			// is disabled. Process-current-and-next is always enabled.
			int iCount = QuotationMode._lFileNames.Count;
			int iCurrent = QuotationMode._iCurrentFileIndex + 1;
			QuotationCounter.Text = iCurrent.ToString() + " / " + iCount.ToString();
			BTnFirstFile.IsEnabled = (iCurrent > 1);
			BTnFirstFile.Opacity = (iCurrent > 1) ? 1 : 0.5;
			BTnPreviousFile.IsEnabled = (iCurrent > 1);
			BTnPreviousFile.Opacity = (iCurrent > 1) ? 1 : 0.5;
			BTnNextFile.IsEnabled = (iCurrent < iCount);
			BTnNextFile.Opacity = (iCurrent < iCount) ? 1 : 0.5;
			BTnProcessCurrentAndNext.IsEnabled = true;
			BTnProcessCurrentAndNext.Opacity = 1;
		}

		private void UpdateQuotationPause(BoolEventArgs args)
		{
			// An active pause colours the button orange (255, 127, 0); the end of the pause
			// restores _defaultBrush.
			if (args._bValue)
			{
				SolidColorBrush brush = new SolidColorBrush();
				brush.Color = Color.FromRgb(255, 127, 0);
				BTnProcessCurrentAndNext.Background = brush;
			}
			else
			{
				BTnProcessCurrentAndNext.Background = _defaultBrush;
			}
		}

		private void UpdateMulti3DFilesVisibility(VisibilityEventArgs args)
		{
			// Showing hides the main menu and shows the quotation-style panel and the exit button;
			// hiding brings the menu back and collapses the panel.
			if (args.visibility)
			{
				this.MainMenu.Visibility = Visibility.Collapsed;
				this.DEVID_D_Panel.Visibility = Visibility.Visible;
				this.BTnMultiFilesExit.Visibility = Visibility.Visible;
			}
			else
			{
				this.MainMenu.Visibility = Visibility.Visible;
				this.DEVID_D_Panel.Visibility = Visibility.Collapsed;
			}
		}

		private void UpdateBatchModeVisibility(VisibilityEventArgs args)
		{
			// Batch mode swaps each tab's normal button panel for its stop button, which hides the
			// three panels and shows the three stop buttons, or the reverse.
			Visibility vsBackButton = args.visibility ? Visibility.Visible : Visibility.Collapsed;
			Visibility vsNormalButton = args.visibility ? Visibility.Collapsed : Visibility.Visible;

			SPDesignButtons.Visibility = vsNormalButton;
			SPUnfoldButtons.Visibility = vsNormalButton;
			SPOSButtons.Visibility = vsNormalButton;

			BtnBatchStop1.Visibility = vsBackButton;
			BtnBatchStop2.Visibility = vsBackButton;
			BtnBatchStop3.Visibility = vsBackButton;

		}

		private void UCTrimMode_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Each mode panel is loaded every time it becomes visible, not only the first time.
			if (e.NewValue != null && ((bool)e.NewValue))
			{
				UCTrimMode.Load();
			}
		}

		private void UCHole_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (e.NewValue != null && ((bool)e.NewValue))
			{
				// The hole panel also asks the view model to initialise hole design each time it
				// is shown.
				MainVM.Init_UCHoleDesign();
				UCHole.Load();
			}
		}

		private void UCProfilMode_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (e.NewValue != null && ((bool)e.NewValue))
			{
				UCProfilMode.Load();
			}
		}

		private void UCDesignMode_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (e.NewValue != null && ((bool)e.NewValue))
			{
				UCDesignMode.Load();
			}
		}

		private void UCStartMode_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (e.NewValue != null && ((bool)e.NewValue))
			{
				UCStartMode.Load();
			}
		}

		private void MenuItemLoad_Click(object sender, RoutedEventArgs e)
		{
			Load_UCOS();
		}

		private void MenuItemOpenForPreview_Click(object sender, RoutedEventArgs e)
		{
			Load_UCOS();
		}

		private void MenuItemRecentFilePath_Click(object sender, RoutedEventArgs e)
		{
			Load_UCOS();
			// The view model command receives both the menu item and its Tag, which carries the
			// recent file entry.
			MainVM.CMDOpenRecent.Execute(new Tuple<object, object>(sender, ((MenuItem)sender).Tag));
		}

		private void _Import3DFile(StringEventArgs eventArgs)
		{
			// A null path is ignored; otherwise the object selection viewport is loaded and its
			// tab selected before the import starts.
			if (eventArgs._sValue != null)
			{
				Load_UCOS();
				ObjectSelectionViewportTab.IsSelected = true;
				MainVM.currentUC_OS.Import3DFile(eventArgs._sValue, true);
			}
		}

		private void _Import3DFileList(ListStringEventArgs eventArgs)
		{
			if (eventArgs._sValue != null)
			{
				Load_UCOS();
				ObjectSelectionViewportTab.IsSelected = true;
				// A list of files is always imported through BatchMode, even when it has one
				// entry.
				BatchMode.Init(MainVM.currentUC_OS, true);
				BatchMode.ImportMultiFiles(eventArgs._sValue, MainVM.currentUC);
			}
		}

		private void _Import3DProfiles()
		{
			Load_UCOS();
			ObjectSelectionViewportTab.IsSelected = true;
			MainVM.currentUC_OS.Import3DProfiles();
		}

		private void BtnWeldingMode_Click(object sender, RoutedEventArgs e)
		{
			if (ObjectSelectionViewport != null)
				ObjectSelectionViewport.WeldingModeButton();
		}

		private void MenuItemOjectListDisplay_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// The header names the other display mode, the one a click switches to.
			MenuItemOjectListDisplay.Header = (SettingsManager.OSDisplayMode == ObjectSelectionDisplayMode.PARTS_DETECT_VIEW ? LocalizationResources.ToolTip_TreeView : LocalizationResources.ToolTip_PartsDetection);
		}

		private void MenuItemOjectListDisplay_Click(object sender, RoutedEventArgs e)
		{
			// Acts exactly like the part detection button, with null sender and arguments.
			BtnPartDetectionClick(null, null);
		}
		#endregion //private methods
	}
}
