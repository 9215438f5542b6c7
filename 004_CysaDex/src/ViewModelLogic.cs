using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Linq;
using System.Resources;
using System.Text;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;

using UnfoldSettings;

using UnfoldFileFormat;

using RalnefenUnfoldCore;

namespace CysaDex
{
	/// <summary>
	/// View model for the main window. It holds the visibility and opacity flags of the start,
	/// design, profile, trim and edit panels, the tab selection, the radius editing list, the
	/// material choice and the object transform text boxes. As an IModeTaskObserver it also takes
	/// the hole creation messages through SendMessage. The three controls it drives are created
	/// later by the Init_ methods, not in the constructor.
	/// </summary>
	public class ViewModelLogic : ViewModelBase, IModeTaskObserver
	{
		#region Define logger

		private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		#endregion

		#region // RalnefenSheetMetal
		public delegate void BoolEventHandler(BoolEventArgs args);							// Bool Event Handler class
		#endregion

		#region CysaDex
		public delegate void MaterialSettingsEventHandler(MaterialSettingsEventArgs args);
		#endregion

		#region // RalnefenSheetMetal
		#region Initialisations of properties like viewmodel.FoldTabIsSelected, viewmodel.BtnNewIsEnable, etc.

		/// <summary>
		/// The <see cref="FoldTabIsSelected" /> property's name.
		/// </summary>
		public const string FoldTabIsSelectedPropertyName = "FoldTabIsSelected";

		private bool _FoldTabIsSelected = true;
		/// <summary>
		/// Sets and gets the FoldTabIsSelected property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public bool FoldTabIsSelected
		{
			get
			{
				return _FoldTabIsSelected;
			}

			set
			{
				if (_FoldTabIsSelected == value)
				{
					return;
				}

				RaisePropertyChanging(FoldTabIsSelectedPropertyName);
				_FoldTabIsSelected = value;
				RaisePropertyChanged(FoldTabIsSelectedPropertyName);

				// The status bar and file name display only refresh when this tab becomes
				// selected. Deselecting it changes nothing else.
				if (_FoldTabIsSelected)
				{
					if (currentUC != null)
					{
						currentUC.UpdateStatusBar();
					}
					ViewportManager._viewportDesign_FileName.UpdateDisplay();
				}
			}
		}

		/// <summary>
		/// The <see cref="IsUnfoldTabVisible" /> property's name.
		/// </summary>
		public const string IsUnfoldTabVisiblePropertyName = "IsUnfoldTabVisible";

		private bool _IsUnfoldTabVisible;
		/// <summary>
		/// Sets and gets the IsUnfoldTabVisible property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public bool IsUnfoldTabVisible
		{
			get
			{
				return _IsUnfoldTabVisible;
			}

			set
			{
				if (_IsUnfoldTabVisible == value)
				{
					return;
				}

				RaisePropertyChanging(IsUnfoldTabVisiblePropertyName);
				_IsUnfoldTabVisible = value;
				RaisePropertyChanged(IsUnfoldTabVisiblePropertyName);
			}
		}

		/// <summary>
		/// The <see cref="UnFoldTabIsSelected" /> property's name.
		/// </summary>
		public const string UnFoldTabIsSelectedPropertyName = "UnFoldTabIsSelected";

		private bool _UnFoldTabIsSelected;
		/// <summary>
		/// Sets and gets the UnFoldTabIsSelected property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public bool UnFoldTabIsSelected
		{
			get
			{
				return _UnFoldTabIsSelected;
			}

			set
			{
				if (_UnFoldTabIsSelected == value)
				{
					return;
				}

				RaisePropertyChanging(UnFoldTabIsSelectedPropertyName);
				_UnFoldTabIsSelected = value;
				RaisePropertyChanged(UnFoldTabIsSelectedPropertyName);

				// Same pattern as the fold tab: when the unfold tab becomes selected, the unfold
				// control's status bar and the unfold viewport's file name are refreshed.
				if (_UnFoldTabIsSelected)
				{
					if (currentUF != null)
					{
						currentUF.UpdateStatusBar();
					}
					ViewportManager._viewportUnfold_FileName.UpdateDisplay();
				}
			}
		}

		/// <summary>
		/// The <see cref="IsLTRToolBarVisible" /> property's name.
		/// </summary>
		public const string IsLTRToolBarVisiblePropertyName = "IsLTRToolBarVisible";

		private bool _IsLTRToolBarVisible;

		/// <summary>
		/// Sets and gets the IsLTRToolBarVisible property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public bool IsLTRToolBarVisible
		{

			get
			{
				return _IsLTRToolBarVisible;
			}

			set
			{
				if (_IsLTRToolBarVisible == value)
				{
					return;
				}

				RaisePropertyChanging(IsLTRToolBarVisiblePropertyName);
				_IsLTRToolBarVisible = value;
				RaisePropertyChanged(IsLTRToolBarVisiblePropertyName);
			}
		}

		/// <summary>
		/// The <see cref="IsStartModeVisible" /> property's name.
		/// </summary>
		public const string IsStartModeVisiblePropertyName = "IsStartModeVisible";

		private bool _IsStartModeVisible;
		/// <summary>
		/// Sets and gets the IsStartModeVisible property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public bool IsStartModeVisible
		{
			get
			{
				return _IsStartModeVisible;
			}

			set
			{
				if (_IsStartModeVisible == value)
				{
					return;
				}

				RaisePropertyChanging(IsStartModeVisiblePropertyName);
				_IsStartModeVisible = value;
				RaisePropertyChanged(IsStartModeVisiblePropertyName);
			}
		}

		/// <summary>
		/// The <see cref="StartModeOpacity" /> property's name.
		/// </summary>
		public const string StartModeOpacityPropertyName = "StartModeOpacity";

		private double _StartModeOpacity = 1;
		/// <summary>
		/// Sets and gets the StartModeOpacity property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public double StartModeOpacity
		{
			get
			{
				return _StartModeOpacity;
			}

			set
			{
				if (_StartModeOpacity == value)
				{
					return;
				}

				RaisePropertyChanging(StartModeOpacityPropertyName);
				_StartModeOpacity = value;
				RaisePropertyChanged(StartModeOpacityPropertyName);
			}
		}

		/// <summary>
		/// The <see cref="IsDesignModeVisible" /> property's name.
		/// </summary>
		public const string IsDesignModeVisiblePropertyName = "IsDesignModeVisible";

		private bool _IsDesignModeVisible;
		/// <summary>
		/// Sets and gets the IsDesignModeVisible property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public bool IsDesignModeVisible
		{
			get
			{
				return _IsDesignModeVisible;
			}

			set
			{
				if (_IsDesignModeVisible == value)
				{
					return;
				}

				RaisePropertyChanging(IsDesignModeVisiblePropertyName);
				_IsDesignModeVisible = value;
				RaisePropertyChanged(IsDesignModeVisiblePropertyName);
			}
		}

		/// <summary>
		/// The <see cref="DesignModeOpacity" /> property's name.
		/// </summary>
		public const string DesignModeOpacityPropertyName = "DesignModeOpacity";

		private double _DesignModeOpacity = 1;
		/// <summary>
		/// Sets and gets the DesignModeOpacity property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public double DesignModeOpacity
		{
			get
			{
				return _DesignModeOpacity;
			}

			set
			{
				if (_DesignModeOpacity == value)
				{
					return;
				}

				RaisePropertyChanging(DesignModeOpacityPropertyName);
				_DesignModeOpacity = value;
				RaisePropertyChanged(DesignModeOpacityPropertyName);
			}
		}

		/// <summary>
		/// The <see cref="ProfileModeOpacity" /> property's name.
		/// </summary>
		public const string ProfileModeOpacityPropertyName = "ProfileModeOpacity";

		/// <summary>
		/// The <see cref="IsProfilModeVisible" /> property's name.
		/// </summary>
		public const string IsProfilModeVisiblePropertyName = "IsProfilModeVisible";

		private bool _IsProfilModeVisible;
		/// <summary>
		/// Sets and gets the IsProfilModeVisible property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public bool IsProfilModeVisible
		{
			get
			{
				return _IsProfilModeVisible;
			}

			set
			{
				if (_IsProfilModeVisible == value)
				{
					return;
				}

				RaisePropertyChanging(IsProfilModeVisiblePropertyName);
				_IsProfilModeVisible = value;
				RaisePropertyChanged(IsProfilModeVisiblePropertyName);
			}
		}

		private double _ProfileModeOpacity = 1;
		/// <summary>
		/// Sets and gets the ProfileModeOpacity property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public double ProfileModeOpacity
		{
			get
			{
				return _ProfileModeOpacity;
			}

			set
			{
				if (_ProfileModeOpacity == value)
				{
					return;
				}

				RaisePropertyChanging(ProfileModeOpacityPropertyName);
				_ProfileModeOpacity = value;
				RaisePropertyChanged(ProfileModeOpacityPropertyName);
			}
		}

		/// <summary>
		/// The <see cref="TrimModeOpacity" /> property's name.
		/// </summary>
		public const string TrimModeOpacityPropertyName = "TrimModeOpacity";

		private double _TrimModeOpacity = 1;
		/// <summary>
		/// Sets and gets the TrimModeOpacity property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public double TrimModeOpacity
		{
			get
			{
				return _TrimModeOpacity;
			}

			set
			{
				if (_TrimModeOpacity == value)
				{
					return;
				}

				RaisePropertyChanging(TrimModeOpacityPropertyName);
				_TrimModeOpacity = value;
				RaisePropertyChanged(TrimModeOpacityPropertyName);
			}
		}

		/// <summary>
		/// The <see cref="MessageBoxOpacity" /> property's name.
		/// </summary>
		public const string MessageBoxOpacityPropertyName = "MessageBoxOpacity";

		private double _MessageBoxOpacity;
		/// <summary>
		/// Sets and gets the MessageBoxOpacity property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public double MessageBoxOpacity
		{
			get
			{
				return _MessageBoxOpacity;
			}

			set
			{
				if (_MessageBoxOpacity == value)
				{
					return;
				}

				RaisePropertyChanging(MessageBoxOpacityPropertyName);
				_MessageBoxOpacity = value;
				RaisePropertyChanged(MessageBoxOpacityPropertyName);
			}
		}

		/// <summary>
		/// The <see cref="ObjectWidthTB" /> property's name.
		/// </summary>
		public const string ObjectWidthTBPropertyName = "ObjectWidthTB";

		private string _ObjectWidthTB = StringProcess.GetString(UserMode.ProfilModeSet.Width);
		/// <summary>
		/// Sets and gets the ObjectWidthTB property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public string ObjectWidthTB
		{
			get
			{
				return _ObjectWidthTB;
			}

			set
			{
				if (_ObjectWidthTB == value)
				{
					return;
				}

				RaisePropertyChanging(ObjectWidthTBPropertyName);
				_ObjectWidthTB = value;
				RaisePropertyChanged(ObjectWidthTBPropertyName);

				// This forwards every new width to the design control, so currentUC must exist
				// before the binding writes here. _currentUC_LTRObjectWidthChanged also sets this
				// property with the control's own width. The equality check above keeps that value
				// from being sent back when it is unchanged.
				currentUC.SetObjectWidth(value, false);
			}
		}

		/// <summary>
		/// The <see cref="ProfilRectangleLength" /> property's name.
		/// </summary>
		public const string ProfilRectangleLengthPropertyName = "ProfilRectangleLength";

		private string _ProfilRectangleLength = StringProcess.GetString(UserMode.ProfilModeSet.RectangleLength);
		/// <summary>
		/// Sets and gets the ProfilRectangleLength property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public string ProfilRectangleLength
		{
			get
			{
				return _ProfilRectangleLength;
			}

			set
			{
				if (_ProfilRectangleLength == value)
				{
					return;
				}

				RaisePropertyChanging(ProfilRectangleLengthPropertyName);
				_ProfilRectangleLength = value;
				RaisePropertyChanged(ProfilRectangleLengthPropertyName);

				// Same rule as ObjectWidthTB: currentUC must be created before this value is
				// written.
				currentUC.SetProfilRectangleLength(value);
			}
		}

		/// <summary>
		/// The <see cref="ProfilBasePattern" /> property's name.
		/// </summary>
		public const string ProfilBasePatternPropertyName = "ProfilBasePattern";

		private int _iProfilBasePattern;
		/// <summary>
		/// Sets and gets the ProfilBasePattern property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public int ProfilBasePattern
		{
			get
			{
				return _iProfilBasePattern;
			}

			set
			{
				if (_iProfilBasePattern == value)
				{
					return;
				}

				RaisePropertyChanging(ProfilBasePatternPropertyName);
				_iProfilBasePattern = value;
				RaisePropertyChanged(ProfilBasePatternPropertyName);

				// Same rule as ObjectWidthTB: currentUC must be created before this value is
				// written.
				currentUC.SetProfilBasePattern(value);
			}
		}

		/// <summary>
		/// The <see cref="IsEditModeVisible" /> property's name.
		/// </summary>
		public const string IsEditModeVisiblePropertyName = "IsEditModeVisible";

		private bool _IsEditModeVisible;
		/// <summary>
		/// Sets and gets the IsEditModeVisible property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public bool IsEditModeVisible
		{
			get
			{
				return _IsEditModeVisible;
			}

			set
			{
				if (_IsEditModeVisible == value)
				{
					return;
				}

				RaisePropertyChanging(IsEditModeVisiblePropertyName);
				_IsEditModeVisible = value;
				RaisePropertyChanged(IsEditModeVisiblePropertyName);
			}
		}

