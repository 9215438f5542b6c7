using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Collections;

using devDept.Eyeshot;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using Entities = devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using Point3D = devDept.Geometry.Point3D;
using Vector3D = devDept.Geometry.Vector3D;
using Vector2D = devDept.Geometry.Vector2D;
using Line = devDept.Eyeshot.Entities.Line;
using ProgressBar = System.Windows.Forms.ProgressBar;

namespace UnfoldFileFormat
{
    /// <summary>
    /// Classe de création et regénération d'arborescence à partir d'une liste de fichiers
    /// </summary>
    public class DataExtractor
    {
        /// <summary>
        /// Tolérance de traitement
        /// </summary>
        private double _dTolerance;
        /// <summary>
        /// Liste des fichiers à importer
        /// </summary>
        private List<string> _lsFilesToImport;
        /// <summary>
        /// Index du fichier en cours de lecture
        /// </summary>
        private int _iReadIndex;
        /// <summary>
        /// Répertoire d'export
        /// </summary>
        private string _sOutputDirectory;
        /// <summary>
        /// Objet progress bar
        /// </summary>
        private ProgressBar _progressBar;
        /// <summary>
        /// Unités d'export
        /// </summary>
        private linearUnitsType _units;

        //----------------------------------------------------------------------
        /// <summary>
        /// Constructeur
        /// </summary>
        /// <param name="sInputDirectoryName">Répertoire de fichiers d'import</param>
        /// <param name="sOutputDirectory">Répertoire d'export des fichiers</param>
        /// <param name="sExtractionType">Type d'extraction</param>
        /// <param name="progressBar">Objet progress bar</param>
        public DataExtractor(string sInputDirectoryName,
                                string sOutputDirectory,
                                string sExtractionType,
                                ProgressBar progressBar,
                                double dTolerance)
        {
            // The file list stays null unless every argument is given, the output folder can be
            // created and the input folder exists; ProcessFiles then does nothing and returns 0.
            this._dTolerance = dTolerance;
            this._lsFilesToImport = null;
            this._iReadIndex = -1;

            if (sInputDirectoryName != null &&
                sOutputDirectory != null &&
                sExtractionType != null &&
                progressBar != null)
            {
                this._progressBar = progressBar;
                // All results go under an "IAResults" subfolder of the chosen output directory.
                this._sOutputDirectory = sOutputDirectory + @"\IAResults";
                // Export units are read once here from the viewport settings and reused for every
                // written file.
                this._units = ViewportManager.Units;

                //Creation, sur le disque, de l'arborescence publique
                if (!UnfoldSettings.FileManagement.CheckDirectory(this._sOutputDirectory, true))
                {
                    MessageBox.Show("Unable to create the directory : <" + this._sOutputDirectory + ">",
                        "Error",
                        MessageBoxButtons.OK);

                    return;
                }

                // Only the "IAPartAnalyse" extraction type fills the file list; any other value
                // leaves it null.
                if(sExtractionType == "IAPartAnalyse")
                {
                    // Check the directory
                    if (Directory.Exists(sInputDirectoryName))
                    {
                        // Get the files to import
                        this._lsFilesToImport = Directory.EnumerateFiles(sInputDirectoryName, "*.*", SearchOption.AllDirectories).Where(x => 
                                x.ToLower().EndsWith(".step") || 
                                x.ToLower().EndsWith(".stp") || 
                                x.ToLower().EndsWith(".iges") || 
                                x.ToLower().EndsWith(".igs")).ToList();
                    }
                    else
                    {
                        // Show an error message
                        System.Windows.Forms.MessageBox.Show("The directory : <" + sInputDirectoryName + "> doesn't exist.",
                            "Error",
                            System.Windows.Forms.MessageBoxButtons.OK);
                    }
                }
            }

            else
            {
                System.Windows.Forms.MessageBox.Show("Unable to perform processing",
                    "Warning",
                    System.Windows.Forms.MessageBoxButtons.OK);
            }
        }

