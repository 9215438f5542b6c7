/*
 * Loads and caches the settings of one installed application version for one user language, taking
 * the version, language and folder paths from the Windows registry and the texts, messages, part
 * colours and drawing styles from files in those folders. Initialize must run first: it fixes the
 * version and language, picks the language-specific file names and then reads the paths, and every
 * later lookup builds its file path from these. The texts, messages, colours and drawing styles
 * are each read once, the first time their property is used, and kept in private fields. Two
 * shared instances are offered, and the default one can be rebuilt for a given version.
 */
using System;
using System.IO;
using System.Drawing;
using System.Collections.Generic;
using Common.RegistryManager;
using log4net;

namespace IxreZa
{
    public class IxreZa
    {
        /// <summary>
        /// Matches a shortcut marker of capital letters in parentheses followed by whitespace, as
        /// in "(F) File", which becomes "File" once the match is removed.
        /// </summary>
        private const string cstShortCutPattern1 = @"(\([A-Z]+\))\s";
        /// <summary>
        /// Matches the same marker preceded by whitespace, as in "Open (O)", which becomes "Open";
        /// GetTextWithoutShortCut removes this pattern after the first one.
        /// </summary>
        private const string cstShortCutPattern2 = @"\s(\([A-Z]+\))";
        /// <summary>
        /// Matches a line such as "Cut",1,7 (Name Cut, LinePattern 1, Color 7). The groups are
        /// greedy, so LinePattern runs up to the last comma on the line and Color gets only the
        /// text after it.
        /// </summary>
        private const string cstDrawingStylePattern = @"\""(?<Name>.*)\""\,(?<LinePattern>.*)\,(?<Color>.*)";

        /// <summary>
        /// One logger, named after this class, is shared by every instance.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The latest and default instances are separate objects, each loaded on its own, even when
        /// both end up with the same version.
        /// </summary>
        private static IxreZa _LatestSettings = null;
        private static IxreZa _DefaultSettings = null;
        /// <summary>
        /// Creates and initializes the instance on first access with no specific version, so the
        /// version comes from the registry.
        /// </summary>
        public static IxreZa LatestSettings
        {
            get
            {
                if (_LatestSettings == null)
                {
                    _LatestSettings = new IxreZa();
                    _LatestSettings.Initialize();
                }
                return IxreZa._LatestSettings;
            }
        }

        /// <summary>
        /// Built the same way as LatestSettings unless InitDefaultSettings has already stored an
        /// instance.
        /// </summary>
        public static IxreZa DefaultSettings
        {
            get
            {
                if (_DefaultSettings == null)
                {
                    _DefaultSettings = new IxreZa();
                    _DefaultSettings.Initialize();
                }
                return IxreZa._DefaultSettings;
            }
        }
        
        // Initialisation des settings par défaut
        // SpecificVersion : non zéro -> Version utilisée
        public static void InitDefaultSettings(int SpecificVersion = 0)
        {
            // Always replaces the stored instance, so references taken earlier still point at the
            // previous object and its version.
            _DefaultSettings = new IxreZa();
            _DefaultSettings.Initialize(SpecificVersion);
        }
 
        // ****************************************************************************************************
        #region public access
        public string PFLanguage { get; private set; }
        /// <summary>
        /// Holds the version number as text, such as "12". It stays empty when neither a specific
        /// version nor any registry entry supplies one.
        /// </summary>
        public string CurrentPFVersion { get; private set; }
        /// <summary>
        /// Read from the install-directory registry value of the chosen version. It is empty if
        /// that value is missing.
        /// </summary>
        public string PFInstallPath { get; private set; }
        /// <summary>
        /// Set only when the install directory exists. Otherwise it stays "", and file paths
        /// combined with it become bare file names.
        /// </summary>
        public string PFUserPath { get; private set; }
        public string PFAllUsersPath { get; private set; }
        public string PFDrivePath { get; private set; }
        public string PFAllUsersDocsPath { get; private set; }
        public string PFTempUserPath { get; private set; }
        public string PFLogitracePath { get; private set; }
        /// <summary>
        /// Unlike the paths above, the two WD paths come from registry values that carry no version
        /// suffix.
        /// </summary>
        public string PFUserPathWD { get; private set; }
        public string PFAllUsersDocsPathWD { get; private set; }