		/// <summary>
		/// The <see cref="EditRadius" /> property's name.
		/// </summary>
		public const string EditRadiusPropertyName = "EditRadius";

		private List<EditRadius> _EditRadius;
		/// <summary>
		/// Sets and gets the EditRadius property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public List<EditRadius> EditRadius
		{
			get
			{
				return _EditRadius;
			}

			set
			{
				if (_EditRadius == value)
				{
					return;
				}

				RaisePropertyChanging(EditRadiusPropertyName);
				_EditRadius = value;
				RaisePropertyChanged(EditRadiusPropertyName);
			}
		}

		/// <summary>
		/// The <see cref="EditRadiusSelectedItem" /> property's name.
		/// </summary>
		public const string EditRadiusSelectedItemPropertyName = "EditRadiusSelectedItem";

		private EditRadius _EditRadiusSelectedItem;
		/// <summary>
		/// Sets and gets the EditRadiusSelectedItem property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public EditRadius EditRadiusSelectedItem
		{
			get
			{
				return _EditRadiusSelectedItem;
			}

			set
			{
				if (_EditRadiusSelectedItem == value)
				{
					return;
				}

				RaisePropertyChanging(EditRadiusSelectedItemPropertyName);
				_EditRadiusSelectedItem = value;
				RaisePropertyChanged(EditRadiusSelectedItemPropertyName);

				// The suggested radius button is enabled when at least one row's current value
				// differs from its selected suggestion. The comparison is on strings, so "2.0" and
				// "2" count as different. EditRadius must be non-null here, and every entry must
				// have a SelectedSuggestedRadius.
				bool SuggestedIsEnable = false;
				foreach (RalnefenUnfoldCore.EditRadius Iter in EditRadius)
				{
					if (Iter.SRadiusValue != Iter.SelectedSuggestedRadius.SSuggestedRadius)
					{
						SuggestedIsEnable = true;
						break;
					}
				}
				BtnComputeEditRadiusSuggestedIsEnable = SuggestedIsEnable;
			}
		}

		/// <summary>
		/// Selects the first entry whose SRadiusName equals the name in the event. If no entry
		/// matches, the current selection is left as it is.
		/// </summary>
		private void _EditRadiusItemChanged(StringEventArgs eventArgs)
		{
			for (int i = 0; i < _EditRadius.Count(); i++)
			{
				if (_EditRadius[i].SRadiusName == eventArgs._sValue)
				{
					EditRadiusSelectedItem = _EditRadius[i];
					return;
				}
			}
		}

		/// <summary>
		/// The <see cref="EditRadiusOldValue" /> property's name.
		/// </summary>
		public const string EditRadiusOldValuePropertyName = "EditRadiusOldValue";

		private string _EditRadiusOldValue = "";
		/// <summary>
		/// Sets and gets the EditRadiusOldValue property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public string EditRadiusOldValue
		{
			get
			{
				return _EditRadiusOldValue;
			}

			set
			{
				if (_EditRadiusOldValue == value)
				{
					return;
				}

				RaisePropertyChanging(EditRadiusOldValuePropertyName);
				_EditRadiusOldValue = value;
				RaisePropertyChanged(EditRadiusOldValuePropertyName);
			}
		}

		/// <summary>
		/// The <see cref="EditRadiusNewValue" /> property's name.
		/// </summary>
		public const string EditRadiusNewValuePropertyName = "EditRadiusNewValue";

		private string _EditRadiusNewValue = "";
		/// <summary>
		/// Sets and gets the EditRadiusNewValue property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public string EditRadiusNewValue
		{
			get
			{
				return _EditRadiusNewValue;
			}

			set
			{
				if (_EditRadiusNewValue == value)
				{
					return;
				}

				RaisePropertyChanging(EditRadiusNewValuePropertyName);
				_EditRadiusNewValue = value;
				RaisePropertyChanged(EditRadiusNewValuePropertyName);
			}
		}

		private RelayCommand _EditRadiusReplace;
		/// <summary>
		/// Gets the EditRadiusReplace.
		/// </summary>
		public RelayCommand EditRadiusReplace
		{
			get
			{
				return _EditRadiusReplace
					?? (_EditRadiusReplace = new RelayCommand(
						ExecuteEditRadiusReplace,
						CanExecuteEditRadiusReplace));
			}
		}

		/// <summary>
		/// Replaces every radius equal to the old value with the new one. Commas are turned into
		/// dots so that input like "1,5" parses under the invariant culture. Those two properties
		/// are written back with dots, and their setters notify the bound text boxes. Example: old
		/// "1,5" and new "2" turn every row whose value parses to 1.5 ("1.5", "1,50") into "2".
		/// </summary>
		private void ExecuteEditRadiusReplace()
		{
			if ((EditRadiusOldValue != null) && (EditRadiusNewValue != null))
			{
				double FromValue, ToValue;
				NumberStyles styles = NumberStyles.Float;
				IFormatProvider culture = CultureInfo.InvariantCulture;
				EditRadiusOldValue = EditRadiusOldValue.Replace(",", ".");
				double.TryParse(EditRadiusOldValue, styles, culture, out FromValue);
				EditRadiusNewValue = EditRadiusNewValue.Replace(",", ".");
				double.TryParse(EditRadiusNewValue, styles, culture, out ToValue);
				// A value that fails to parse becomes 0. Together with the 0.01 floor, this means
				// unreadable or too small input replaces nothing.
				if (FromValue >= 0.01 && ToValue >= 0.01)
				{
					// The list is rebuilt as a new instance because the EditRadius setter compares
					// references. Editing the existing list in place would raise no
					// PropertyChanged and the grid would not refresh. Unmatched entries are reused
					// as they are. Matched entries are new objects that carry the new text, not
					// the parsed number.
					List < RalnefenUnfoldCore.EditRadius > NewEditRadiusValues = new List <RalnefenUnfoldCore.EditRadius>();
					Boolean ValuesChanged = false;
					string IterValue;
					double IterDouble;
					for (int i = 0; i < EditRadius.Count(); i++)
					{
						IterValue = EditRadius[i].SRadiusValue.Replace(",", ".");
						double.TryParse(IterValue, styles, culture, out IterDouble);
						if (IterDouble == FromValue)
						{
							NewEditRadiusValues.Add(new RalnefenUnfoldCore.EditRadius(EditRadius[i].SRadiusName, EditRadiusNewValue));
							ValuesChanged = true;
						}
						else
							NewEditRadiusValues.Add(EditRadius[i]);
					}
					// This is assigned even when nothing matched, so the grid is notified after
					// every replace with valid numbers.
					EditRadius = NewEditRadiusValues;
					if (ValuesChanged)
					{
						BtnComputeEditRadiusIsEnable = true; //activate the compute button, enabling users to use new values
					}
				}
			}
		}

		private bool CanExecuteEditRadiusReplace()
		{
			return true;
				
		}

		/// <summary>
		/// The <see cref="EditRadiusOption" /> property's name.
		/// </summary>
		public const string EditRadiusOptionPropertyName = "EditRadiusOption";

		private int _EditRadiusOption;
		/// <summary>
		/// Sets and gets the EditRadiusOption property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public int EditRadiusOption
		{
			get
			{
				return _EditRadiusOption;
			}

			set
			{
				if (_EditRadiusOption == value)
				{
					return;
				}
				RaisePropertyChanging(EditRadiusOptionPropertyName);
				_EditRadiusOption = value;
				// UserMode.UseSuggestedRadius is written before the reset below, and
				// PropertyChanged is raised only after it. Listeners therefore see the radii
				// already cleared.
				UserMode.UseSuggestedRadius = value;			

				// Options 0 and 2 set every folding object's ModifiedRadius back to -1 and rebuild
				// the radius window through InitEditRadiusWindow. Any other option leaves the
				// per-object radii untouched. The rebuild needs currentUC whenever ProcSurfObj is
				// non-null.
				if(value == 0 || value == 2)
				{
					if (ProcSurfaceObjectList.ProcSurfObj != null)
					{
						foreach (ProcSurfaceObject Iter in ProcSurfaceObjectList.ProcSurfObj)
						{
							if (Iter.FoldingObject)
							{
								if (Iter.ModifiedRadius != -1)
								{
									Iter.ModifiedRadius = -1;
								}
							}
						}
						currentUC.InitEditRadiusWindow();
					}
				}

				RaisePropertyChanged(EditRadiusOptionPropertyName);
			}
		}

		/// <summary>
		/// The <see cref="BtnComputeEditRadiusIsEnable" /> property's name.
		/// </summary>
		public const string BtnComputeEditRadiusIsEnablePropertyName = "BtnComputeEditRadiusIsEnable";

		private bool _BtnComputeEditRadiusIsEnable;
		/// <summary>
		/// Sets and gets the BtnComputeEditRadiusIsEnable property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public bool BtnComputeEditRadiusIsEnable
		{
			get
			{
				return _BtnComputeEditRadiusIsEnable;

			}

			set
			{

				if (_BtnComputeEditRadiusIsEnable == value)
				{
					return;
				}

				RaisePropertyChanging(BtnComputeEditRadiusIsEnablePropertyName);
				_BtnComputeEditRadiusIsEnable = value;
				RaisePropertyChanged(BtnComputeEditRadiusIsEnablePropertyName);

				// dependent properties
				BtnComputeEditRadiusOpacity = _BtnComputeEditRadiusIsEnable ? 1 : 0.5;
			}
		}

		/// <summary>
		/// The <see cref="BtnComputeEditRadiusOpacity" /> property's name.
		/// </summary>
		public const string BtnComputeEditRadiusOpacityPropertyName = "BtnComputeEditRadiusOpacity";

		private double _BtnComputeEditRadiusOpacity = 0.5;
		/// <summary>
		/// Sets and gets the BtnComputeEditRadiusOpacity property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public double BtnComputeEditRadiusOpacity
		{
			get
			{
				return _BtnComputeEditRadiusOpacity;
			}

			set
			{
				if (_BtnComputeEditRadiusOpacity == value)
				{
					return;
				}

				RaisePropertyChanging(BtnComputeEditRadiusOpacityPropertyName);
				_BtnComputeEditRadiusOpacity = value;
				RaisePropertyChanged(BtnComputeEditRadiusOpacityPropertyName);
			}
		}

		/// <summary>
		/// The <see cref="BtnComputeEditRadiusSuggestedIsEnable" /> property's name.
		/// </summary>
		public const string BtnComputeEditRadiusSuggestedIsEnablePropertyName = "BtnComputeEditRadiusSuggestedIsEnable";

		private bool _BtnComputeEditRadiusSuggestedIsEnable;
		/// <summary>
		/// Sets and gets the BtnComputeEditRadiusSuggestedIsEnable property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public bool BtnComputeEditRadiusSuggestedIsEnable
		{
			get
			{
				return _BtnComputeEditRadiusSuggestedIsEnable;
			}

			set
			{
				if (_BtnComputeEditRadiusSuggestedIsEnable == value)
				{
					return;
				}

				RaisePropertyChanging(BtnComputeEditRadiusSuggestedIsEnablePropertyName);

				_BtnComputeEditRadiusSuggestedIsEnable = value;

				RaisePropertyChanged(BtnComputeEditRadiusSuggestedIsEnablePropertyName);

				// dependent properties
				BtnComputeEditRadiusSuggestedOpacity = _BtnComputeEditRadiusSuggestedIsEnable ? 1 : 0.5;
			}
		}

		/// <summary>
		/// The <see cref="BtnComputeEditRadiusSuggestedOpacity" /> property's name.
		/// </summary>
		public const string BtnComputeEditRadiusSuggestedOpacityPropertyName = "BtnComputeEditRadiusSuggestedOpacity";

		private double _BtnComputeEditRadiusSuggestedOpacity = 0.5;
		/// <summary>
		/// Sets and gets the BtnComputeEditRadiusSuggestedOpacity property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public double BtnComputeEditRadiusSuggestedOpacity
		{
			get
			{
				return _BtnComputeEditRadiusSuggestedOpacity;
			}

			set
			{
				if (_BtnComputeEditRadiusSuggestedOpacity == value)
				{
					return;
				}

				RaisePropertyChanging(BtnComputeEditRadiusSuggestedOpacityPropertyName);
				_BtnComputeEditRadiusSuggestedOpacity = value;
				RaisePropertyChanged(BtnComputeEditRadiusSuggestedOpacityPropertyName);
			}
		}

		/// <summary>
		/// The <see cref="IsObjectSelectionVisible" /> property's name.
		/// </summary>
		public const string IsObjectSelectionVisiblePropertyName = "IsObjectSelectionVisible";

		private bool _IsObjectSelectionVisible;
		/// <summary>
		/// Sets and gets the IsObjectSelectionVisible property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public bool IsObjectSelectionVisible
		{
			get
			{
				return _IsObjectSelectionVisible;
			}

			set
			{
				if (_IsObjectSelectionVisible == value)
				{
					return;
				}

				RaisePropertyChanging(IsObjectSelectionVisiblePropertyName);
				_IsObjectSelectionVisible = value;
				RaisePropertyChanged(IsObjectSelectionVisiblePropertyName);
			}
		}

		/// <summary>
		/// The <see cref="OSTabIsSelected" /> property's name.
		/// </summary>
		public const string OSTabIsSelectedPropertyName = "OSTabIsSelected";