        //----------------------------------------------------------------------
        /// <summary>	
        /// Extraction des pièces de chaque fichier et export par modèle et type détectés
        /// </summary>
        public int ProcessFiles()
        {
            // A null list means construction failed or found no valid input folder.
            if (this._lsFilesToImport != null)
            {
                List<IAData> lMainData = new List<IAData>();

                // Init the progress bar by the number of files to process
                this.InitProgressBar(Math.Max(0, this._lsFilesToImport.Count - 1));

                this._iReadIndex = 0;
                while (this._iReadIndex < this._lsFilesToImport.Count)
                {
                    // Update the progress bar
                    this.UpdateProgressBar(this._iReadIndex);

                    string sFile = this._lsFilesToImport[this._iReadIndex];

                    // Each file is imported and split into parts independently; a file that yields
                    // no parts is skipped.
                    CustomProcess process = new CustomProcess(sFile, ProcessType.EXTRACT_DATA, this._dTolerance);
                    process.Process();

                    //verif donnée extraites
                    if (process.Data != null && process.Data.Count > 0)
                    {
                        //parcourir Data prep outputname + directory
                        foreach (IAData sdata in process.Data)
                        {
                            // Parts with no detected model ("-" or null) are not exported; the
                            // type adds a second folder level only when it is detected too.
                            if (sdata._sModelDetected != null && sdata._sModelDetected != "-")
                            {
                                string sOutputDir = Path.Combine(this._sOutputDirectory, sdata._sModelDetected);

                                if (sdata._sTypeDetected != null && sdata._sTypeDetected != "-")
                                    sOutputDir = Path.Combine(sOutputDir, sdata._sTypeDetected);

                                // Create, on the disk, the directory
                                if (!UnfoldSettings.FileManagement.CheckDirectory(sOutputDir, true))
                                {
                                    MessageBox.Show("Unable to create the directory : <" + sOutputDir + ">",
                                        "Error",
                                        MessageBoxButtons.OK);

                                    // A folder creation failure aborts the whole run with 1,
                                    // leaving later parts and files unprocessed.
                                    return 1;
                                }

                                // The output name is the source file name plus the part name, so
                                // parts of different source files with the same name do not
                                // collide.
                                string sFilename = UnfoldSettings.StringProcess.CleanFileName(
                                    UnfoldSettings.StringProcess.GetFilenameWithoutDirectoryAndExtension(sFile) + '_'
                                    + sdata._sName + ".stp");

                                string sPathStp = Path.Combine(sOutputDir, sFilename);
                                // Shortens the path to at most 250 characters before writing.
                                sPathStp = ValidFullFileName(sPathStp);

                                this.WriteStepFile(sdata._lEntities, sPathStp);

                                // Collected parts are not used after the loop.
                                lMainData.Add(sdata);
                            }
                        }
                    }

                    this._iReadIndex++;
                }
            }

            return 0;
        }


        //----------------------------------------------------------------------
        /// <summary>	
        /// Lancement du progressBar
        /// </summary>
        /// <param name="iNbElements">Taille du progressBar</param>
        private int InitProgressBar(int iNbElements)
        {
            if (this._progressBar != null)
            {
                // Initialisation 
                this._progressBar.Minimum = 0;
                // With Minimum 0 and Maximum equal to the last file index, every index passed to
                // UpdateProgressBar is within range.
                this._progressBar.Maximum = iNbElements;
            }
            return 0;
        }

        //----------------------------------------------------------------------
        /// <summary>	
        /// mise À jour progressBar
        /// </summary>
        private int UpdateProgressBar(int iPos)
        {
            if (this._progressBar != null)
            {
                this._progressBar.Value = iPos;
                this._progressBar.Update();
            }

            return 0;
        }

