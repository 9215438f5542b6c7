/*
 * Builds a range model from CAD files: every STEP or IGES file found under a directory tree is
 * analysed by CustomProcess, and the per-part statistics are reduced to a minimum and maximum for
 * each geometric feature, written as text to model.dnn in that same directory. The constructor
 * gathers the file list, and ProcessFiles then walks it in order, moving a WinForms progress bar
 * by file index before calling CreateModel. If construction fails (a null argument, or a failed
 * directory check), the file list stays null and ProcessFiles does nothing. The class also has
 * helpers that wrap entities into blocks for a STEP export with Eyeshot and that shorten overlong
 * paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnfoldSettings;
using ACADColorMgr;
using devDept.Geometry;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;

namespace UnfoldFileFormat
{
    public class ModelCreator
    {
        /// <summary>
        /// Passed unchanged to every CustomProcess created in ProcessFiles.
        /// </summary>
        private double _dTolerance;
        /// <summary>
        /// Paths to analyse. Any failing branch of the constructor leaves this null, and
        /// ProcessFiles tests exactly that null to skip all work.
        /// </summary>
        private List<string> _lsFilesToImport;
        /// <summary>
        /// Set to -1 at construction and to 0 when ProcessFiles begins work. While the loop runs it
        /// is both the position in the file list and the progress bar value.
        /// </summary>
        private int _iReadIndex;

        /// <summary>
        /// Receives the input directory path itself, so model.dnn is written at the top of the
        /// scanned tree.
        /// </summary>
        private string _sOutputDirectory;

        /// <summary>
        /// Stays null when construction took the warning branch, which is why both progress helpers
        /// check for null.
        /// </summary>
        private System.Windows.Forms.ProgressBar _progressBar;

        /// <summary>
        /// Read from ViewportManager when the object is built, not at export time. PrepareExport
        /// stamps it on both blocks, and WriteStepFile passes it to the STEP writer.
        /// </summary>
        private linearUnitsType _units;

        /// <summary>
        /// The directory name and the progress bar must both be non-null; otherwise only a warning
        /// box is shown and the instance cannot process anything. The units and output directory
        /// are assigned before the directory check, so they hold values even when a later check
        /// fails.
        /// </summary>
        public ModelCreator(string sInputDirectoryName, System.Windows.Forms.ProgressBar progressBar, double dTolerance)
        {
            _dTolerance = dTolerance;

            _lsFilesToImport = null;
            _iReadIndex = -1;
            if (sInputDirectoryName != null && progressBar != null)
            {
                _progressBar = progressBar;

                _sOutputDirectory = sInputDirectoryName;

                _units = ViewportManager.Units;

                // The directory is checked with the flag set to true before it is scanned. On
                // failure a message box reports it and the constructor returns early, leaving the
                // file list null.
                if (!FileManagement.CheckDirectory(_sOutputDirectory, true))
                {
                    System.Windows.Forms.MessageBox.Show("Unable to create the directory : <" + _sOutputDirectory + ">", "Error",
                    System.Windows.Forms.MessageBoxButtons.OK);
                    return;
                }

                if (Directory.Exists(sInputDirectoryName))
                {
                    // Scans all subdirectories and keeps paths whose lowercased form ends in
                    // .step, .stp, .iges or .igs, so "PART.STP" is kept while "part.stp.bak" is
                    // not. The list keeps the enumeration order, which becomes the processing
                    // order.
                    _lsFilesToImport = (from x in Directory.EnumerateFiles(sInputDirectoryName, "*.*", SearchOption.AllDirectories)
                                        where (x.ToLower().EndsWith(".step") || x.ToLower().EndsWith(".stp") || x.ToLower().EndsWith(".iges") || x.ToLower().EndsWith(".igs"))
                                        select x).ToList();
                }
                else
                {
                    // Reached when the check above passed but Directory.Exists is false. The file
                    // list stays null.
                    System.Windows.Forms.MessageBox.Show("The directory : <" + sInputDirectoryName + "> doesn't exist.", "Error",
                    System.Windows.Forms.MessageBoxButtons.OK);
                }

            }
            else
            {
                System.Windows.Forms.MessageBox.Show("Unable to perform processing", "Warning", System.Windows.Forms.MessageBoxButtons.OK);
            }

        }

        /// <summary>
        /// Analyses each collected file in list order and passes all gathered statistics to
        /// CreateModel. Returns 0 in every case, including when the constructor failed and nothing
        /// is done.
        /// </summary>
        public int ProcessFiles()
        {
            if (_lsFilesToImport != null)
            {
                // The statistics of all files are pooled into this one list, so the model ranges
                // cover every part of every file together.
                List<PartExpStatistics> lStats = new List<PartExpStatistics>();

                // Lancer la barre d'avancement #1
                InitProgressBar(Math.Max(0, _lsFilesToImport.Count - 1));

                // The progress maximum set just above is Count - 1, so each index from 0 to Count
                // - 1 stays within the bar's range; for 5 files the maximum is 4. With no files,
                // Math.Max keeps the maximum at 0 and the loop is skipped. CreateModel still
                // writes a model whose ranges all keep their initial min 1e6 and max 0.
                _iReadIndex = 0;

                while (_iReadIndex < _lsFilesToImport.Count)
                {
                    // Mise a jour de la barre d'avancement #1
                    UpdateProgressBar(_iReadIndex);

                    string sFileToImport = _lsFilesToImport[_iReadIndex];

                    // Each file gets its own CustomProcess in ANALYSE_DATA mode with the shared
                    // tolerance. All of its Stats entries are appended; a null or empty Stats adds
                    // nothing.
                    CustomProcess cp = new CustomProcess(sFileToImport, ProcessType.ANALYSE_DATA, _dTolerance);

                    cp.Process();
                    if (cp.Stats != null && cp.Stats.Count > 0)
                    {
                        lStats.AddRange(cp.Stats);
                    }

                    // Incrementation
                    _iReadIndex++;
                }

                // Creation du modele neuronal
                CreateModel(lStats);
            }

            return 0;
        }

        /// <summary>
        /// Turns the pooled statistics into one min/max range per feature and writes the ranges to
        /// model.dnn. Each InputNeuron starts at min 1e6 and max 0, and every SetValue call widens
        /// that range. After the loop, a neuron holds the smallest and largest value seen over all
        /// parts, and for per-surface features over all their surfaces too. Returns 1 for a null
        /// list and 0 after writing.
        /// </summary>
        private int CreateModel(List<PartExpStatistics> lStats)
        {
            if (lStats == null)
            {
                return 1;
            }

            // Creation des noeuds d'entrée
            // 3 neurones correspondant aux caracteristiques de la bounding box
            InputNeuron NeuronBBMin = new InputNeuron("NeuronBBMin", "BoundingBoxMin");
            InputNeuron NeuronBBMoy = new InputNeuron("NeuronBBMoy", "BoundingBoxMoy");
            InputNeuron NeuronBBMax = new InputNeuron("NeuronBBMax", "BoundingBoxMax");
            InputNeuron NeuronNBPlanarSurface = new InputNeuron("NeuronNBPlanarSurface", "PlanarSurface");
            InputNeuron NeuronNBPlanarSurfaceWithHoles = new InputNeuron("NeuronNBPlanarSurfaceWithHoles", "PlanarSurface with holes");
            InputNeuron NeuronPlanarSurfArea = new InputNeuron("NeuronPlanarSurfArea", "Planar surface area");

            InputNeuron NeuronPlanarBBDiagonal = new InputNeuron("NeuronPlanarBBDiagonal", "Planar BB diagonal");
            InputNeuron NeuronPlanarExtContourLength = new InputNeuron("NeuronPlanarExtContourLength", "ExtContour length");
            InputNeuron neuron_PlanarExtContourNbLines = new InputNeuron("neuron_PlanarExtContourNbLines", "ExtContour nb lines");
            InputNeuron neuron_PlanarExtContourNbCircles = new InputNeuron("neuron_PlanarExtContourNbCircles", "ExtContour nb circles");
            InputNeuron neuron_PlanarExtContourNbArcs = new InputNeuron("neuron_PlanarExtContourNbArcs", "ExtContour nb arcs");
            InputNeuron neuron_PlanarExtContourNbCurves = new InputNeuron("neuron_PlanarExtContourNbCurves", "ExtContour nb curves");

            InputNeuron NeuronPlanar1stSurfaceHolesNumber = new InputNeuron("NeuronPlanar1stSurfaceHolesNumber", "1st planar surface number of holes");
            InputNeuron NeuronPlanar1stSurfaceArea = new InputNeuron("NeuronPlanar1stSurfaceArea", "1st planar surface area");
            InputNeuron NeuronPlanar1stSurfaceBBDiagonal = new InputNeuron("NeuronPlanar1stSurfaceBBDiagonal", "1st planar surface BB diagonal");
            InputNeuron NeuronPlanar1stSurfaceExtContourLength = new InputNeuron("NeuronPlanar1stSurfaceExtContourLength", "1st planar surface ExtContour length");
            InputNeuron neuronPlanar1stSurfaceExtContourNbLines = new InputNeuron("neuronPlanar1stSurfaceExtContourNbLines", "1st planar surface ExtContour nb lines");
            InputNeuron neuronPlanar1stSurfaceExtContourNbCircles = new InputNeuron("neuronPlanar1stSurfaceExtContourNbCircles", "1st planar surface ExtContour nb circles");
            InputNeuron neuronPlanar1stSurfaceExtContourNbArcs = new InputNeuron("neuronPlanar1stSurfaceExtContourNbArcs", "1st planar surface ExtContour nb arcs");
            InputNeuron neuron_lanar1stSurfaceExtContourNbCurves = new InputNeuron("neuron_lanar1stSurfaceExtContourNbCurves", "1st planar surface ExtContour nb curves");

            InputNeuron NeuronPlanar2dSurfaceHolesNumber = new InputNeuron("NeuronPlanar2dSurfaceHolesNumber", "2d planar surface number of holes");
            InputNeuron NeuronPlanar2dSurfaceArea = new InputNeuron("NeuronPlanar2dSurfaceArea", "2d planar surface area");
            InputNeuron NeuronPlanar2dSurfaceBBDiagonal = new InputNeuron("NeuronPlanar2dSurfaceBBDiagonal", "2d planar surface BB diagonal");
            InputNeuron NeuronPlanar2dSurfaceExtContourLength = new InputNeuron("NeuronPlanar2dSurfaceExtContourLength", "2d planar surface ExtContour length");
            InputNeuron neuronPlanar2dSurfaceExtContourNbLines = new InputNeuron("neuronPlanar2dSurfaceExtContourNbLines", "2d planar surface ExtContour nb lines");
            InputNeuron neuronPlanar2dSurfaceExtContourNbCircles = new InputNeuron("neuronPlanar2dSurfaceExtContourNbCircles", "2d planar surface ExtContour nb circles");
            InputNeuron neuronPlanar2dSurfaceExtContourNbArcs = new InputNeuron("neuronPlanar2dSurfaceExtContourNbArcs", "2d planar surface ExtContour nb arcs");
            InputNeuron neuronPlanar2dSurfaceExtContourNbCurves = new InputNeuron("neuronPlanar2dSurfaceExtContourNbCurves", "2d planar surface ExtContour nb curves");

            InputNeuron NeuronNBCylindricalSurface = new InputNeuron("NeuronNBCylindricalSurface", "CylindricalSurface");
            InputNeuron NeuronNBCylindricalSurfaceWithHoles = new InputNeuron("NeuronNBCylindricalSurfaceWithHoles", "CylindricalSurfaceWithHoles");
            InputNeuron NeuronCylindricalGenerativeLength = new InputNeuron("NeuronCylindricalGenerativeLength", "CylindricalGenerativeLength");
            InputNeuron NeuronCylindricalSurfaceRadAngle = new InputNeuron("NeuronCylindricalSurfaceRadAngle", "CylindricalSurfaceRadAngle");
            InputNeuron NeuronCylindricalSurfaceRadius = new InputNeuron("NeuronCylindricalSurfaceRadius", "CylindricalSurfaceRadius");

            InputNeuron NeuronCylindrical1stSurfaceHolesNumber = new InputNeuron("NeuronCylindrical1stSurfaceHolesNumber", "Cylindrical1stSurfaceHolesNumber");
            InputNeuron NeuronCylindrical1stSurfacelGenerativeLength = new InputNeuron("NeuronCylindrical1stSurfacelGenerativeLength", "Cylindrical1stSurfacelGenerativeLength");
            InputNeuron NeuronCylindrical1stSurfaceRadAngle = new InputNeuron("NeuronCylindrical1stSurfaceRadAngle", "Cylindrical1stSurfaceRadAngle");
            InputNeuron NeuronCylindrical1stSurfaceRadius = new InputNeuron("NeuronCylindrical1stSurfaceRadius", "Cylindrical1stSurfaceRadius");

            InputNeuron NeuronCylindrical2dSurfaceHolesNumber = new InputNeuron("NeuronCylindrical2dSurfaceHolesNumber", "Cylindrical2dSurfaceHolesNumber");
            InputNeuron NeuronCylindrical2dSurfacelGenerativeLength = new InputNeuron("NeuronCylindrical2dSurfacelGenerativeLength", "Cylindrical2dSurfacelGenerativeLength");
            InputNeuron NeuronCylindrical2dSurfaceRadAngle = new InputNeuron("NeuronCylindrical2dSurfaceRadAngle", "Cylindrical2dSurfaceRadAngle");
            InputNeuron NeuronCylindrical2dSurfaceRadius = new InputNeuron("NeuronCylindrical2dSurfaceRadius", "Cylindrical2dSurfaceRadius");

            InputNeuron NeuronNBConicalSurface = new InputNeuron("NeuronNBConicalSurface", "ConicalSurface");

            // Only the neurons in this list are written to model.dnn, one block each, in this
            // order. The 16 entries are the part-level counts and bounding-box values, the
            // per-surface planar values and the cylindrical generatrix length.
            List<InputNeuron> lInputs = new List<InputNeuron>() {
                NeuronBBMin, NeuronBBMoy, NeuronBBMax,
                NeuronNBPlanarSurface, NeuronNBPlanarSurfaceWithHoles, NeuronPlanarSurfArea,
                NeuronPlanarBBDiagonal, NeuronPlanarExtContourLength,
                neuron_PlanarExtContourNbLines, neuron_PlanarExtContourNbCircles,
                neuron_PlanarExtContourNbArcs, neuron_PlanarExtContourNbCurves,
                NeuronNBCylindricalSurface, NeuronNBCylindricalSurfaceWithHoles,
                NeuronCylindricalGenerativeLength, NeuronNBConicalSurface
            };

            foreach (PartExpStatistics partStats in lStats)
            {
                // Part-level values get one SetValue per part, so these ranges span the parts
                // rather than the surfaces.
                NeuronBBMin.SetValue(partStats.MainBB._dBoxMin);
                NeuronBBMoy.SetValue(PartExpStatistics.GetBBMoy(partStats.MainBB));
                NeuronBBMax.SetValue(partStats.MainBB._dBoxMax);
                NeuronNBPlanarSurface.SetValue(partStats._iNbPlanarSurfaces);
                NeuronNBPlanarSurfaceWithHoles.SetValue(partStats._iNbPlanarSurfacesWithHoles);
                NeuronNBCylindricalSurface.SetValue(partStats._iNbCylindricalSurfaces);
                NeuronNBCylindricalSurfaceWithHoles.SetValue(partStats._iNbCylindricalSurfacesWithHoles);
                NeuronNBConicalSurface.SetValue(partStats._iNbConicalSurfaces);

                // Running top-two search by area, kept separately for planar and cylindrical
                // surfaces. An area must be strictly greater than 0 to be picked, so a part with
                // no positive-area planar surface leaves both planar holders null and skips their
                // neurons for that part.
                SurfaceStatistics planarStatsMax = null;
                double dPlanarSurfaceMaxArea = 0;
                SurfaceStatistics planarStatsMax2d = null;
                double dPlanarSurfaceMax2dArea = 0;

                SurfaceStatistics cylindricalStatsMax = null;
                double dCylindricalSurfaceMaxArea = 0;
                SurfaceStatistics cylindricalStatsMax2 = null;
                double dCylindricalSurfaceMax2dArea = 0;

                foreach (SurfaceStatistics sStats in partStats._lSurfaceStat)
                {
                    if (sStats._ce.IsPlanar)
                    {
                        // A new largest area pushes the old largest down to second place. With
                        // planar areas 5, 8, 6 in that order: 5 becomes first; 8 becomes first and
                        // 5 second; 6 is not above 8 but is above 5, so it replaces 5 as second.
                        // An area equal to the current largest can only become second.
                        if (sStats._ce.Area > dPlanarSurfaceMaxArea)
                        {
                            planarStatsMax2d = planarStatsMax;
                            dPlanarSurfaceMax2dArea = dPlanarSurfaceMaxArea;
                            planarStatsMax = sStats;
                            dPlanarSurfaceMaxArea = sStats._ce.Area;
                        }
                        else if (sStats._ce.Area > dPlanarSurfaceMax2dArea)
                        {
                            planarStatsMax2d = sStats;
                            dPlanarSurfaceMax2dArea = sStats._ce.Area;
                        }
                        // Gestion des 3 plans de donnees
                        NeuronPlanarSurfArea.SetValue(sStats._ce.Area);
                        // Diagonal of the surface's bounding box, taken as the length between its
                        // two corner points. A surface without a bounding box contributes 0, which
                        // pulls this neuron's minimum down to 0.
                        double dLength = 0;
                        if (sStats._ce.BoundingBox != null)
                        {
                            dLength = new Segment3D(sStats._ce.BoundingBox._pA, sStats._ce.BoundingBox._pB).Length;
                        }
                        NeuronPlanarBBDiagonal.SetValue(dLength);

                        // The exterior-contour length and its line, circle, arc and curve counts
                        // widen the per-surface ranges for every planar surface.
                        NeuronPlanarExtContourLength.SetValue(sStats._EXTContour._dLength);
                        neuron_PlanarExtContourNbLines.SetValue(sStats._EXTContour._iNbLines);
                        neuron_PlanarExtContourNbCircles.SetValue(sStats._EXTContour._iNbCircles);
                        neuron_PlanarExtContourNbArcs.SetValue(sStats._EXTContour._iNbArcs);
                        neuron_PlanarExtContourNbCurves.SetValue(sStats._EXTContour._iNbCurves);
                    }
                    else if (sStats._ce.IsCylindrical)
                    {
                        // Same top-two selection as for planes, applied to cylindrical surfaces.
                        // Because of the else-if, a surface reported as planar never reaches this
                        // branch.
                        if (sStats._ce.Area > dCylindricalSurfaceMaxArea)
                        {
                            cylindricalStatsMax2 = cylindricalStatsMax;
                            dCylindricalSurfaceMax2dArea = dCylindricalSurfaceMaxArea;
                            cylindricalStatsMax = sStats;
                            dCylindricalSurfaceMaxArea = sStats._ce.Area;
                        }
                        else if (sStats._ce.Area > dCylindricalSurfaceMax2dArea)
                        {
                            cylindricalStatsMax2 = sStats;
                            dCylindricalSurfaceMax2dArea = sStats._ce.Area;
                        }
                        // Gestion des 3 cylindres de donnees
                        NeuronCylindricalGenerativeLength.SetValue(sStats._ce.Generatrix.Length());
                        // Every cylindrical surface widens the generatrix length, angle and radius
                        // ranges.
                        NeuronCylindricalSurfaceRadAngle.SetValue(sStats._ce.AngleRad);
                        NeuronCylindricalSurfaceRadius.SetValue(sStats._ce.Radius);

                    }
                }

                // Gestion des plans supplementaires
                if (planarStatsMax != null)
                {
                    // Values of the largest planar surface of each part; its hole count is the
                    // number of its interior contours.
                    NeuronPlanar1stSurfaceHolesNumber.SetValue(planarStatsMax._lIntContours.Count);
                    NeuronPlanar1stSurfaceArea.SetValue(planarStatsMax._ce.Area);
                    double dLength = 0;
                    if (planarStatsMax._ce.BoundingBox != null)
                    {
                        dLength = new Segment3D(planarStatsMax._ce.BoundingBox._pA, planarStatsMax._ce.BoundingBox._pB).Length;
                    }
                    NeuronPlanar1stSurfaceBBDiagonal.SetValue(dLength);

                    NeuronPlanar1stSurfaceExtContourLength.SetValue(planarStatsMax._EXTContour._dLength);
                    neuronPlanar1stSurfaceExtContourNbLines.SetValue(planarStatsMax._EXTContour._iNbLines);
                    neuronPlanar1stSurfaceExtContourNbCircles.SetValue(planarStatsMax._EXTContour._iNbCircles);
                    neuronPlanar1stSurfaceExtContourNbArcs.SetValue(planarStatsMax._EXTContour._iNbArcs);
                    neuron_lanar1stSurfaceExtContourNbCurves.SetValue(planarStatsMax._EXTContour._iNbCurves);
                }

                // Filled only when at least two planar surfaces of the part have a positive area.
                if (planarStatsMax2d != null)
                {
                    NeuronPlanar2dSurfaceHolesNumber.SetValue(planarStatsMax2d._lIntContours.Count);
                    NeuronPlanar2dSurfaceArea.SetValue(planarStatsMax2d._ce.Area);
                    double dLength = 0;
                    if (planarStatsMax2d._ce.BoundingBox != null)
                    {
                        dLength = new Segment3D(planarStatsMax2d._ce.BoundingBox._pA, planarStatsMax2d._ce.BoundingBox._pB).Length;
                    }
                    NeuronPlanar2dSurfaceBBDiagonal.SetValue(dLength);

                    NeuronPlanar2dSurfaceExtContourLength.SetValue(planarStatsMax2d._EXTContour._dLength);
                    neuronPlanar2dSurfaceExtContourNbLines.SetValue(planarStatsMax2d._EXTContour._iNbLines);
                    neuronPlanar2dSurfaceExtContourNbCircles.SetValue(planarStatsMax2d._EXTContour._iNbCircles);
                    neuronPlanar2dSurfaceExtContourNbArcs.SetValue(planarStatsMax2d._EXTContour._iNbArcs);
                    neuronPlanar2dSurfaceExtContourNbCurves.SetValue(planarStatsMax2d._EXTContour._iNbCurves);
                }

                // Gestion des cylindres supplementaires
                if (cylindricalStatsMax != null)
                {
                    // Same readings for the largest and second-largest cylindrical surfaces,
                    // skipped when the part has none, or only one for the second.
                    NeuronCylindrical1stSurfaceHolesNumber.SetValue(cylindricalStatsMax._lIntContours.Count);
                    NeuronCylindrical1stSurfacelGenerativeLength.SetValue(cylindricalStatsMax._ce.Generatrix.Length());
                    NeuronCylindrical1stSurfaceRadAngle.SetValue(cylindricalStatsMax._ce.AngleRad);
                    NeuronCylindrical1stSurfaceRadius.SetValue(cylindricalStatsMax._ce.Radius);
                }
                if (cylindricalStatsMax2 != null)
                {
                    NeuronCylindrical2dSurfaceHolesNumber.SetValue(cylindricalStatsMax2._lIntContours.Count);
                    NeuronCylindrical2dSurfacelGenerativeLength.SetValue(cylindricalStatsMax2._ce.Generatrix.Length());
                    NeuronCylindrical2dSurfaceRadAngle.SetValue(cylindricalStatsMax2._ce.AngleRad);
                    NeuronCylindrical2dSurfaceRadius.SetValue(cylindricalStatsMax2._ce.Radius);
                }
            }

            // Creation des fichiers
            string sOutputFileName = Path.Combine(_sOutputDirectory, "model.dnn");

            // Opened with append set to false, so an existing model.dnn is overwritten. The system
            // default encoding matches the one ModelLoader reads with.
            using (StreamWriter sw = new StreamWriter(sOutputFileName, false, Encoding.Default))
            {
                sw.WriteLine("#Neuronal network");
                // NAME is derived from the output directory path by StringProcess, and ModelLoader
                // uses it as the network ID.
                sw.WriteLine("<NAME>" + StringProcess.GetFilenameWithoutDirectoryAndExtension(_sOutputDirectory) + "</NAME>");
                foreach (InputNeuron inst in lInputs)
                {
                    // One tagged block per input. ModelLoader creates an input each time it meets
                    // the closing tag, using the ID, PROPERTY, MIN_VALUE and MAX_VALUE read before
                    // it.
                    sw.WriteLine("<INPUT_NEURON>");
                    sw.WriteLine("<ID>" + inst._sInputNeuronID + "</ID>");
                    sw.WriteLine("<PROPERTY>" + inst._sProperty + "</PROPERTY>");
                    // String concatenation formats the doubles with the current culture; the
                    // reader converts them back with StringProcess.GetDouble.
                    sw.WriteLine("<MIN_VALUE>" + inst._dMinValue + "</MIN_VALUE>");
                    sw.WriteLine("<MAX_VALUE>" + inst._dMaxValue + "</MAX_VALUE>");
                    sw.WriteLine("</INPUT_NEURON>");
                }
                sw.Close();
            }
            return 0;
        }

        /// <summary>
        /// Sets the bar's range to 0..iNbElements. Values passed to UpdateProgressBar must stay
        /// inside it, because a WinForms ProgressBar throws ArgumentOutOfRangeException for a Value
        /// outside Minimum..Maximum.
        /// </summary>
        private int InitProgressBar(int iNbElements)
        {
            if (_progressBar != null)
            {
                _progressBar.Minimum = 0;
                _progressBar.Maximum = iNbElements;
            }
            return 0;
        }
        /// <summary>
        /// Update repaints the bar's invalidated area at once rather than waiting for the next
        /// paint message.
        /// </summary>
        private int UpdateProgressBar(int iPos)
        {
            if (_progressBar != null)
            {
                _progressBar.Value = iPos;
                _progressBar.Update();
            }
            return 0;
        }

        /// <summary>
        /// Writes the entities to a STEP file. PrepareExport nests them in blocks, and the
        /// resulting entity, layer and block collections go with the stored units into WriteSTEP,
        /// whose DoWork performs the write. Returns 0.
        /// </summary>
        private int WriteStepFile(List<Entity> lEntities, string sOutputFileName)
        {
            IList<Entity> entList;
            LayerKeyedCollection layerList;
            BlockKeyedCollection blockDict;

            PrepareExport(lEntities, sOutputFileName, out entList, out layerList, out blockDict);

            WriteParamsWithUnits write3DMParams = new WriteParamsWithUnits(entList, layerList, blockDict, _units, false);

            WriteSTEP step = new WriteSTEP(write3DMParams, sOutputFileName);
            step.DoWork();

            return 0;
        }

        /// <summary>
        /// Wraps the entities in two nested blocks for export. The model block, named from the file
        /// name via StringProcess, holds the entities, and a second block with a "_main" suffix
        /// holds a reference to the model block. The only top-level entity is a reference to that
        /// main block, so the tree runs: top reference, main block, reference, model block,
        /// entities. sFileName is used only for naming.
        /// </summary>
        public int PrepareExport(List<Entity> lEntities, string sFileName, out IList<Entity> entList,
            out LayerKeyedCollection layerList, out BlockKeyedCollection blockDict)
        {
            entList = new List<Entity>();
            layerList = new LayerKeyedCollection();
            blockDict = new BlockKeyedCollection();

            BlockReference blockOut = new BlockReference(StringProcess.GetFilenameWithoutDirectoryAndExtension(sFileName));
            BlockReference blockOutMain = new BlockReference(blockOut.BlockName + "_main");
            Block blockModel = new Block(blockOut.BlockName) {
                Units = _units
            };
            Block blockModel_main = new Block(blockOutMain.BlockName) {
                Units = _units
            };


            blockModel_main.Entities.Add(blockOut);

            blockModel.Entities.AddRange(lEntities);
            blockDict.Add(blockModel_main);
            blockDict.Add(blockModel);
            entList.Add(blockOutMain);

            // Only the first entity's layer is registered; an empty entity list adds no layer.
            if (lEntities.Count > 0)
            {
                layerList.Add(lEntities[0].LayerName);
            }
            return 0;
        }

        /// <summary>
        /// Paths longer than 250 characters are cut down to fit. The directory part is limited to
        /// 245 characters ending in "#1\", and the file name keeps its last characters with "#1" in
        /// front. Shorter or null input is returned unchanged.
        /// </summary>
        public static string ValidFullFileName(string sInputFileName)
        {
            string output_string = sInputFileName;

            if (sInputFileName != null)
            {
                int iFullFileNameLengthMax = 250;

                if (sInputFileName.Length > iFullFileNameLengthMax)
                {
                    // With no backslash the index is -1, so the directory part is empty and the
                    // whole input counts as the file name.
                    int indexOfLastAntislash = sInputFileName.LastIndexOf('\\');

                    string sDirName = (indexOfLastAntislash < 0) ? "" : sInputFileName.Substring(0, indexOfLastAntislash + 1);

                    // A separator past index 244 means the directory alone would leave almost no
                    // room for the name, so the directory is cut to 242 characters and "#1\" is
                    // added.
                    if (indexOfLastAntislash > 244)
                    {
                        sDirName = sDirName.Substring(0, 242) + "#1\\";
                    }

                    string sFileName = sInputFileName.Substring(indexOfLastAntislash + 1, sInputFileName.Length - indexOfLastAntislash - 1);

                    // After any directory cut the directory part is at most 245 characters, so the
                    // count kept below is at least 2. Since the sum exceeds 250, that count is
                    // also smaller than the file name length, which keeps the Substring in range.
                    if ((sDirName.Length + sFileName.Length) > iFullFileNameLengthMax)
                    {
                        // Example: a 300-character path with its last backslash at index 260 has
                        // its directory cut to 245 characters and leaves a 39-character name.
                        // Because 245 + 39 > 250, 250 - 245 - 3 = 2 characters are kept, the name
                        // becomes "#1" plus its last 2 characters, and the result is 249
                        // characters long.
                        int iNbCaracToKeep = iFullFileNameLengthMax - sDirName.Length - 3;
                        sFileName = "#1" + sFileName.Substring(sFileName.Length - iNbCaracToKeep, iNbCaracToKeep);
                    }

                    output_string = sDirName + sFileName;
                }
            }

            return output_string;
        }
    }
}