		private bool _OSTabIsSelected;
		/// <summary>
		/// Sets and gets the OSTabIsSelected property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public bool OSTabIsSelected
		{
			get
			{
				return _OSTabIsSelected;
			}

			set
			{
				if (_OSTabIsSelected == value)
				{
					return;
				}

				RaisePropertyChanging(OSTabIsSelectedPropertyName);
				_OSTabIsSelected = value;
				RaisePropertyChanged(OSTabIsSelectedPropertyName);

				if (_OSTabIsSelected)
				{
					if (_currentUC_OS != null)
					{
						currentUC_OS.UpdateStatusBar();
					}
					// Uses the object selection viewport, mirroring the fold and unfold tabs.
					ViewportManager._viewportImport3D_FileName.UpdateDisplay();
				}
			}
		}


		/// <summary>
		/// The <see cref="ObjectSelectionTree" /> property's name.
		/// </summary>
		public const string ObjectSelectionTreePropertyName = "ObjectSelectionTree";

		private ObservableCollection<TreeItem> _ObjectSelectionTree = new ObservableCollection<TreeItem>();
		/// <summary>
		/// Sets and gets the ObjectSelectionTree property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public ObservableCollection<TreeItem> ObjectSelectionTree
		{
			get
			{
				return _ObjectSelectionTree;
			}

			set
			{
				if (_ObjectSelectionTree == value)
				{
					return;
				}

				RaisePropertyChanging(ObjectSelectionTreePropertyName);
				_ObjectSelectionTree = value;
				RaisePropertyChanged(ObjectSelectionTreePropertyName);
			}
		}

		/// <summary>
		/// Replaces the whole tree with the single given root. A null item, or one with a null
		/// Title, is ignored and the previous tree stays shown. This handler is attached both to
		/// the static TreeItem event and to the object selection control's event.
		/// </summary>
		private void _currentUC_ObjectSelectionTreeChanged(TreeItem e)
		{
			try
			{
				if (ObjectSelectionTree != null && e != null && e.Title != null)
				{
					ObjectSelectionTree.Clear();
					ObjectSelectionTree.Add(e);
				}
			}
			catch (InvalidOperationException) { }
		}


		/// <summary>
		/// The <see cref="IsOSTitleVisible" /> property's name.
		/// </summary>
		public const string IsOSTitleVisiblePropertyName = "IsOSTitleVisible";

		private bool _IsOSTitleVisible;
		/// <summary>
		/// Sets and gets the IsOSTitleVisible property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public bool IsOSTitleVisible
		{
			get
			{
				return _IsOSTitleVisible;
			}

			set
			{
				if (_IsOSTitleVisible == value)
				{
					return;
				}

				RaisePropertyChanging(IsOSTitleVisiblePropertyName);
				_IsOSTitleVisible = value;
				RaisePropertyChanged(IsOSTitleVisiblePropertyName);
			}
		}
		/// <summary>
		/// The <see cref="IsOSTreeVisible" /> property's name.
		/// </summary>
		public const string IsOSTreeVisiblePropertyName = "IsOSTreeVisible";

		private bool _IsOSTreeVisible;
		/// <summary>
		/// Sets and gets the IsOSTreeVisible property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public bool IsOSTreeVisible
		{
			get
			{
				return _IsOSTreeVisible;

			}

			set
			{
				if (_IsOSTreeVisible == value)
				{
					return;
				}

				RaisePropertyChanging(IsOSTreeVisiblePropertyName);
				_IsOSTreeVisible = value;
				RaisePropertyChanged(IsOSTreeVisiblePropertyName);
			}
		}

		private void SetTreeViewAndTitleVisibility(VisibilityEventArgs e)
		{
			IsOSTreeVisible = e.visibility;
			IsOSTitleVisible = e.visibility;
		}


		#region Feeds the properties with non-windows element like timers, and viewmodel.
		private ObservableCollection<PartDetectionTreeItem> _PartDetectionTree = new ObservableCollection<PartDetectionTreeItem>();
		public ObservableCollection<PartDetectionTreeItem> PartDetectionTree
		{
			get
			{
				return _PartDetectionTree;
			}

			set
			{
				if (_PartDetectionTree == value)
				{
					return;
				}
				_PartDetectionTree = value;

				RaisePropertyChanged("PartDetectionTree");
			}
		}

		/// <summary>
		/// Clears the list and refills it with the given items. A null list leaves the tree empty
		/// and does not run product filtering. Filtering is raised with null arguments only after
		/// the new items are in place.
		/// </summary>
		public void _currentUC_PartDetectionTreeChanged(List<PartDetectionTreeItem> e)
		{
			try
			{ 
				if (PartDetectionTree != null)
				{
					PartDetectionTree.Clear();
					if (e != null)
					{
						foreach (PartDetectionTreeItem Iter in e)
						{
							PartDetectionTree.Add(Iter);
						}

						OnApplyProductFilteringIfNecessary(null);
					}
				}
			}
			catch (InvalidOperationException) { }
		}

		private ObservableCollection<DetectedProductEntry> _lDetectedProductEntries = new ObservableCollection<DetectedProductEntry>();
		public ObservableCollection<DetectedProductEntry> DetectedProductEntries
		{
			get
			{
				return _lDetectedProductEntries;
			}

			set
			{
				if (_lDetectedProductEntries == value)
				{
					return;
				}
				_lDetectedProductEntries = value;

				RaisePropertyChanged("DetectedProductEntries");
			}
		}

		/// <summary>
		/// Same order as the part detection tree: clear, refill, then ask for product filtering. A
		/// null list leaves the entries empty and raises no filtering.
		/// </summary>
		public void _currentUC_DetectedProductEntriesChanged(List<DetectedProductEntry> e)
		{
			try
			{
				if (DetectedProductEntries != null)
				{
					DetectedProductEntries.Clear();
					if (e != null)
					{
						foreach (DetectedProductEntry Iter in e)
						{
							DetectedProductEntries.Add(Iter);
						}

                        OnApplyProductFilteringIfNecessary(null);
					}
				}
			}
			catch (InvalidOperationException) { }
		}

		#endregion

		/// <summary>
		/// The <see cref="MenuIsEnable" /> property's name.
		/// </summary>
		public const string MenuIsEnablePropertyName = "MenuIsEnable";

		private bool _MenuIsEnable = true;
		/// <summary>
		/// Sets and gets the MenuIsEnable property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public bool MenuIsEnable
		{
			get
			{
				return _MenuIsEnable;
			}

			set
			{
				if (_MenuIsEnable == value)
				{
					return;
				}

				RaisePropertyChanging(MenuIsEnablePropertyName);
				_MenuIsEnable = value;
				RaisePropertyChanged(MenuIsEnablePropertyName);
			}
		}

		/// <summary>
		/// The <see cref="MenuOpacity" /> property's name.
		/// </summary>
		public const string MenuOpacityPropertyName = "MenuOpacity";

		private double _MenuOpacity = 1.0;
		/// <summary>
		/// Sets and gets the MenuOpacity property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public double MenuOpacity
		{
			get
			{
				return _MenuOpacity;
			}

			set
			{
				if (_MenuOpacity == value)
				{
					return;
				}

				RaisePropertyChanging(MenuOpacityPropertyName);
				_MenuOpacity = value;
				RaisePropertyChanged(MenuOpacityPropertyName);
			}
		}

		/// <summary>
		/// The <see cref="IsTrimModeVisible" /> property's name.
		/// </summary>
		public const string IsTrimModeVisiblePropertyName = "IsTrimModeVisible";

		private bool _IsTrimModeVisible = false;
		/// <summary>
		/// Sets and gets the IsTrimModeVisible property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public bool IsTrimModeVisible
		{
			get
			{
				return _IsTrimModeVisible;
			}

			set
			{
				if (_IsTrimModeVisible == value)
				{
					return;
				}

				RaisePropertyChanging(IsTrimModeVisiblePropertyName);
				_IsTrimModeVisible = value;
				RaisePropertyChanged(IsTrimModeVisiblePropertyName);
			}
		}



		/// <summary>
		/// The <see cref="ProfileModeQuickMeasureType" /> property's name.
		/// </summary>
		public const string ProfileModeQuickMeasureTypePropertyName = "ProfileModeQuickMeasureType";

		/// <summary>
		/// Sets and gets the ProfileModeQuickMeasureType property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public QuickMeasureType ProfileModeQuickMeasureType
		{
			get
			{
				QuickMeasureType measureType = QuickMeasureType.Custom;

				// currentUC must be non-null before the binding reads this property.
				Settings CurrentSettings = currentUC.CurrentSettings;

				// The first three presets look only at iCota_endFace0 and iCota_endFace1, so
				// iCota_endFace2 is ignored for them. CD and GD need all three values. Any
				// combination not listed reads back as Custom.
				if (CurrentSettings.iCota_endFace0 == 1
					&& CurrentSettings.iCota_endFace1 == 8)
				{
					measureType = QuickMeasureType.AB;
				}
				else if (CurrentSettings.iCota_endFace0 == 1
					&& CurrentSettings.iCota_endFace1 == 11)
				{
					measureType = QuickMeasureType.AV;
				}
				else if (CurrentSettings.iCota_endFace0 == 1
					&& CurrentSettings.iCota_endFace1 == 10)
				{
					measureType = QuickMeasureType.AR;
				}
				else if (CurrentSettings.iCota_endFace0 == 0
					&& CurrentSettings.iCota_endFace1 == 14
					&& CurrentSettings.iCota_endFace2 == 19)
				{
					measureType = QuickMeasureType.CD;
				}
				else if (CurrentSettings.iCota_endFace0 == 0
					&& CurrentSettings.iCota_endFace1 == 15
					&& CurrentSettings.iCota_endFace2 == 16)
				{
					measureType = QuickMeasureType.GD;
				}

				return measureType;
			}

			set
			{
				// There is no equality check, so choosing the same preset again reapplies it.
				// Choosing Custom calls SettingsButton(9) and raises no PropertyChanged. The
				// displayed value then stays on what the getter returns until
				// _currentUC_SettingsModified raises it again.
				RaisePropertyChanging(ProfileModeQuickMeasureTypePropertyName);

				switch (value)
				{
					default:
						break;
					case QuickMeasureType.AB:
					case QuickMeasureType.AV:
					case QuickMeasureType.AR:
					case QuickMeasureType.CD:
					case QuickMeasureType.GD:
						currentUC.SetCotation(value);
						RaisePropertyChanged(ProfileModeQuickMeasureTypePropertyName);
						break;
					case QuickMeasureType.Custom:
						currentUC.SettingsButton(9);
						break;
				}
			}
		}


		/// <summary>
		/// The <see cref="MaterialEntrySelected" /> property's name.
		/// </summary>
		public const string MaterialEntrySelectedPropertyName = "MaterialEntrySelected";

		private MaterialEntry _MaterialEntrySelected;
		/// <summary>
		/// Sets and gets the MaterialEntrySelected property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public MaterialEntry MaterialEntrySelected
		{
			get
			{
				return _MaterialEntrySelected;
			}

			set
			{
				if (_MaterialEntrySelected == value)
				{
					return;
				}

				RaisePropertyChanging(MaterialEntrySelectedPropertyName);
				_MaterialEntrySelected = value;
				RaisePropertyChanged(MaterialEntrySelectedPropertyName);

				if (_MaterialEntrySelected != null)
				{
					// While _currentUC_MaterialEntriesChanged is replacing the list, the first
					// tone is not picked automatically, because that handler sets the tone itself
					// afterwards. A material with no tones leaves the previous tone selection in
					// place.
					if (_bMaterialSettingsEditing == false)
					{
						MaterialToneEntries = _MaterialEntrySelected.MaterialTones;
						if (_MaterialEntrySelected.MaterialTones.Count > 0)
						{
							MaterialToneEntrySelected = _MaterialEntrySelected.MaterialTones.First();
						}
					}
				}
			}
		}

		/// <summary>
		/// The <see cref="MaterialToneEntries" /> property's name.
		/// </summary>
		public const string MaterialToneEntriesPropertyName = "MaterialToneEntries";

		private List<MaterialToneEntry> _MaterialToneEntries;
		/// <summary>
		/// Sets and gets the MaterialToneEntries property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public List<MaterialToneEntry> MaterialToneEntries
		{
			get
			{
				return _MaterialToneEntries;
			}

			set
			{
				if (_MaterialToneEntries == value)
				{
					return;
				}

				RaisePropertyChanging(MaterialToneEntriesPropertyName);
				_MaterialToneEntries = value;
				RaisePropertyChanged(MaterialToneEntriesPropertyName);
			}
		}

		/// <summary>
		/// The <see cref="MaterialToneEntrySelected" /> property's name.
		/// </summary>
		public const string MaterialToneEntrySelectedPropertyName = "MaterialToneEntrySelected";

		private MaterialToneEntry _MaterialToneEntrySelected;
		/// <summary>
		/// Sets and gets the MaterialToneEntrySelected property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public MaterialToneEntry MaterialToneEntrySelected
		{
			get
			{
				return _MaterialToneEntrySelected;
			}

			set
			{
				if (_MaterialToneEntrySelected == value)
				{
					return;
				}

				RaisePropertyChanging(MaterialToneEntrySelectedPropertyName);
				_MaterialToneEntrySelected = value;

				// Material settings are applied only outside a list replacement, with both a
				// material and a tone selected, and after Init_UCOS has created the object
				// selection control. PropertyChanged is raised only after that update.
				if (_bMaterialSettingsEditing == false)
				{
					if (_MaterialEntrySelected != null && _MaterialToneEntrySelected != null && _currentUC_OS != null)
					{
						MaterialUtilities.UpdateMaterialSettings(_MaterialEntrySelected._iMaterialBase, _MaterialToneEntrySelected.MaterialToneName);
					}
				}

				RaisePropertyChanged(MaterialToneEntrySelectedPropertyName);
			}
		}
		#endregion
		#endregion // RalnefenSheetMetal

