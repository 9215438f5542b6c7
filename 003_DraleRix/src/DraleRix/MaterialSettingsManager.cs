/*
 * Loads the materials, each with its types (tones) and sorted thicknesses, and keeps the last type
 * and tone the user picked in the registry. ReadMaterialSettings is the entry point. It tries the
 * CAMData database through MaterialRepository and, if that throws, parses LTEXP.txt in the user's
 * folder instead. When that file is missing, a default is first written in the current language
 * and deleted after reading. Only the database path adds TMaterial objects to the out list and
 * reads thicknesses. Most repository errors are logged and turned into empty results rather than
 * rethrown.
 */
using System.Collections.Generic;
using UnfoldSettings;
using System.Globalization;
using CAMData.Data;
using System.IO;
using System;
using System.Linq;
using System.Text;
using CAMData.Data.DBManagement;

namespace DraleRix
{
    public static class MaterialSettingsManager
    {
        public static int LastMaterialTypeSelected
        {
            get
            {
                // A missing value reads as "0". Text that is not an integer also gives 0, because
                // TryParse sets its out value to 0 on failure.
                string sMaterialType = Common.RegistryManager.RegistryMgr.GetParameter("LastMaterialTypeSelected", "0", false);
                int iMaterialType = 0;
                int.TryParse(sMaterialType, NumberStyles.Integer, CultureInfo.InvariantCulture, out iMaterialType);
                return iMaterialType;
            }
            set
            {
                // Stored as the integer's decimal text, which the getter parses back.
                Common.RegistryManager.RegistryMgr.SaveParameter("LastMaterialTypeSelected", value.ToString(), false);
            }
        }

        public static int LastMaterialToneSelected
        {
            get
            {
                // Same scheme as LastMaterialTypeSelected, under its own registry name.
                string sMaterialTone = Common.RegistryManager.RegistryMgr.GetParameter("LastMaterialToneSelected", "0", false);
                int iMaterialTone = 0;
                int.TryParse(sMaterialTone, NumberStyles.Integer, CultureInfo.InvariantCulture, out iMaterialTone);
                return iMaterialTone;
            }
            set
            {
                Common.RegistryManager.RegistryMgr.SaveParameter("LastMaterialToneSelected", value.ToString(), false);
            }
        }

        public static List<MaterialEntry> ReadMaterialSettings(out List<TMaterial> lMaterials)
        {
            // Assigned first so the out parameter is always set. ReadCAMDataMaterialSettings
            // assigns this same variable through its own out parameter, so on the fallback path
            // the caller gets whatever list that method had built before it threw.
            lMaterials = new List<TMaterial>();

            LogCustomManager.WriteLog("ReadMaterialSettings() : start", true);

            List<MaterialEntry> lMaterialEntries;

            try
            {
                var config = CAMData.Data.DBManagement.DBConfiguration.CurrentConfig;

                // The configuration is read only to log the server type; a null one just skips
                // that log line.
                if (config != null)
                {
                    LogCustomManager.WriteLog("DBServerType: " + config.DBServerType, true);
                }
                // Any exception that escapes this call sends control to the LTEXP fallback.
                lMaterialEntries = ReadCAMDataMaterialSettings(out lMaterials);
            }
            // No configuration, or a database that cannot be read (an OleDb error is not caught
            // below): the materials come from LTEXP.txt.
            catch (Exception)
            {
                lMaterialEntries = ReadLTEXPMaterialSettings();
            }

            LogCustomManager.WriteLog("ReadMaterialSettings() : end", true);

            return lMaterialEntries;
        }

