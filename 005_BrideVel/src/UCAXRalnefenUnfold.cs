/*
 * Wraps a WPF unfold control inside a WinForms ElementHost and exposes it to COM clients through
 * IUCAXRalnefenUnfold. The constructor first hooks an assembly resolver that loads dependencies
 * from the control's own dll folder, then builds the layout and attaches a
 * ValteRo.UCRalnefenUnfoldMain child. Properties and the two action entry points look that child
 * up again on every call. They turn requests into forced menu-item or button clicks, or into
 * direct calls on the child, and fall back to defaults or do nothing when the child is absent.
 * Results and errors go back through the client's IRalnefenUnfoldObserver, and the end of an
 * unfold is moved onto the UI thread before it is reported.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using UnfoldFileFormat;
using UnfoldSettings;
using Common.RegistryManager;

namespace BrideVel
{
	/// <summary>
	/// Being COM-visible, the values reach clients as integers in declared order starting at 0, so
	/// inserting or reordering members changes what a client's number means. ExecuteAction and
	/// StartAsyncAction each accept only their own subset, and Import is accepted by both with
	/// different behaviour.
	/// </summary>
	[ComVisible(true)]
	public enum ActionTypeEnum
	{
		LoadDesign,
		SaveDesign,
		Unfold,
		Undo,
		Redo,
		EraseAll,
		EditParameters,
		ExecuteScript,
        EditDesign,
		Pull,
		Export,
		Import,
        Reinit,
		CheckAutosave,
		SaveAs,
		Reset
	}

	[
		Guid("F4B22591-A7F0-4305-9903-85257A812A98"),
		InterfaceType(ComInterfaceType.InterfaceIsDual),
		ComVisible(true)
	]
	public interface IRalnefenUnfoldObserver
	{
		bool IsBusy { get; set; }
		/// <summary>
		/// Called by the ExecuteScript action with PercentDone running from 0 to 100 in steps of 1.
		/// </summary>
		void Progress( double PercentDone, ActionTypeEnum CurrentAction );
		void NotifyError( string ErrorMessage );
		/// <summary>
		/// For Unfold, OutPut carries the path of the unfolded file taken from the unfold-end
		/// event.
		/// </summary>
		void NotifyAsyncActionEnd( ActionTypeEnum CurrentAction, string OutPut );
	}

	/// <summary>
	/// A dual interface lets clients call either through the vtable or late-bound through
	/// IDispatch.
	/// </summary>
	[
		Guid("FF54B93F-98D5-4F9B-9D27-572E1A613F67"),
        InterfaceType(ComInterfaceType.InterfaceIsDual),
        ComVisible(true)
	]
	public interface IUCAXRalnefenUnfold
	{
		/// <summary>
		/// OutPut receives a short status text set by the branch that ran, or "Error" for an
		/// unsupported action.
		/// </summary>
		bool ExecuteAction( ActionTypeEnum Action, string Parameters, out string OutPut);
		bool IsMenuVisible { get; set; }
		bool IsUnfoldedTabVisible { get; set; }
		bool IsQuitMenuItemVisible { get; set; }
		bool IsCheckAutoSaveAutomatic { get; set; }
		IRalnefenUnfoldObserver Observer { get; set; }
		string Options { get; set; }
		string UnfoldDestFolder { get; set; }
		string UnfoldDestFileName { get; set; }
		/// <summary>
		/// Does nothing at all unless Observer has been set.
		/// </summary>
		bool StartAsyncAction(ActionTypeEnum Action, string Parameter);
        void SetCulture(string languageCode);
	}

	/// <summary>
	/// With ClassInterfaceType.None, COM clients reach the control only through
	/// IUCAXRalnefenUnfold, so public members not on that interface are invisible to them.
	/// </summary>
	[
		Guid("AC2348E9-D9E8-4975-882D-081F344A9898"),
		ClassInterface(ClassInterfaceType.None)
	]
	public class UCAXRalnefenUnfold : UserControl, IUCAXRalnefenUnfold
	{

        /// <summary>
        /// Logger named after the declaring type, shared by all instances.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Folder holding this assembly; null until InitDependenciesPath succeeds, and read by the
        /// resolver to build dll paths.
        /// </summary>
        string _dllsPath;

		/// <summary>
		/// Returns 0 when SettingsManager.Init returns a non-negative value and -1 otherwise; on -1
		/// neither the user folder nor the resolver is set up.
		/// </summary>
		private int InitDependenciesPath()
		{
            int iRes = -1;
			int iSettingsManagerInitRes = SettingsManager.Init();
			if (iSettingsManagerInitRes > -1)
			{
				// ****************************************************
				// Create user cache folder if not already existing
				// ****************************************************
				string sUserFolderPath = SettingsManager.GetPathUser();
				FileManagement.CheckDirectory(sUserFolderPath, true);

				// ****************************************************
				// Add AssemblyResolve to resolve dlls directory problem
				// ****************************************************
				_dllsPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
				AppDomain currentDomain = AppDomain.CurrentDomain;
				// The handler is added to the whole AppDomain, so it is consulted for any failed
				// load in the process, and each new instance adds one more subscription.
				currentDomain.AssemblyResolve += new ResolveEventHandler(currentDomain_AssemblyResolve);

                iRes = 0;
            }

            return iRes;
		}

		/// <summary>
		/// args.Name is a full display name such as "log4net, Version=..., Culture=neutral,
		/// PublicKeyToken=...", so the part before the first comma is the simple name. A name with
		/// no comma returns null, which lets the runtime report the load as failed.
		/// </summary>
		private Assembly currentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
		{
			Assembly myAssembly = null;
				
			// This handler can be called for a lot of assemblies. But in our case we want
			// to use a specific version. In order to do this, we need to find the dll in 
			// a specific location.
			string name = args.Name;
			string[] nameParts = name.Split(new char[] { ',' });
			if (nameParts.Length > 1)
			{
				string simpleName = nameParts[0];

				switch (simpleName)
				{
					// log4net is loaded from the dll folder whatever version was requested.
					case "log4net":
						string strAssemblyFileName = Path.Combine(_dllsPath, simpleName) + ".dll";
						myAssembly = Assembly.LoadFrom(strAssemblyFileName);
						break;

					case "ZalnoBex.resources":
						// Resolve ressources
						string strLanguageCode = nameParts[2].Split('=')[1];

						// Only fr, de and it get their own folder; any other code, nl for example,
						// falls back to the en-US folder.
						string sCulture = "en-US";
						switch(strLanguageCode)
						{
							case "fr":
							case "fr-FR":
								sCulture = "fr-FR";
								break;

							case "de":
							case "de-DE":
								sCulture = "de-DE";
								break;

							case "it":
							case "it-IT":
								sCulture = "it-IT";
								break;

							case "en":
							case "en-US":
							default:
								sCulture = "en-US";
								break;
						}

						// For "fr" this gives <dll
						// folder>\fr-FR\ZalnoBex.resources.dll.
						string strResAssemblyFileName = Path.Combine(_dllsPath, sCulture + @"\ZalnoBex.resources") + ".dll";
						// Unlike the default branch there is no catch here, so a missing satellite
						// file throws out of the resolver.
						myAssembly = Assembly.LoadFrom(strResAssemblyFileName);
						break;

					default:
						// Default case for CachedXXXX assemblies
						if (!args.Name.Contains(".resources"))
						{
							try
							{
								string fileToLoad = Path.Combine(_dllsPath, simpleName) + ".dll";
								myAssembly = Assembly.LoadFrom(fileToLoad);
							}
							catch { }
						}
						break;
				}
			}

			return myAssembly;
		}

        /// <summary>
        /// Returns the hosted child's configuration, or null when elementHost1 holds no
        /// UCRalnefenUnfoldMain.
        /// </summary>
        public ValteRo.LayoutConfiguration CtrlConfiguration
        {
            get
            {
                ValteRo.UCRalnefenUnfoldMain ctrlUnfold = this.elementHost1.Child as ValteRo.UCRalnefenUnfoldMain;
                if (ctrlUnfold != null)
                {
                    return ctrlUnfold.CtrlConfiguration;
                }

                return null;
            }
        }

		/// <summary>
		/// With no configuration the getter reports true and the setter drops the value, so a value
		/// set at that point is not kept.
		/// </summary>
		public bool IsMenuVisible
		{
			get
			{
				ValteRo.LayoutConfiguration ctrlConfig = this.CtrlConfiguration;

                if (ctrlConfig == null)
                {
                    return true;
                }

                return ctrlConfig.IsMenuVisible;
			}

			set
			{
				ValteRo.LayoutConfiguration ctrlConfig = this.CtrlConfiguration;
				if (ctrlConfig != null)
				{
					ctrlConfig.IsMenuVisible = value;
				}
			}
		}

		/// <summary>
		/// Stored in the static UserMode rather than on the hosted child, so it works without a
		/// child and applies to every instance.
		/// </summary>
		public bool IsUnfoldedTabVisible
		{
			get
			{
				return UserMode.IsUnfoldTabVisible;
			}

			set
			{
				UserMode.IsUnfoldTabVisible = value;
			}
		}

		/// <summary>
		/// Same fallback as IsMenuVisible: true when there is no configuration, and the value is
		/// ignored on set.
		/// </summary>
		public bool IsQuitMenuItemVisible
		{
			get
			{
				ValteRo.LayoutConfiguration ctrlConfig = this.CtrlConfiguration;

				if (ctrlConfig == null)
				{
					return true;
				}

				return ctrlConfig.IsQuitMenuItemVisible;
			}

			set
			{
				ValteRo.LayoutConfiguration ctrlConfig = this.CtrlConfiguration;
				if (ctrlConfig != null)
				{
					ctrlConfig.IsQuitMenuItemVisible = value;
				}
			}
		}

		/// <summary>
		/// Unlike the visibility properties, this reports false when there is no hosted child.
		/// </summary>
		public bool IsCheckAutoSaveAutomatic
		{
			get
			{
				ValteRo.UCRalnefenUnfoldMain ctrlUnfold = this.elementHost1.Child as ValteRo.UCRalnefenUnfoldMain;
                if (ctrlUnfold != null)
				{
					return ctrlUnfold.IsCheckAutoSaveAutomatic;
				}

				return false;
			}

			set
			{
				ValteRo.UCRalnefenUnfoldMain ctrlUnfold = this.elementHost1.Child as ValteRo.UCRalnefenUnfoldMain;
				if (ctrlUnfold != null)
				{
					ctrlUnfold.IsCheckAutoSaveAutomatic = value;
				}
			}
		}

		/// <summary>
		/// May be null. StartAsyncAction then does nothing, and ExecuteAction just skips the error
		/// notification.
		/// </summary>
		public IRalnefenUnfoldObserver Observer { get; set; }

		/// <summary>
		/// This and the two destination properties pass straight through to
		/// UnfoldSettings.ApplicationContext, so the value is not held by this control.
		/// </summary>
		public string Options
		{
			get
			{
				return UnfoldSettings.ApplicationContext.Options;
			}

			set
			{
				UnfoldSettings.ApplicationContext.Options = value;
			}
		}

        public string UnfoldDestFolder
        {
            get
            {
                return UnfoldSettings.ApplicationContext.UnfoldDestFolder;
            }

            set
            {
                UnfoldSettings.ApplicationContext.UnfoldDestFolder = value;
            }
        }

        public string UnfoldDestFileName
        {
            get
            {
                return UnfoldSettings.ApplicationContext.UnfoldDestFileName;
            }

            set
            {
                UnfoldSettings.ApplicationContext.UnfoldDestFileName = value;
            }
        }



        /// <summary>
        /// Single-letter codes select the culture: f, d, e, i and n give fr-FR, de-DE, en-US, it-IT
        /// and nl-NL, and any other non-empty code gives en-US. For example, a null argument with
        /// LANGUAGE "d" stored in the registry gives de-DE.
        /// </summary>
        public void SetCulture(string languageCode)
        {
            LogCustomManager.WriteLog("UCAXRalnefenUnfold:SetCulture - start", true);

            // Path.Combine is used here to build a registry key name, joining the root and
            // "Settings" with a backslash.
            string strRalnefenExeDir = System.IO.Path.Combine(SettingsManager.GetRalnefenRoot(), "Settings");
            // Reset to the invariant culture first, so an empty registry value leaves the
            // invariant culture in place instead of the previous one.
            ZalnoBex.LocalizationResources.Culture = new CultureInfo("");

            string strLanguageCode = "e";
            if (string.IsNullOrEmpty(languageCode))
            {
                // When the caller gives no code, the LANGUAGE value under the Ralnefen root's
                // Settings key is used.
                strLanguageCode = RegistryMgr.GetRegistryStrValue(strRalnefenExeDir, "LANGUAGE", "", false);
            }
            else
            {
                strLanguageCode = languageCode;
            }
            LogCustomManager.WriteLog("UCAXRalnefenUnfold:SetCulture - language: " + strLanguageCode, true);

            if (!string.IsNullOrEmpty(strLanguageCode))
            {
                switch (strLanguageCode)
                {
                    case "f":
                        ZalnoBex.LocalizationResources.Culture = new CultureInfo("fr-FR");
                        break;

                    case "d":
                        ZalnoBex.LocalizationResources.Culture = new CultureInfo("de-DE");
                        break;

                    case "e":
                        ZalnoBex.LocalizationResources.Culture = new CultureInfo("en-US");
                        break;

                    case "i":
                        ZalnoBex.LocalizationResources.Culture = new CultureInfo("it-IT");
                        break;
                        
                    case "n":
                        ZalnoBex.LocalizationResources.Culture = new CultureInfo("nl-NL");
                        break;
                        
                    default:
                        ZalnoBex.LocalizationResources.Culture = new CultureInfo("en-US");
                        break;
                }
            }

             // The WPF localization engine gets the same culture so XAML-bound texts switch along
             // with the resource class; this must follow the switch.
             WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.Culture = ZalnoBex.LocalizationResources.Culture;
            LogCustomManager.WriteLog("UCAXRalnefenUnfold:SetCulture - end", true);
        }

        #region Methods
        /// <summary>
        /// Work is handed to the hosted child. For Unfold, completion is reported later by
        /// VPUnfold_UnfoldEnd, not by this method.
        /// </summary>
        public bool StartAsyncAction(ActionTypeEnum Action, string Parameter)
        {
            bool bRes = false;

            try
			{
				if (this.Observer != null)
				{
					ValteRo.UCRalnefenUnfoldMain ctrlUnfold = this.elementHost1.Child as ValteRo.UCRalnefenUnfoldMain;

                    switch (Action)
                    {
                        case ActionTypeEnum.CheckAutosave:
                            if (ctrlUnfold != null)
                            {
                                ctrlUnfold.CheckAutoSave();
                            }
                            break;

                        case ActionTypeEnum.SaveAs:
                            if (ctrlUnfold != null)
                            {
                                ctrlUnfold.ForceMenuItemClick("MenuItemSaveAs");
                            }
                            break;

                        case ActionTypeEnum.Unfold:
							if (ctrlUnfold != null)
							{
								ctrlUnfold.ForceButtonClick("BtnUnfold");
							}
							break;

						case ActionTypeEnum.Import:
							if (ctrlUnfold != null)
							{
								// Passes Parameter to LaunchFileImport, whereas the synchronous
								// Import ignores its parameters and only clicks MenuItemImport.
								ctrlUnfold.LaunchFileImport(Parameter);
							}
							break;

						case ActionTypeEnum.ExecuteScript:
							// Runs on the calling thread: 101 progress calls (0 through 100), each
							// after a 25 ms sleep, block for about 2.5 seconds before the end
							// notification.
							for (double dPercent = 0; dPercent <= 100; dPercent++)
							{
								System.Threading.Thread.Sleep(25);
								this.Observer.Progress(dPercent, Action);
							}
							this.Observer.NotifyAsyncActionEnd(Action, "execute script done");
							break;

                        default:
							this.Observer.NotifyError("Invalid Action for async call");
							break;
					}
				}
			}
			catch (Exception ex)
			{
                log.Error("Error starting async action", ex);
				// The exception is logged and then propagated, so a COM caller sees the call fail.
				throw ex;
			}

			return bRes;
		}
        #endregion

		/// <summary>
		/// OutPut is set even when there is no hosted child, so its text does not confirm that the
		/// click happened.
		/// </summary>
		public bool ExecuteAction(ActionTypeEnum Action, string Parameters, out string OutPut)
		{
			bool bRes = false;

			try
			{
				ValteRo.UCRalnefenUnfoldMain ctrlUnfold = this.elementHost1.Child as ValteRo.UCRalnefenUnfoldMain;

                switch (Action)
                {
                    case ActionTypeEnum.Reinit:
                        // An empty Parameters means a full reinit. bool.TryParse accepts "false"
                        // in any case, but it also sets the flag to false for unparseable text, so
                        // "yes" gives a partial reinit as well.
                        bool isReinitFull = true;
                        if (string.IsNullOrEmpty(Parameters) == false)
                        {
                            bool.TryParse(Parameters, out isReinitFull);
                        }
                        if (ctrlUnfold != null)
                        {
                            ctrlUnfold.Reinit(isReinitFull);
                        }
                        OutPut = "reinitn invoke done";
                        break;
                    case ActionTypeEnum.LoadDesign:
                        if (ctrlUnfold != null)
                        {
                            ctrlUnfold.ForceMenuItemClick("MenuItemLoad");
                        }
                        OutPut = "load design invoke done";
                        break;

                    case ActionTypeEnum.SaveDesign:
                        if (ctrlUnfold != null)
                        {
                            ctrlUnfold.ForceMenuItemClick("MenuItemSave");
                        }
                        OutPut = "save design invoke done";
                        break;

                    case ActionTypeEnum.Undo:
                        if (ctrlUnfold != null)
                        {
                            ctrlUnfold.ForceMenuItemClick("MenuItemUndo");
                        }
                        OutPut = "undo invoke done";
                        break;

                    case ActionTypeEnum.Redo:
                        if (ctrlUnfold != null)
                        {
                            ctrlUnfold.ForceMenuItemClick("MenuItemRedo");
                        }
                        OutPut = "redo invoke done";
                        break;

                    case ActionTypeEnum.EraseAll:
                        if (ctrlUnfold != null)
                        {
                            ctrlUnfold.ForceMenuItemClick("MenuItemNew");
                        }
                        OutPut = "erase all invoke done";
                        break;

                    case ActionTypeEnum.Reset:
                        if (ctrlUnfold != null)
                        {
                            // Reset differs from EraseAll only by clearing
                            // ViewportManager.BSceneChanges before clicking MenuItemNew; both
                            // report the same OutPut text.
                            ViewportManager.BSceneChanges = false;
							ctrlUnfold.ForceMenuItemClick("MenuItemNew");
                        }
                        OutPut = "erase all invoke done";
                        break;

                    case ActionTypeEnum.EditParameters:
                        if (ctrlUnfold != null)
                        {
                            ctrlUnfold.ForceButtonClick("BtnEditParameters");
                        }
                        OutPut = "Btn edit parameters invoke done";
                        break;

                    case ActionTypeEnum.EditDesign:
                        if (ctrlUnfold != null)
                        {
                            ctrlUnfold.ForceButtonClick("BtnEdit");
                        }
                        OutPut = "Btn Edit design invoke done";
                        break;

                    case ActionTypeEnum.Pull:
                        if (ctrlUnfold != null)
                        {
                            ctrlUnfold.ForceButtonClick("BtnPull");
                        }
                        OutPut = "sBtnPull invoke done";
                        break;

                    case ActionTypeEnum.Export:
                        if (ctrlUnfold != null)
                        {
                            ctrlUnfold.ForceMenuItemClick("MenuItemExport");
                        }
                        OutPut = "export invoke done";
                        break;

                    case ActionTypeEnum.Import:
                        if (ctrlUnfold != null)
                        {
                            ctrlUnfold.ForceMenuItemClick("MenuItemImport");
                        }
                        OutPut = "import invoke done";
                        break;

                    // This also catches the async-only actions (Unfold, CheckAutosave, SaveAs,
                    // ExecuteScript) when they are sent here.
                    default:
						if (this.Observer != null)
						{
							this.Observer.NotifyError("Invalid Action for sync call");
						}
						OutPut = "Error";
						break;
				}
			}
			catch (Exception ex)
			{
                log.Error("Error executing action", ex);
                throw ex;
			}

			return bRes;
		}

        /// <summary>
        /// The resolver is registered before the layout and the ValteRo child are built.
        /// InitializeComponent must run before elementHost1 is given its child.
        /// </summary>
        public UCAXRalnefenUnfold()
        {
            try
            {
                this.InitDependenciesPath();
                
                InitializeComponent();

                ValteRo.UCRalnefenUnfoldMain ctrlUnfold = new ValteRo.UCRalnefenUnfoldMain();
                this.elementHost1.Child = ctrlUnfold;
                // This subscription is the only route by which the end of an unfold reaches the
                // observer.
                ctrlUnfold.VPUnfold.UnfoldEnd += new RalnefenUnfoldCore.UnfoldEndEventHandler(VPUnfold_UnfoldEnd);

                // Marks the hosted control's configuration as running inside this COM wrapper.
                ctrlUnfold.CtrlConfiguration.UseActiveX = true;
            }
            catch (Exception ex)
            {
                log.Error("Error creating control", ex);
                throw ex;
            }
        }

		/// <summary>
		/// Holds the latest unfold-end arguments for the UI-thread callback; a second UnfoldEnd
		/// arriving before that callback runs overwrites them.
		/// </summary>
		private RalnefenUnfoldCore.UnfoldEndEventArgs _evtargs = null;
		/// <summary>
		/// The event may arrive on a worker thread, so the notification is queued through
		/// GUIExecute.OnUIThread before the observer is called.
		/// </summary>
		private void VPUnfold_UnfoldEnd(RalnefenUnfoldCore.UnfoldEndEventArgs args)
		{
			_evtargs = args;
			ValteRo.GUIExecute.OnUIThread(() =>
			{
				// Here call has been made on the UI thread, not on the one from unfold.args.UnfoldEnd,
				NotifyAsyncActionEnd();
			});
		}

		/// <summary>
		/// Observer errors are logged with the file path and ExternalContourEntitiesCount and are
		/// not rethrown, so they never reach the unfold code.
		/// </summary>
		private void NotifyAsyncActionEnd()
		{
			if (this.Observer != null)
			{
				if (_evtargs != null)
				{
					try
					{
						this.Observer.NotifyAsyncActionEnd(ActionTypeEnum.Unfold, string.Format("{0}", _evtargs.FilePath));
					}
					catch(Exception ex)
					{
						log.Error(string.Format("Notify Async Action End Error({0},{1})", ActionTypeEnum.Unfold, string.Format("{0}|{1}",_evtargs.FilePath, _evtargs.ExternalContourEntitiesCount)), ex);
					}
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
            if (disposing)
            {
                // Closing the control asks to save the design, clears the autosave and releases
                // the unfold resources (nothing left to do when the Quit item has done it).
                ValteRo.UCRalnefenUnfoldMain ctrlUnfold = (this.elementHost1 != null) ? this.elementHost1.Child as ValteRo.UCRalnefenUnfoldMain : null;
                if (ctrlUnfold != null)
                {
                    // Must run before base.Dispose, which disposes child controls including
                    // elementHost1 and its hosted content.
                    ctrlUnfold.OnClose();
                }
            }

            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The host is anchored on all four sides, so it resizes with the control; its Child stays
        /// null until the constructor sets it.
        /// </summary>
        private void InitializeComponent()
        {
			this.elementHost1 = new System.Windows.Forms.Integration.ElementHost();
			this.SuspendLayout();
			// 
			// elementHost1
			// 
			this.elementHost1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right));
			this.elementHost1.Location = new System.Drawing.Point(0, 0);
			this.elementHost1.Name = "elementHost1";
			this.elementHost1.Size = new System.Drawing.Size(891, 537);
			this.elementHost1.TabIndex = 0;
            this.elementHost1.Text = "elementHost1";
            this.elementHost1.Child = null;
            // 
            // UCAXRalnefenUnfold
            // 
            this.Controls.Add(this.elementHost1);
			this.Name = "UCAXRalnefenUnfold";
			this.Size = new System.Drawing.Size(891, 540);
			this.ResumeLayout(false);

		}

		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Bridges the WPF unfold control into this WinForms control; every member reads its Child
		/// to find the hosted control.
		/// </summary>
		private System.Windows.Forms.Integration.ElementHost elementHost1;

	}
}