		#region ViewModelLogic() constructor
		/// <summary>
		/// Initializes a new instance of the ViewModelLogic class.
		/// </summary>
		public ViewModelLogic()
		{
			// The controls stay null until Init_UCFDesign, Init_UCUnfold and Init_UCOS run.
			// TreeItem.ObjectSelectionTreeChanged is subscribed through the type, so the tree can
			// be fed before the object selection control exists. RecentFiles is initialised here,
			// before Init_UCFDesign subscribes to RecentChanged.
			try
			{
				LogCustomManager.WriteLog("ViewModelLogic(): start", true);

				// manager controls initializations
				_currentUC = null;
				_currentUF = null;
				_currentUC_OS = null;

				TreeItem.ObjectSelectionTreeChanged += _currentUC_ObjectSelectionTreeChanged;

				RecentFiles.Init();

				LogCustomManager.WriteLog("ViewModelLogic(): end", true);
			}
			catch (Exception e)
			{
				log.Error("Error creating main viewmodel", e);
				// The exception is logged before it is thrown again, so creating the view model
				// still fails for the caller.
				throw e;
			}
		}
		#endregion

		#region (dis)Bind events from UCFDesign or UCFUnfold Manager.
		/// <summary>
		/// MessageName is a key into LocalizationResources. When Parameters are given, the text is
		/// a composite format. When the key is not found, GetString gives null, the text stays
		/// empty, and the key itself is shown instead. Example: an unknown key "Foo" shows "Foo" in
		/// the status bar.
		/// </summary>
		private void _currentUC_statusBar(StatusBarEventArgs args)
		{
			if (!String.IsNullOrEmpty(args.MessageName))
			{
				ResourceManager resources = new ResourceManager(typeof(ZalnoBex.LocalizationResources));
				string messageBoxText = "";
				messageBoxText += resources.GetString(args.MessageName);
				if (args.Parameters != null)
				{
					// A resource text with fewer placeholders than its indices refer to makes
					// string.Format throw a FormatException.
					messageBoxText = string.Format(messageBoxText, args.Parameters);
				}

				if (String.IsNullOrEmpty(messageBoxText) && args.MessageName != null)
				{
					messageBoxText = args.MessageName;
				}
				StatusText = messageBoxText;
				ProgressValue = args.iComputing;
				return;
			}
			if (args.MessageName == "SMFolding")
			{
				StatusText = args.position;
			}
			else
			{
				StatusText = "";
			}

			// Progress is updated on both paths. A value of 0 or less hides the progress bar
			// through IsProgressBarVisible.
			ProgressValue = args.iComputing;
		}

		/// <summary>
		/// Raising PropertyChanged without using the setter makes the bound text box read the
		/// stored width again. SetObjectWidth is not called.
		/// </summary>
		private void _currentUC_LTRProfilModeESCClicked(ResetEventArgs args)
		{
			//Sets the OD text box to its initial text.
			RaisePropertyChanged(ObjectWidthTBPropertyName);
		}

		#endregion

		#region Tabs buttons bindings
		private UCFDesign _currentUC;
		public UCFDesign currentUC
		{
			get
			{
				return _currentUC;
			}
		}
		/// <summary>
		/// This hooks the design control's events and several static sources: RecentFiles, the
		/// design viewport's file name, and BatchMode's status bar. Each call adds another set of
		/// handlers to those static events, so a second call would run every handler twice.
		/// </summary>
		public void Init_UCFDesign()
		{
			_currentUC = new UCFDesign();
			if (_currentUC != null)
			{
				_currentUC.ParametersCompatibilityChanged += _currentUC_ParametersCompatibilityChanged;

				_currentUC.LTRToolBarVisibilityChanged += _currentUC_LTRToolBarVisibilityChanged;
				_currentUC.LTRStartModeVisibilityChanged += _currentUC_LTRStartModeVisibilityChanged;
				_currentUC.LTRDesignModeVisibilityChanged += _currentUC_LTRDesignModeVisibilityChanged;
				_currentUC.LTRProfilModeVisibilityChanged += _currentUC_LTRProfilModeVisibilityChanged;
				_currentUC.LTREditModeVisibilityChanged += _currentUC_LTREditModeVisibilityChanged;

				_currentUC.EditRadiusChanged += _currentUC_EditRadiusChanged;
				_currentUC.EditRadiusItemChanged += _EditRadiusItemChanged;
				_currentUC.ComputeEditRadiusSuggestedChanged += ExecuteComputeEditRadiusSuggested;

				_currentUC.LTRTrimModeVisibilityChanged += TrimModeVisibilityChanged;

				_currentUC.LTRObjectWidthChanged += _currentUC_LTRObjectWidthChanged;
				_currentUC.LTRProfilModeESCClicked += _currentUC_LTRProfilModeESCClicked;

				_currentUC.SettingsModified += _currentUC_SettingsModified;

				currentUC.statusBar += _currentUC_statusBar;

				// The control can start an unfold itself. It goes through the same _Unfold
				// sequence as the unfold command.
				_currentUC.ProcessUnfold += this._Unfold;
			}


			RecentFiles.RecentChanged += _currentUC_RecentChanged;

			// The field is set directly, not through the setter. Loading the stored option at
			// startup then neither writes it back to UserMode nor resets the per-object radii.
			_EditRadiusOption = UserMode.UseSuggestedRadius;

			ViewportManager._viewportDesign_FileName._currentFileNameChanged += new CurrentFileNameEventHandler(_currentUC_CurrentFileNameChanged);

			// Batch processing reports through the same handler, so its messages and progress
			// appear in the main status bar.
			BatchMode._MainStatusBarEH += new StatusBarEventHandler(_currentUC_statusBar);
		}

		private UCFUnfold _currentUF;
		public UCFUnfold currentUF
		{
			get
			{
				return _currentUF;
			}
		}
		/// <summary>
		/// Must run before any unfold, because _Unfold calls currentUF without a null check.
		/// </summary>
		public void Init_UCUnfold()
		{
			_currentUF = new UCFUnfold();
			_currentUF.statusBar += _currentUC_statusBar;

			ViewportManager._viewportUnfold_FileName._currentFileNameChanged += new CurrentFileNameEventHandler(_currentUC_CurrentFileNameChanged);
		}

		private UCFObjectSelection _currentUC_OS;
		public UCFObjectSelection currentUC_OS
		{
			get
			{
				return _currentUC_OS;
			}
		}
		/// <summary>
		/// Must run before hole, material and transform actions that go through currentUC_OS. The
		/// material list is loaded once here. Later changes arrive through
		/// SettingsManager.MaterialSettingsChanged.
		/// </summary>
		public void Init_UCOS()
		{
			_currentUC_OS = new UCFObjectSelection();
			_currentUC_OS.LTRObjectSelectionVisibilityChanged += _currentUC_LTRObjectSelectionVisibilityChanged;
			_currentUC_OS.ObjectSelectionTreeChanged += _currentUC_ObjectSelectionTreeChanged;
			ObjectSelection.partDetectionChanged += _currentUC_PartDetectionTreeChanged;
			_currentUC_OS.SetTreeViewAndTitleVisibility += SetTreeViewAndTitleVisibility;
			_currentUC_OS.statusBar += _currentUC_statusBar;

			ViewportManager._viewportImport3D_FileName._currentFileNameChanged += new CurrentFileNameEventHandler(_currentUC_CurrentFileNameChanged);

			MainMaterialEntries = SettingsManager.GetMaterialSettings();
			SettingsManager.MaterialSettingsChanged += _currentUC_MaterialEntriesChanged;
		}

		private void _currentUC_LTRProfilModeVisibilityChanged(VisibilityEventArgs e)
		{
			IsProfilModeVisible = e.visibility;
		}

		private void _currentUC_LTRToolBarVisibilityChanged(VisibilityEventArgs e)
		{
			IsLTRToolBarVisible = e.visibility;

			//when LTR toolbar is visible, starting mode is not visible
			IsStartModeVisible = !e.visibility;
		}

		private void _currentUC_LTRStartModeVisibilityChanged(VisibilityEventArgs e)
		{
			IsStartModeVisible = e.visibility;

			// Prevent double calls to initialize StartMode (if currentUC is null)
			// and prevent mode to be null during long unfolds
			if (_currentUC != null && e.visibility)
			{
				UserMode.EDesignMode = ModeType.StartMode;
			}
		}

		/// <summary>
		/// While the design panel is shown, the toolbar is hidden and the menu is both disabled and
		/// fully transparent. Hiding the design panel restores all three.
		/// </summary>
		private void _currentUC_LTRDesignModeVisibilityChanged(VisibilityEventArgs e)
		{
			IsDesignModeVisible = e.visibility;
			IsLTRToolBarVisible = !e.visibility;
			MenuIsEnable = !e.visibility;
			MenuOpacity = e.visibility ? 0 : 1;
		}

		private void _currentUC_LTREditModeVisibilityChanged(VisibilityEventArgs e)
		{
			IsEditModeVisible = e.visibility;
			// Showing or hiding edit mode always starts with the compute button disabled, until a
			// replace changes a value.
			BtnComputeEditRadiusIsEnable = false;
		}

		/// <summary>
		/// Same enable rule as selecting a radius: the suggested button lights up when any value
		/// differs from its selected suggestion. The event's list must be non-null.
		/// </summary>
		private void _currentUC_EditRadiusChanged(EditRadiusEventArgs e)
		{
			EditRadius = e._value;
			bool SuggestedEnable = false;
			foreach (RalnefenUnfoldCore.EditRadius Iter in e._value)
			{
				if (Iter.SRadiusValue != Iter.SelectedSuggestedRadius.SSuggestedRadius)
				{
					SuggestedEnable = true;
					break;
				}
			}
			BtnComputeEditRadiusSuggestedIsEnable = SuggestedEnable;
		}

		private void _currentUC_LTRObjectWidthChanged(ObjectWidthEventArgs e)
		{
			ObjectWidthTB = e.width;
		}

		private void _currentUC_LTRObjectSelectionVisibilityChanged(VisibilityEventArgs e)
		{
			IsObjectSelectionVisible = e.visibility;
		}

		private void TrimModeVisibilityChanged(VisibilityEventArgs e)
		{
			IsTrimModeVisible = e.visibility;
		}
		#endregion

		#region CMD_change_FileName
		private string _FileName;
		public string FileName
		{
			get
			{
				return _FileName;
			}
			set
			{
				_FileName = value;
				RaisePropertyChanged("FileName");
			}
		}
		private void _currentUC_CurrentFileNameChanged(CurrentFileNameEventArgs e)
		{
			// A null name is ignored and the previous name stays shown. An empty string is
			// accepted.
			if (e.sFileName != null)
			{
				FileName = e.sFileName;
			}
		}
		#endregion

		#region CMD_modified_since_last_computing
		private bool _AreCurrentParametersIncompatible = false;
		/// <summary>
		/// Stores the inverse of the event flag. AreCurrentParametersIncompatible has no setter, so
		/// the notification is raised here by name. Null arguments change nothing.
		/// </summary>
		private void _currentUC_ParametersCompatibilityChanged(ParameterCompatibilityChangedEventArgs args)
		{
			if (args != null)
			{
				_AreCurrentParametersIncompatible = !(args.bAreParametersCompatible);
				RaisePropertyChanged("AreCurrentParametersIncompatible");
			}
		}
		public bool AreCurrentParametersIncompatible
		{
			get
			{
				return _AreCurrentParametersIncompatible;
			}
		}

		#endregion

		#region Management_of_the_insert_button
		private RelayCommand _Insert;
		public RelayCommand CMDInsert
		{
			get
			{
				return _Insert
					?? (_Insert = new RelayCommand(
						LaunchInsert, CanExecuteInsert));
			}
		}

		public void LaunchInsert()
		{
			if (currentUC_OS != null)
			{
				currentUC_OS.InsertFile();
			}
		}
		private bool CanExecuteInsert()
		{
			// Insert is allowed only with the object selection control created, its tab selected,
			// and an object tree loaded.
			if ((_currentUC_OS != null) && OSTabIsSelected && (ObjectSelection.Root != null))
			{
				return true;
			}
			return false;
		}
		#endregion

		#region Management_of_the_Recent_files
		/// <summary>
		/// All eight are raised together because any change to the list can shift every position.
		/// </summary>
		private void _currentUC_RecentChanged(EventArgs args)
		{
			RaisePropertyChanged("RecentFilePath1");
			RaisePropertyChanged("RecentFilePath2");
			RaisePropertyChanged("RecentFilePath3");
			RaisePropertyChanged("RecentFilePath4");
			RaisePropertyChanged("RecentFilePath5");
			RaisePropertyChanged("RecentFilePath6");
			RaisePropertyChanged("RecentFilePath7");
			RaisePropertyChanged("RecentFilePath8");
		}

		/// <summary>
		/// Index 1 maps to the last element of SRecentFiles, index 2 to the one before it, and so
		/// on. Example: with [a, b, c], RecentFilePath1 is c, RecentFilePath3 is a, and
		/// RecentFilePath4 is null. Indexes start at 1. Index 0 would read past the end.
		/// </summary>
		private string GetRecentFilePath(int index)
		{
			IList<string> recentFilesPath = RecentFiles.SRecentFiles;
			if (recentFilesPath.Count >= index)
			{
				return recentFilesPath[recentFilesPath.Count - index];
			}
			return null;
		}
		public string RecentFilePath1
		{
			get
			{
				return GetRecentFilePath(1);
			}
		}
		public string RecentFilePath2
		{
			get
			{
				return GetRecentFilePath(2);
			}
		}
		public string RecentFilePath3
		{
			get
			{
				return GetRecentFilePath(3);
			}
		}
		public string RecentFilePath4
		{
			get
			{
				return GetRecentFilePath(4);
			}
		}
		public string RecentFilePath5
		{
			get
			{
				return GetRecentFilePath(5);
			}
		}
		public string RecentFilePath6
		{
			get
			{
				return GetRecentFilePath(6);
			}
		}
		public string RecentFilePath7
		{
			get
			{
				return GetRecentFilePath(7);
			}
		}
		public string RecentFilePath8
		{
			get
			{
				return GetRecentFilePath(8);
			}
		}
		#endregion