        private static List<MaterialEntry> ReadCAMDataMaterialSettings(out List<TMaterial> lMaterials)
        {
            List<MaterialEntry> lMaterialEntries = new List<MaterialEntry>();
            lMaterials = new List<TMaterial>();

            LogCustomManager.WriteLog("ReadCAMDataMaterialSettings: start", true);

            MaterialEntry matEntry;

            CAMDBMgt.DataRepository.MaterialRepository dbMaterialTypeMgt = new CAMDBMgt.DataRepository.MaterialRepository();

            if (dbMaterialTypeMgt != null)
            {
                CAMData.Data.TMaterial curMaterial = null;

                LogCustomManager.WriteLog("CBInitMaterial()", true);
                IEnumerable<CAMData.Data.TMaterial> tMaterials = null;

                // A failure here is logged in detail and swallowed, leaving tMaterials null. The
                // method then returns an empty list, and since nothing is thrown,
                // ReadMaterialSettings does not fall back to LTEXP.
                try
                {
                    tMaterials = dbMaterialTypeMgt.CBInitMaterial(0, ref curMaterial);
                }
                catch (Exception ex)
                {
                    LogCustomManager.WriteLog(ex.Message, true);
                    LogCustomManager.WriteLog(ex.HelpLink, true);
                    if (ex.InnerException != null)
                        LogCustomManager.WriteLog(ex.InnerException.Message, true);
                    LogCustomManager.WriteLog(ex.Source, true);
                    LogCustomManager.WriteLog(ex.StackTrace, true);
                    LogCustomManager.WriteLog(ex.ToString(), true);
                }

                LogCustomManager.WriteLog("GetMaterialTypeALL()", true);

                IEnumerable<TMaterialType> tMaterialTypes;
                List<TThickness> tThicknesses;

                // Only SqlException is absorbed, and it clears both lists even when the types were
                // read before the thickness query failed, so materials come back with no tones and
                // no thicknesses. Any other exception leaves this method and triggers the LTEXP
                // fallback in ReadMaterialSettings.
                try
                {
                    tMaterialTypes = dbMaterialTypeMgt.GetMaterialTypeALL();
                    LogCustomManager.WriteLog("GetThicknessAll()", true);
                    tThicknesses = dbMaterialTypeMgt.GetThicknessAll();
                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    LogCustomManager.WriteLog(ex.Message, true);
                    tMaterialTypes = null;
                    tThicknesses = null;
                }

                // Count() walks the sequence once before the loop walks it again.
                if (tMaterials != null && tMaterials.Count() > 0)
                {
                    foreach (var mat in tMaterials)
                    {
                        // The caller's TMaterial list receives a new TMaterial built from each
                        // database row.
                        lMaterials.Add(new TMaterial(mat));
                        var lMaterialTones = new List<MaterialToneEntry>();
                        if (tMaterialTypes != null)
                        {
                            foreach (var materialtype in tMaterialTypes)
                            {
                                // Tones are matched by material id, so a type linked to no loaded
                                // material is dropped.
                                if (materialtype != null && materialtype.IDMATERIAL == mat.IDMATERIAL)
                                {
                                    lMaterialTones.Add(new MaterialToneEntry(materialtype.CODE, materialtype.IDMATERIALTYPE));
                                }
                            }
                        }

                        var lMaterialThicknesses = new List<MaterialThicknessEntry>();

                        if (tThicknesses != null)
                        {
                            foreach (var thickness in tThicknesses)
                            {
                                // Thickness rows without a material id are skipped.
                                if (thickness != null && thickness.IDMATERIAL == mat.IDMATERIAL && thickness.IDMATERIAL.HasValue)
                                {
                                    // The thickness is rounded to two decimals, e.g. 2.006 becomes
                                    // 2.01. The second argument is the material id, not an id of
                                    // the thickness row.
                                    lMaterialThicknesses.Add(new MaterialThicknessEntry(Math.Round((double)thickness.THICKNESS.Value, 2), thickness.IDMATERIAL.Value));
                                }
                            }
                            // Sorted ascending by thickness so consumers see the values in order,
                            // whatever order the database returned.
                            lMaterialThicknesses = lMaterialThicknesses.OrderBy(x => x._dMaterialThickness).ToList();
                        }

                        // mat.TYPE takes the same place as the name read from LTEXP.txt in the
                        // text path, and mat.IDMATERIAL is the entry's id.
                        matEntry = new MaterialEntry(mat.TYPE, mat.IDMATERIAL, lMaterialTones, lMaterialThicknesses);
                        if (matEntry != null)
                        {
                            lMaterialEntries.Add(matEntry);
                        }
                    }
                }
                else
                {
                    LogCustomManager.WriteLog("ReadCAMDataMaterialSettings: unable to get materials", true);
                }
            }
            else
            {
                LogCustomManager.WriteLog("ReadCAMDataMaterialSettings: unable to get material repository", true);
            }
            LogCustomManager.WriteLog("ReadCAMDataMaterialSettings: done", true);

            return lMaterialEntries;
        }