        /// <summary>
        /// Stays null while the texts file is missing, so every access tries to load it again.
        /// </summary>
        public string[] Texts 
        { 
            get
            {
                if (_Texts == null)
                {
                    InitTexts();
                }
                return _Texts;
            }
            private set
            {
                _Texts = value;
            }
        }
        public string[] Messages
        {
            get
            {
                if (_Messages == null)
                {
                    InitMessages();
                }
                return _Messages;
            }
            private set
            {
                _Messages = value;
            }
        }
        /// <summary>
        /// Set to a new list before anything is read, so after the first access it is never null,
        /// only empty when the file is missing.
        /// </summary>
        public List<Color> PartColors
        {
            get
            {
                if (_PartColors == null)
                {
                    InitColors();
                }
                return _PartColors;
            }
            private set
            {
                _PartColors = value;
            }
        }
        /// <summary>
        /// Returns the full path of the language's colours file in the user folder when that file
        /// exists, and "" otherwise. Callers must handle the empty result.
        /// </summary>
        public string ColorFilePath
        {
            get
            {
                if (File.Exists(Path.Combine(this.PFUserPath, _ColorsFileName)))
                {
                    log.Info("Get PF colors file path returns: " + Path.Combine(this.PFUserPath, _ColorsFileName));
                    return Path.Combine(this.PFUserPath, _ColorsFileName);
                }
                else
                {
                    log.Warn("No file associated with PF colors file path:" + Path.Combine(this.PFUserPath, _ColorsFileName));
                    return "";
                }
            }
        }
        /// <summary>
        /// Loaded from DrawingStyleFilePath on first access. Later changes to the returned list
        /// live only in memory until SaveDrawingStyles writes them.
        /// </summary>
        public List<DrawingStyle> DrawingStyles
        {
            get
            {
                if (_DrawingStyles == null)
                {
                    InitDrawingStyles();
                }

                return _DrawingStyles;
            }
        }

        /// <summary>
        /// Does nothing when the styles were never loaded, so untouched files are not rewritten.
        /// Otherwise it replaces the whole file with one line per style, using the same encoding
        /// the loader reads with.
        /// </summary>
        public void SaveDrawingStyles()
        {
            if (_DrawingStyles != null)
            {
                List<string> contentLines = new List<string>();
                foreach(DrawingStyle ds in _DrawingStyles)
                {
                    contentLines.Add(ds.ToString());
                }

                File.WriteAllLines(this.DrawingStyleFilePath, contentLines, System.Text.Encoding.Default);
            }
        }
 
        /// <summary>
        /// Either "" or "_V" followed by the version, such as "_V12". It is appended to the
        /// registry key and folder names of the version.
        /// </summary>
        private string _ExtAppName = "";
 

        
        #endregion public access

        // ****************************************************************************************************
        #region private
        private bool _Initialized;
        /// <summary>
        /// These backing fields are filled on demand by the Init methods below.
        /// </summary>
        private string[] _Texts;
        private string[] _Messages;
        private List<Color> _PartColors;
        private List<DrawingStyle> _DrawingStyles;

        // File names depending on PF language
        private string _TextsFileName = "";
        /// <summary>
        /// Set by SetConfigFileNames from PFLanguage, and used to build paths under the install or
        /// user folder.
        /// </summary>
        private string _MessagesFileName = "";
        private string _ColorsFileName = "";