		#region VMTextBox
		//VMTextBox
		private ViewModelTextBox _VMTextBox;
		public ViewModelTextBox VMTextBox
		{
			get
			{
				return _VMTextBox;
			}

			set
			{
				_VMTextBox = value;

				RaisePropertyChanged("VMTextBox");
			}
		}
		#endregion
		#region Status_bar
		private string _StatusText = "";
		/// <summary>
		/// Sets and gets the StatusText property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public string StatusText
		{
			get
			{
				return _StatusText;
			}

			set
			{
				_StatusText = value;
				RaisePropertyChanged("StatusText");
			}
		}


		private double _ProgressValue;

		/// <summary>
		/// Sets and gets the ProgressValue property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public double ProgressValue
		{
			get
			{
				return _ProgressValue;
			}

			set
			{
				_ProgressValue = value;
				RaisePropertyChanged("ProgressValue");
				// IsProgressBarVisible is derived from ProgressValue, so both are raised on every
				// write.
				RaisePropertyChanged("IsProgressBarVisible");
			}
		}

		public bool IsProgressBarVisible
		{
			get
			{
				return (_ProgressValue > 0);
			}
		}
		#endregion

		#region message_box_opacity
		/// <summary>
		/// Fades the start, design, profile and trim panels to 0 while a message box is shown, and
		/// back to 1 afterwards. The edit panel, the menu and MessageBoxOpacity are not touched
		/// here.
		/// </summary>
		public void DisplayMessageBox(bool bDisplay)
		{
			StartModeOpacity = bDisplay ? 0 : 1;
			DesignModeOpacity = bDisplay ? 0 : 1;
			ProfileModeOpacity = bDisplay ? 0 : 1;
			TrimModeOpacity = bDisplay ? 0 : 1;
		}
		#endregion
		#region start_mode_commands
		private RelayCommand _StartDesignMode;
		/// <summary>
		/// Gets the StartDesignMode.
		/// </summary>
		public RelayCommand StartDesignMode
		{
			get
			{
				return _StartDesignMode
					?? (_StartDesignMode = new RelayCommand(
						ExecuteDesignMode, CanExecuteDesignMode));
			}
		}

		/// <summary>
		/// The panel flags are switched even when currentUC is still null. Only the mode change is
		/// skipped in that case.
		/// </summary>
		private void ExecuteDesignMode()
		{
			IsStartModeVisible = false;
			IsDesignModeVisible = true;
			if (_currentUC != null)	// prevent double calls to initialize DesignMode
			{
				UserMode.EDesignMode = ModeType.DesignMode;
			}
		}

		private bool CanExecuteDesignMode()
		{
			return true;
		}


		private RelayCommand _StartImportMode;
		/// <summary>
		/// Gets the StartImportMode.
		/// </summary>
		public RelayCommand StartImportMode
		{
			get
			{
				return _StartImportMode
					?? (_StartImportMode = new RelayCommand(
						ExecuteImportMode, CanExecuteImportMode));
			}
		}

		private void ExecuteImportMode()
		{
			// Without the design control, the start panel stays visible and no file is opened.
			if (_currentUC != null)
			{
				_currentUC.OpenButton(3, false);
				IsStartModeVisible = false;
			}
		}

		private bool CanExecuteImportMode()
		{
			return true;
		}


		private RelayCommand _StartBoxMode;
		/// <summary>
		/// Gets the StartBoxMode.
		/// </summary>
		public RelayCommand StartBoxMode
		{
			get
			{
				return _StartBoxMode
					?? (_StartBoxMode = new RelayCommand(
						ExecuteStartBoxMode, CanExecuteStartBoxMode));
			}
		}

		private void ExecuteStartBoxMode()
		{
			// The same SettingsButton(8) call comes before entering box mode, profile mode and the
			// settings command.
			currentUC.SettingsButton(8);
			currentUC.CreateModeButton();
		}

		private bool CanExecuteStartBoxMode()
		{
			return true;
		}


		private RelayCommand _StartProfileMode;
		/// <summary>
		/// Gets the StartProfileMode.
		/// </summary>
		public RelayCommand StartProfileMode
		{
			get
			{
				return _StartProfileMode
					?? (_StartProfileMode = new RelayCommand(
						ExecuteStartProfileMode, CanExecuteStartProfileMode));
			}
		}

		private void ExecuteStartProfileMode()
		{
			currentUC.SettingsButton(8);
			currentUC.ProfilModeButton();
		}

		private bool CanExecuteStartProfileMode()
		{
			return true;
		}
		#endregion
		#region profil_mode_commands
		private RelayCommand _ExitProfileMode;
		/// <summary>
		/// Gets the ExitProfileMode.
		/// </summary>
		public RelayCommand ExitProfileMode
		{
			get
			{
				return _ExitProfileMode
					?? (_ExitProfileMode = new RelayCommand(
						ExecuteExitProfileMode, CanExecuteExitProfileMode));
			}
		}

		private void ExecuteExitProfileMode()
		{
			currentUC.ExitProfileModeButton();
		}

		private bool CanExecuteExitProfileMode()
		{
			return true;
		}
		#endregion

		#region LTR_commands

		/// <summary>
		/// Gets the CMDTrimMode.
		/// </summary>
		public RelayCommand<object> CMDTrimMode
		{
			get
			{
				// No CanExecute is given, so this command is always enabled.
				return new RelayCommand<object>(LaunchTrim);
			}
		}

		public void LaunchTrim(object parameter)
		{
			currentUC.TrimModeButton();
		}
		#endregion
		#region edit_radius_commands
		private RelayCommand _ComputeEditRadius;
        /// <summary>
        /// Gets the ComputeEditRadius.
        /// </summary>
        public RelayCommand ComputeEditRadius
		{
			get
			{
				return _ComputeEditRadius
					?? (_ComputeEditRadius = new RelayCommand(
						ExecuteComputeEditRadius, CanExecuteComputeEditRadius));
			}
		}

		/// <summary>
		/// The button is disabled before the computation. In this class, only a replace that
		/// matches at least one row enables it again.
		/// </summary>
		private void ExecuteComputeEditRadius()
		{
			BtnComputeEditRadiusIsEnable = false;
			currentUC.ComputeEditRadiusButton(EditRadius);
		}

		private bool CanExecuteComputeEditRadius()
		{
			return true;				
		}

		private RelayCommand _ComputeEditRadiusSuggested;
		/// <summary>
		/// Gets the ComputedEditRadiusSuggested command.
		/// </summary>
		public RelayCommand ComputeEditRadiusSuggested
		{
			get
			{
				return _ComputeEditRadiusSuggested
					?? (_ComputeEditRadiusSuggested = new RelayCommand(
						ExecuteComputeEditRadiusSuggested, CanExecuteComputeEditRadiusSuggested));
			}
		}

		/// <summary>
		/// Public because the design control's ComputeEditRadiusSuggestedChanged event calls it as
		/// well. Entries are changed in place, so the list reference stays the same and no
		/// EditRadius notification is raised. With a null list, nothing happens and both buttons
		/// keep their state.
		/// </summary>
		public void ExecuteComputeEditRadiusSuggested()
		{
			if (EditRadius != null)
			{
				BtnComputeEditRadiusSuggestedIsEnable = false;
				BtnComputeEditRadiusIsEnable = false;
				foreach (RalnefenUnfoldCore.EditRadius Iter in EditRadius)
				{
					Iter.SRadiusValue = Iter.SelectedSuggestedRadius.SSuggestedRadius;
					//locally update the numerical values so that C++ code gets it when performing the "ComputeEditRadiusButton" function below
				}
				currentUC.ComputeEditRadiusButton(EditRadius);
			}
		}

		private bool CanExecuteComputeEditRadiusSuggested()
		{
			return true;
		}
		#endregion
		#region Profil_mod_&_Design_mode_commands
		// Setting Values tab
		public RelayCommand<object> CMDResetParameters
		{
			get
			{
				return new RelayCommand<object>(LaunchResetParameters);
			}
		}

		public void LaunchResetParameters(object parameter)
		{
			currentUC.ResetParameters();
		}

		//Creation of Settings button

		public RelayCommand<object> CMDSettings
		{
			get
			{
				return new RelayCommand<object>(LaunchSettings);
			}
		}

		/// <summary>
		/// After the settings call, the quick measure preset is re-read, because the settings may
		/// have changed the iCota_ values. Listeners are then asked with empty arguments to
		/// reselect the main material.
		/// </summary>
		public void LaunchSettings(object parameter)
		{
			currentUC.SettingsButton(8);
			RaisePropertyChanged(ProfileModeQuickMeasureTypePropertyName);

			MaterialSettingsEventArgs Args = new MaterialSettingsEventArgs();
			OnUpdateMainMaterialEntrySelection(Args);
		}
		#endregion
		#region menu_commands
		//File_tab
		public RelayCommand<object> CMDOpen
		{
			get
			{
				return new RelayCommand<object>(LaunchOpen);
			}
		}

		public void LaunchOpen(object parameter)
		{
			currentUC.OpenButton(-1, false);
		}

		//File_tab
		public RelayCommand<object> CMDOpenForPreview
		{
			get
			{
				return new RelayCommand<object>(LaunchOpenForPreview);
			}
		}

		public void LaunchOpenForPreview(object parameter)
		{
			currentUC.OpenButton(-1, true);
		}

		//File_tab : Recent files sous-tab.
		public RelayCommand<object> CMDOpenRecent
		{
			get
			{
				return new RelayCommand<object>(LaunchOpenRecent);
			}
		}

		public void LaunchOpenRecent(object parameter)
		{
			// The parameter is expected to be a pair whose Item2 is the position as a string.
			// Item1 is not used. Example: ("x", "3") opens position 3, loaded in object selection
			// when that tab is selected. Any other parameter, or a parse failure, does nothing.
			Tuple<object, object> args = parameter as Tuple<object, object>;
			if (args != null)
			{
				try
				{
					currentUC.Open(int.Parse((string)args.Item2), OSTabIsSelected);
				}
				catch { }
			}
		}

		//Settings_tab : Others_box
		public RelayCommand<object> CMDResetUserSettings
		{
			get
			{
				return new RelayCommand<object>(LaunchResetUserSettings);
			}
		}

		public void LaunchResetUserSettings(object parameter)
		{
			try
			{
				// Any exception from the reset is ignored, and the command returns normally.
				currentUC.ResetUserSettings();
			}
			catch { }
		}

		//File_tab
		public RelayCommand<object> CMDExit
		{
			get
			{
				return new RelayCommand<object>(LaunchExit);
			}
		}

		public void LaunchExit(object parameter)
		{
			// All three controls are handed over as they are. Any of them can still be null if its
			// Init_ method has not run.
			currentUC.ExitButton(_currentUC, _currentUC_OS, _currentUF);
		}

		//Unfold_tab
		public RelayCommand<object> CMDUndo
		{
			get
			{
				return new RelayCommand<object>(LaunchUndo);
			}
		}

		public void LaunchUndo(object parameter)
		{
			currentUC.UndoButton();
		}

		//Unfold_tab
		public RelayCommand<object> CMDRedo
		{
			get
			{
				return new RelayCommand<object>(LaunchRedo);
			}
		}

		public void LaunchRedo(object parameter)
		{
			currentUC.RedoButton();
		}

		//Settings_tab
		public RelayCommand<object> CMDDisplay
		{
			get
			{
				return new RelayCommand<object>(LaunchDisplay);
			}
		}

		public void LaunchDisplay(object parameter)
		{
			// The fold tab is checked first. If neither tab is selected, or its control is
			// missing, nothing happens.
			if (_FoldTabIsSelected && currentUC != null)
			{
				currentUC.DisplayModeToolbarButtonClick(null, null);
			}
			else if (_OSTabIsSelected && _currentUC_OS != null)
			{
				_currentUC_OS.DisplayModeToolbarButtonClick(null, null);
			}
		}
		#endregion
		#region actions_commands
		//Unfold_tab
		public RelayCommand<object> CMDEditMode
		{
			get
			{
				return new RelayCommand<object>(LaunchEdit);
			}
		}

		public void LaunchEdit(object parameter)
		{
			currentUC.EditModeButton(false);
		}

		//Unfold_tab
		public RelayCommand<object> CMDHole
		{
			get
			{
				return new RelayCommand<object>(LaunchHole);
			}
		}

		public void LaunchHole(object parameter)
		{
			try
			{
				currentUC.HoleButton(this);
			}
			catch 
			{
			}
		}