        private static List<MaterialEntry> ReadLTEXPMaterialSettings()
        {
            List<MaterialEntry> lMaterialEntries = new List<MaterialEntry>();
            LogCustomManager.WriteLog("ReadLTEXPMaterialSettings: start", true);

            // The file sits in the user folder given by SettingsManager. When it is absent, a
            // default is written there and flagged for deletion after reading, so the folder is
            // left as it was.
            String sFileName = SettingsManager.GetProfirstPathUser() + "\\LTEXP.txt";

            bool bTempFile = false;
            StreamReader objReader;
            if (!File.Exists(sFileName))
            {
                GetDefaultLTEXP(sFileName);
                bTempFile = true;
            }
            // read the file if available
            objReader = new StreamReader(sFileName, Encoding.Default);

            // The file is read with Encoding.Default, the system's ANSI code page on .NET
            // Framework, so names are decoded according to each machine's settings.
            if (objReader != null)
            {
                using (objReader)
                {
                    string sLine;
                    MaterialEntry material = null;
                    MaterialToneEntry tone;
                    List<string> listData;

                    while ((objReader != null) && !objReader.EndOfStream)
                    {
                        sLine = objReader.ReadLine();
                        // A MATERIAL line closes the material being built and starts a new one.
                        // Example: MATERIAL,1,Steel followed by MATTYPE,1,S235 and then
                        // MATERIAL,2,... yields an entry named Steel with id 1 and one tone S235
                        // with id 1.
                        if (sLine.StartsWith("\"MATERIAL\""))
                        {
                            if (material != null)
                            {
                                lMaterialEntries.Add(material);
                                material = null;
                            }
                            listData = StringProcess.Clean(StringProcess.GetData(sLine, '"'));
                            // this should include 3 records
                            // 1) the keyword
                            // 2) the ID
                            // 3) the name
                            if (listData.Count() == 3)
                            {
                                // int.Parse throws FormatException on a non-numeric id. Because
                                // this method runs inside the catch block of ReadMaterialSettings,
                                // that exception reaches its caller.
                                int iMaterialID = int.Parse(listData[1]);
                                // An id of 0 or less leaves material null, so the following
                                // MATTYPE and THICKNESS lines are ignored until the next MATERIAL
                                // line.
                                if (iMaterialID > 0)
                                {
                                    material = new MaterialEntry(listData[2], int.Parse(listData[1]), new List<MaterialToneEntry>(), new List<MaterialThicknessEntry>());
                                }
                            }
                        }
                        else if (material != null)
                        {
                            // Inside a material, MATTYPE lines add tones and THICKNESS lines are
                            // skipped but keep the material open. Any other line, a blank one
                            // included, closes it.
                            if (sLine.StartsWith("\"MATTYPE\""))
                            {
                                listData = StringProcess.Clean(StringProcess.GetData(sLine, '"'));
                                // A tone needs exactly three fields (keyword, id and name); any
                                // other field count is skipped without error.
                                if (listData.Count() == 3)
                                {
                                    tone = new MaterialToneEntry(listData[2], int.Parse(listData[1]));
                                    material.MaterialTones.Add(tone);
                                }
                            }
                            else if (!sLine.StartsWith("\"THICKNESS\""))
                            {
                                lMaterialEntries.Add(material);
                                material = null;
                            }
                        }
                    }
                    // Flushes the last material when the file ends without a closing line.
                    if (material != null)
                    {
                        lMaterialEntries.Add(material);
                    }
                    objReader.Close();
                }
            }
            else
            {
                LogCustomManager.WriteLog("Could not find the file: " + sFileName, true);
            }
            LogCustomManager.WriteLog("ReadLTEXPMaterialSettings: done", true);

            if (bTempFile)
            {
                // Removes only the default file this method created; a user's own LTEXP.txt is
                // kept.
                FileManagement.Delete(sFileName);
            }

            return lMaterialEntries;
        }