        /// <summary>
        /// Ecriture des entités dans un fichier STEP
        /// </summary>
        /// <param name="lEntities">Entités à écrire</param>
        /// <param name="sOutputFileName">Fichier de sortie</param>
        /// <returns>0</returns>
        private int WriteStepFile(List<Entity> lEntities, string sOutputFileName)
        {
            IList<Entity> entList;

            LayerKeyedCollection layerList;

            BlockKeyedCollection blockDict;

            // The entities are wrapped in nested blocks before writing, so the STEP file holds one
            // top-level reference.
            this.PrepareExport(lEntities, sOutputFileName, out entList, out layerList, out blockDict);

            // Writes in the units captured at construction.
            devDept.Eyeshot.Translators.WriteParamsWithUnits wp = new WriteParamsWithUnits(entList, layerList, blockDict, this._units, false);

            WriteSTEP write = new WriteSTEP(wp, sOutputFileName);
            write.DoWork();

            return 0;
        }


        /// <summary>
        /// Préparation des entités, calques et blocs à exporter
        /// </summary>
        /// <param name="lEntities">Entités à exporter</param>
        /// <param name="sFileName">Fichier de sortie</param>
        /// <param name="entList">Entités de premier niveau</param>
        /// <param name="layerList">Calques</param>
        /// <param name="blockDict">Blocs</param>
        public int PrepareExport(List<Entity> lEntities, string sFileName, out IList<Entity> entList, out LayerKeyedCollection layerList, out BlockKeyedCollection blockDict)
        {
            entList = new List<Entity>();
            layerList = new LayerKeyedCollection();
            blockDict = new BlockKeyedCollection();

            // The block is named after the output file without folder and extension, so each
            // exported file has its own block name.
            BlockReference br = new BlockReference(UnfoldSettings.StringProcess.GetFilenameWithoutDirectoryAndExtension(sFileName));

            // The top-level block wraps a reference to the part block, giving a two-level
            // structure: "<name>_main" contains "<name>", which holds the entities.
            BlockReference br2 = new BlockReference(br.BlockName + "_main");

            Block b = new Block(br.BlockName);
            b.Units = this._units;

            Block b2 = new Block(br2.BlockName);
            b2.Units = this._units;

            b2.Entities.Add(br);

            b.Entities.AddRange(lEntities);

            // The wrapper block is added before the part block it references.
            blockDict.Add(b2);
            blockDict.Add(b);

            entList.Add(br2);

            // Only the first entity's layer is declared; an empty part is written with no layer.
            if (lEntities.Count > 0)
            {
                layerList.Add(lEntities[0].LayerName);
            }

            return 0;
        }


        //----------------------------------------------------------------------
        /// <summary>	
        /// Gestion d'un chemin et nom de fichier en ASCII, en 250 carac Max
        /// </summary>
        /// <param name="sInputFileName">nom de fichier + chemin entrant</param>
        /// <returns>SortieChemin et nom de fichier en ASCII</returns>
        public static string ValidFullFileName(string sInputFileName)
        {
            string sRes = sInputFileName;

            if (sInputFileName != null)
            {
                // Paths longer than 250 characters are shortened, keeping the end of the file
                // name.
                int iMaxCarac = 250;
                if (sInputFileName.Length > iMaxCarac)
                {
                    // On recherche le dernier '\' pour identifier le fichier
                    int iNamePos = sInputFileName.LastIndexOf('\\');

                    string sDirectory = string.Empty;
                    if (iNamePos >= 0)
                    {
                        sDirectory = sInputFileName.Substring(0, iNamePos + 1);
                        // A folder part longer than 245 characters is cut to 242 and marked "#1\",
                        // giving 245 characters that still end with the separator.
                        if (iNamePos > (244))
                            sDirectory = sDirectory.Substring(0, (242)) + "#1\\";
                    }

                    string sFile = sInputFileName.Substring(iNamePos + 1, sInputFileName.Length - iNamePos - 1);


                    // The file name is then cut from the front to fit. Example: a 200-character
                    // folder and a 60-character name give iSizeName 47, so the result is "#1" plus
                    // the last 47 characters, 249 in all.
                    if ((sDirectory.Length + sFile.Length) > iMaxCarac)
                    {
                        int iSizeName = iMaxCarac - sDirectory.Length - 3;
                        sFile = "#1" + sFile.Substring(sFile.Length - iSizeName, iSizeName);
                    }

                    sRes = sDirectory + sFile;
                }
            }

            return sRes;
        }
    }
}