		private void LaunchHoleCreate(object[] Params)
		{
			try
			{
				// Relies on VMHoleCreate existing. Otherwise the call throws and the exception is
				// ignored.
				VMHoleCreate.LaunchHoleCreate(Params, this);
			}
			catch { }
		}
		private void ChangeHolePosition(object[] Data)
		{
			try
			{
				// The data must be exactly two boxed doubles. Unboxing another numeric type, such
				// as a boxed int, throws InvalidCastException, which is ignored here.
				if (VMHoleCreate != null && Data.Length == 2)
				{
					VMHoleCreate.SetPosition((double)Data[0], (double)Data[1]);
				}
			}
			catch { }
		}
		/// <summary>
		/// Order matters: hole creation is disabled on the current view model, the reference is
		/// cleared, and hole mode is entered again through LaunchHole.
		/// </summary>
		private void DisableHoleCreate()
		{
			try
			{ 
				VMHoleCreate.DisableHoleCreate();
				ResetHoleCreate();
				LaunchHole(null);
			}
			catch { }
		}
		private void ResetHoleCreate()
		{
			try
			{
				VMHoleCreate = null;
			}
			catch { }
		}
		/// <summary>
		/// Creates the hole view model only when none exists. The field is set directly, so
		/// bindings on VMHoleCreate are not notified here.
		/// </summary>
		public void Init_UCHoleDesign()
		{
			if (_VMHoleCreate == null)
			{
				_VMHoleCreate = new ViewModelHoles(currentUC);
			}
		}

		//Unfold_tab
		public RelayCommand<object> CMDDeleteHoles
		{
			get
			{
				return new RelayCommand<object>(LaunchDeleteHoles);
			}
		}

		public void LaunchDeleteHoles(object parameter)
		{
			currentUC.DeleteModeButton();
		}

		//Unfold_tab
		public RelayCommand<object> CMDPullMode
		{
			get
			{
				return new RelayCommand<object>(LaunchPull);
			}

		}

		public void LaunchPull(object parameter)
		{
			currentUC.PullModeButton();
		}

		//Unfold_tab
		public RelayCommand<object> CMDSmoothCornerMode
		{
			get
			{
				return new RelayCommand<object>(LaunchSmoothCorner);
			}
		}

		public void LaunchSmoothCorner(object parameter)
		{
			currentUC.SmoothCornerModeButton();
		}

		//Unfold_tab
		public RelayCommand<object> CMDChamferMode
		{
			get
			{
				return new RelayCommand<object>(LaunchChamferCorner);
			}
		}
		public void LaunchChamferCorner(object parameter)
		{
			currentUC.ChamferModeButton();
		}

		//Unfold_tab
		public RelayCommand<object> CMDGrugeageMode
		{
			get
			{
				return new RelayCommand<object>(LaunchGrugeageCorner);
			}
		}

		public void LaunchGrugeageCorner(object parameter)
		{
			currentUC.GrugeageModeButton();
		}

		//Unfold_tab
		public RelayCommand<object> CMDNotchMode
		{
			get
			{
				return new RelayCommand<object>(LaunchNotch);
			}
		}

		public void LaunchNotch(object parameter)
		{
			currentUC.NotchModeButton();
		}

		//Object_selection_tab
		public RelayCommand<object> CMDConvert
		{
			get
			{
				return new RelayCommand<object>(LaunchConvert);
			}
		}

		public void LaunchConvert(object parameter)
		{
			if (currentUC_OS != null)
			{
				// Convert alone runs without the full cycle. FullCycle is static, so it stays set
				// for later conversions until changed again.
				UCFObjectSelection.FullCycle = false;
				currentUC_OS.ConvertButton();
			}
		}

		public RelayCommand<object> CMDFullCycle
		{
			get
			{
				return new RelayCommand<object>(LaunchFullCycle);
			}
		}

		public void LaunchFullCycle(object parameter)
		{
			if (currentUC_OS != null)
			{
				// The full cycle goes to batch mode when more than one item is selected or
				// ProcessAllObjects is set, and the tree has a root with items. Otherwise it
				// converts the current selection on its own. Example: one selected item with
				// ProcessAllObjects off gives a single conversion.
				UCFObjectSelection.FullCycle = true;
				if (ObjectSelection.GetNbSelectedItems() > 1 || UCFObjectSelection.ProcessAllObjects)
				{
					if (ObjectSelection.Root != null && ObjectSelection.Root.Items != null)
					{
						BatchMode.Init(currentUC_OS, false);
						BatchMode.Process(currentUC_OS);
						return;
					}
				}
				currentUC_OS.ConvertButton();
			}
		}

        public void SetExportSheetMetal(bool bEnable)
        {
			if (currentUC_OS != null)
			{
				// Only entries whose selected model has IdProductTemplate 1 get the flag. All
				// other entries keep their ComputeUnfold value.
				if (ObjectSelection._PartDetection != null && ObjectSelection._PartDetection._lPartDetectionRoot != null)
				{
					foreach (PartDetectionTreeItem Iter in ObjectSelection._PartDetection._lPartDetectionRoot)
					{
						if (Iter != null && Iter.SelectedModel != null && Iter.SelectedModel.IdProductTemplate == 1)
						{
							Iter.ComputeUnfold = bEnable;
						}
					}
				}
			}
		}