        private static void GetDefaultLTEXPFull(string sFileName)
        {
            // Writes the same three materials, with ids 1 to 3, as GetDefaultLTEXP, but each
            // MATTYPE line carries two extra values after the type name.
            using (StreamWriter objFile = new StreamWriter(sFileName))
            {
                // The language code comes from the Settings key under the root returned by
                // SettingsManager.GetRalnefenRoot; an empty or unknown code falls to the default
                // branch.
                string root = System.IO.Path.Combine(SettingsManager.GetRalnefenRoot(), "Settings");
                string strArg = Common.RegistryManager.RegistryMgr.GetRegistryStrValue(root, "LANGUAGE", "", false);
                switch (strArg)
                {
                    case "f"://"FRENCH":
                        {
                            objFile.WriteLine("\"MATERIAL\",\"1\",\"Acier\"");
                            objFile.WriteLine("\"MATTYPE\",\"1\",\"S235\",\"1\",\"235\"");
                            objFile.WriteLine("\"MATERIAL\",\"2\",\"Inox\"");
                            objFile.WriteLine("\"MATTYPE\",\"2\",\"304\",\"1.05\",\"470\"");
                            objFile.WriteLine("\"MATERIAL\",\"3\",\"Aluminium\"");
                            objFile.WriteLine("\"MATTYPE\",\"3\",\"5754\",\"0.93\",\"117\"");
                            break;
                        }
                    case "d"://"GERMAN":
                        {
                            objFile.WriteLine("\"MATERIAL\",\"1\",\"Stahl\"");
                            objFile.WriteLine("\"MATTYPE\",\"1\",\"S235\",\"1\",\"235\"");
                            objFile.WriteLine("\"MATERIAL\",\"2\",\"Edelstahl\"");
                            objFile.WriteLine("\"MATTYPE\",\"2\",\"304\",\"1.05\",\"470\"");
                            objFile.WriteLine("\"MATERIAL\",\"3\",\"Aluminium\"");
                            objFile.WriteLine("\"MATTYPE\",\"3\",\"5754\",\"0.93\",\"117\"");
                            break;
                        }

                    case "i"://"ITALIAN":
                        {
                            objFile.WriteLine("\"MATERIAL\",\"1\",\"Ferro\"");
                            objFile.WriteLine("\"MATTYPE\",\"1\",\"S235\",\"1\",\"235\"");
                            objFile.WriteLine("\"MATERIAL\",\"2\",\"Inox\"");
                            objFile.WriteLine("\"MATTYPE\",\"2\",\"304\",\"1.05\",\"470\"");
                            objFile.WriteLine("\"MATERIAL\",\"3\",\"Alluminio\"");
                            objFile.WriteLine("\"MATTYPE\",\"3\",\"5754\",\"0.93\",\"117\"");
                            break;
                        }

                    case "n"://"DUTCH":
                        {
                            objFile.WriteLine("\"MATERIAL\",\"1\",\"Staal\"");
                            objFile.WriteLine("\"MATTYPE\",\"1\",\"S235\",\"1\",\"235\"");
                            objFile.WriteLine("\"MATERIAL\",\"2\",\"Rvs\"");
                            objFile.WriteLine("\"MATTYPE\",\"2\",\"304\",\"1.05\",\"470\"");
                            objFile.WriteLine("\"MATERIAL\",\"3\",\"Aluminium\"");
                            objFile.WriteLine("\"MATTYPE\",\"3\",\"5754\",\"0.93\",\"117\"");
                            break;
                        }

                    default: // default is "USA"
                        {
                            objFile.WriteLine("\"MATERIAL\",\"1\",\"Steel\"");
                            objFile.WriteLine("\"MATTYPE\",\"1\",\"S235\",\"1\",\"235\"");
                            objFile.WriteLine("\"MATERIAL\",\"2\",\"StainlessSteel\"");
                            objFile.WriteLine("\"MATTYPE\",\"2\",\"304\",\"1.05\",\"470\"");
                            objFile.WriteLine("\"MATERIAL\",\"3\",\"Aluminium\"");
                            objFile.WriteLine("\"MATTYPE\",\"3\",\"5754\",\"0.93\",\"117\"");
                            break;
                        }
                }
            }

        }

