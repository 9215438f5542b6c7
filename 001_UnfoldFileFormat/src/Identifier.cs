using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Collections;

using devDept.Geometry;
using Point3D = devDept.Geometry.Point3D;
using Vector3D = devDept.Geometry.Vector3D;
using devDept.Eyeshot;
using devDept.Eyeshot.Translators;
using devDept.Eyeshot.Entities;
using Line = devDept.Eyeshot.Entities.Line;
using ProgressBar = System.Windows.Forms.ProgressBar;

using UnfoldSettings;

//----------------------------------------------------------------------

namespace UnfoldFileFormat
{
	//===========================================================================
	/// <summary>
	/// Classe de création et regénération d'arborescence à partir d'une liste de fichiers
	/// </summary>
	public class Identifier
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
        /// <summary>
        /// Réseau de neurones utilisé
        /// </summary>
        private NeuronNetwork _neuronalNetwork;

        //----------------------------------------------------------------------
        /// <summary>
        /// Constructeur
        /// </summary>
        /// <param name="sInputDirectoryName">Répertoire de fichiers d'import</param>
        /// <param name="sOutputDirectory">Répertoire d'export des fichiers</param>
        /// <param name="progressBar">Objet progress bar</param>
        /// <param name="neuronalNetwork">Network model of neurons to be used</param>
        public Identifier(string sInputDirectoryName,
                                string sOutputDirectory,
                                ProgressBar progressBar,
                                NeuronNetwork neuronalNetwork,
                                double dTolerance)
		{
            // As in the extractor, the file list stays null unless all arguments are valid and
            // both folders are usable.
            this._dTolerance = dTolerance;
            this._lsFilesToImport = null;
            this._iReadIndex = -1;

			if (sInputDirectoryName != null &&
				sOutputDirectory != null &&
				neuronalNetwork != null &&
				progressBar != null)
			{
				this._neuronalNetwork = neuronalNetwork;
				this._progressBar = progressBar;
				// Results go under an "IA_Identification" subfolder of the chosen output
				// directory.
				this._sOutputDirectory = sOutputDirectory + @"\IA_Identification";
				this._units = ViewportManager.Units;

				//Creation, sur le disque, de l'arborescence publique
				if (!UnfoldSettings.FileManagement.CheckDirectory(this._sOutputDirectory, true))
				{
					MessageBox.Show("Unable to create the directory : <" + this._sOutputDirectory + ">",
						"Error",
						MessageBoxButtons.OK);

					return;
				}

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
			else
			{
				System.Windows.Forms.MessageBox.Show("Unable to perform identification",
					"Error",
					System.Windows.Forms.MessageBoxButtons.OK);
			}
		}

        //----------------------------------------------------------------------
        /// <summary>	
        /// Identification des pièces de chaque fichier et export de celles qui activent le réseau
        /// </summary>
        public int ProcessFiles()
        {
            // A null list means construction failed; the run then returns 0 without writing
            // anything.
            if (this._lsFilesToImport != null)
            {

                // Init the progress bar by the number of files to process
                this.InitProgressBar(Math.Max(0, this._lsFilesToImport.Count - 1));

                // Each network writes into its own folder named after its ID, so runs with
                // different networks stay apart.
                string sNetworkFolder = Path.Combine(this._sOutputDirectory, this._neuronalNetwork._sID);

				//Creation, sur le disque, de l'arborescence publique
				if (!UnfoldSettings.FileManagement.CheckDirectory(sNetworkFolder, true))
				{
					MessageBox.Show("Unable to create the directory : <" + sNetworkFolder + ">",
						"Error",
						MessageBoxButtons.OK);

					// Failure to create the network folder stops before any file is read.
					return 1;
				}

				this._iReadIndex = 0;
                while (this._iReadIndex < this._lsFilesToImport.Count)
                {
                    // Update the progress bar
                    this.UpdateProgressBar(this._iReadIndex);

                    string sFile = this._lsFilesToImport[this._iReadIndex];

                    // Identification preparation supplies both parts and their statistics for each
                    // file.
                    CustomProcess process = new CustomProcess(sFile, ProcessType.PREPARE_IDENTIFICATION, this._dTolerance);
                    process.Process();

                    //verif donnée extraites
                    
					if (process.Data != null && process.Data.Count > 0
						&& process.Stats != null && process.Data.Count == process.Stats.Count)
                    {
                        //parcourir Data prep outputname + directory
						for (int i = 0; i < process.Data.Count; i++)
						{
							var data = process.Data[i];
							var stats = process.Stats[i];

							// The statistics of a part are turned into the network's input
							// signals.
							List<double> sig = this._neuronalNetwork.getSignalsFromData(stats);

							// Only parts that activate the network are exported; the others are
							// dropped without a trace.
							if (this._neuronalNetwork.IsActivated(sig))
							{
								// The output name joins the source file name and the part name, so
								// same-named parts of different files do not collide.
								string sFilename = UnfoldSettings.StringProcess.CleanFileName(
									UnfoldSettings.StringProcess.GetFilenameWithoutDirectoryAndExtension(sFile) + '_'
									+ data._sName + ".stp");

								string sPathStp = Path.Combine(sNetworkFolder, sFilename);
								// Keeps the full path within 250 characters.
								sPathStp = ValidFullFileName(sPathStp);

								this.WriteStepFile(data._lEntities, sPathStp);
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

            this.PrepareExport(lEntities, sOutputFileName, out entList, out layerList, out blockDict);

            // Uses the units captured from the viewport at construction.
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

            BlockReference br = new BlockReference(UnfoldSettings.StringProcess.GetFilenameWithoutDirectoryAndExtension(sFileName));

            // The wrapper block "<name>_main" references the part block "<name>", which holds the
            // entities.
            BlockReference br2 = new BlockReference(br.BlockName + "_main");

            Block b = new Block(br.BlockName);
            b.Units = this._units;

            Block b2 = new Block(br2.BlockName);
            b2.Units = this._units;

            b2.Entities.Add(br);

            b.Entities.AddRange(lEntities);

            // The wrapper block is registered before the part block it references.
            blockDict.Add(b2);
            blockDict.Add(b);

            entList.Add(br2);

            // Only the first entity's layer is declared; an empty part gets no layer.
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
                // Paths up to 250 characters are returned unchanged.
                int iMaxCarac = 250;
                if (sInputFileName.Length > iMaxCarac)
                {
                    // On recherche le dernier '\' pour identifier le fichier
                    int iNamePos = sInputFileName.LastIndexOf('\\');

                    string sDirectory = string.Empty;
                    if (iNamePos >= 0)
                    {
                        sDirectory = sInputFileName.Substring(0, iNamePos + 1);
                        // A folder longer than 245 characters is cut to 242 and marked "#1\".
                        if (iNamePos > (244))
                            sDirectory = sDirectory.Substring(0, (242)) + "#1\\";
                    }

                    string sFile = sInputFileName.Substring(iNamePos + 1, sInputFileName.Length - iNamePos - 1);


                    // The file name keeps its last characters. Example: a 200-character folder and
                    // a 60-character name give "#1" plus the last 47, 249 characters in total.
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