        /// <summary>
        /// Keeps only the lines that match cstDrawingStylePattern, in file order. A style's
        /// position in the list is the number of matching lines before it, so a line that does not
        /// match moves every later style down by one.
        /// </summary>
        private void InitDrawingStyles()
        {
            // DrawingStyleFilePath falls back to the .dae file but never checks that it exists;
            // a missing file gives an empty list.
            string[] lines = File.Exists(this.DrawingStyleFilePath) ? File.ReadAllLines(this.DrawingStyleFilePath, System.Text.Encoding.Default) : new string[0];
            System.Text.RegularExpressions.Regex dsCheck = new System.Text.RegularExpressions.Regex(IxreZa.cstDrawingStylePattern);
            _DrawingStyles = new List<DrawingStyle>();

            foreach(string fileLine in lines)
            {
                System.Text.RegularExpressions.Match lineMatch = dsCheck.Match(fileLine);
                // A line that does not match the pattern is skipped.
                if (lineMatch.Success)
                {
                    // The index-based name and the value 1 are placeholders. Name is always
                    // replaced by the captured name, and each index keeps 1 only when its field
                    // fails to parse.
                    DrawingStyle ds = new DrawingStyle()
                    {
                        Name = "DrawingStyle_" + _DrawingStyles.Count.ToString(), 
                        LinePatternIndex = 1,
                        ACADColorIndex = 1
                    };
                    var grpNames = dsCheck.GetGroupNames();
                    int lpIdx = 1;
                    int colorIdx = 1;

                    ds.Name = lineMatch.Groups["Name"].Value;
                    // NumberStyles.Any with the invariant culture allows surrounding spaces, so a
                    // line like "Cut", 2, 7 still gives pattern 2 and colour 7.
                    if (int.TryParse(lineMatch.Groups["LinePattern"].Value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out lpIdx))
                    {
                        ds.LinePatternIndex = lpIdx;
                    }
                    if (int.TryParse(lineMatch.Groups["Color"].Value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out colorIdx))
                    {
                        ds.ACADColorIndex = colorIdx;
                    }
                    _DrawingStyles.Add(ds);
                }
            }
        }

        /// <summary>
        /// Looks in the user folder for a file named after the language. If that file does not
        /// exist, it falls back to the "e" file without checking that one.
        /// </summary>
        private string DrawingStyleFilePath
        {
            get
            {
                // For language "f", "logicad3.daf" is renamed to "logicad3.dat". For "e" the name
                // is "logicad3.dae", and for "sp" it is "logicad3.dasp".
                string specificFilePath = Path.Combine(this.PFUserPath, ("logicad3.da" + this.PFLanguage).Replace(".daf", ".dat"));
                if (File.Exists(specificFilePath))
                {
                    return specificFilePath;
                }
                else
                {
                    return Path.Combine(this.PFUserPath, "logicad3.dae");
                }
            }
        }
 
        /// <summary>
        /// Text indexes are one-based, so index 3 returns the third line of the texts file.
        /// </summary>
        public string GetText(int textIndex)
        {
            string txt = "txt #" + textIndex.ToString();
            if (Texts == null) InitTexts();
            // An index past the end of the loaded texts, or any index while the file is missing,
            // returns a placeholder such as "T(900)" instead of throwing.
            if ((Texts != null) && (Texts.Length >= textIndex))
            {
                txt = Texts[textIndex - 1];
            }
            else
            {
                txt = "T(" + textIndex.ToString() + ")";
            }
            return txt;
        }
        
        /// <summary>
        /// Removes the leading marker first and then the trailing one, so "(F) Open (O)" ends as
        /// "Open".
        /// </summary>
        public string GetTextWithoutShortCut(int textIndex)
        {
            string txt = GetText(textIndex);
            txt = System.Text.RegularExpressions.Regex.Replace(txt, IxreZa.cstShortCutPattern1, "");
            txt = System.Text.RegularExpressions.Regex.Replace(txt, IxreZa.cstShortCutPattern2, "");
            return txt;
        }
        
        /// <summary>
        /// Works like GetText with the messages file: indexes are one-based, and an index out of
        /// range, or a missing file, returns a placeholder such as "M(12)".
        /// </summary>
        public string GetMessage(int messageIndex)
        {
            string msg = "msg #" + messageIndex.ToString();
            if (Messages == null) InitMessages();
            if ((Messages != null) && (Messages.Length >= messageIndex))
            {
                msg = Messages[messageIndex - 1];
            }
            else
            {
                msg = "M(" + messageIndex.ToString() + ")";
            }
            return msg;
        }

        /// <summary>
        /// SubKey is appended to the GALVALIA settings key with Path.Combine, so it must not start
        /// with a backslash.
        /// </summary>
        public string GetGALVALIASetting(string SubKey,string ValueName,string DefaultValue="")
        {
            string value = RegistryMgr.GetRegistryStrValue(Path.Combine(@"HKEY_CURRENT_USER\Software\VB and VBA Program Settings\GALVALIA", SubKey), ValueName, DefaultValue, false);
            return value;
        }