		//Strip button
		private RelayCommand _CMDSaveAs;
		/// <summary>
		/// Gets the CMDSaveAs.
		/// </summary>
		public RelayCommand CMDSaveAs
		{
			get
			{
				return _CMDSaveAs
					?? (_CMDSaveAs = new RelayCommand(
						LaunchSaveAs, CanExecuteSaveAs));
			}
		}
		public void LaunchSaveAs()
		{
			// On the fold tab this saves; on the object selection tab it exports. With neither tab
			// selected, nothing happens. Whether the command is enabled depends only on the design
			// control's CanExecuteExport.
			if (_FoldTabIsSelected)
			{
				currentUC.SaveAs();
			}
			else if (OSTabIsSelected)
			{
				currentUC_OS.Export();
			}
		}
		private bool CanExecuteSaveAs()
		{
			if (_currentUC != null)
			{
				if (_currentUC.CanExecuteExport())
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Gets the CMDUnfold.
		/// </summary>
		public RelayCommand<object> CMDUnfold
		{
			get
			{
				return new RelayCommand<object>(LaunchUnfold);
			}
		}

		public void LaunchUnfold(object parameter)
		{
			try
			{
				// Called first for its effect on the surface list, before the unfold runs.
				ProcSurfaceObjectList.IsUnfoldTabVisible();
				_Unfold();

				// After unfolding, pull mode is entered unless the profile panel is visible.
				if (!IsProfilModeVisible)
				{
					currentUC.PullModeButton();
				}
			}
			catch (Exception e)
			{
				log.Error("Error launching unfold operation", e);
				// The exception is logged and thrown again, so it still reaches the caller of the
				// command.
				throw e;
			}
		}
		/// <summary>
		/// Order: any running interaction is escaped, bend mode is disabled, the user mode is set
		/// to none, and only then does the unfold control compute.
		/// </summary>
		public void _Unfold()
		{
			if (_currentUC != null)
			{
				_currentUC.OnESCKey();
				_currentUC.DisableCurrentMode(ModeType.EditMode, false);
			}

			UserMode.EDesignMode = ModeType.Nothing;
			currentUF.Unfold();
		}
		#endregion
		#region Strip_button
		//Display_grid_visibility
		/// <summary>
		/// Gets the CMDGridVisibility.
		/// </summary>
		public RelayCommand CMDGridVisibility
		{
			get
			{
				return new RelayCommand(
						LaunchGridVisibility);
			}
		}
		private void LaunchGridVisibility()
		{
			// Routed like the display command: fold tab first, then object selection. With neither
			// tab selected, nothing happens.
			if (_FoldTabIsSelected)
			{
				currentUC.ToggleGridVisibility();
			}
			else if (OSTabIsSelected)
			{
				currentUC_OS.ToggleGridVisibility();
			}
		}
		#endregion
		#region Aide_tab
		//Aide_tab
		public RelayCommand<object> CMDAbout
		{
			get
			{
				return new RelayCommand<object>(LaunchAbout);
			}
		}

		public void LaunchAbout(object parameter)
		{
			currentUC.AboutButton();
		}
		#endregion
		#region IModeTaskObserver_Implementation
		/// <summary>
		/// The <see cref="VMHoleCreate" /> property's name.
		/// </summary>
		public const string VMHoleCreatePropertyName = "VMHoleCreate";

		private ViewModelHoles _VMHoleCreate;
		/// <summary>
		/// Sets and gets the VMHoleCreate property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public ViewModelHoles VMHoleCreate
		{
			get
			{
				return _VMHoleCreate;
			}
			set
			{
				if (_VMHoleCreate == value)
				{
					return;
				}

				RaisePropertyChanging(VMHoleCreatePropertyName);
				_VMHoleCreate = value;
				RaisePropertyChanged(VMHoleCreatePropertyName);
			}
		}

		/// <summary>
		/// Errors and progress from mode tasks are not shown here, and CancelAction is always
		/// false, so no task is cancelled from this side.
		/// </summary>
		public void NotifyError(Exception ex)
		{
		}

		public void SetActionProgressRange(double RangeMin, double RangeMax)
		{
		}

		public void NotifyProgress(double Progress, out bool CancelAction)
		{
			CancelAction = false;
		}

		/// <summary>
		/// Returns true only for the four hole messages. Any other message returns false, and its
		/// data is not read.
		/// </summary>
		public bool SendMessage(string Message, object[] Data)
		{
			bool IsProcessed = false;
			switch (Message)
			{
				case "HOLE_FACE_SELECTED":
					LaunchHoleCreate(Data);
					IsProcessed = true;
					break;
				case "HOLE_CREATE_EXIT":
					DisableHoleCreate();
					IsProcessed = true;
					break;
				// Clears only the reference. Unlike HOLE_CREATE_EXIT, it does not disable anything
				// or re-enter hole mode.
				case "HOLE_CREATE_EXITED":
					ResetHoleCreate();
					IsProcessed = true;
					break;
				case "HOLE_POS_CHANGED":
					ChangeHolePosition(Data);
					IsProcessed = true;
					break;
			}
			return IsProcessed;
		}
		#endregion
		#region RalnefenSheetMetal

		/// <summary>
		/// The <see cref="BtnNewIsEnable" /> property's name.
		/// </summary>
		public const string BtnNewIsEnablePropertyName = "BtnNewIsEnable";

		private bool _BtnNewIsEnable = true;
		/// <summary>
		/// Sets and gets the BtnNewIsEnable property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public bool BtnNewIsEnable
		{
			get
			{
				return _BtnNewIsEnable;
			}

			set
			{
				if (_BtnNewIsEnable == value)
				{
					return;
				}

				RaisePropertyChanging(BtnNewIsEnablePropertyName);
				_BtnNewIsEnable = value;
				RaisePropertyChanged(BtnNewIsEnablePropertyName);
			}
		}

		/// <summary>
		/// The <see cref="BtnNewOpacity" /> property's name.
		/// </summary>
		public const string BtnNewOpacityPropertyName = "BtnNewOpacity";

		private double _BtnNewOpacity = 1;
		/// <summary>
		/// Sets and gets the BtnNewOpacity property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public double BtnNewOpacity
		{
			get
			{
				return _BtnNewOpacity;
			}

			set
			{
				if (_BtnNewOpacity == value)
				{
					return;
				}

				RaisePropertyChanging(BtnNewOpacityPropertyName);
				_BtnNewOpacity = value;
				RaisePropertyChanged(BtnNewOpacityPropertyName);
			}
		}


		/// <summary>
		/// The <see cref="BtnParametersIsEnable" /> property's name.
		/// </summary>
		public const string BtnParametersIsEnablePropertyName = "BtnParametersIsEnable";

		private bool _BtnParametersIsEnable = true;
		/// <summary>
		/// Sets and gets the BtnParametersIsEnable property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public bool BtnParametersIsEnable
		{
			get
			{
				return _BtnParametersIsEnable;
			}

			set
			{
				if (_BtnParametersIsEnable == value)
				{
					return;
				}

				RaisePropertyChanging(BtnParametersIsEnablePropertyName);
				_BtnParametersIsEnable = value;
				RaisePropertyChanged(BtnParametersIsEnablePropertyName);
			}
		}

		/// <summary>
		/// The <see cref="BtnParametersOpacity" /> property's name.
		/// </summary>
		public const string BtnParametersOpacityPropertyName = "BtnParametersOpacity";

		private double _BtnParametersOpacity = 1;
		/// <summary>
		/// Sets and gets the BtnParametersOpacity property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public double BtnParametersOpacity
		{
			get
			{
				return _BtnParametersOpacity;
			}

			set
			{
				if (_BtnParametersOpacity == value)
				{
					return;
				}

				RaisePropertyChanging(BtnParametersOpacityPropertyName);
				_BtnParametersOpacity = value;
				RaisePropertyChanged(BtnParametersOpacityPropertyName);
			}
		}


		/// <summary>
		/// The <see cref="BtnPullIsEnable" /> property's name.
		/// </summary>
		public const string BtnPullIsEnablePropertyName = "BtnPullIsEnable";

		private bool _BtnPullIsEnable = true;
		/// <summary>
		/// Sets and gets the BtnPullIsEnable property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public bool BtnPullIsEnable
		{
			get
			{
				return _BtnPullIsEnable;
			}

			set
			{
				if (_BtnPullIsEnable == value)
				{
					return;
				}

				RaisePropertyChanging(BtnPullIsEnablePropertyName);
				_BtnPullIsEnable = value;
				RaisePropertyChanged(BtnPullIsEnablePropertyName);
			}
		}

		/// <summary>
		/// The <see cref="BtnPullOpacity" /> property's name.
		/// </summary>
		public const string BtnPullOpacityPropertyName = "BtnPullOpacity";

		private double _BtnPullOpacity = 1;
		/// <summary>
		/// Sets and gets the BtnPullOpacity property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public double BtnPullOpacity
		{
			get
			{
				return _BtnPullOpacity;
			}

			set
			{
				if (_BtnPullOpacity == value)
				{
					return;
				}

				RaisePropertyChanging(BtnPullOpacityPropertyName);
				_BtnPullOpacity = value;
				RaisePropertyChanged(BtnPullOpacityPropertyName);
			}
		}


		/// <summary>
		/// The <see cref="BtnEditIsEnable" /> property's name.
		/// </summary>
		public const string BtnEditIsEnablePropertyName = "BtnEditIsEnable";

		private bool _BtnEditIsEnable = true;
		/// <summary>
		/// Sets and gets the BtnEditIsEnable property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public bool BtnEditIsEnable
		{
			get
			{
				return _BtnEditIsEnable;
			}

			set
			{
				if (_BtnEditIsEnable == value)
				{
					return;
				}

				RaisePropertyChanging(BtnEditIsEnablePropertyName);
				_BtnEditIsEnable = value;
				RaisePropertyChanged(BtnEditIsEnablePropertyName);
			}
		}

		/// <summary>
		/// The <see cref="BtnEditOpacity" /> property's name.
		/// </summary>
		public const string BtnEditOpacityPropertyName = "BtnEditOpacity";

		private double _BtnEditOpacity = 1;
		/// <summary>
		/// Sets and gets the BtnEditOpacity property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public double BtnEditOpacity
		{
			get
			{
				return _BtnEditOpacity;
			}

			set
			{
				if (_BtnEditOpacity == value)
				{
					return;
				}

				RaisePropertyChanging(BtnEditOpacityPropertyName);
				_BtnEditOpacity = value;
				RaisePropertyChanged(BtnEditOpacityPropertyName);
			}
		}


		/// <summary>
		/// The <see cref="BtnSmoothCornerIsEnable" /> property's name.
		/// </summary>
		public const string BtnSmoothCornerIsEnablePropertyName = "BtnSmoothCornerIsEnable";

		private bool _BtnSmoothCornerIsEnable = true;
		/// <summary>
		/// Sets and gets the BtnSmoothCornerIsEnable property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public bool BtnSmoothCornerIsEnable
		{
			get
			{
				return _BtnSmoothCornerIsEnable;
			}

			set
			{
				if (_BtnSmoothCornerIsEnable == value)
				{
					return;
				}

				RaisePropertyChanging(BtnSmoothCornerIsEnablePropertyName);
				_BtnSmoothCornerIsEnable = value;
				RaisePropertyChanged(BtnSmoothCornerIsEnablePropertyName);
			}
		}

		/// <summary>
		/// The <see cref="BtnSmoothCornerOpacity" /> property's name.
		/// </summary>
		public const string BtnSmoothCornerOpacityPropertyName = "BtnSmoothCornerOpacity";

		private double _BtnSmoothCornerOpacity = 1;
		/// <summary>
		/// Sets and gets the BtnSmoothCornerOpacity property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public double BtnSmoothCornerOpacity
		{
			get
			{
				return _BtnSmoothCornerOpacity;
			}

			set
			{
				if (_BtnSmoothCornerOpacity == value)
				{
					return;
				}

				RaisePropertyChanging(BtnSmoothCornerOpacityPropertyName);
				_BtnSmoothCornerOpacity = value;
				RaisePropertyChanged(BtnSmoothCornerOpacityPropertyName);
			}
		}


		/// <summary>
		/// The <see cref="BtnChamferIsEnable" /> property's name.
		/// </summary>
		public const string BtnChamferIsEnablePropertyName = "BtnChamferIsEnable";

		private bool _BtnChamferIsEnable = true;
		/// <summary>
		/// Sets and gets the BtnChamferIsEnable property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public bool BtnChamferIsEnable
		{
			get
			{
				return _BtnChamferIsEnable;
			}

			set
			{
				if (_BtnChamferIsEnable == value)
				{
					return;
				}

				RaisePropertyChanging(BtnChamferIsEnablePropertyName);
				_BtnChamferIsEnable = value;
				RaisePropertyChanged(BtnChamferIsEnablePropertyName);
			}
		}

		/// <summary>
		/// The <see cref="BtnChamferOpacity" /> property's name.
		/// </summary>
		public const string BtnChamferOpacityPropertyName = "BtnChamferOpacity";

		private double _BtnChamferOpacity = 1;
		/// <summary>
		/// Sets and gets the BtnChamferOpacity property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public double BtnChamferOpacity
		{
			get
			{
				return _BtnChamferOpacity;
			}

			set
			{
				if (_BtnChamferOpacity == value)
				{
					return;
				}

				RaisePropertyChanging(BtnChamferOpacityPropertyName);
				_BtnChamferOpacity = value;
				RaisePropertyChanged(BtnChamferOpacityPropertyName);
			}
		}


		/// <summary>
		/// The <see cref="BtnGrugeageIsEnable" /> property's name.
		/// </summary>
		public const string BtnGrugeageIsEnablePropertyName = "BtnGrugeageIsEnable";

		private bool _BtnGrugeageIsEnable = true;
		/// <summary>
		/// Sets and gets the BtnGrugeageIsEnable property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public bool BtnGrugeageIsEnable
		{
			get
			{
				return _BtnGrugeageIsEnable;
			}

			set
			{
				if (_BtnGrugeageIsEnable == value)
				{
					return;
				}

				RaisePropertyChanging(BtnGrugeageIsEnablePropertyName);
				_BtnGrugeageIsEnable = value;
				RaisePropertyChanged(BtnGrugeageIsEnablePropertyName);
			}
		}

		/// <summary>
		/// The <see cref="BtnGrugeageOpacity" /> property's name.
		/// </summary>
		public const string BtnGrugeageOpacityPropertyName = "BtnGrugeageOpacity";

		private double _BtnGrugeageOpacity = 1;
		/// <summary>
		/// Sets and gets the BtnGrugeageOpacity property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public double BtnGrugeageOpacity
		{
			get
			{
				return _BtnGrugeageOpacity;
			}

			set
			{
				if (_BtnGrugeageOpacity == value)
				{
					return;
				}

				RaisePropertyChanging(BtnGrugeageOpacityPropertyName);
				_BtnGrugeageOpacity = value;
				RaisePropertyChanged(BtnGrugeageOpacityPropertyName);
			}
		}


		/// <summary>
		/// The <see cref="BtnNotchIsEnable" /> property's name.
		/// </summary>
		public const string BtnNotchIsEnablePropertyName = "BtnNotchIsEnable";

		private bool _BtnNotchIsEnable = true;
		/// <summary>
		/// Sets and gets the BtnNotchIsEnable property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public bool BtnNotchIsEnable
		{
			get
			{
				return _BtnNotchIsEnable;
			}

			set
			{
				if (_BtnNotchIsEnable == value)
				{
					return;
				}

				RaisePropertyChanging(BtnNotchIsEnablePropertyName);
				_BtnNotchIsEnable = value;
				RaisePropertyChanged(BtnNotchIsEnablePropertyName);
			}
		}

		/// <summary>
		/// The <see cref="BtnNotchOpacity" /> property's name.
		/// </summary>
		public const string BtnNotchOpacityPropertyName = "BtnNotchOpacity";

		private double _BtnNotchOpacity = 1;
		/// <summary>
		/// Sets and gets the BtnNotchOpacity property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public double BtnNotchOpacity
		{
			get
			{
				return _BtnNotchOpacity;
			}

			set
			{
				if (_BtnNotchOpacity == value)
				{
					return;
				}

				RaisePropertyChanging(BtnNotchOpacityPropertyName);
				_BtnNotchOpacity = value;
				RaisePropertyChanged(BtnNotchOpacityPropertyName);
			}
		}


		/// <summary>
		/// The <see cref="BtnTrimIsEnable" /> property's name.
		/// </summary>
		public const string BtnTrimIsEnablePropertyName = "BtnTrimIsEnable";

		private bool _BtnTrimIsEnable = true;
		/// <summary>
		/// Sets and gets the BtnTrimIsEnable property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public bool BtnTrimIsEnable
		{
			get
			{
				return _BtnTrimIsEnable;
			}

			set
			{
				if (_BtnTrimIsEnable == value)
				{
					return;
				}

				RaisePropertyChanging(BtnTrimIsEnablePropertyName);
				_BtnTrimIsEnable = value;
				RaisePropertyChanged(BtnTrimIsEnablePropertyName);

				// dependent properties
				BtnTrimOpacity = 0.5;
			}
		}

		/// <summary>
		/// The <see cref="BtnTrimOpacity" /> property's name.
		/// </summary>
		public const string BtnTrimOpacityPropertyName = "BtnTrimOpacity";

		private double _BtnTrimOpacity = 1;
		/// <summary>
		/// Sets and gets the BtnTrimOpacity property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public double BtnTrimOpacity
		{
			get
			{
				return _BtnTrimOpacity;
			}

			set
			{
				if (_BtnTrimOpacity == value)
				{
					return;
				}

				RaisePropertyChanging(BtnTrimOpacityPropertyName);
				_BtnTrimOpacity = value;
				RaisePropertyChanged(BtnTrimOpacityPropertyName);
			}
		}



		/// <summary>
		/// The <see cref="BtnHoleIsEnable" /> property's name.
		/// </summary>
		public const string BtnHoleIsEnablePropertyName = "BtnHoleIsEnable";

		private bool _BtnHoleIsEnable = true;
		/// <summary>
		/// Sets and gets the BtnHoleIsEnable property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public bool BtnHoleIsEnable
		{
			get
			{
				return _BtnHoleIsEnable;
			}

			set
			{
				if (_BtnHoleIsEnable == value)
				{
					return;
				}

				RaisePropertyChanging(BtnHoleIsEnablePropertyName);
				_BtnHoleIsEnable = value;
				RaisePropertyChanged(BtnHoleIsEnablePropertyName);
			}
		}

		/// <summary>
		/// The <see cref="BtnHoleOpacity" /> property's name.
		/// </summary>
		public const string BtnHoleOpacityPropertyName = "BtnHoleOpacity";

		private double _BtnHoleOpacity = 1;
		/// <summary>
		/// Sets and gets the BtnHoleOpacity property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public double BtnHoleOpacity
		{
			get
			{
				return _BtnHoleOpacity;
			}

			set
			{
				if (_BtnHoleOpacity == value)
				{
					return;
				}

				RaisePropertyChanging(BtnHoleOpacityPropertyName);
				_BtnHoleOpacity = value;
				RaisePropertyChanged(BtnHoleOpacityPropertyName);
			}
		}



		/// <summary>
		/// The <see cref="BtnUnfoldIsEnable" /> property's name.
		/// </summary>
		public const string BtnUnfoldIsEnablePropertyName = "BtnUnfoldIsEnable";

		private bool _BtnUnfoldIsEnable = true;
		/// <summary>
		/// Sets and gets the BtnUnfoldIsEnable property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public bool BtnUnfoldIsEnable
		{
			get
			{
				return _BtnUnfoldIsEnable;
			}

			set
			{
				if (_BtnUnfoldIsEnable == value)
				{
					return;
				}

				RaisePropertyChanging(BtnUnfoldIsEnablePropertyName);
				_BtnUnfoldIsEnable = value;
				RaisePropertyChanged(BtnUnfoldIsEnablePropertyName);
			}
		}

		/// <summary>
		/// The <see cref="BtnUnfoldOpacity" /> property's name.
		/// </summary>
		public const string BtnUnfoldOpacityPropertyName = "BtnUnfoldOpacity";

		private double _BtnUnfoldOpacity = 1;
		/// <summary>
		/// Sets and gets the BtnUnfoldOpacity property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public double BtnUnfoldOpacity
		{
			get
			{
				return _BtnUnfoldOpacity;
			}

			set
			{
				if (_BtnUnfoldOpacity == value)
				{
					return;
				}

				RaisePropertyChanging(BtnUnfoldOpacityPropertyName);
				_BtnUnfoldOpacity = value;
				RaisePropertyChanged(BtnUnfoldOpacityPropertyName);
			}
		}



		/// <summary>
		/// The <see cref="BtnDeleteIsEnable" /> property's name.
		/// </summary>
		public const string BtnDeleteIsEnablePropertyName = "BtnDeleteIsEnable";

		private bool _BtnDeleteIsEnable = true;
		/// <summary>
		/// Sets and gets the BtnDeleteIsEnable property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public bool BtnDeleteIsEnable
		{
			get
			{
				return _BtnDeleteIsEnable;
			}

			set
			{
				if (_BtnDeleteIsEnable == value)
				{
					return;
				}

				RaisePropertyChanging(BtnDeleteIsEnablePropertyName);
				_BtnDeleteIsEnable = value;
				RaisePropertyChanged(BtnDeleteIsEnablePropertyName);
			}
		}

		/// <summary>
		/// The <see cref="BtnDeleteOpacity" /> property's name.
		/// </summary>
		public const string BtnDeleteOpacityPropertyName = "BtnDeleteOpacity";

		private double _BtnDeleteOpacity = 1;
		/// <summary>
		/// Sets and gets the BtnDeleteOpacity property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public double BtnDeleteOpacity
		{
			get
			{
				return _BtnDeleteOpacity;
			}

			set
			{
				if (_BtnDeleteOpacity == value)
				{
					return;
				}

				RaisePropertyChanging(BtnDeleteOpacityPropertyName);
				_BtnDeleteOpacity = value;
				RaisePropertyChanged(BtnDeleteOpacityPropertyName);
			}
		}


		/// <summary>
		/// The <see cref="BtnMeasureIsEnable" /> property's name.
		/// </summary>
		public const string BtnMeasureIsEnablePropertyName = "BtnMeasureIsEnable";

		private bool _BtnMeasureIsEnable = true;
		/// <summary>
		/// Sets and gets the BtnMeasureIsEnable property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public bool BtnMeasureIsEnable
		{
			get
			{
				return _BtnMeasureIsEnable;
			}

			set
			{
				if (_BtnMeasureIsEnable == value)
				{
					return;
				}

				RaisePropertyChanging(BtnMeasureIsEnablePropertyName);
				_BtnMeasureIsEnable = value;
				RaisePropertyChanged(BtnMeasureIsEnablePropertyName);
			}
		}

		/// <summary>
		/// The <see cref="BtnMeasureOpacity" /> property's name.
		/// </summary>
		public const string BtnMeasureOpacityPropertyName = "BtnMeasureOpacity";

		private double _BtnMeasureOpacity = 1;
		/// <summary>
		/// Sets and gets the BtnMeasureOpacity property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public double BtnMeasureOpacity
		{
			get
			{
				return _BtnMeasureOpacity;
			}

			set
			{
				if (_BtnMeasureOpacity == value)
				{
					return;
				}

				RaisePropertyChanging(BtnMeasureOpacityPropertyName);
				_BtnMeasureOpacity = value;
				RaisePropertyChanged(BtnMeasureOpacityPropertyName);
			}
		}


		/// <summary>
		/// The <see cref="sObjectTransfTranValueX" /> property's name.
		/// </summary>
		public const string _TransXPropertyName = "ObjectTransfTranValueX";

		/// <summary>
		/// Defaults of 0 for translation and 1 for scale describe an unchanged object.
		/// </summary>
		private string _sObjectTransfTranValueX = "0.00";
		/// <summary>
		/// Sets and gets the sObjectTransfTranValueX property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public string ObjectTransfTranValueX
		{
			get
			{
				return _sObjectTransfTranValueX;
			}

			set
			{
				if (_sObjectTransfTranValueX == value)
				{
					return;
				}

				RaisePropertyChanging(_TransXPropertyName);
				_sObjectTransfTranValueX = value;
				RaisePropertyChanged(_TransXPropertyName);
				// Each setter sends all three axes again, not just the one that changed.
				TranslateObject();
			}
		}

		/// <summary>
		/// The <see cref="sObjectTransfTranValueY" /> property's name.
		/// </summary>
		public const string _TransYPropertyName = "ObjectTransfTranValueY";

		private string _sObjectTransfTranValueY = "0.00";
		/// <summary>
		/// Sets and gets the sObjectTransfTranValueY property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public string ObjectTransfTranValueY
		{
			get
			{
				return _sObjectTransfTranValueY;
			}

			set
			{
				if (_sObjectTransfTranValueY == value)
				{
					return;
				}

				RaisePropertyChanging(_TransYPropertyName);
				_sObjectTransfTranValueY = value;
				RaisePropertyChanged(_TransYPropertyName);
				TranslateObject();
			}
		}

		/// <summary>
		/// The <see cref="sObjectTransfTranValueZ" /> property's name.
		/// </summary>
		public const string _TransZPropertyName = "ObjectTransfTranValueZ";

		private string _sObjectTransfTranValueZ = "0.00";
		/// <summary>
		/// Sets and gets the sObjectTransfTranValueZ property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public string ObjectTransfTranValueZ
		{
			get
			{
				return _sObjectTransfTranValueZ;
			}

			set
			{
				if (_sObjectTransfTranValueZ == value)
				{
					return;
				}

				RaisePropertyChanging(_TransZPropertyName);
				_sObjectTransfTranValueZ = value;
				RaisePropertyChanged(_TransZPropertyName);
				TranslateObject();
			}
		}

		/// <summary>
		/// Skipped while CustomObjectManipulatorWithSurfaces.IsUpdatingTextBoxes is set, so values
		/// written into these properties during that update are not sent back to the manipulator.
		/// Text that does not parse under the invariant culture gives 0. Example: "1,5" is sent as
		/// 0, not 1.5.
		/// </summary>
		private void TranslateObject()
		{
			if (_currentUC_OS != null && !CustomObjectManipulatorWithSurfaces.IsUpdatingTextBoxes && _currentUC_OS._ObjectManipulator != null)
			{
				double XValue, YValue, ZValue;
				double.TryParse(_sObjectTransfTranValueX, NumberStyles.Float, CultureInfo.InvariantCulture, out XValue);
				double.TryParse(_sObjectTransfTranValueY, NumberStyles.Float, CultureInfo.InvariantCulture, out YValue);
				double.TryParse(_sObjectTransfTranValueZ, NumberStyles.Float, CultureInfo.InvariantCulture, out ZValue);

				//definit les valeurs
				_currentUC_OS._ObjectManipulator.SetTranslation(XValue, YValue, ZValue);
			}
		}

		/// <summary>
		/// The <see cref="sObjectTransfRotValueX" /> property's name.
		/// </summary>
		public const string _RotXPropertyName = "ObjectTransfRotValueX";

		private string _sObjectTransfRotValueX = "0.00";
		/// <summary>
		/// Sets and gets the sObjectTransfRotValueX property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public string ObjectTransfRotValueX
		{
			get
			{
				return _sObjectTransfRotValueX;
			}

			set
			{
				if (_sObjectTransfRotValueX == value)
				{
					return;
				}

				RaisePropertyChanging(_RotXPropertyName);
				_sObjectTransfRotValueX = value;
				RaisePropertyChanged(_RotXPropertyName);
				RotationObject();
			}
		}

		/// <summary>
		/// The <see cref="sObjectTransfRotValueY" /> property's name.
		/// </summary>
		public const string _RotYPropertyName = "ObjectTransfRotValueY";

		private string _sObjectTransfRotValueY = "0.00";
		/// <summary>
		/// Sets and gets the sObjectTransfRotValueY property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public string ObjectTransfRotValueY
		{
			get
			{
				return _sObjectTransfRotValueY;
			}

			set
			{
				if (_sObjectTransfRotValueY == value)
				{
					return;
				}

				RaisePropertyChanging(_RotYPropertyName);
				_sObjectTransfRotValueY = value;
				RaisePropertyChanged(_RotYPropertyName);
				RotationObject();
			}
		}

		/// <summary>
		/// The <see cref="sObjectTransfRotValueZ" /> property's name.
		/// </summary>
		public const string _RotZPropertyName = "ObjectTransfRotValueZ";

		private string _sObjectTransfRotValueZ = "0.00";
		/// <summary>
		/// Sets and gets the sObjectTransfRotValueZ property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public string ObjectTransfRotValueZ
		{
			get
			{
				return _sObjectTransfRotValueZ;
			}

			set
			{
				if (_sObjectTransfRotValueZ == value)
				{
					return;
				}

				RaisePropertyChanging(_RotZPropertyName);
				_sObjectTransfRotValueZ = value;
				RaisePropertyChanged(_RotZPropertyName);
				RotationObject();
			}
		}

		/// <summary>
		/// Same rules as TranslateObject: skipped while the text boxes are being updated, and
		/// unparseable text becomes 0.
		/// </summary>
		private void RotationObject()
		{
			if (_currentUC_OS != null && !CustomObjectManipulatorWithSurfaces.IsUpdatingTextBoxes && _currentUC_OS._ObjectManipulator != null)
			{
				double XValue, YValue, ZValue;
				double.TryParse(_sObjectTransfRotValueX, NumberStyles.Float, CultureInfo.InvariantCulture, out XValue);
				double.TryParse(_sObjectTransfRotValueY, NumberStyles.Float, CultureInfo.InvariantCulture, out YValue);
				double.TryParse(_sObjectTransfRotValueZ, NumberStyles.Float, CultureInfo.InvariantCulture, out ZValue);

				//definit les valeurs
				_currentUC_OS._ObjectManipulator.SetRotation(XValue, YValue, ZValue);
			}
		}

		/// <summary>
		/// The <see cref="sObjectTransfScaleValueX" /> property's name.
		/// </summary>
		public const string _ScaleXPropertyName = "ObjectTransfScaleValueX";

		private string _sObjectTransfScaleValueX = "1.00";
		/// <summary>
		/// Sets and gets the sObjectTransfScaleValueX property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public string ObjectTransfScaleValueX
		{
			get
			{
				return _sObjectTransfScaleValueX;
			}

			set
			{
				if (_sObjectTransfScaleValueX == value)
				{
					return;
				}

				RaisePropertyChanging(_ScaleXPropertyName);
				_sObjectTransfScaleValueX = value;
				RaisePropertyChanged(_ScaleXPropertyName);
				ScaleObject();
			}
		}

		/// <summary>
		/// The <see cref="sObjectTransfScaleValueY" /> property's name.
		/// </summary>
		public const string _ScaleYPropertyName = "ObjectTransfScaleValueY";

		private string _sObjectTransfScaleValueY = "1.00";
		/// <summary>
		/// Sets and gets the sObjectTransfScaleValueY property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public string ObjectTransfScaleValueY
		{
			get
			{
				return _sObjectTransfScaleValueY;
			}

			set
			{
				if (_sObjectTransfScaleValueY == value)
				{
					return;
				}

				RaisePropertyChanging(_ScaleYPropertyName);
				_sObjectTransfScaleValueY = value;
				RaisePropertyChanged(_ScaleYPropertyName);
				ScaleObject();
			}
		}

		/// <summary>
		/// The <see cref="sObjectTransfScaleValueZ" /> property's name.
		/// </summary>
		public const string _ScaleZPropertyName = "ObjectTransfScaleValueZ";

		private string _sObjectTransfScaleValueZ = "1.00";
		/// <summary>
		/// Sets and gets the sObjectTransfScaleValueZ property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public string ObjectTransfScaleValueZ
		{
			get
			{
				return _sObjectTransfScaleValueZ;
			}

			set
			{
				if (_sObjectTransfScaleValueZ == value)
				{
					return;
				}

				RaisePropertyChanging(_ScaleZPropertyName);
				_sObjectTransfScaleValueZ = value;
				RaisePropertyChanged(_ScaleZPropertyName);
				ScaleObject();
			}
		}

		/// <summary>
		/// Same rules as TranslateObject. An unparseable scale value becomes 0, not 1.
		/// </summary>
		private void ScaleObject()
		{
			if (_currentUC_OS != null && !CustomObjectManipulatorWithSurfaces.IsUpdatingTextBoxes && _currentUC_OS._ObjectManipulator != null)
			{
				double XValue, YValue, ZValue;
				double.TryParse(_sObjectTransfScaleValueX, NumberStyles.Float, CultureInfo.InvariantCulture, out XValue);
				double.TryParse(_sObjectTransfScaleValueY, NumberStyles.Float, CultureInfo.InvariantCulture, out YValue);
				double.TryParse(_sObjectTransfScaleValueZ, NumberStyles.Float, CultureInfo.InvariantCulture, out ZValue);

				//definit les valeurs
				_currentUC_OS._ObjectManipulator.SetScale(XValue, YValue, ZValue);
			}
		}

		#region Settings_to_be_displayed
		private List<MaterialEntry> _MainMaterialEntries;
		/// <summary>
		/// Sets and gets the MainMaterialEntries property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public List<MaterialEntry> MainMaterialEntries
		{
			get
			{
				return _MainMaterialEntries;
			}

			set
			{
				if (_MainMaterialEntries == value)
				{
					return;
				}
				_MainMaterialEntries = value;

				RaisePropertyChanged("MainMaterialEntries");
			}
		}
		/// <summary>
		/// The event is raised only when it has subscribers. The arguments are passed through
		/// unchanged and may be empty.
		/// </summary>
		public void OnUpdateMainMaterialEntrySelection(MaterialSettingsEventArgs args)
		{
			if (UpdateMainMaterialEntrySelection != null)
			{
				UpdateMainMaterialEntrySelection(args);
			}
		}
		/// <summary>
		/// Raised only when there are subscribers. The tree handlers pass null arguments.
		/// </summary>
		public void OnApplyProductFilteringIfNecessary(MaterialSettingsEventArgs args)
		{
			if (ApplyProductFilteringIfNecessary != null)
			{
				ApplyProductFilteringIfNecessary(args);
			}
		}

		private bool _bMaterialSettingsEditing;
		public event MaterialSettingsEventHandler UpdateMainMaterialEntrySelection;
		public event MaterialSettingsEventHandler ApplyProductFilteringIfNecessary;

		/// <summary>
		/// A notification without a selected material is ignored entirely. The order matters. First
		/// the list and material are set with the editing flag on, so no tone is picked
		/// automatically. Then the tones and the given tone are set with the flag off. That last
		/// step triggers UpdateMaterialSettings only if the tone differs from the current one.
		/// </summary>
		private void _currentUC_MaterialEntriesChanged(MaterialSettingsEventArgs e)
		{
			if (e.selectedMaterialEntry != null)
			{
				_bMaterialSettingsEditing = true;	//Prevents from launching SetMaterial() three times

				MainMaterialEntries = e.lMaterialEntries;
				MaterialEntrySelected = e.selectedMaterialEntry;

				_bMaterialSettingsEditing = false;

				MaterialToneEntries = e.selectedMaterialEntry.MaterialTones;

				MaterialToneEntrySelected = e.selectedMaterialToneEntry;
			}
		}


		/// <summary>
		/// Notifies that the quick measure type may have changed after a settings modification.
		/// </summary>
		private void _currentUC_SettingsModified()
		{
			RaisePropertyChanged(ProfileModeQuickMeasureTypePropertyName);
		}
		#endregion
		#endregion
	}
}