        // a new material created by a client can have no type
        // therefore the mtype section should not be mandatory
        private static void GetDefaultLTEXP(string sFileName)
        {
            // Overwrites sFileName if it exists, but the reader calls this only when the file is
            // missing.
            using (StreamWriter objFile = new StreamWriter(sFileName))
            {
                string root = System.IO.Path.Combine(SettingsManager.GetRalnefenRoot(), "Settings");
                string strArg = Common.RegistryManager.RegistryMgr.GetRegistryStrValue(root, "LANGUAGE", "", false);
                // The switch changes only the material names; the ids 1 to 3 and the type names
                // S235, 304 and 5754 are the same in every language.
                switch (strArg)
                {
                    case "f"://"FRENCH":
                        {
                            objFile.WriteLine("\"MATERIAL\",\"1\",\"Acier\"");
                            objFile.WriteLine("\"MATTYPE\",\"1\",\"S235\"");
                            objFile.WriteLine("\"MATERIAL\",\"2\",\"Inox\"");
                            objFile.WriteLine("\"MATTYPE\",\"2\",\"304\"");
                            objFile.WriteLine("\"MATERIAL\",\"3\",\"Aluminium\"");
                            objFile.WriteLine("\"MATTYPE\",\"3\",\"5754\"");
                            break;
                        }
                    case "d"://"GERMAN":
                        {
                            objFile.WriteLine("\"MATERIAL\",\"1\",\"Stahl\"");
                            objFile.WriteLine("\"MATTYPE\",\"1\",\"S235\"");
                            objFile.WriteLine("\"MATERIAL\",\"2\",\"Edelstahl\"");
                            objFile.WriteLine("\"MATTYPE\",\"2\",\"304\"");
                            objFile.WriteLine("\"MATERIAL\",\"3\",\"Aluminium\"");
                            objFile.WriteLine("\"MATTYPE\",\"3\",\"5754\"");
                            break;
                        }

                    case "i"://"ITALIAN":
                        {
                            objFile.WriteLine("\"MATERIAL\",\"1\",\"Ferro\"");
                            objFile.WriteLine("\"MATTYPE\",\"1\",\"S235\"");
                            objFile.WriteLine("\"MATERIAL\",\"2\",\"Inox\"");
                            objFile.WriteLine("\"MATTYPE\",\"2\",\"304\"");
                            objFile.WriteLine("\"MATERIAL\",\"3\",\"Alluminio\"");
                            objFile.WriteLine("\"MATTYPE\",\"3\",\"5754\"");
                            break;
                        }

                    case "n"://"DUTCH":
                        {
                            objFile.WriteLine("\"MATERIAL\",\"1\",\"Staal\"");
                            objFile.WriteLine("\"MATTYPE\",\"1\",\"S235\"");
                            objFile.WriteLine("\"MATERIAL\",\"2\",\"Rvs\"");
                            objFile.WriteLine("\"MATTYPE\",\"2\",\"304\"");
                            objFile.WriteLine("\"MATERIAL\",\"3\",\"Aluminium\"");
                            objFile.WriteLine("\"MATTYPE\",\"3\",\"5754\"");
                            break;
                        }

                    // Any code other than f, d, i or n lands here, including the empty value
                    // returned when the registry has none.
                    default: // default is "USA"
                        {
                            objFile.WriteLine("\"MATERIAL\",\"1\",\"Steel\"");
                            objFile.WriteLine("\"MATTYPE\",\"1\",\"S235\"");
                            objFile.WriteLine("\"MATERIAL\",\"2\",\"StainlessSteel\"");
                            objFile.WriteLine("\"MATTYPE\",\"2\",\"304\"");
                            objFile.WriteLine("\"MATERIAL\",\"3\",\"Aluminium\"");
                            objFile.WriteLine("\"MATTYPE\",\"3\",\"5754\"");
                            break;
                        }
                }
            }
        }
    }
}
