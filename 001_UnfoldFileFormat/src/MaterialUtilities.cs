/*
 * Keeps the current material choice consistent across three places: the shared settings in
 * SettingsManager, the single-line param_mat.txt file in the user folder, and a registry fallback.
 * InitMaterialConfiguration runs first. When the language has changed since the last run, it
 * deletes the cached material files and resets the type to 1, then reloads material info. The
 * SetMaterialType overloads query material info and, when the returned index is zero or more,
 * rewrite param_mat.txt as one semicolon-separated line and refresh settings through
 * GetVESettings. Otherwise the integer overloads store the type number in the registry instead.
 * UpdateQuantityOfParamMat later rewrites only the quantity suffix of that line from the current
 * part selection.
 */
using log4net;
using System.IO;
using System.Linq;
using UnfoldSettings;

namespace UnfoldFileFormat
{
    /// <summary>
    /// function that manages all the parts that have to do with the material
    /// </summary>
    public static class MaterialUtilities
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(MaterialUtilities));

        /// <summary>
        /// method, which recovers the material files when the language has changed and loads the material information
        /// </summary>
        /// <returns>
        /// 0 : success
        /// </returns>
        public static int InitMaterialConfiguration()
        {
            // Language recovery only applies when the host is GALVALIA; other callers skip straight
            // to loading the material info.
            if (ApplicationContext.CallerApp == "GALVALIA")
            {
                string sCurrentLanguage = ApplicationContext.InitLanguage;

                // Comparing against the stored previous language makes recovery run once per
                // switch, because the new language is saved right after MaterialRecoveryMode.
                if (SettingsManager.PreviousLanguage != sCurrentLanguage)
                {
                    MaterialRecoveryMode();
                    SettingsManager.PreviousLanguage = sCurrentLanguage;
                }
            }
            
            bool bRalnefenSuccessfullyConnected;
            int iMaterialType;
            string sMaterialTone;
            string sMaterialFamilyName;
            double dQuantity;
            // The out values and the returned index are discarded here, and 0 is returned whatever
            // the call reports. The last argument is true here, while the SetMaterialType
            // overloads pass false.
            SettingsManager.GetMaterialInfo(out bRalnefenSuccessfullyConnected, out iMaterialType, out sMaterialTone, out sMaterialFamilyName, out dQuantity, true);

            return 0;
        }

        /// <summary>
        /// Delete the material files and set back the material type to 1
        /// </summary>
        public static int MaterialRecoveryMode()
        {
            LogCustomManager.WriteLog($"MaterialRecoveryMode - Language has been changed - Recovery mode for materials", true);

            // Both the fixed GalvaLia_V11 folder and the folder returned by
            // GetRalnefenProgramDataPath are cleared, so no stale copy of the material files
            // survives in either place.
            string sRalnefenGalvaLiav11Path = @"C:\ProgramData\Bralerix\GalvaLia_V11\";
            string sCurrentMatFICPath = Path.Combine(sRalnefenGalvaLiav11Path, @"MATERIAL.FIC");
            string sCurrentMatndxPath = sRalnefenGalvaLiav11Path + @"MATERIAL.ndx";
            string sCurrentMat_TYPE_FICPath = sRalnefenGalvaLiav11Path + @"MATERIAL_TYPE.FIC";
            string sCurrentMat_TYPE_ndxPath = sRalnefenGalvaLiav11Path + @"MATERIAL_TYPE.ndx";
            FileManagement.Delete(sCurrentMatFICPath);
            FileManagement.Delete(sCurrentMatndxPath);
            FileManagement.Delete(sCurrentMat_TYPE_FICPath);
            FileManagement.Delete(sCurrentMat_TYPE_ndxPath);
            // The same four file names are then rebuilt with Path.Combine under the folder
            // returned by GetRalnefenProgramDataPath, and deleted there too.
            sRalnefenGalvaLiav11Path = SettingsManager.GetRalnefenProgramDataPath();
            sCurrentMatFICPath = Path.Combine(sRalnefenGalvaLiav11Path, @"MATERIAL.FIC");
            sCurrentMatndxPath = Path.Combine(sRalnefenGalvaLiav11Path, @"MATERIAL.ndx");
            sCurrentMat_TYPE_FICPath = Path.Combine(sRalnefenGalvaLiav11Path, @"MATERIAL_TYPE.FIC");
            sCurrentMat_TYPE_ndxPath = Path.Combine(sRalnefenGalvaLiav11Path, @"MATERIAL_TYPE.ndx");
            FileManagement.Delete(sCurrentMatFICPath);
            FileManagement.Delete(sCurrentMatndxPath);
            FileManagement.Delete(sCurrentMat_TYPE_FICPath);
            FileManagement.Delete(sCurrentMat_TYPE_ndxPath);

            // Resetting to type 1 goes through the private int overload. That overload either
            // writes param_mat.txt with the first tone of type 1, or saves 1 in the registry when
            // material info returns a negative index.
            SetMaterialType(1);
            LogCustomManager.WriteLog($"MaterialRecoveryMode(): end2", true);

            return 0;
        }

        #region Methods to call when OnMaterialSettingClicked in GalvaliaStartup

        /// <summary>
        /// Compute K-Factor for Outside GalvaLia
        /// </summary>
        /// <returns>the K-factor value</returns>
        public static double ComputeKFactor(int iMaterialType, double dSheetThickness, double dInteriorRadius)
        {
            double dKFactor;
            Settings settings = SettingsManager._settings;

            // An iForceValues of exactly 1 makes the stored KFactor win regardless of the type,
            // thickness and radius passed in. Any other value, including 0, computes the factor
            // through MathUtils.
            if (settings.iForceValues != 1)
                dKFactor = MathUtils.ComputeKFactor(iMaterialType, dSheetThickness, dInteriorRadius);
            else
                dKFactor = settings.KFactor;

            return dKFactor;
        }

        /// <summary>
        /// Writes param_mat.txt (or the registry) first. It then copies type and tone into the
        /// shared settings only when either differs, and hands them to SetSettings in update mode.
        /// </summary>
        public static void UpdateMaterialSettings(int iMaterialType, string sMaterialTone)
        { 
            SetMaterialType(iMaterialType, sMaterialTone);
            Settings settings = SettingsManager._settings;

            if (settings.iMaterialType != iMaterialType ||
                settings.sMaterialTone != sMaterialTone)
            {
                settings.iMaterialType = iMaterialType;
                settings.sMaterialTone = sMaterialTone;
                SetSettings(settings, true);
            }
        }

        /// <summary>
        /// Writes the given tone unchanged, together with its index within the entry for
        /// iMaterialType. An unknown type writes the name "0" and tone index 0. The line reads
        /// name;type;tone;toneIndex;quantity=N, for example ending ;3;&lt;tone&gt;;2;quantity=5 for
        /// type 3, tone index 2 and five selected parts.
        /// </summary>
        private static void SetMaterialType(int iMaterialType, string sMaterialTone)
        {
            bool bRalnefenSuccessfullyConnected;
            int iMaterialTypeFromDatabase;
            string sMaterialBase;
            string sMaterialFamilyName;
            double dQuantity;

            int iIndexMat = SettingsManager.GetMaterialInfo(out bRalnefenSuccessfullyConnected, out iMaterialTypeFromDatabase, out sMaterialBase, out sMaterialFamilyName, out dQuantity, false);

            // Only the sign of the returned index matters here: a negative value skips the file
            // and saves the type number to the registry instead.
            if (iIndexMat > -1)
            {
                int iQttyOfSelectedPart;
                bool bIsSelectionInterOrExterior;
                ObjectSelection.GetPartInformations(out iQttyOfSelectedPart, out bIsSelectionInterOrExterior);

                // The false argument overwrites the file, so each write leaves just this one line
                // in param_mat.txt.
                using (StreamWriter swParamMat = new StreamWriter(Path.Combine(SettingsManager.GetPathUser(), "param_mat.txt"), false, System.Text.Encoding.Default))
                {
                    MaterialEntry matEntry = SettingsManager.GetMaterialEntry(iMaterialType);

                    string sMatName;
                    int iMatToneID;

                    if (matEntry != null)
                    {
                        sMatName = matEntry.MaterialName;
                        iMatToneID = SettingsManager.GetMaterialToneIndex(sMaterialTone, matEntry);
                    }
                    else
                    {
                        sMatName = "0";
                        iMatToneID = 0;
                    }

                    swParamMat.WriteLine(sMatName + ";" + iMaterialType + ";" + sMaterialTone + ";" + iMatToneID + ";quantity=" + iQttyOfSelectedPart);
                    swParamMat.Close();
                }

                Settings settings = SettingsManager._settings;
                // This runs after the using block has disposed the writer, so the new line is
                // already flushed to disk.
                SettingsManager.GetVESettings(true, settings.Ep, true);
            }
            else
            {
                //Save material in registry to have the one picked by default on next session
                string sRegRoot = Path.Combine(@"HKEY_CURRENT_USER\Software\VB and VBA Program Settings\GALVALIA", "GenFen2");

                // Path.Combine inserts the backslash before GenFen2. The type number is stored as
                // the string value Val under its Material subkey.
                Common.RegistryManager.RegistryMgr.SaveRegistryStrValue(sRegRoot + @"\Material", "Val", iMaterialType.ToString(), false);
            }
        }

        /// <summary>
        /// Finds the entry by material name or, if the name is null, by tone; the name wins when
        /// both are given. Nothing is written when neither resolves. Unlike the int overloads, a
        /// negative index leaves the registry untouched. The second field is the entry's
        /// _iMaterialBase rather than a caller-given type number.
        /// </summary>
        public static void SetMaterialType(string sMaterialType, string sMaterialTone) // This method is set public because it's used in GraphTab
        {
            bool bRalnefenSuccessfullyConnected;
            int iMaterialType;
            string sMaterialBase;
            string sMaterialFamilyName;
            double dQuantity;

            MaterialEntry matTone = null; // if material tone is picked

            int iIndexMat = SettingsManager.GetMaterialInfo(out bRalnefenSuccessfullyConnected, out iMaterialType, out sMaterialBase, out sMaterialFamilyName, out dQuantity, false);
            
            if (iIndexMat > -1)
            {
                int iQttyOfSelectedPart;
                bool bIsSelectionInterOrExterior;
                ObjectSelection.GetPartInformations(out iQttyOfSelectedPart, out bIsSelectionInterOrExterior);

                if (sMaterialType != null)
                {
                    matTone = SettingsManager.GetMaterialEntry(sMaterialType, false);
                }
                else if (sMaterialTone != null)
                {
                    // The ref lets a partial tone match replace sMaterialTone with the configured
                    // tone name, which is then both written and indexed.
                    matTone = GetMaterialEntryFromMaterialTone(ref sMaterialTone);
                }

                if (matTone != null)
                {
                    using (StreamWriter swParamMat = new StreamWriter(Path.Combine(SettingsManager.GetPathUser(), "param_mat.txt"), false, System.Text.Encoding.Default))
                    {
                        // When the entry was found through the tone, the entry's own name fills
                        // the first field.
                        if (sMaterialType == null)
                            sMaterialType = matTone.MaterialName;

                        int _iMaterialTone = SettingsManager.GetMaterialToneIndex(sMaterialTone, matTone);

                        swParamMat.WriteLine(sMaterialType + ";" + matTone._iMaterialBase + ";" + sMaterialTone + ";" + _iMaterialTone + ";quantity=" + iQttyOfSelectedPart);
                        swParamMat.Close();

                        Settings settings = SettingsManager._settings;
                        SettingsManager.GetVESettings(true, settings.Ep, true);
                    }
                }
            }
        }

        /// <summary>
        /// Differs from the tone overload in three ways. It uses the entry's first configured tone,
        /// which requires at least one tone on the entry. It ends the line with |1|420 instead of a
        /// quantity suffix. An unknown type writes an empty name and tone with tone index 1.
        /// </summary>
        private static void SetMaterialType(int iMaterialType)
        {
            bool bRalnefenSuccessfullyConnected;
            int iMaterialTypeFromDatabase;
            string sMaterialBase;
            string sMaterialFamilyName;
            double dQuantity;

            int iIndexMat = SettingsManager.GetMaterialInfo(out bRalnefenSuccessfullyConnected, out iMaterialTypeFromDatabase, out sMaterialBase, out sMaterialFamilyName, out dQuantity, false);

            if (iIndexMat > -1)
            {
                int iQttyOfSelectedPart;
                bool bIsSelectionInterOrExterior;
                ObjectSelection.GetPartInformations(out iQttyOfSelectedPart, out bIsSelectionInterOrExterior);

                using (StreamWriter swParamMat = new StreamWriter(Path.Combine(SettingsManager.GetPathUser(), "param_mat.txt"), false, System.Text.Encoding.Default))
                {
                    MaterialEntry matEntry = SettingsManager.GetMaterialEntry(iMaterialType);

                    string sMatName;
                    string sMatTone;
                    int iMatToneID;

                    if (matEntry != null)
                    {
                        sMatName = matEntry.MaterialName;
                        sMatTone = matEntry.MaterialTones[0]._sMaterialToneName; // First configured tone
                        iMatToneID = SettingsManager.GetMaterialToneIndex(sMatTone, matEntry);
                    }
                    else
                    {
                        sMatName = "";
                        sMatTone = "";
                        iMatToneID = 1;
                    }

                    // UpdateQuantityOfParamMat finds no ;quantity= marker in this line, so it
                    // keeps the whole line. For example, with 4 selected parts name;1;tone;1|1|420
                    // later becomes name;1;tone;1|1|420;quantity=4.
                    swParamMat.WriteLine(sMatName + ";" + iMaterialType + ";" + sMatTone + ";" + iMatToneID + "|1|420");
                    swParamMat.Close();
                }

                Settings settings = SettingsManager._settings;
                SettingsManager.GetVESettings(true, settings.Ep, true);
            }
            else
            {
                //Save material in registry to have the one picked by default on next session
                string sRegRoot = Path.Combine(@"HKEY_CURRENT_USER\Software\VB and VBA Program Settings\GALVALIA", "GenFen2");

                Common.RegistryManager.RegistryMgr.SaveRegistryStrValue(sRegRoot + @"\Material", "Val", iMaterialType.ToString(), false);
            }
        }

        /// <summary>
        /// Both passes compare case-insensitively and return the first entry in list order that
        /// matches. Pass one needs an exact tone name. Pass two accepts a configured tone name
        /// contained in the searched text and replaces sMaterialToneName with it. For example,
        /// searching "Blue gloss" against a configured tone "blue" fails the first pass, returns
        /// that entry in the second, and sets the ref to "blue".
        /// </summary>
        public static MaterialEntry GetMaterialEntryFromMaterialTone(ref string sMaterialToneName, bool bIfDoesntExistReturnFirst = false, System.Collections.Generic.List<MaterialEntry> listMat = null)
        {
            if (listMat == null)
            {
                listMat = SettingsManager._lMaterialSettings;
            }

            if (listMat != null && listMat.Count > 0)
            {
                string sMatToneNameToCompareLowerUpper = sMaterialToneName.ToLower();

                foreach (MaterialEntry matEntry in listMat)
                {
                    foreach (MaterialToneEntry matToneEntry in matEntry.MaterialTones)
                    {
                        if (matToneEntry._sMaterialToneName.ToLower() == sMatToneNameToCompareLowerUpper)
                        {
                            return matEntry;
                        }
                    }
                }

                // The exact pass finishes over every entry first, so an exact match is never
                // pre-empted by a shorter tone that merely appears inside the searched name.
                foreach (MaterialEntry matEntry in listMat)
                {
                    foreach (MaterialToneEntry matToneEntry in matEntry.MaterialTones)
                    {
                        if (sMatToneNameToCompareLowerUpper.Contains(matToneEntry._sMaterialToneName.ToLower()))
                        {
                            sMaterialToneName = matToneEntry._sMaterialToneName;
                            return matEntry;
                        }
                    }
                }
            }

            // With no match, or a null or empty list, the fallback draws from
            // SettingsManager._lMaterialSettings even when a custom listMat was passed.
            if (bIfDoesntExistReturnFirst)
                return SettingsManager._lMaterialSettings.First();
            else
                return null;
        }

        public static void SetSettings(Settings value, bool bUpdateMode) //oSettings
        {
            if (bUpdateMode)
            {
                SettingsManager._settings = value;
                // BSceneChanges becomes true only when the processed-surface list exists and holds
                // at least one item. Nothing happens when bUpdateMode is false.
                ViewportManager.BSceneChanges = ProcSurfaceObjectList.ProcSurfObj != null && ProcSurfaceObjectList.ProcSurfObj.Count() > 0;
            }
        }

        /// <summary>
        /// Update quantity of part selected in param_mat.txt file
        /// </summary>
        public static int UpdateQuantityOfParamMat()
        {
            // Returns 0 after rewriting the file. It returns -2 when the file is still absent
            // after the regeneration attempt, or when its first line is empty.
            int iRetVal = 0;

            string pathUser = SettingsManager.GetPathUser();
            bool bParamMatFileExistAfterUpdate = File.Exists(Path.Combine(pathUser, "param_mat.txt"));

            // A missing file is regenerated by an external run; the argument is prefixed C for
            // GALVALIA and T for any other caller, followed by the current version.
            if (!bParamMatFileExistAfterUpdate)
            {
                LogCustomManager.WriteLog("param_mat.txt does not exist: try to generate it by calling cpltvb.exe", true);
                if (ApplicationContext.CallerApp == "GALVALIA")
                {
                    // SettingsManager.AppelExeWD is expected to produce the file. Existence is
                    // checked again afterwards rather than trusting the call.
                    SettingsManager.AppelExeWD(@"genfen2_invisible C" + SettingsManager.GetGalvaliaCurrentVersion(), true);
                }
                else
                {
                    SettingsManager.AppelExeWD(@"genfen2_invisible T" + SettingsManager.GetRalnefenCurrentVersion(), true);
                }
                bParamMatFileExistAfterUpdate = File.Exists(Path.Combine(pathUser, "param_mat.txt"));
            }

            if (bParamMatFileExistAfterUpdate)
            {
                string firstLine = null;
                // Read first line
                using (var reader = new StreamReader(Path.Combine(pathUser, "param_mat.txt"), System.Text.Encoding.Default))
                {
                    firstLine = reader.ReadLine();
                    // A file with no lines returns -2 straight away, leaving the file as it was.
                    if (firstLine == null)
                    {
                        LogCustomManager.WriteLog("param_mat.txt does not exist!", true);
                        iRetVal = -2;
                        return iRetVal;
                    }
                    
                    reader.Close();
                }

                // Add quantity into param_mat.txt
                if (firstLine != null)
                {
                    // Everything from the first ;quantity= onward is dropped and a fresh suffix is
                    // appended. For example, A;2;B;1;quantity=3 with 7 selected parts becomes
                    // A;2;B;1;quantity=7.
                    int indexQuantity = firstLine.IndexOf(";quantity=");
                    string firstPartOfFirstLine = firstLine;

                    if (indexQuantity > -1)
                        firstPartOfFirstLine = firstLine.Substring(0, indexQuantity); // In case the Galvalia MATERIAL.fic has param including quantity##param

                    int iQuantity;
                    bool bIsSelectionInterOrExterior;
                    ObjectSelection.GetPartInformations(out iQuantity, out bIsSelectionInterOrExterior);

                    // Rewriting in overwrite mode keeps only this first line; any later lines of
                    // the old file are lost.
                    using (var sw = new StreamWriter(Path.Combine(pathUser, "param_mat.txt"), false, System.Text.Encoding.Default))
                    {
                        sw.WriteLine(firstPartOfFirstLine + ";quantity=" + iQuantity);
                        sw.Close();
                    }
                }
            }
            else
            {
                LogCustomManager.WriteLog("param_mat.txt does not exist!", true);
                iRetVal = -2;
            }

            return iRetVal;
        }

        #endregion
    }
}
