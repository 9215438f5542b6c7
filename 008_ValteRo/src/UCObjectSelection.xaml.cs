/*
 * Provides the WPF side panel for object selection and part detection, linking a viewport control
 * and a view model to its own controls. Load builds the XAML tree, takes the view model and its
 * viewport, subscribes to their events, and reads saved options from the registry and settings.
 * Selection then flows both ways between the viewport and the part-detection grid, and the shared
 * ObjectSelection.IsWorking flag stops the two directions from feeding back into each other. The
 * main material and tone combos write their choice to the rows of the part detection tree. The
 * per-row combos copy the current row's choice to the other selected rows, and a static reentry
 * flag guards that copying. The grouping and sorting set on the grid's default collection view
 * decide how parts are listed when exported or returned by GetOrderedListOfParts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using RegistryManager = Common.RegistryManager;
using UnfoldFileFormat;
using UnfoldFileFormat.Threading;
using UnfoldSettings;
using DraleRix;
using RalnefenUnfoldCore;
using CysaDex;
using App = UnfoldSettings;

namespace ValteRo
{
	/// <summary>
	/// Logique d'interaction pour UCObjectSelection.xaml
	/// </summary>
	public partial class UCObjectSelection : UserControl
	{
		/// <summary>
		/// Viewport control taken from the view model's currentUC_OS in Load. It stays null until
		/// Load runs with a usable view model, so most handlers below check it first and do nothing
		/// before then.
		/// </summary>
		private UCFObjectSelection _viewport;
		/// <summary>
		/// View model reached through the DataContext set in Load. It is null in design mode, or
		/// when the locator's object is not a ViewModelLogic.
		/// </summary>
		private ViewModelLogic _MainVM;
		/// <summary>
		/// Set to true while UpdateMainMaterialEntrySelection moves the main type and tone combos
		/// itself. The combos' SelectionChanged handlers check it, so that this sync does not
		/// rewrite every row's material a second time.
		/// </summary>
		private bool _bDoNotChangeMaterialForParts;

		/// <summary>
		/// Static, so it is shared by every instance. The per-row combo handlers change properties
		/// of other selected rows, and those changes can raise the same handlers again. While the
		/// flag is true, those nested calls skip their work.
		/// </summary>
		private static bool bIsProcessingMultipleSelectionOnComboboxes;

		/// <summary>
		/// Makes Load run only once. The constructor sets it to false, and the end of Load sets it
		/// to true whether or not the design-mode branch ran.
		/// </summary>
		public bool _isLoaded;

		/// <summary>
		/// Builds the control and wires it. InitializeComponent is called here and not in the
		/// constructor, so the named XAML controls are null until the first call to Load.
		/// </summary>
		public void Load()
		{
			// A second call returns at once. Without this check, the XAML tree would be built
			// again and every event handler would be subscribed twice, so each event would run its
			// handler twice.
			if (_isLoaded) { return; }
			InitializeComponent();
			
			// In the designer only the XAML tree is built: no view model, no event wiring and no
			// registry reads.
			if (!DesignerProperties.GetIsInDesignMode(this))
			{
                ViewModelLocator locator = new ViewModelLocator();
				this.DataContext = locator.ViewModelLogicSettings;
				_MainVM = this.DataContext as ViewModelLogic;
				_bDoNotChangeMaterialForParts = false;

				if (_MainVM != null)
				{
					// till galvalia database has not been read
					if ((App.ApplicationContext.CallerApp == null) && (SettingsManager._lMaterialSettings.Count == 0))
					{
						// The material settings are read synchronously only when there is no
						// caller application and the list is still empty. The material list
						// returned through the out parameter is not kept.
						SettingsManager._lMaterialSettings = MaterialSettingsManager.ReadMaterialSettings(out List<TMaterial> materialList);
					}

					// From here on _viewport is set, so the handlers' null checks on it pass.
					_viewport = _MainVM.currentUC_OS;

					// Static event: each transformation change from the manipulator goes to
					// ObjectTransformationCoeffChanged, which fills the nine translation, rotation
					// and scale boxes.
					CustomObjectManipulatorWithSurfaces.ObjectTransformationCoeffEH += new ObjectTransformationCoeffEventHandler(ObjectTransformationCoeffChanged);

					SettingsManager.PD_Main_MaterialSettingsChanged += new SettingsManager.MaterialSettingsEventHandler(PD_Main_MaterialEntriesChanged);
					_viewport.PartDetectionNextItemAfterDeleteChanged += new EventHandler(SelectPartDetectNextItemAfterDelete);
					_viewport.ViewportSelectionChanged += new ViewportSelectionEventHandler(ViewportSelectionChanged);
					_viewport.DisplaySelectedEntityOnlyChanged += DisplaySelectedEntityOnlyChanged;
					_MainVM.UpdateMainMaterialEntrySelection += new ViewModelLogic.MaterialSettingsEventHandler(UpdateMainMaterialEntrySelection);
                    _MainVM.ApplyProductFilteringIfNecessary += new ViewModelLogic.MaterialSettingsEventHandler(ApplyProductFilteringIfNecessary);
					// In demo import mode the export button is disabled and drawn at half opacity.
					// BtnExportDataGrid_Click and GetOrderedListOfParts also check this mode.
					if (ProcSurfaceObjectList.IsInImport3D_DEMO())
					{ BtnExportDataGrid.IsEnabled = false; BtnExportDataGrid.Opacity = 0.5; }

					PD_CBAutoRepair.IsChecked = App.UserMode.UseAutoRepair;
					int iValue;
                    // iValue is reused for several registry keys. When a value does not parse,
                    // TryParse sets iValue to 0, so a box is checked only when the stored text
                    // parses to exactly 1.
                    int.TryParse(RegistryManager.RegistryMgr.GetParameter("UseBatch", "0", false), out iValue);
                    CBBatchProcessAll.IsChecked = iValue == 1;
                    int.TryParse(RegistryManager.RegistryMgr.GetParameter("LayOutTypeBatch", "0", false), out iValue);
                    PD_CBBatchMultiViews.IsChecked = iValue == 1;

                    PD_CBSuggestedRadius.SelectedIndex = App.UserMode.UseSuggestedRadius;
					PD_CBDisplaySelectedEntityOnly.IsChecked = ViewportManager.DisplaySelectedEntityOnly;
					PD_CBDisplaySelectedProductOnly.IsChecked = ViewportManager.DisplaySelectedProductOnly;
					// BlockColorization is read with "1" as its second argument, unlike the other
					// keys, which use "0".
					int.TryParse(RegistryManager.RegistryMgr.GetParameter("BlockColorization", "1", false), out iValue);
                    PD_CBBlockColorization.IsChecked = iValue == 1;

					// Waits for the material settings list to be filled. The loop sleeps the
					// calling thread one second at a time and stops as soon as the list has
					// entries or after 30 sleeps. For example, if entries appear during the third
					// sleep, iNum is 3 and the loop ends. If the list is already filled, the loop
					// does not run.
					bool bEndWhile = SettingsManager._lMaterialSettings.Count == 0;
					int iNum = 0;
					while(bEndWhile)
					{
						// Load touches WPF controls, so it runs on the UI thread, and the window
						// stays unresponsive for every second this sleep lasts.
						System.Threading.Thread.Sleep(1000);
						iNum++;
						bEndWhile = (SettingsManager._lMaterialSettings.Count == 0) && (iNum < 30);
					}
					
					SettingsManager.GetMaterialInfo(out bool isEnabled, out int iMaterialSettingIndex, out string sMaterialSettingName, out string iMaterialSettingToneName, out double fMaterialSettingThickness);
					this.BorderMaterials.Visibility = Visibility.Visible;

					this.PD_CheckBoxShowBoundingBox.IsChecked = SettingsManager.MeshMeasureOSShowBoundingBox;
					this.PD_TBBatchMinSize.Text = SettingsManager.BatchMinSize.ToString();
					// The main type and tone combos are given the view model as their DataContext.
					this.PD_MainMaterialTypeCombo.DataContext = _MainVM;
					this.PD_MainMaterialToneCombo.DataContext = _MainVM;
                    // The multi-view batch option is visible only when a caller application is
                    // present.
                    this.PD_CBBatchMultiViews.Visibility = App.ApplicationContext.CallerApp == null? Visibility.Collapsed : Visibility.Visible;
                }
			}
			_isLoaded = true;
        }

        /// <summary>
        /// Only resets the load flag. Building the controls and wiring the events wait until Load
        /// is called.
        /// </summary>
        public UCObjectSelection()
        {
            _isLoaded = false;
        }

        /// <summary>
        /// The auto-repair choice is written to the user mode only after Load has set _viewport, so
        /// toggles made before then are not stored.
        /// </summary>
        private void UseAutoRepairChecked(object sender, RoutedEventArgs e)
        {
            if (_viewport != null)
            {
                App.UserMode.UseAutoRepair = true;
            }
        }

        private void UseAutoRepairUnchecked(object sender, RoutedEventArgs e)
        {
            if(_viewport != null)
            {
                App.UserMode.UseAutoRepair = false;
            }
        }

        /// <summary>
        /// Sets the static ProcessAllObjects flag on UCFObjectSelection. Because it is static,
        /// every instance of that viewport control sees the same value.
        /// </summary>
        private void UseBatchChecked(object sender, RoutedEventArgs e)
        {
            if (_viewport != null)
            {
                UCFObjectSelection.ProcessAllObjects = true;
            }
        }


        /// <summary>
        /// Writes 0 or 1, the same values that Load reads from the registry key of the same name to
        /// set this checkbox.
        /// </summary>
        private void UseBatchMultiViewsUnchecked(object sender, RoutedEventArgs e)
        {
            if (_viewport != null)
            {
                SettingsManager.LayOutTypeBatch = 0;
            }
        }

        private void UseBatchMultiViewsChecked(object sender, RoutedEventArgs e)
        {
            if (_viewport != null)
            {
                SettingsManager.LayOutTypeBatch = 1;
            }
        }

        private void UseBatchUnchecked(object sender, RoutedEventArgs e)
        {
            if (_viewport != null)
            {
                UCFObjectSelection.ProcessAllObjects = false;
            }
        }

		/// <summary>
		/// Copies a selection made in the viewport into the grid. Each incoming name is reduced by
		/// StringProcess.GetBase and compared with each row's PartName. The first matching row is
		/// added, and names with no match are ignored. Because the grid selection is cleared first,
		/// it ends up holding exactly the matched rows. The work grows with the number of names
		/// times the number of rows.
		/// </summary>
		private void ViewportSelectionChanged(ListStringEventArgs args)
		{
			if (args._sValue != null)
			{
				// Clearing and adding rows raises DGPartDetection_SelectionChanged. That handler
				// uses SelectionTypeOS to decide whether to send the selection back to the
				// viewport.
				DGPartDetection.SelectedItems.Clear();
				foreach (string sData in args._sValue)
				{
					string sDataTmp = StringProcess.GetBase(sData);
					foreach (PartDetectionTreeItem item in DGPartDetection.Items)
					{
						if (item.PartName == sDataTmp)
						{
							DGPartDetection.SelectedItems.Add(item);
							break;
						}
					}
				}
				// Scrolls to the last row added, which belongs to the last matched name in the
				// incoming list.
				if (DGPartDetection.SelectedItems.Count > 0)
				{
					DGPartDetection.ScrollIntoView(DGPartDetection.SelectedItems[DGPartDetection.SelectedItems.Count - 1]);
				}
			}
		}

        /// <summary>
        /// The entity-only and product-only display options exclude each other. Checking one
        /// unchecks the other box before the new mode is sent to the viewport.
        /// </summary>
        private void DisplaySelectedEntityOnlyChecked(object sender, RoutedEventArgs e)
        {
            if (_viewport != null)
            {
                if (PD_CBDisplaySelectedProductOnly.IsChecked.Value)
                {
                    PD_CBDisplaySelectedProductOnly.IsChecked = false;
                }
                _viewport.SetDisplaySelectedEntityOnly(true);
            }
        }

        private void DisplaySelectedEntityOnlyUnchecked(object sender, RoutedEventArgs e)
        {
            if (_viewport != null)
            {
                _viewport.SetDisplaySelectedEntityOnly(false);
            }
        }

        /// <summary>
        /// Updates the checkbox from the viewport's own change of the entity-only display flag.
        /// </summary>
        private void DisplaySelectedEntityOnlyChanged(BoolEventArgs args)
        {
            PD_CBDisplaySelectedEntityOnly.IsChecked = args._bValue;
        }


        private void DisplaySelectedProductOnlyChecked(object sender, RoutedEventArgs e)
        {
            if (_viewport != null)
            {
                if (PD_CBDisplaySelectedEntityOnly.IsChecked.Value)
                {
                    PD_CBDisplaySelectedEntityOnly.IsChecked = false;
                }
                _viewport.SetDisplaySelectedProductOnly(true);
            }
        }

		/// <summary>
		/// Returns true when the grid's selected row and the given item have the same
		/// SelectedModel.Designation. Two different parts count as equal when their designations
		/// are equal. The result is false when no row is selected or when de is null.
		/// </summary>
		public bool Contains(object de)
		{
			if (null != this.DGPartDetection.SelectedItem && null != de)
			{
				var de1 = this.DGPartDetection.SelectedItem as PartDetectionTreeItem;
				var de2 = de as PartDetectionTreeItem;

				return de1.SelectedModel.Designation == de2.SelectedModel.Designation;
			}
			return false;
		}


		private void DisplaySelectedProductOnlyUnChecked(object sender, RoutedEventArgs e)
        {
            if (_viewport != null)
            {
                _viewport.SetDisplaySelectedProductOnly(false);
            }
        }

        private void BlockColorizationChecked(object sender, RoutedEventArgs e)
        {
            if (_viewport != null)
            {
                LaunchColorization(true);
            }
        }

        private void BlockColorizationUnchecked(object sender, RoutedEventArgs e)
        {
            if (_viewport != null)
            {
                LaunchColorization(false);
            }
        }

        /// <summary>
        /// Calls OnComputingChanges(true) before the viewport's colorization runs and
        /// OnComputingChanges(false) after it.
        /// </summary>
        private void LaunchColorization(bool bEnable)
        {
            App.UserMode.OnComputingChanges(true);
            _viewport.LaunchColorization(bEnable);
            App.UserMode.OnComputingChanges(false);
        }

        /// <summary>
        /// Each value is shown with two decimals and the invariant culture, so 12.3456 becomes
        /// "12.35" with a point as separator on every system locale.
        /// </summary>
        private void ObjectTransformationCoeffChanged(CustomTransformation e)
        {
            this.ObjectTransfTranX.Text = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.00}", e.TranslationX);
            this.ObjectTransfTranY.Text = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.00}", e.TranslationY);
            this.ObjectTransfTranZ.Text = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.00}", e.TranslationZ);

            this.ObjectTransfRotX.Text = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.00}", e.RotationX);
            this.ObjectTransfRotY.Text = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.00}", e.RotationY);
            this.ObjectTransfRotZ.Text = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.00}", e.RotationZ);

            this.ObjectTransfScaleX.Text = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.00}", e.ScaleX);
            this.ObjectTransfScaleY.Text = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.00}", e.ScaleY);
            this.ObjectTransfScaleZ.Text = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.00}", e.ScaleZ);
        }

        /// <summary>
        /// While ObjectSelection.IsWorking is true, the selection handlers triggered by
        /// SelectEntity or DisplayBlocks skip their work, and so does this one if it is raised
        /// again. The event arguments are never read, which lets the mouse-up handler pass null.
        /// </summary>
        private void TreeObjectSelection_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (sender != null && !ObjectSelection.IsWorking)
            {
                // The flag is shared with DGPartDetection_SelectionChanged and the material
                // handlers. It must be reset at the end, or those handlers will stay blocked.
                ObjectSelection.IsWorking = true;

                TreeView tvItems = sender as TreeView;
                if (tvItems.SelectedValue != null)
                {
                    TreeItem ti = tvItems.SelectedValue as TreeItem;
                    ObjectSelection.SelectEntity(ti);
                    _viewport.DisplayBlocks();
                }

                ObjectSelection.IsWorking = false;
            }
        }

		/// <summary>
		/// WPF raises SelectedItemChanged only when the selection changes. Calling the handler on
		/// mouse-up makes a click on the item that is already selected send it to the viewport
		/// again.
		/// </summary>
		private void TreeObjectSelection_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			TreeObjectSelection_SelectedItemChanged(sender, null);
		}

		/// <summary>
		/// Shows the batch checkbox and scrolls the newly selected tree item into view.
		/// </summary>
		private void treeView_Selected(object sender, RoutedEventArgs e)
        {
            CBBatchProcessAll.Visibility = Visibility.Visible;
            FrameworkElement feOrg = (FrameworkElement)e.OriginalSource;
            feOrg.TranslatePoint(new Point(0.0, 0.0), this.TreeObjectSelection);
            feOrg.BringIntoView();
        }

        private void SplitUpButtonClick(object sender, RoutedEventArgs e)
        {
            if (_viewport != null)
            {
                // Index mapping: 0 gives toSurfaces, 1 gives toObjects, 2 gives toFold, and any other
                // index, including -1 for no selection, gives toFoldParts.
                EntityLevelType enumType = SplitUpCombo.SelectedIndex < 2 ? (SplitUpCombo.SelectedIndex == 0 ? EntityLevelType.toSurfaces : EntityLevelType.toObjects) : (SplitUpCombo.SelectedIndex == 2 ? EntityLevelType.toFold : EntityLevelType.toFoldParts);
                // Applies the Explode edit to the viewport's selected objects at the level chosen
                // above.
                _viewport.EditSelectedObjects(EditingType.Explode, enumType);
            }
        }

        private void JoinButtonClick(object sender, RoutedEventArgs e)
        {
            if (_viewport != null)
            {
                // Only index 0 maps to toSurfaces; every other index, including no selection, gives
                // toFoldParts.
                EntityLevelType enumType = JoinCombo.SelectedIndex == 0 ? EntityLevelType.toSurfaces : EntityLevelType.toFoldParts;
                // Applies the Join edit to the viewport's selected objects at the level chosen
                // above.
                _viewport.EditSelectedObjects(EditingType.Join, enumType);
            }
        }

        private void AutoRepairButtonClick(object sender, RoutedEventArgs e)
        {
            if (_viewport != null)
            {
                // Auto-repair always runs at the fold-parts level, whatever the combos show.
                _viewport.EditSelectedObjects(EditingType.AutoRepair, EntityLevelType.toFoldParts);
            }
        }

        /// <summary>
        /// SaveTransformation is called both when a rotation box gains focus and when it loses
        /// focus, so it runs before and after each edit.
        /// </summary>
        private void ObjectTransfRotGotFocus(object sender, RoutedEventArgs e)
        {
            if (_viewport != null)
            {
                _viewport.SaveTransformation();
            }
        }

        private void ObjectTransfRotLostFocus(object sender, RoutedEventArgs e)
        {
            if (_viewport != null)
            {
                _viewport.SaveTransformation();
            }
        }

		/// <summary>
		/// Handles the mouse wheel for a tree or grid. It marks the original event handled and
		/// raises a new MouseWheel event on the control's logical parent. This lets an enclosing
		/// element handle the scrolling instead of the inner control. The Handled check means an
		/// event that is already handled is not forwarded again.
		/// </summary>
		private void TreeObjectSelection_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			if ((sender is TreeView) || (sender is DataGrid))
			{
				if (!e.Handled)
				{
					e.Handled = true;
					var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
					eventArg.RoutedEvent = MouseWheelEvent;
					eventArg.Source = sender;
					var parent = ((Control)sender).Parent as UIElement;
					parent.RaiseEvent(eventArg);
				}
			}
		}


		/// <summary>
		/// Stores the bounding-box choice in the settings that Load reads back into this checkbox,
		/// then updates the viewport.
		/// </summary>
		private void CheckBoxShowBoundingBox_Checked(object sender, RoutedEventArgs e)
		{
			SettingsManager.MeshMeasureOSShowBoundingBox = true;
			_viewport.ShowBoundingBox(true);
		}

		private void CheckBoxShowBoundingBox_Unchecked(object sender, RoutedEventArgs e)
		{
			SettingsManager.MeshMeasureOSShowBoundingBox = false;
			_viewport.ShowBoundingBox(false);
		}

		/// <summary>
		/// Any text change updates BatchMinSize from the text box and then calls
		/// UpdateComputeUnfold, so this runs after every keystroke. It reads PD_TBBatchMinSize
		/// whatever the sender is.
		/// </summary>
		private void TBBatchMinSize_TextChanged(object sender, TextChangedEventArgs e)
		{
			SettingsManager.BatchMinSize = StringProcess.GetDouble(this.PD_TBBatchMinSize.Text);
			ObjectSelection.UpdateComputeUnfold();
		}
		
		/// <summary>
		/// Does the same as TBBatchMinSize_TextChanged and reads the same text box.
		/// </summary>
		private void PD_TBBatchMinSize_TextChanged(object sender, TextChangedEventArgs e)
		{
			SettingsManager.BatchMinSize = StringProcess.GetDouble(this.PD_TBBatchMinSize.Text);
			ObjectSelection.UpdateComputeUnfold();
		}

		/// <summary>
		/// Handles selection changes in the grid. ObjectSelection.IsWorking stops this handler from
		/// running while another selection update is in progress. The direction in SelectionTypeOS
		/// decides whether rows are sent to the viewport or only scrolled into view.
		/// </summary>
		private void DGPartDetection_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (sender != null && !ObjectSelection.IsWorking)
			{
				ObjectSelection.IsWorking = true;

				// Only a selection made in the grid pushes the grid rows to the viewport; one
				// coming from the viewport only scrolls the row into view.
				if (ObjectSelection.SelectionTypeOS == SelectionType.GUItoViewport)
				{
					if (DGPartDetection.SelectedItems != null)
					{
						// The selected items are copied into a plain list before they are passed
						// to SelectEntities.
						var llpdti = new List<PartDetectionTreeItem>();
						foreach (PartDetectionTreeItem pdti in DGPartDetection.SelectedItems)
						{
							llpdti.Add(pdti);

						}
						// Only when SelectEntities returns 0 are the blocks redrawn and, if
						// protective film mode is active, that mode reloaded.
						if (ObjectSelection.SelectEntities(llpdti) == 0)
						{
							_viewport.DisplayBlocks();
							if (_viewport._protectiveFilmMode != null)
							{
								_viewport._protectiveFilmMode.Reload();
							}
						}
					}
				}
				else if (ObjectSelection.SelectionTypeOS == SelectionType.ViewportToGUI)
				{
					if (DGPartDetection.SelectedItem != null)
					{
						DGPartDetection.ScrollIntoView(DGPartDetection.SelectedItem);
					}
				}

				ObjectSelection.IsWorking = false;
			}
		}

		/// <summary>
		/// Switches the panel between the main layout and the part-detection grid according to
		/// OSDisplayMode. The part-detection view also sets EImport3DMode to Nothing. As a result,
		/// the From_PDM check below cannot apply in that view, so the processing grid and the
		/// materials border stay visible there.
		/// </summary>
		public void ModifyGUIPartDetection()
		{
			if (SettingsManager.OSDisplayMode == ObjectSelectionDisplayMode.PARTS_DETECT_VIEW)
			{
				this.SPMain.Visibility = Visibility.Collapsed;
				this.GPartDetection.Visibility = Visibility.Visible;

				this.CBBatchProcessAll.Visibility = Visibility.Collapsed;
				App.UserMode.EImport3DMode = ModeType.Nothing;
			}
			else
			{
				this.SPMain.Visibility = Visibility.Visible;
				this.GPartDetection.Visibility = Visibility.Collapsed;

				this.CBBatchProcessAll.Visibility = Visibility.Visible;
			}

			// In PDM import mode the unfold processing grid and the materials border are hidden.
			// In every other mode both are shown.
			if (App.UserMode.EImport3DMode == ModeType.From_PDM)
			{
				this.GridUnfoldProcessing.Visibility = Visibility.Collapsed;
				this.BorderMaterials.Visibility = Visibility.Collapsed;
			}
			else
			{
				this.GridUnfoldProcessing.Visibility = Visibility.Visible;
				this.BorderMaterials.Visibility = Visibility.Visible;
			}
		}


		/// <summary>
		/// Starts a full batch cycle on the viewport. FullCycle is set before BatchMode.Init and
		/// BatchMode.Process run.
		/// </summary>
		private void BtFullCyclePartDetection_Click(object sender, RoutedEventArgs e)
		{
			UCFObjectSelection.FullCycle = true;
			RalnefenUnfoldCore.BatchMode.Init(_viewport, false);
			RalnefenUnfoldCore.BatchMode.Process(_viewport);
		}

		private void PD_CB_UNFOLD_ALL_Checked(object sender, RoutedEventArgs e)
		{
			SetUnfoldAllCheckBoxState(true);
		}
		private void PD_CB_UNFOLD_ALL_Unchecked(object sender, RoutedEventArgs e)
		{
			SetUnfoldAllCheckBoxState(false);
		}
		/// <summary>
		/// Sets ComputeUnfold on every row of the view model's part detection tree. It does nothing
		/// before Load, or when the tree is null.
		/// </summary>
		private void SetUnfoldAllCheckBoxState(bool bValue)
		{
			if (_MainVM != null && _MainVM.PartDetectionTree != null)
			{
				foreach (PartDetectionTreeItem pdt in _MainVM.PartDetectionTree)
				{
					pdt.ComputeUnfold = bValue;
				}
			}
		}

		/// <summary>
		/// When more than one grid row is selected, copies the current row's ComputeUnfold to the
		/// other selected rows. For example, with three rows selected and the current row set to
		/// true, the other two become true. Rows are compared by PartName, so a selected row with
		/// the same PartName as the current row is skipped.
		/// </summary>
		private void SetUnfoldCheckBoxState(object sender, RoutedEventArgs e)
		{
			// Nothing happens for a single selection. A nested call raised by the property changes
			// below is skipped by the static flag.
			if (DGPartDetection.SelectedItems != null && DGPartDetection.SelectedItems.Count > 1 && !bIsProcessingMultipleSelectionOnComboboxes)
			{
				bIsProcessingMultipleSelectionOnComboboxes = true;
				PartDetectionTreeItem pdtiCur = DGPartDetection.CurrentItem as PartDetectionTreeItem;
				if (pdtiCur != null)
				{
					foreach (PartDetectionTreeItem pdti in DGPartDetection.SelectedItems)
					{
						if (pdti != null && pdti.PartName != pdtiCur.PartName)
						{
							pdti.ComputeUnfold = pdtiCur.ComputeUnfold;
						}
					}
				}
				bIsProcessingMultipleSelectionOnComboboxes = false;
			}
		}

		/// <summary>
		/// Applies the main material type to all rows. Each row gets the entry at the combo's index
		/// in its own MaterialEntries, so every row's list must have an entry at that index and
		/// must order materials the same way as the combo. Changes made by
		/// UpdateMainMaterialEntrySelection and changes during batch mode are skipped.
		/// </summary>
		private void PD_MainMaterialTypeCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Check for null reference
			if (_MainVM != null && _MainVM.PartDetectionTree != null && e != null && e.AddedItems.Count > 0 &&
				!App.UserMode.BatchModeIsRunning && !_bDoNotChangeMaterialForParts)
			{
				ObjectSelection.IsWorking = true;

				int idx = this.PD_MainMaterialTypeCombo.SelectedIndex;
				MaterialEntry em = e.AddedItems[0] as MaterialEntry;

				// update the properties
				foreach (PartDetectionTreeItem pdti in _MainVM.PartDetectionTree)
				{
					pdti.SelectedMaterialType = pdti.MaterialEntries[idx];
				}

				// IsWorking is cleared before the tone combo is reloaded. The tone handler skips
				// while IsWorking is true, so clearing it here lets the new tone selection be
				// applied to the rows.
				ObjectSelection.IsWorking = false;

				// Valider la combobox
				if (this.PD_MainMaterialToneCombo.SelectedIndex > -1)
				{
					this.PD_MainMaterialToneCombo.ItemsSource = em.MaterialTones;
					this.PD_MainMaterialToneCombo.SelectedIndex = 0;
				}
			}
		}
		
		/// <summary>
		/// The tree must have at least one row, because the sub-method reads row 0's material
		/// entries.
		/// </summary>
		private void PD_MainMaterialToneCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Check for null reference
			if (_MainVM != null && _MainVM.PartDetectionTree != null && e != null && e.AddedItems.Count > 0 &&
				!App.UserMode.BatchModeIsRunning && _MainVM.PartDetectionTree.Count > 0 && !ObjectSelection.IsWorking && !_bDoNotChangeMaterialForParts)
			{
				PD_MainMaterialToneCombo_SelectionChangedSub();
			}
		}

		/// <summary>
		/// Applies the main type and tone to the rows. The material entry is taken from row 0's
		/// MaterialEntries at the type combo's index. The view model's selected entry and tone are
		/// assigned only when they differ from the current values.
		/// </summary>
		private void PD_MainMaterialToneCombo_SelectionChangedSub()
		{
			ObjectSelection.IsWorking = true;

			int iMaterialIdx = this.PD_MainMaterialTypeCombo.SelectedIndex;
			int iMaterialToneIdx = this.PD_MainMaterialToneCombo.SelectedIndex;

			if (iMaterialIdx > -1 && iMaterialToneIdx > -1)
			{
				var mtiTmp = this._MainVM.PartDetectionTree[0];
				var me = mtiTmp.MaterialEntries[iMaterialIdx];
				if (this._MainVM.MaterialEntrySelected != me)
				{
					this._MainVM.MaterialEntrySelected = me;
				}
				var mte = me.MaterialTones[iMaterialToneIdx];
				if (mte != this._MainVM.MaterialToneEntrySelected)
				{
					this._MainVM.MaterialToneEntrySelected = me.MaterialTones[iMaterialToneIdx];
				}

				string currentMaterialName = _MainVM.PartDetectionTree[0].MaterialEntries[iMaterialIdx].MaterialName;
				// Rows with no material get both the material at that index and the tone index.
				// Rows whose material has the same name as the chosen one get only the tone index.
				// Rows with any other material are left alone. For example, with rows A (none), B
				// (material M) and C (material N), choosing M with tone 2 gives A M/2 and B tone
				// 2, and leaves C unchanged.
				foreach (PartDetectionTreeItem pdti in _MainVM.PartDetectionTree)
				{
					if (pdti.SelectedMaterialType == null)
					{
						pdti.SelectedMaterialType = pdti.MaterialEntries[iMaterialIdx];
						pdti.SelectedMaterialToneIndex = iMaterialToneIdx;
					}
					else if (pdti.SelectedMaterialType.MaterialName == currentMaterialName)
					{
						pdti.SelectedMaterialToneIndex = iMaterialToneIdx;
					}
				}
			}

			ObjectSelection.IsWorking = false;
		}


		/// <summary>
		/// Lets a letter key jump to the first model whose Designation starts with the key's name,
		/// ignoring case. The name comes from Key.ToString(), which is "A" for the A key but "D1"
		/// or "NumPad1" for digit keys, so a digit key matches only text that starts with those
		/// names.
		/// </summary>
		private void PD_ModelCombo_KeyDown(object sender, KeyEventArgs e)
		{
			// Check for null reference
			if (e != null)
			{
				var comboBox = sender as ComboBox;

				// Trying to find the first item in the list starting with 
				// the pressed key
				var q = comboBox.Items.Cast<ProductTemplateEntry>();
				var nextIndex = q.FirstOrDefault(i => i.Designation.StartsWith(e.Key.ToString(), true, System.Globalization.CultureInfo.InvariantCulture));

				if (nextIndex != null)
				{
					comboBox.SelectedItem = nextIndex;
				}
			}
		}
		/// <summary>
		/// Key-jump for tones, matched against MaterialToneName under the same rules as the model
		/// combo.
		/// </summary>
		private void PD_MainMaterialToneCombo_KeyDown(object sender, KeyEventArgs e)
		{
			// Check for null reference
			if (e != null)
			{
				var comboBox = sender as ComboBox;

				// Trying to find the first item in the list starting with 
				// the pressed key
				var q = comboBox.Items.Cast<MaterialToneEntry>();
				var nextIndex = q.FirstOrDefault(i => i.MaterialToneName.StartsWith(e.Key.ToString(), true, System.Globalization.CultureInfo.InvariantCulture));

				if (nextIndex != null)
				{
					comboBox.SelectedItem = nextIndex;
				}
			}
		}
		/// <summary>
		/// Key-jump for material types, matched against MaterialName under the same rules as the
		/// model combo.
		/// </summary>
		private void PD_MainMaterialTypeCombo_KeyDown(object sender, KeyEventArgs e)
		{
			// Check for null reference
			if (e != null)
			{
				var comboBox = sender as ComboBox;

				// Trying to find the first item in the list starting with 
				// the pressed key
				var q = comboBox.Items.Cast<MaterialEntry>();
				var nextIndex = q.FirstOrDefault(i => i.MaterialName.StartsWith(e.Key.ToString(), true, System.Globalization.CultureInfo.InvariantCulture));

				if (nextIndex != null)
				{
					comboBox.SelectedItem = nextIndex;
				}
			}
		}


		private void DGPartDetection_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			// Any mouse press on the grid switches the shared selection type to grid-to-viewport
			// selection, which DGPartDetection_SelectionChanged relies on.
			ObjectSelection.SelectionTypeOS = SelectionType.GUItoViewport;
		}


		/// <summary>
		/// Brings the main combos in line with the view model's selected material and tone, then
		/// re-applies them to the rows only when all rows already agree. The flag set here keeps
		/// the combos' own SelectionChanged handlers from rewriting rows during this sync. Nothing
		/// happens when the combos have no items source or when row 0 has no material.
		/// </summary>
		private void UpdateMainMaterialEntrySelection(MaterialSettingsEventArgs e)
		{
			if (e != null && this.PD_MainMaterialTypeCombo.ItemsSource != null &&
				_MainVM.PartDetectionTree != null && _MainVM.PartDetectionTree.Count > 0 && _MainVM.PartDetectionTree[0].SelectedMaterialType != null)
			{
				this._bDoNotChangeMaterialForParts = true;

				bool bIsOK = true;
				MaterialEntry me = _MainVM.PartDetectionTree[0].SelectedMaterialType;
				int iTone = _MainVM.PartDetectionTree[0].SelectedMaterialToneIndex;
				// bIsOK is true only when every row has the same material name and tone index as
				// the first row. A row with a null material counts as a different material.
				for (int i = 0; i < _MainVM.PartDetectionTree.Count; i++)
				{
					PartDetectionTreeItem pdti = _MainVM.PartDetectionTree[i];
					if (pdti.SelectedMaterialType == null || pdti.SelectedMaterialType.MaterialName != me.MaterialName || pdti.SelectedMaterialToneIndex != iTone)
					{
						bIsOK = false;
						break;
					}
				}

				int iCountMatType = this.PD_MainMaterialTypeCombo.Items.Count;
				for (int i = 0; i < iCountMatType; i++)
				{
					// Items are compared by reference with the view model's selected entry, not by
					// name. When none matches, the combo keeps its current selection.
					var me2 = this.PD_MainMaterialTypeCombo.Items.GetItemAt(i) as MaterialEntry;
					if (me2 == _MainVM.MaterialEntrySelected)
					{
						this.PD_MainMaterialTypeCombo.SelectedItem = me2;
						this.PD_MainMaterialToneCombo.ItemsSource = me2.MaterialTones;
						break;
					}
				}

				int iCountMatTone = this.PD_MainMaterialToneCombo.Items.Count;
				for (int i = 0; i < iCountMatTone; i++)
				{
					var mte2 = this.PD_MainMaterialToneCombo.Items.GetItemAt(i) as MaterialToneEntry;
					if (mte2 == _MainVM.MaterialToneEntrySelected)
					{
						this.PD_MainMaterialToneCombo.SelectedItem = mte2;
						break;
					}
				}
				// When all rows agree, for example every row has the same material with tone 1,
				// each row is set again to the entry at the combo's index in its own list. Rows
				// with mixed choices keep them.
				if (bIsOK)
				{
					int materialIndex = this.PD_MainMaterialTypeCombo.SelectedIndex;
					int materialToneIndex = this.PD_MainMaterialToneCombo.SelectedIndex;
					foreach (PartDetectionTreeItem pdti in _MainVM.PartDetectionTree)
					{
						pdti.SelectedMaterialType = pdti.MaterialEntries[materialIndex];
						pdti.SelectedMaterialToneIndex = materialToneIndex;
					}
				}

				this._bDoNotChangeMaterialForParts = false;
			}
		}

		/// <summary>
		/// With a selected entry in the arguments, the main combos' current indices are applied to
		/// every row that has material entries. Without one, the main combos take the items sources
		/// and indices of MaterialCombo and MaterialToneCombo, but only when both of those have a
		/// selection.
		/// </summary>
		private void PD_Main_MaterialEntriesChanged(MaterialSettingsEventArgs e)
		{
			if (e != null && e.selectedMaterialEntry != null && this.PD_MainMaterialTypeCombo.ItemsSource != null)
			{
				int materialIndex = this.PD_MainMaterialTypeCombo.SelectedIndex;
				int materialToneIndex = this.PD_MainMaterialToneCombo.SelectedIndex;
				
				foreach (PartDetectionTreeItem pdti in _MainVM.PartDetectionTree)
				{
					if (pdti.MaterialEntries != null && pdti.MaterialEntries.Count > 0)
					{
						pdti.SelectedMaterialType = pdti.MaterialEntries[materialIndex];
						pdti.SelectedMaterialToneIndex = materialToneIndex;
					}
				}
			}
			else
			{
				if (this.MaterialCombo.SelectedIndex > -1 && this.MaterialToneCombo.SelectedIndex > -1)
				{
					this.PD_MainMaterialTypeCombo.ItemsSource = this.MaterialCombo.ItemsSource;
					this.PD_MainMaterialTypeCombo.SelectedIndex = this.MaterialCombo.SelectedIndex;
					this.PD_MainMaterialToneCombo.ItemsSource = this.MaterialToneCombo.ItemsSource;
					this.PD_MainMaterialToneCombo.SelectedIndex = this.MaterialToneCombo.SelectedIndex;
				}
			}
		}

		/// <summary>
		/// Returns the cell of a row at a zero-based column index, or null when the row is null or
		/// has no cells presenter. A row whose visual tree has not been built gets its template
		/// applied. A cell that is not yet generated is brought into view and looked up again.
		/// </summary>
		public static DataGridCell GetCell(DataGrid dataGrid, DataGridRow rowContainer, int column)
		{
			if (rowContainer != null)
			{
				var presenter = FindVisualChild<DataGridCellsPresenter>(rowContainer);
				if (presenter == null)
				{
					/* if the row has been virtualized away, call its ApplyTemplate() method 
					 * to build its visual tree in order for the DataGridCellsPresenter
					 * and the DataGridCells to be created */
					rowContainer.ApplyTemplate();
					presenter = FindVisualChild<DataGridCellsPresenter>(rowContainer);
				}
				if (presenter != null)
				{
					var cell = presenter.ItemContainerGenerator.ContainerFromIndex(column) as DataGridCell;
					if (cell == null)
					{
						/* bring the column into view
						 * in case it has been virtualized away */
						dataGrid.ScrollIntoView(rowContainer, dataGrid.Columns[column]);
						cell = presenter.ItemContainerGenerator.ContainerFromIndex(column) as DataGridCell;
					}
					return cell;
				}
			}
			return null;
		}
		/// <summary>
		/// Walks the visual tree depth-first, yielding each matching element before its
		/// descendants. The iterator is lazy, so the tree is visited only as far as the caller
		/// enumerates.
		/// </summary>
		public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first match in FindVisualChildren's depth-first order, or null. It stops
        /// walking as soon as one is found.
        /// </summary>
        public static childItem FindVisualChild<childItem>(DependencyObject obj) where childItem : DependencyObject
        {
            foreach (childItem child in FindVisualChildren<childItem>(obj))
            {
                return child;
            }

            return null;
        }

        /// <summary>
        /// After a delete, picks the row to select next. The current index is kept unless it is the
        /// last row, in which case it wraps to 0. For example, with 5 rows, index 2 stays 2 and
        /// index 4 becomes 0. The index is computed before InitObjectSelectionWindow rebuilds the
        /// selection window.
        /// </summary>
        private void SelectPartDetectNextItemAfterDelete(object sender, EventArgs e)
        {
            if (this.DGPartDetection.Items != null && this.DGPartDetection.Items.Count > 0 && this.DGPartDetection.SelectedIndex > -1)
            {
                int iNewIndex = this.DGPartDetection.SelectedIndex > -1 && this.DGPartDetection.SelectedIndex < this.DGPartDetection.Items.Count - 1 ? this.DGPartDetection.SelectedIndex : 0;
                _viewport.InitObjectSelectionWindow(false);

                this.DGPartDetection.SelectedIndex = iNewIndex;

                var pdti = this.DGPartDetection.Items[iNewIndex] as PartDetectionTreeItem;
                // If the row container is not generated yet, the item is scrolled into view and
                // the container is looked up again. Keyboard focus then goes to the first cell, so
                // arrow keys keep working in the grid.
                var row_0 = this.DGPartDetection.ItemContainerGenerator.ContainerFromIndex(iNewIndex) as DataGridRow;
                if (row_0 == null)
                {
                    this.DGPartDetection.ScrollIntoView(pdti);
                    row_0 = this.DGPartDetection.ItemContainerGenerator.ContainerFromIndex(iNewIndex) as DataGridRow;
                }

                if (row_0 != null)
                {
                    DataGridCell cell_0 = GetCell(this.DGPartDetection, row_0, 0);

                    if (cell_0 != null)
                    {
                        Keyboard.Focus(cell_0);
                    }
                }

            }
        }

        private void PD_TypeCombo_SourceUpdated(object sender, DataTransferEventArgs e)
        {
        }

        /// <summary>
        /// With more than one row selected, gives the other selected rows the current row's
        /// material. Each row looks for that name in its own MaterialEntries, and a row with no
        /// entry of that name keeps its material.
        /// </summary>
        private void PD_MaterialTypeCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DGPartDetection.SelectedItems != null && DGPartDetection.SelectedItems.Count > 1 && !bIsProcessingMultipleSelectionOnComboboxes)
            {
                bIsProcessingMultipleSelectionOnComboboxes = true;
                PartDetectionTreeItem pdtiCur = DGPartDetection.CurrentItem as PartDetectionTreeItem;
                if (pdtiCur != null && pdtiCur.SelectedMaterialType != null)
                {
                    foreach (PartDetectionTreeItem pdti in DGPartDetection.SelectedItems)
                    {
                        if (pdti != null && pdti.PartName != pdtiCur.PartName)
                        {
                            foreach (MaterialEntry me in pdti.MaterialEntries)
                            {
                                if (me.MaterialName == pdtiCur.SelectedMaterialType.MaterialName)
                                {
                                    pdti.SelectedMaterialType = me;
                                    break;
                                }
                            }
                        }
                    }
                }
                bIsProcessingMultipleSelectionOnComboboxes = false;
            }
        }

        /// <summary>
        /// Copies the current row's tone index only to the other selected rows whose material has
        /// the same name as the current row's material.
        /// </summary>
        private void PD_MaterialToneCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DGPartDetection.SelectedItems != null && DGPartDetection.SelectedItems.Count > 1 && !bIsProcessingMultipleSelectionOnComboboxes)
            {
                bIsProcessingMultipleSelectionOnComboboxes = true;
                PartDetectionTreeItem pdtiCur = DGPartDetection.CurrentItem as PartDetectionTreeItem;
                if (pdtiCur != null)
                {
                    foreach (PartDetectionTreeItem pdti in DGPartDetection.SelectedItems)
                    {
                        if (pdti != null && pdti.PartName != pdtiCur.PartName && pdti.SelectedMaterialType != null && pdti.SelectedMaterialType.MaterialName == pdtiCur.SelectedMaterialType.MaterialName)
                        {
                            pdti.SelectedMaterialToneIndex = pdtiCur.SelectedMaterialToneIndex;
                        }
                    }
                }
                bIsProcessingMultipleSelectionOnComboboxes = false;
            }
        }

        /// <summary>
        /// Copies the current row's model to the other selected rows by matching Designation in
        /// each row's own ModelEntries.
        /// </summary>
        private void PD_ModelCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DGPartDetection.SelectedItems != null && DGPartDetection.SelectedItems.Count > 1 && !bIsProcessingMultipleSelectionOnComboboxes)
            {
                bIsProcessingMultipleSelectionOnComboboxes = true;
                PartDetectionTreeItem pdtiCur = DGPartDetection.CurrentItem as PartDetectionTreeItem;
                if (pdtiCur != null && pdtiCur.SelectedModel != null)
                {
                    foreach (PartDetectionTreeItem pdti in DGPartDetection.SelectedItems)
                    {
                        if (pdti != null && pdti.PartName != pdtiCur.PartName)
                        {
                            foreach (ProductTemplateEntry pte in pdti.ModelEntries)
                            {
                                if (pte.Designation == pdtiCur.SelectedModel.Designation)
                                {
                                    pdti.SelectedModel = pte;
                                    break;
                                }
                            }
                        }
                    }
                }
                bIsProcessingMultipleSelectionOnComboboxes = false;
            }
        }

        /// <summary>
        /// HasConsistentProductLength of the current row is recomputed in both branches. With a
        /// multiple selection, each other row takes the profile entry of the same Type from its own
        /// SelectedModel's ProductProfileEntries.
        /// </summary>
        private void PD_TypeCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            PartDetectionTreeItem pdtiCur = DGPartDetection.CurrentItem as PartDetectionTreeItem;
            if (pdtiCur != null && pdtiCur.SelectedType != null)
            {
                if (DGPartDetection.SelectedItems != null && DGPartDetection.SelectedItems.Count > 1 && !bIsProcessingMultipleSelectionOnComboboxes)
                {
                    bIsProcessingMultipleSelectionOnComboboxes = true;

                    pdtiCur.HasConsistentProductLength = pdtiCur.HasConsistentPL();
                    foreach (PartDetectionTreeItem pdti in DGPartDetection.SelectedItems)
                    {
                        if (pdti != null && pdti.PartName != pdtiCur.PartName)
                        {
                            foreach (ProductProfileEntry ppe in pdti.SelectedModel.ProductProfileEntries)
                            {
                                if (ppe.Type == pdtiCur.SelectedType.Type)
                                {
                                    pdti.SelectedType = ppe;
                                    break;
                                }
                            }
                        }
                    }
                    bIsProcessingMultipleSelectionOnComboboxes = false;
                }
                else
                {
                    pdtiCur.HasConsistentProductLength = pdtiCur.HasConsistentPL();
                }
            }
        }

        /// <summary>
        /// Forwards the mouse wheel to the logical parent in the same way as
        /// TreeObjectSelection_PreviewMouseWheel.
        /// </summary>
        private void DGPartDetection_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (sender is TreeView || sender is DataGrid)
            {
                if (!e.Handled)
                {
                    e.Handled = true;
                    var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                    eventArg.RoutedEvent = MouseWheelEvent;
                    eventArg.Source = sender;
                    var parent = ((Control)sender).Parent as UIElement;
                    parent.RaiseEvent(eventArg);
                }
            }
        }
        /// <summary>
        /// Space on a cell moves focus to the first Control inside it, and Space on a combo moves
        /// focus back to its cell. Because sender is cast to DataGridCell, nothing happens unless
        /// the handler is attached to cells.
        /// </summary>
        private void DGPartDetection_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if(e.OriginalSource is DataGridCell && e.Key == Key.Space)
            {
                var parent = sender as DataGridCell;
                if(parent != null)
                {
                    var child = FindChild<Control>(parent, null);
                    child.Focus();
                }
            }
            else if(e.OriginalSource is ComboBox && e.Key == Key.Space)
            {
                var parent = sender as DataGridCell;
                if(parent != null)
                {
                    parent.Focus();
                }
            }
        }

        /// <summary>
        /// Searches depth-first for the first child of type T. It descends only into children that
        /// are not of type T. A T child whose name does not match is neither returned nor searched
        /// below. With a null or empty name, the first T child found is returned.
        /// </summary>
        public static T FindChild<T>(DependencyObject parent, string childName) where T : DependencyObject
        {
            // Confirm parent and childName are valid. 
            if (parent == null) return null;

            T foundChild = null;

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                // If the child is not of the request child type child
                T childType = child as T;
                if (childType == null)
                {
                    // recursively drill down the tree
                    foundChild = FindChild<T>(child, childName);

                    // If the child is found, break so we do not overwrite the found child. 
                    if (foundChild != null) break;
                }
                else if (!string.IsNullOrEmpty(childName))
                {
                    var frameworkElement = child as FrameworkElement;
                    // If the child's name is set for search
                    if (frameworkElement != null && frameworkElement.Name == childName)
                    {
                        // if the child's name is of the request name
                        foundChild = (T)child;
                        break;
                    }
                }
                else
                {
                    // child element found.
                    foundChild = (T)child;
                    break;
                }
            }

            return foundChild;
        }


        /// <summary>
        /// Toggles grouping of the grid by model designation. Any existing grouping is removed.
        /// With no grouping, one level by designation is added. Row virtualization is turned off
        /// while the rows are grouped and turned back on when grouping is removed.
        /// </summary>
        private void ButtonHeaderDesignationClick(object sender, RoutedEventArgs e)
        {
            var dataView = CollectionViewSource.GetDefaultView(this.DGPartDetection.ItemsSource);

            if (dataView != null && dataView.CanGroup == true)
            {
                if (dataView.GroupDescriptions.Count > 0)
                {
                    this.DGPartDetection.EnableRowVirtualization = true;
                    dataView.GroupDescriptions.Clear();
                }
                else
                {
                    this.DGPartDetection.EnableRowVirtualization = false;
                    dataView.GroupDescriptions.Clear();
                    dataView.GroupDescriptions.Add(new PropertyGroupDescription("SelectedModel.Designation"));
                }
            }
        }

        /// <summary>
        /// Toggles two-level grouping by designation and then by type. Rows are sorted by
        /// ComputeUnfold (true first), then designation, then alias. Removing the grouping leaves
        /// these sort descriptions in place.
        /// </summary>
        private void ButtonHeaderTypeClick(object sender, RoutedEventArgs e)
        {
            var dataView = CollectionViewSource.GetDefaultView(this.DGPartDetection.ItemsSource);

            if (dataView != null && dataView.CanGroup == true)
            {
                if (dataView.GroupDescriptions.Count > 0)
                {
                    this.DGPartDetection.EnableRowVirtualization = true;
                    dataView.GroupDescriptions.Clear();
                }
                else
                {
                    this.DGPartDetection.EnableRowVirtualization = false;
                    dataView.SortDescriptions.Clear();
                    dataView.SortDescriptions.Add(new System.ComponentModel.SortDescription("ComputeUnfold", System.ComponentModel.ListSortDirection.Descending));
                    dataView.SortDescriptions.Add(new System.ComponentModel.SortDescription("SelectedModel.Designation", System.ComponentModel.ListSortDirection.Ascending));
                    dataView.SortDescriptions.Add(new System.ComponentModel.SortDescription("AliasName", System.ComponentModel.ListSortDirection.Ascending));
                    dataView.GroupDescriptions.Add(new PropertyGroupDescription("SelectedModel.Designation"));
                    dataView.GroupDescriptions.Add(new PropertyGroupDescription("SelectedType.Type"));
                }
            }
        }

        /// <summary>
        /// Turns on two-level grouping only when the grid has more than one row and some row's
        /// designation differs from row 0's. The list only ever holds row 0's designation, so the
        /// test is whether any row differs from the first. For example, designations X, X, Y turn
        /// grouping on, while X, X, or a single row, turn it off.
        /// </summary>
        public void ApplyProductFilteringIfNecessary(MaterialSettingsEventArgs e)
        {
            var dataView = CollectionViewSource.GetDefaultView(this.DGPartDetection.ItemsSource);

            if (dataView != null && dataView.CanGroup == true)
            {
                bool bActivateGroup = false;
                if (this.DGPartDetection.Items != null && this.DGPartDetection.Items.Count > 1)
                {
                    List<string> lsProductDesignation = new List<string>();
                    PartDetectionTreeItem pdti = this.DGPartDetection.Items[0] as PartDetectionTreeItem;
                    if (pdti != null && pdti.SelectedModel != null)
                    {
                        lsProductDesignation.Add(pdti.SelectedModel.Designation);
                        for (int i = 1; i < this.DGPartDetection.Items.Count; i++)
                        {
                            pdti = this.DGPartDetection.Items[i] as PartDetectionTreeItem;
                            if (pdti != null && pdti.SelectedModel != null && !lsProductDesignation.Contains(pdti.SelectedModel.Designation))
                            {
                                bActivateGroup = true;
                                break;
                            }
                        }
                    }
                }

                this.DGPartDetection.EnableRowVirtualization = !bActivateGroup;
                dataView.GroupDescriptions.Clear();

                if (bActivateGroup)
                {
                    dataView.SortDescriptions.Clear();
                    dataView.SortDescriptions.Add(new System.ComponentModel.SortDescription("ComputeUnfold", System.ComponentModel.ListSortDirection.Descending));
                    dataView.SortDescriptions.Add(new System.ComponentModel.SortDescription("SelectedModel.Designation", System.ComponentModel.ListSortDirection.Ascending));
                    dataView.SortDescriptions.Add(new System.ComponentModel.SortDescription("AliasName", System.ComponentModel.ListSortDirection.Ascending));

                    dataView.GroupDescriptions.Add(new PropertyGroupDescription("SelectedModel.Designation"));
                    dataView.GroupDescriptions.Add(new PropertyGroupDescription("SelectedType.Type"));
                }
            }
        }

        /// <summary>
        /// Right-aligns a cell's text when it is wider than the cell, so the end of the text stays
        /// visible, and left-aligns it otherwise.
        /// </summary>
        private void DataGridCell_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (sender != null && sender.GetType().Name == "DataGridCell")
            {
                DataGridCell dgc = sender as DataGridCell;
                TextBlock tb = dgc.Content as TextBlock;
                if (tb != null)
                {
                    if (tb.ActualWidth > dgc.ActualWidth)
                    {
                        tb.HorizontalAlignment = HorizontalAlignment.Right;
                    }
                    else
                    {
                        tb.HorizontalAlignment = HorizontalAlignment.Left;
                    }
                }
            }
        }


        /// <summary>
        /// Exports one list per top-level group when the grid is grouped, or the whole part
        /// detection root list when it is not. The folder and base name come from the current
        /// import file name.
        /// </summary>
        private void BtnExportDataGrid_Click(object sender, RoutedEventArgs e)
        {
            if (_viewport != null && ObjectSelection._PartDetection != null && !ProcSurfaceObjectList.IsInImport3D_DEMO())
            {
                var cvs = CollectionViewSource.GetDefaultView(this.DGPartDetection.ItemsSource);
                if (cvs != null)
                {
                    List<List<PartDetectionTreeItem>> llpdti = new List<List<PartDetectionTreeItem>>();
                    if (cvs.Groups != null && cvs.Groups.Count > 0)
                    {
                        ExtractDataFromGroup(cvs.Groups, ref llpdti);
                    }
                    else
                    {
                        llpdti.Add(ObjectSelection._PartDetection._lPartDetectionRoot);
                    }
                    _viewport.ExportListOfParts(llpdti, ViewportManager._viewportImport3D_FileName.GetDirectory(), ViewportManager._viewportImport3D_FileName.GetFilenameWithoutDirectoryAndExtension());
                }
            }
        }

        /// <summary>
        /// Builds the same lists as the export. It returns an empty list when there is no viewport
        /// or part detection, or in demo mode.
        /// </summary>
        public List<List<PartDetectionTreeItem>> GetOrderedListOfParts()
        {
            var llpdti = new List<List<PartDetectionTreeItem>>();
            if (_viewport != null && ObjectSelection._PartDetection != null && !ProcSurfaceObjectList.IsInImport3D_DEMO())
            {
                var cvs = CollectionViewSource.GetDefaultView(this.DGPartDetection.ItemsSource);
                if (cvs != null)
                {
                    if (cvs.Groups != null && cvs.Groups.Count > 0)
                    {
                        ExtractDataFromGroup(cvs.Groups, ref llpdti);
                    }
                    else
                    {
                        llpdti.Add(ObjectSelection._PartDetection._lPartDetectionRoot);
                    }
                }
            }
            return llpdti;
        }

        /// <summary>
        /// Turns the view's groups into one list per top-level group. A group's items are either
        /// rows or subgroups, and rows of the subgroups are merged into one list, so only two
        /// levels are read. With the Hollow level type every row is kept. Otherwise only rows whose
        /// SelectedModel.IdProductTemplate is 1 are kept, so a group can yield an empty list.
        /// Top-level groups with no items are not added.
        /// </summary>
        private void ExtractDataFromGroup(System.Collections.ObjectModel.ReadOnlyObservableCollection<object> groups, ref List<List<PartDetectionTreeItem>> llpdti)
        {
            if (groups != null && groups.Count > 0)
            {
                if (SettingsManager.LevelType == LType.Hollow)
                {
                    foreach (var gr in groups)
                    {
                        var lpdti = new List<PartDetectionTreeItem>();
                        var cvgr = gr as System.Windows.Data.CollectionViewGroup;
                        if (cvgr.Items != null && cvgr.Items.Count > 0)
                        {
                            if (cvgr.Items[0].GetType().Name == "PartDetectionTreeItem")
                            {
                                foreach (var it in cvgr.Items)
                                {
                                    lpdti.Add(it as PartDetectionTreeItem);
                                }
                            }
                            else
                            {
                                foreach (var ite in cvgr.Items)
                                {
                                    var cvite = ite as System.Windows.Data.CollectionViewGroup;
                                    if (cvite.Items != null)
                                    {
                                        foreach (var ite2 in cvite.Items)
                                        {
                                            lpdti.Add(ite2 as PartDetectionTreeItem);
                                        }
                                    }
                                }
                            }
                            llpdti.Add(lpdti);
                        }
                    }
                }
                else
                {
                    foreach (var gr in groups)
                    {
                        var lpdti = new List<PartDetectionTreeItem>();
                        var cvgr = gr as System.Windows.Data.CollectionViewGroup;
                        if (cvgr.Items != null && cvgr.Items.Count > 0)
                        {
                            if (cvgr.Items[0].GetType().Name == "PartDetectionTreeItem")
                            {
                                foreach (var it in cvgr.Items)
                                {
                                    var pdti = it as PartDetectionTreeItem;
									if(pdti.SelectedModel.IdProductTemplate == 1)
									{
										lpdti.Add(pdti);
									}
								}
                            }
                            else
                            {
                                foreach (var ite in cvgr.Items)
                                {
                                    var cvite = ite as System.Windows.Data.CollectionViewGroup;
                                    if (cvite.Items != null)
                                    {
                                        foreach (var ite2 in cvite.Items)
                                        {
                                            var pdti = ite2 as PartDetectionTreeItem;
											if (pdti.SelectedModel.IdProductTemplate == 1)
											{
												lpdti.Add(pdti);
											}
										}
                                    }
                                }
                            }
                            llpdti.Add(lpdti);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A right-click on a row's type information tries to create a product profile from that
        /// row's type, model and material base. A return value of 0 or more counts as success. In
        /// that case the databases are reloaded, the model entries are rebuilt, and the rows are
        /// refreshed.
        /// </summary>
        private void TypeInformations_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender != null && sender.GetType().Name == "TextBlock")
            {
                var tb = sender as TextBlock;
                if (tb.DataContext != null && tb.DataContext.GetType().Name == "PartDetectionTreeItem")
                {
                    var pdti = tb.DataContext as PartDetectionTreeItem;

                    if (SetInfos.AddProductProfile(pdti.TypeInformations, pdti.SelectedModel, pdti.SelectedMaterialType._iMaterialBase) >= 0)
                    {
                        ThreadManager.GetGalvaliaDataBases();
                        MessageBox.Show(ZalnoBex.LocalizationResources.ProductProfile_EntryCreated, "", MessageBoxButton.OK);

                        ObjectSelection._PartDetection.InitModelEntries();
                        // Each root row with the same TypeInformations is replaced at its index by
                        // a new item built from the old one. OnPartDetectionChanged then announces
                        // the change.
                        for (int i = 0; i < ObjectSelection._PartDetection._lPartDetectionRoot.Count; i++)
                        {
                            PartDetectionTreeItem pdtiLoc = ObjectSelection._PartDetection._lPartDetectionRoot[i];
                            if (pdtiLoc != null && pdtiLoc.TypeInformations == pdti.TypeInformations)
                            {
                                ObjectSelection._PartDetection._lPartDetectionRoot[i] = new PartDetectionTreeItem(pdtiLoc);
                            }
                        }
                        ObjectSelection.OnPartDetectionChanged();
                    }
                    else
                    {
                        MessageBox.Show(ZalnoBex.LocalizationResources.ProductProfile_EntryNotCreated, ZalnoBex.LocalizationResources.Error, MessageBoxButton.OK);
                    }
                }
            }
        }

        /// <summary>
        /// After a Yes confirmation, runs the split-up with the level currently chosen in
        /// SplitUpCombo. The arguments are not read, so null is passed.
        /// </summary>
        private void DataGridPartName_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (MessageBox.Show(ZalnoBex.LocalizationResources.SplitUpToParts,
                ZalnoBex.LocalizationResources.Warning,
                MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                SplitUpButtonClick(null, null);
            }
        }

        private void BtnExportPartsToStepFiles_Click(object sender, RoutedEventArgs e)
        {
            _viewport.ExportPartsToStepFiles();
        }

        /// <summary>
        /// Opens the part name editing window modally and passes it this control.
        /// </summary>
        private void BtnEditPartName_Click(object sender, RoutedEventArgs e)
        {
            var wepn = new WEditPartName(this);
            if(wepn != null)
            { 
                wepn.ShowDialog();
            }
        }

    }
}
