/*
 * Builds a list of MaterialEntry objects, each with its tones and sorted thicknesses, and keeps
 * the last chosen material type and tone as registry values. ReadMaterialSettings is the only
 * public entry point for the list. It reads through the database repositories first. If
 * DBConfiguration fails its static initialization, it falls back to a quoted text file, LTEXP.txt,
 * in the user folder. When that file is missing, a language-dependent default is written, parsed
 * by the same loop as a user file, and then deleted after reading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Common.RegistryManager;
using System.Globalization;
using System.IO;
using System.Text;
using CAMData.Data;
using CAMData.Data.DBManagement;
using CAMDBMgt.DataRepository;

namespace UnfoldSettings
{
    public static class MaterialSettingsManager
    {
        /// <summary>
        /// Shared logger that writes start and done markers around each read, so a log shows which
        /// of the two sources was used.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(MaterialSettingsManager));

        ////////////////////////////
        // Last Material Type Selected
        ////////////////////////////
        /// <summary>
        /// Gets or sets the "Last Material Type Selected" registry value
        /// </summary>
        public static int LastMaterialTypeSelected
        {
            // A missing value yields the default "0". Text that does not parse as an
            // invariant-culture integer, such as "abc", makes TryParse fail and leaves iValue at
            // 0, so bad stored text reads back as 0 rather than throwing.
            get
            {
                int iValue;

                Int32.TryParse(RegistryMgr.GetParameter(@"LastMaterialTypeSelected", "0", false), NumberStyles.Integer, CultureInfo.InvariantCulture, out iValue);
                return iValue;
            }
            set
            {
                // Stored as the decimal text of the value so the getter can parse it back.
                RegistryMgr.SaveParameter(@"LastMaterialTypeSelected", value.ToString(), false);
            }
        }

        ////////////////////////////
        // Last Material Tone Selected
        ////////////////////////////
        /// <summary>
        /// Gets or sets the "Last Material Tone Selected" registry value
        /// </summary>
        public static int LastMaterialToneSelected
        {
            // Same read-with-fallback as LastMaterialTypeSelected, under its own registry name:
            // missing or unparsable text gives 0.
            get
            {
                int iValue;

                Int32.TryParse(RegistryMgr.GetParameter(@"LastMaterialToneSelected", "0", false), NumberStyles.Integer, CultureInfo.InvariantCulture, out iValue);
                return iValue;
            }
            set
            {
                RegistryMgr.SaveParameter(@"LastMaterialToneSelected", value.ToString(), false);
            }
        }

        /// <summary>
        /// Read the materials' information from the database, or from the config file when no database is configured
        /// </summary>
        /// <returns>a list of materials' information</returns>
        public static List<MaterialEntry> ReadMaterialSettings()
        {
            try
            {
                // Reading CurrentConfig only serves to run DBConfiguration's static
                // initialization; the value itself is not used.
                var t = DBConfiguration.CurrentConfig;
                return ReadCAMDataMaterialSettings();
            }
            catch(TypeInitializationException)
            {
                // Any TypeInitializationException raised in the try block, including one from
                // inside the database read, lands here and switches to the text file; exceptions
                // of any other type reach the caller.
                return ReadLTEXPMaterialSettings();
            }
        }

        /// <summary>
        /// Read the database to extract materials' information
        /// </summary>
        /// <returns>a list of materials' information</returns>
        private static List<MaterialEntry> ReadCAMDataMaterialSettings()
        {
            List<MaterialEntry> lMaterialType = new List<MaterialEntry>();
            
            log.Info("ReadCAMDataMaterialSettings: start");

            new PartRepository();
            MaterialRepository materialRepository = new MaterialRepository();

            TMaterial materialToUpdate = null;
            // CBInitMaterial returns the material rows; materialToUpdate is passed by ref because
            // the signature requires it and is not read afterwards here.
            IEnumerable<TMaterial> materials = materialRepository.CBInitMaterial(0, ref materialToUpdate);

            foreach (TMaterial material in materials)
            {
                TMaterialType toneToUpdate = null;
                // Tones are fetched per material ID, one repository call per material; a null
                // result or null entries just leave the tone list shorter, possibly empty.
                IEnumerable<TMaterialType> tones = materialRepository.CBInitMaterialType(material.IDMATERIAL, 0, ref toneToUpdate);

                List<MaterialToneEntry> s_lTones = new List<MaterialToneEntry>();
                if (tones != null)
                {
                    foreach (TMaterialType tone in tones)
                    {
                        if (tone != null)
                            s_lTones.Add(new MaterialToneEntry(tone.CODE, tone.IDMATERIALTYPE));
                    }
                }

                List<TThickness> thicknesses = materialRepository.GetThicknesses(material);

                List<MaterialThicknessEntry> s_lThicknesses = new List<MaterialThicknessEntry>();
                if (thicknesses != null)
                {
                    foreach (TThickness thickness in thicknesses)
                    {
                        // The thickness is converted to double and rounded to two decimals, so
                        // 1.4999 becomes 1.5. Both THICKNESS and IDMATERIAL must hold values,
                        // otherwise .Value throws and the whole read fails.
                        s_lThicknesses.Add(new MaterialThicknessEntry(Math.Round((double)thickness.THICKNESS.Value, 2), thickness.IDMATERIAL.Value));
                    }

                    // Sorted ascending by rounded thickness, so 3, 1.5, 2 becomes 1.5, 2, 3;
                    // OrderBy is stable, so equal thicknesses keep the repository order.
                    s_lThicknesses = s_lThicknesses.OrderBy(x => x._dMaterialThickness).ToList();
                }

                // Each material is kept even with no tones or thicknesses, carrying empty lists
                // rather than null.
                MaterialEntry oMaterial = new MaterialEntry(
                    material.TYPE,
                    material.IDMATERIAL,
                    s_lTones,
                    s_lThicknesses);
                
                if (oMaterial != null)
                    lMaterialType.Add(oMaterial);
            }

            log.Info("ReadCAMDataMaterialSettings: done");
            return lMaterialType;
        }

        private static List<MaterialEntry> ReadLTEXPMaterialSettings()
        {
            bool bIsFileExisting;
            List<MaterialEntry> lMaterialType = new List<MaterialEntry>();

            log.Info("ReadLTEXPMaterialSettings: start");

            // Get the config file
            String s_sConfigFilePath = SettingsManager.GetProfirstPathUser();
            // The file name is fixed; only the folder comes from SettingsManager.
            s_sConfigFilePath = s_sConfigFilePath + "\\LTEXP.txt";

            StreamReader file;
            // bIsFileExisting records whether the file already existed. When it did not, a default
            // is written first so the single parsing loop below serves both cases, and the flag
            // later triggers its deletion.
            if (File.Exists(s_sConfigFilePath))
            {
                bIsFileExisting = true;
            }
            else
            {
                GetDefaultLTEXP(s_sConfigFilePath);
                bIsFileExisting = false;
            }

            // The file is read with the system default encoding.
            file = new StreamReader(s_sConfigFilePath, Encoding.Default);

            if (file != null)
            {
                using (file)
                {
                    String line;
                    List<String> fields;
                    MaterialEntry s_oMaterial = null;
                    MaterialToneEntry s_oMaterialTone;
                    Int32 iMaterial;

                    // Line-driven state machine with s_oMaterial as the material being filled.
                    // MATERIAL lines open one and MATTYPE lines add tones to it. THICKNESS lines
                    // are skipped while keeping it open. Any other line closes it, so following
                    // MATTYPE lines are ignored until the next MATERIAL line.
                    while (!file.EndOfStream)
                    {
                        line = file.ReadLine();

                        if (line.StartsWith(@"""MATERIAL"""))
                        {
                            // Enregistrement de l'element courant
                            if (s_oMaterial != null)
                            {
                                // A new MATERIAL line ends the previous material, which is stored
                                // before the fields are replaced.
                                lMaterialType.Add(s_oMaterial);
                                s_oMaterial = null;
                            }

                            fields = StringProcess.Clean(StringProcess.GetData(line, '"'));

                            // Si on a material type et material ID
                            if (fields.Count == 3)
                            {
                                // fields[1] is parsed as the material ID and fields[2] is used as
                                // its name. Non-numeric ID text makes Int32.Parse throw a
                                // FormatException out of this method.
                                iMaterial = Int32.Parse(fields[1]);

                                // An ID of 0 or below drops the material, and since s_oMaterial
                                // stays null, its MATTYPE lines are ignored too.
                                if (iMaterial > 0)
                                {
                                    s_oMaterial = new MaterialEntry(fields[2], Int32.Parse(fields[1]), new List<MaterialToneEntry>(), new List<MaterialThicknessEntry>());
                                }
                            }
                        }
                        else
                        {
                            if (s_oMaterial != null)
                            {
                                if (line.StartsWith(@"""MATTYPE"""))
                                {
                                    fields = StringProcess.Clean(StringProcess.GetData(line, '"'));

                                    // Si on a material type et material ID
                                    if (fields.Count == 3)
                                    {
                                        // Tone lines need exactly three fields: fields[2] is the
                                        // tone name and fields[1] its ID. Lines with another field
                                        // count are skipped without closing the material.
                                        s_oMaterialTone = new MaterialToneEntry(fields[2], Int32.Parse(fields[1]));
                                        s_oMaterial.MaterialTones.Add(s_oMaterialTone);
                                    }
                                }
                                else if (!line.StartsWith(@"""THICKNESS"""))
                                {
                                    // Enregistrement de l'element
                                    lMaterialType.Add(s_oMaterial);
                                    // After closing, later MATTYPE lines have no material to
                                    // attach to until a new MATERIAL line arrives.
                                    s_oMaterial = null;
                                }
                            }
                        }
                    }

                    // Enregistrement de l'element courant
                    if (s_oMaterial != null)
                        lMaterialType.Add(s_oMaterial);
                    file.Close();
                }
            }
            else
            {
                log.Info("Could not find the file: " + s_sConfigFilePath);
            }

            log.Info("ReadLTEXPMaterialSettings: done");
            if (bIsFileExisting == false)
            {
                // Only the generated default is deleted; a file that already existed is left in
                // place.
                FileManagement.Delete(s_sConfigFilePath);
            }
            return lMaterialType;
        }

        private static void GetDefaultLTEXPFull(string sFileName)
        {
            // Creates or overwrites sFileName with the same three materials as GetDefaultLTEXP,
            // but each MATTYPE line carries two more numeric values after the tone name, giving
            // five fields instead of three.
            using (StreamWriter outputfile = new StreamWriter(sFileName))
            {
                string sRootDir = System.IO.Path.Combine(SettingsManager.GetRalnefenRoot(), @"Settings");
                string sFrenchLanguage = RegistryMgr.GetRegistryStrValue(sRootDir, @"LANGUAGE", "", false);
                // The LANGUAGE value under the Settings key picks one of four localized sets of
                // material names; any other value falls to the default branch. Only material names
                // differ between branches; IDs and tone names stay the same.
                switch (sFrenchLanguage)
                {
                    case "f":
                        outputfile.WriteLine("\"MATERIAL\",\"1\",\"Acier\"");
                        outputfile.WriteLine("\"MATTYPE\",\"1\",\"S235\",\"1\",\"235\"");
                        outputfile.WriteLine("\"MATERIAL\",\"2\",\"Inox\"");
                        outputfile.WriteLine("\"MATTYPE\",\"2\",\"304\",\"1.05\",\"470\"");
                        outputfile.WriteLine("\"MATERIAL\",\"3\",\"Aluminium\"");
                        outputfile.WriteLine("\"MATTYPE\",\"3\",\"5754\",\"0.93\",\"117\"");

                        break;
                    case "d":
                        outputfile.WriteLine("\"MATERIAL\",\"1\",\"Stahl\"");
                        outputfile.WriteLine("\"MATTYPE\",\"1\",\"S235\",\"1\",\"235\"");
                        outputfile.WriteLine("\"MATERIAL\",\"2\",\"Edelstahl\"");
                        outputfile.WriteLine("\"MATTYPE\",\"2\",\"304\",\"1.05\",\"470\"");
                        outputfile.WriteLine("\"MATERIAL\",\"3\",\"Aluminium\"");
                        outputfile.WriteLine("\"MATTYPE\",\"3\",\"5754\",\"0.93\",\"117\"");
                        break;

                    case "i":
                        outputfile.WriteLine("\"MATERIAL\",\"1\",\"Ferro\"");
                        outputfile.WriteLine("\"MATTYPE\",\"1\",\"S235\",\"1\",\"235\"");
                        outputfile.WriteLine("\"MATERIAL\",\"2\",\"Inox\"");
                        outputfile.WriteLine("\"MATTYPE\",\"2\",\"304\",\"1.05\",\"470\"");
                        outputfile.WriteLine("\"MATERIAL\",\"3\",\"Alluminio\"");
                        outputfile.WriteLine("\"MATTYPE\",\"3\",\"5754\",\"0.93\",\"117\"");
                        break;
                    case "n":
                        outputfile.WriteLine("\"MATERIAL\",\"1\",\"Staal\"");
                        outputfile.WriteLine("\"MATTYPE\",\"1\",\"S235\",\"1\",\"235\"");
                        outputfile.WriteLine("\"MATERIAL\",\"2\",\"Rvs\"");
                        outputfile.WriteLine("\"MATTYPE\",\"2\",\"304\",\"1.05\",\"470\"");
                        outputfile.WriteLine("\"MATERIAL\",\"3\",\"Aluminium\"");
                        outputfile.WriteLine("\"MATTYPE\",\"3\",\"5754\",\"0.93\",\"117\"");
                        break;
                    default:
                        outputfile.WriteLine("\"MATERIAL\",\"1\",\"Steel\"");
                        outputfile.WriteLine("\"MATTYPE\",\"1\",\"S235\",\"1\",\"235\"");
                        outputfile.WriteLine("\"MATERIAL\",\"2\",\"StainlessSteel\"");
                        outputfile.WriteLine("\"MATTYPE\",\"2\",\"304\",\"1.05\",\"470\"");
                        outputfile.WriteLine("\"MATERIAL\",\"3\",\"Aluminium\"");
                        outputfile.WriteLine("\"MATTYPE\",\"3\",\"5754\",\"0.93\",\"117\"");
                        break;
                }
            }
        }

        /// <summary>
        /// Writes three materials with IDs 1 to 3, each followed by one MATTYPE line that reuses
        /// the material's ID as the tone ID. Read back by ReadLTEXPMaterialSettings, this gives
        /// three entries with one tone each and no thicknesses.
        /// </summary>
        private static void GetDefaultLTEXP(string sFileName)
        {
            // StreamWriter creates the file or overwrites it, and the using block flushes and
            // closes it before the caller opens it for reading.
            using (StreamWriter outputfile = new StreamWriter(sFileName))
            {
                string sRootDir = System.IO.Path.Combine(SettingsManager.GetRalnefenRoot(), @"Settings");
                string sFrenchLanguage = RegistryMgr.GetRegistryStrValue(sRootDir, @"LANGUAGE", "", false);
                // Same language switch as GetDefaultLTEXPFull: four localized name sets plus a
                // default, with identical IDs and tone names in every branch.
                switch (sFrenchLanguage)
                {
                    case "f":
                        outputfile.WriteLine("\"MATERIAL\",\"1\",\"Acier\"");
                        outputfile.WriteLine("\"MATTYPE\",\"1\",\"S235\"");
                        outputfile.WriteLine("\"MATERIAL\",\"2\",\"Inox\"");
                        outputfile.WriteLine("\"MATTYPE\",\"2\",\"304\"");
                        outputfile.WriteLine("\"MATERIAL\",\"3\",\"Aluminium\"");
                        outputfile.WriteLine("\"MATTYPE\",\"3\",\"5754\"");

                        break;
                    case "d":
                        outputfile.WriteLine("\"MATERIAL\",\"1\",\"Stahl\"");
                        outputfile.WriteLine("\"MATTYPE\",\"1\",\"S235\"");
                        outputfile.WriteLine("\"MATERIAL\",\"2\",\"Edelstahl\"");
                        outputfile.WriteLine("\"MATTYPE\",\"2\",\"304\"");
                        outputfile.WriteLine("\"MATERIAL\",\"3\",\"Aluminium\"");
                        outputfile.WriteLine("\"MATTYPE\",\"3\",\"5754\"");
                        break;

                    case "i":
                        outputfile.WriteLine("\"MATERIAL\",\"1\",\"Ferro\"");
                        outputfile.WriteLine("\"MATTYPE\",\"1\",\"S235\"");
                        outputfile.WriteLine("\"MATERIAL\",\"2\",\"Inox\"");
                        outputfile.WriteLine("\"MATTYPE\",\"2\",\"304\"");
                        outputfile.WriteLine("\"MATERIAL\",\"3\",\"Alluminio\"");
                        outputfile.WriteLine("\"MATTYPE\",\"3\",\"5754\"");
                        break;
                    case "n":
                        outputfile.WriteLine("\"MATERIAL\",\"1\",\"Staal\"");
                        outputfile.WriteLine("\"MATTYPE\",\"1\",\"S235\"");
                        outputfile.WriteLine("\"MATERIAL\",\"2\",\"Rvs\"");
                        outputfile.WriteLine("\"MATTYPE\",\"2\",\"304\"");
                        outputfile.WriteLine("\"MATERIAL\",\"3\",\"Aluminium\"");
                        outputfile.WriteLine("\"MATTYPE\",\"3\",\"5754\"");
                        break;
                    default:
                        outputfile.WriteLine("\"MATERIAL\",\"1\",\"Steel\"");
                        outputfile.WriteLine("\"MATTYPE\",\"1\",\"S235\"");
                        outputfile.WriteLine("\"MATERIAL\",\"2\",\"StainlessSteel\"");
                        outputfile.WriteLine("\"MATTYPE\",\"2\",\"304\"");
                        outputfile.WriteLine("\"MATERIAL\",\"3\",\"Aluminium\"");
                        outputfile.WriteLine("\"MATTYPE\",\"3\",\"5754\"");
                        break;
                }
            }
        }
    }
}