        /// <summary>
        /// Writes under the same per-user key, with the same SubKey rule, that the getter above
        /// reads.
        /// </summary>
        public void SaveGALVALIASetting(string SubKey, string ValueName, string Value)
        {
            RegistryMgr.SaveRegistryStrValue(Path.Combine(@"HKEY_CURRENT_USER\Software\VB and VBA Program Settings\GALVALIA", SubKey), ValueName, Value, false);
        }
        /// <summary>
        /// Must run after PFLanguage is set. The three names it picks are later combined with the
        /// install folder (texts and messages) or the user folder (colours).
        /// </summary>
        private void SetConfigFileNames()
        {
            log.Debug("SetConfigFileNames Enter");
            switch (this.PFLanguage)
            {
                case "e":
                    _TextsFileName = "logicad.txe";
                    _MessagesFileName = "logicad.mee";
                    _ColorsFileName = "logicad3.dae";
                    log.Debug(string.Format("Config files Lang={0} Texts={1} Mes={2} Colors={3}", this.PFLanguage, _TextsFileName, _MessagesFileName, _ColorsFileName));
                    break;
                case "f":
                    _TextsFileName = "logicad.txt";
                    _MessagesFileName = "logicad.mes";
                    _ColorsFileName = "logicad3.dat";
                    log.Debug(string.Format("Config files Lang={0} Texts={1} Mes={2} Colors={3}", this.PFLanguage, _TextsFileName, _MessagesFileName, _ColorsFileName));
                    break;
                case "d":
                    _TextsFileName = "logicad.txd";
                    _MessagesFileName = "logicad.med";
                    _ColorsFileName = "logicad3.dad";
                    log.Debug(string.Format("Config files Lang={0} Texts={1} Mes={2} Colors={3}", this.PFLanguage, _TextsFileName, _MessagesFileName, _ColorsFileName));
                    break;
                case "i":
                    _TextsFileName = "logicad.txi";
                    _MessagesFileName = "logicad.mei";
                    _ColorsFileName = "logicad3.dai";
                    log.Debug(string.Format("Config files Lang={0} Texts={1} Mes={2} Colors={3}", this.PFLanguage, _TextsFileName, _MessagesFileName, _ColorsFileName));
                    break;
                case "n":
                    _TextsFileName = "logicad.txn";
                    _MessagesFileName = "logicad.men";
                    _ColorsFileName = "logicad3.dan";
                    log.Debug(string.Format("Config files Lang={0} Texts={1} Mes={2} Colors={3}", this.PFLanguage, _TextsFileName, _MessagesFileName, _ColorsFileName));
                    break;
                case "s":
                    _TextsFileName = "logicad.txs";
                    _MessagesFileName = "logicad.mss";
                    _ColorsFileName = "logicad3.das";
                    log.Debug(string.Format("Config files Lang={0} Texts={1} Mes={2} Colors={3}", this.PFLanguage, _TextsFileName, _MessagesFileName, _ColorsFileName));
                    break;
                // "sp", "r" and "pt" have their own texts and messages files but share the "e"
                // colours file.
                case "sp":
                    _TextsFileName = "logicad_sp.txt";
                    _MessagesFileName = "logicad_sp.mes";
                    _ColorsFileName = "logicad3.dae";
                    log.Debug(string.Format("Config files Lang={0} Texts={1} Mes={2} Colors={3}", this.PFLanguage, _TextsFileName, _MessagesFileName, _ColorsFileName));
                    break;
                case "r":
                    _TextsFileName = "logicad.txr";
                    _MessagesFileName = "logicad.mer";
                    _ColorsFileName = "logicad3.dae";
                    log.Debug(string.Format("Config files Lang={0} Texts={1} Mes={2} Colors={3}", this.PFLanguage, _TextsFileName, _MessagesFileName, _ColorsFileName));
                    break;
                case "pt":
                    _TextsFileName = "logicad_pt.txt";
                    _MessagesFileName = "logicad_pt.mes";
                    _ColorsFileName = "logicad3.dae";
                    log.Debug(string.Format("Config files Lang={0} Texts={1} Mes={2} Colors={3}", this.PFLanguage, _TextsFileName, _MessagesFileName, _ColorsFileName));
                    break;
                // Any other code, including an unexpected registry value, falls back to the same
                // files as "e".
                default:
                    _TextsFileName = "logicad.txe";
                    _MessagesFileName = "logicad.mee";
                    _ColorsFileName = "logicad3.dae";
                    log.Debug(string.Format("Config files Lang={0} Texts={1} Mes={2} Colors={3}", this.PFLanguage, _TextsFileName, _MessagesFileName, _ColorsFileName));
                    break;
            }
        }


        // PF Settings initialization
        public void Initialize(int SpecificVersion = 0)
        {
            // A second call on the same instance changes nothing. To load another version,
            // InitDefaultSettings builds a new object instead.
            if (_Initialized)
            {
                log.Warn("IxreZa Already initialized opération aborted");
                return;
            }

            // A positive SpecificVersion skips the registry lookup entirely. Zero or a negative
            // value reads the version from the registry.
            if (SpecificVersion > 0)
            {
                log.Info(String.Format("Specific version set V={0}", SpecificVersion));
                this.CurrentPFVersion = SpecificVersion.ToString();
            }
            else
            {
                if (Environment.Is64BitOperatingSystem)
                {
                    this.CurrentPFVersion = RegistryMgr.GetRegistryStrValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\bralerix\GalvaLia", "LatestVersion", "", true);
                }
                else
                {
                    this.CurrentPFVersion = RegistryMgr.GetRegistryStrValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\bralerix\GalvaLia", "LatestVersion", "", true);
                }
                // When no latest version is recorded, versions 9 to 19 are probed in ascending
                // order. Every hit overwrites the previous one, so with 10 and 12 installed the
                // result is "12".
                if (String.IsNullOrEmpty(this.CurrentPFVersion))
                {
                    log.Error("Latest version not found");
                    for (int V = 9; V < 20; V++)
                    {
                        if (Environment.Is64BitOperatingSystem)
                        {
                            if (!String.IsNullOrEmpty(RegistryMgr.GetRegistryStrValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\bralerix\GalvaLia_V" + V.ToString() + "\\CommonSettings", "InstallDir", "", true)))
                            {
                                this.CurrentPFVersion = V.ToString();
                            }
                        }
                        else
                        {
                            if (!String.IsNullOrEmpty(RegistryMgr.GetRegistryStrValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\bralerix\GalvaLia_V" + V.ToString() + "\\CommonSettings", "InstallDir", "", true)))
                            {
                                this.CurrentPFVersion = V.ToString();
                            }
                        }
                    }

                    log.Info("Version detected = " + this.CurrentPFVersion);
                }
            }

            // Read from the per-user settings key, with "e" as the default when no value is
            // stored.
            this.PFLanguage = RegistryMgr.GetRegistryStrValue(@"HKEY_CURRENT_USER\Software\VB and VBA Program Settings\GALVALIA\Settings", "Language", "e", false);

            log.Info(String.Format("Initialize PF settings: V={0} L={1}", this.CurrentPFVersion, this.PFLanguage));

            // The file names depend on the language just read. The paths below depend on the
            // version suffix built next, so these steps must stay in this order.
            this.SetConfigFileNames();

            // At startup all PF files paths are initialized from registry
            _ExtAppName = "";
            // With no version found, the suffix stays "". The paths are then read from the keys
            // and folders that have no version suffix.
            if (!String.IsNullOrEmpty(this.CurrentPFVersion))
            {
                _ExtAppName = "_V" + this.CurrentPFVersion;
            }
            log.Info("App name suffix:" + _ExtAppName);
            InitCurrentPaths();
            InitWDPaths();

            log.Info("IxreZa Initialized");
            // Set only after every step above has finished, so if one of them throws, the instance
            // is not marked as initialized.
            _Initialized = true;
        }

        /// <summary>
        /// Clears every path first, so a value that is missing now leaves "" rather than an older
        /// value.
        /// </summary>
        private void InitCurrentPaths()
        {
            log.Info("Get current version paths");
            this.PFInstallPath = "";
            this.PFUserPath = "";
            this.PFAllUsersPath = "";
            this.PFDrivePath = "";
            this.PFAllUsersDocsPath = "";
            this.PFTempUserPath = "";
            this.PFLogitracePath = "";

            if (Environment.Is64BitOperatingSystem)
            {
                this.PFInstallPath = RegistryMgr.GetRegistryStrValue(String.Format(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\bralerix\GalvaLia{0}\CommonSettings",_ExtAppName), "InstallDir", "", true);
            }
            else
            {
                this.PFInstallPath = RegistryMgr.GetRegistryStrValue(String.Format(@"HKEY_LOCAL_MACHINE\SOFTWARE\bralerix\GalvaLia{0}\CommonSettings",_ExtAppName), "InstallDir", "", true);
            }
            log.Info("PF Install path:" + this.PFInstallPath);

            // The user and shared folders are derived only when the install folder exists. With
            // version 12 they are folder names ending in "_V12" under the roaming application data
            // and common documents folders.
            if (Directory.Exists(this.PFInstallPath))
            {
                this.PFUserPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Bralerix\\Galvalia" + _ExtAppName);
                this.PFAllUsersPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "GalvaLia-Group\\GALVALIA" + _ExtAppName);
            }
            log.Info("PF user path:" + this.PFUserPath);
            log.Info("PF all users path:" + this.PFAllUsersPath);

            // The drive, shared-documents and temp values carry the version in their value names,
            // such as "DrivePathV12". With no version the names end at "V".
            this.PFDrivePath = RegistryMgr.GetRegistryStrValue(@"HKEY_CURRENT_USER\Software\VB And VBA Program Settings\Galvalia\PFPaths\", String.Format("DrivePathV{0}", this.CurrentPFVersion), "", false);
            this.PFAllUsersDocsPath = RegistryMgr.GetRegistryStrValue(@"HKEY_CURRENT_USER\Software\VB And VBA Program Settings\Galvalia\PFPaths\", String.Format("PathAllUsersDocsV{0}",this.CurrentPFVersion), "", false);
            this.PFTempUserPath = RegistryMgr.GetRegistryStrValue(@"HKEY_CURRENT_USER\Software\VB And VBA Program Settings\Galvalia\PFPaths\", String.Format("PathUserTempV{0}",this.CurrentPFVersion), "", false);
            // This value name has no version, so every version reads the same path.
            this.PFLogitracePath = RegistryMgr.GetRegistryStrValue(@"HKEY_CURRENT_USER\Software\VB And VBA Program Settings\Galvalia\PFPaths\", "PathUserLogitrace", "", false);
            log.Info("Drive path:" + this.PFDrivePath);
            log.Info("All users docs path:" + this.PFAllUsersDocsPath);
            log.Info("Temp user path:" + this.PFTempUserPath);
            log.Info("user logitrace path:" + this.PFLogitracePath);
        }

        /// <summary>
        /// Both values are read without any version suffix, unlike the matching paths in
        /// InitCurrentPaths.
        /// </summary>
        private void InitWDPaths()
        {
            log.Info("Get WD paths");
            this.PFUserPathWD = "";
            this.PFAllUsersDocsPathWD = "";
            this.PFUserPathWD = RegistryMgr.GetRegistryStrValue(@"HKEY_CURRENT_USER\Software\VB And VBA Program Settings\Galvalia\PFPaths\", "PathUser", "", false);
            this.PFAllUsersDocsPathWD = RegistryMgr.GetRegistryStrValue(@"HKEY_CURRENT_USER\Software\VB And VBA Program Settings\Galvalia\PFPaths\", "PathAllUsersDocs", "", false);
        }

        /// <summary>
        /// Reads the texts file from the install folder and replaces each line with the text
        /// between its last pair of double quotes. A line that yields no such text becomes "", so
        /// line n still answers GetText(n).
        /// </summary>
        private void InitTexts()
        {
            log.Info("Loading texts:" + Path.Combine(this.PFInstallPath, _TextsFileName));
            if (File.Exists(Path.Combine(this.PFInstallPath, _TextsFileName)))
            {
                System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.CurrentCulture;
                // Decodes the file with the ANSI code page of the current culture, so the same
                // file can read differently on machines with other regional settings.
                Texts = File.ReadAllLines(Path.Combine(this.PFInstallPath, _TextsFileName), System.Text.Encoding.GetEncoding(ci.TextInfo.ANSICodePage));
                
                // The leading .* is greedy, so LIB captures the text between the last two quotes.
                // For 5 "File (F)" it captures File (F).
                System.Text.RegularExpressions.Regex rex = new System.Text.RegularExpressions.Regex(@".*\""(?<LIB>.*)\""\s*", System.Text.RegularExpressions.RegexOptions.Compiled);
                
                for (int i = 0; i < Texts.Length; i++)
			    {
                    string currentLine = Texts[i];
                    currentLine = currentLine.Trim();
                    // Adds a closing quote to a line that lacks one, so 12 "Open becomes 12 "Open"
                    // and still matches. A line with no quote at all still fails.
                    if (!currentLine.EndsWith("\""))
                    {
                        currentLine += "\"";
                    }
                    System.Text.RegularExpressions.Match textMatch = rex.Match(currentLine);
                    // The only group in the pattern is LIB, so Groups[1] is that group.
                    if (textMatch.Success && (textMatch.Groups != null) && (textMatch.Groups.Count > 1))
                    {
                        // Ampersands are removed only from the first 705 lines, so "&File" there
                        // becomes "File". Later lines keep them.
                        if (i < 705)
                        {
                            Texts[i] = textMatch.Groups[1].Value.Replace("&", "");
                        }
                        else
                        {
                            Texts[i] = textMatch.Groups[1].Value;
                        }
                        
                        // Within the first 1500 lines, a leading "#-- " is cut off, so "#-- Title"
                        // becomes "Title".
                        if ((i < 1500) && Texts[i].StartsWith("#-- "))
                        {
                            Texts[i] = Texts[i].Remove(0, 4);
                        }
                    }
                    else
                    {
                        Texts[i] = "";
                    }
			    }
            }
            else
            {
                log.Error("Texts file not found");
            }
        }

        /// <summary>
        /// Reads the messages file from the install folder with the same ANSI encoding as the
        /// texts. Each line keeps what follows its first colon, trimmed and with all double quotes
        /// removed, so 12: "Saved" becomes Saved.
        /// </summary>
        private void InitMessages()
        {
            log.Info("Loading messages:" + Path.Combine(this.PFInstallPath, _MessagesFileName));
            if (File.Exists(Path.Combine(this.PFInstallPath, _MessagesFileName)))
            {
                System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.CurrentCulture;
                Messages = File.ReadAllLines(Path.Combine(this.PFInstallPath, _MessagesFileName), System.Text.Encoding.GetEncoding(ci.TextInfo.ANSICodePage));
                for (int i = 0; i < Messages.Length; i++)
                {
                    string msg = Messages[i];
                    // A line without a colon gives -1 here, so Substring(0) keeps the whole line.
                    int dotPos = msg.IndexOf(':');
                    msg = msg.Substring(dotPos + 1).Trim();
                    msg = msg.Replace("\"", "");
                    Messages[i] = msg;
                }
            }
            else
            {
                log.Error("Messages file not found");
            }
        }

        private void InitColors()
        {
            log.Info("Loading part colors:" + Path.Combine(this.PFInstallPath, "Part_Colors_PF.dat"));
            PartColors = new List<Color>(); ;
            if (File.Exists(Path.Combine(this.PFInstallPath, "Part_Colors_PF.dat")))
            {
                string[] lines = File.ReadAllLines(Path.Combine(this.PFInstallPath, "Part_Colors_PF.dat"), System.Text.Encoding.Default);
                // Starts at the second line because the first line holds the column titles.
                for (int i = 1; i < lines.Length; i++)  //Line one for header titles
                {
                    string line = lines[i];
                    string[] values = line.Split(',');
                    int red = 0;
                    int green = 0;
                    int blue = 0;

                    // A line with fewer than three fields throws on the missing index. The catch
                    // keeps the fields already parsed and leaves the rest at 0, so "255,128" gives
                    // (255,128,0) and an empty line gives black.
                    try
                    {
                        int.TryParse(values[0], out red);
                        int.TryParse(values[1], out green);
                        int.TryParse(values[2], out blue);
                    }
                    catch
                    {
                    }
                    // FromArgb accepts only 0 to 255 for each channel, and a value outside that
                    // range throws here, outside the try block.
                    PartColors.Add(System.Drawing.Color.FromArgb(red, green, blue));
                }
            }
            else
            {
                log.Error("Part colors file not found");
            }
        }
       
        #endregion
    
    }
}
