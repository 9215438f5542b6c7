/*
 * Reads a model.dnn range file back into a network of one neuron and uses it to test whether a
 * part's statistics fall inside the stored ranges. ModelLoader.getModel parses the tagged lines
 * into InputNeurons, each holding a min and max, and wraps them in a single AND neuron inside a
 * NeuronNetwork. getSignalsFromData reduces one PartExpStatistics to one value per input, in the
 * inputs' order. IsActivated on the network and on the neuron then checks each value against the
 * range at the same index.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using devDept.Geometry;
using UnfoldSettings;

namespace UnfoldFileFormat
{
    public class ModelLoader
    {
        private double _dTolerance;
        private string _sModelFileName;

        private System.Windows.Forms.ProgressBar _progressBar;

        /// <summary>
        /// Set by getModel; null before it has been called.
        /// </summary>
        public NeuronNetwork _nn;

        /// <summary>
        /// With a null file name only a warning is shown and the file name and progress bar stay
        /// unset. getModel therefore needs a non-null name given here, since StreamReader rejects a
        /// null path.
        /// </summary>
        public ModelLoader(string sInputFileName, System.Windows.Forms.ProgressBar progressBar, double dTolerance)
        {
            _dTolerance = dTolerance;

            if (sInputFileName != null)
            {
                _progressBar = progressBar;

                _sModelFileName = sInputFileName;
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("Unable to perform processing", "Warning", System.Windows.Forms.MessageBoxButtons.OK);
            }

        }

        /// <summary>
        /// Parses the file line by line. A line starting with "&lt;/INPUT_NEURON&gt;" creates an
        /// InputNeuron from the values last seen, and lines starting with "#" are skipped. Any
        /// other line is split by StringProcess.ParseXML into a key and value. Keys are matched
        /// case-sensitively, and lines with other keys are ignored.
        /// </summary>
        public NeuronNetwork getModel()
        {
            InitProgressBar(0);

            string sLine;

            string sNetworkID = "";
            // These hold the last values read and are not cleared after a block closes. A block
            // missing MIN_VALUE, for example, reuses the previous block's minimum, or -1 for the
            // first block.
            string sID = null;
            string sProperty = null;
            double dMinValue = -1;
            double dMaxValue = -1;

            List<InputNeuron> lInputNeuron = new List<InputNeuron>();
            InputNeuron inputNeuron;

            string sKey = null, sValue = null;

            // Read with the system default encoding, the same one ModelCreator writes with.
            using (StreamReader sr = new System.IO.StreamReader(_sModelFileName, Encoding.Default))
            {
                while (!sr.EndOfStream)
                {
                    sLine = sr.ReadLine();

                    if (sLine.StartsWith("</INPUT_NEURON>"))
                    {
                        inputNeuron = new InputNeuron(sID, sProperty, dMinValue, dMaxValue);
                        lInputNeuron.Add(inputNeuron);
                    }
                    else if (!sLine.StartsWith("#"))
                    {
                        StringProcess.ParseXML(sLine, out sKey, out sValue);

                        if (sKey == "ID")
                        {
                            sID = sValue;
                        }
                        else if (sKey == "PROPERTY")
                        {
                            sProperty = sValue;
                        }
                        else if (sKey == "MIN_VALUE")
                        {
                            dMinValue = StringProcess.GetDouble(sValue);
                        }
                        else if (sKey == "MAX_VALUE")
                        {
                            dMaxValue = StringProcess.GetDouble(sValue);
                        }
                        else if (sKey == "NAME")
                        {
                            sNetworkID = sValue;
                        }
                    }
                }
                sr.Close();
            }


            // All inputs go into one neuron with the AND transfer function. The neuron and the
            // network are both named after the NAME value, which is empty if the file has none.
            Neuron neuron1 = new Neuron(sNetworkID, lInputNeuron, TransferFunction.AND_FUNCTION);
            _nn = new NeuronNetwork(sNetworkID, new List<Neuron>() { neuron1 });

            return _nn;
        }

        private int InitProgressBar(int iNbElements)
        {
            if (_progressBar != null)
            {
                _progressBar.Minimum = 0;
                _progressBar.Maximum = iNbElements;
            }
            return 0;
        }

        private int UpdateProgressBar(int iPos)
        {
            if (_progressBar != null)
            {
                _progressBar.Value = iPos;
                _progressBar.Update();
            }
            return 0;
        }
    }

    public class NeuronNetwork
    {
        public string _sID;
        public List<Neuron> _lNeurons;
        public TransferFunction _eTransferFunction;

        public NeuronNetwork(string sID, List<Neuron> lNeurons)
        {
            _sID = sID;
            _lNeurons = lNeurons;
            // The network always uses the AND function, whatever its neurons use.
            _eTransferFunction = TransferFunction.AND_FUNCTION;
        }

        /// <summary>
        /// True only when the network has at least one neuron and every neuron accepts the same
        /// full signal list. It stops at the first neuron that rejects, and an empty neuron list
        /// gives false.
        /// </summary>
        public bool IsActivated(List<double> ldSignals)
        {
            bool bIsActivated = false;

            if (_eTransferFunction == TransferFunction.AND_FUNCTION && _lNeurons.Count > 0)
            {
                bool bResult = true;
                for (int i = 0; i < _lNeurons.Count; i++)
                {
                    bResult &= _lNeurons[i].IsActivated(ldSignals);
                    if (!bResult)
                    {
                        break;
                    }
                }
                bIsActivated = bResult;
            }

            return bIsActivated;
        }

        /// <summary>
        /// Builds the signal vector for one part. It copies the first neuron with its ranges reset
        /// to min 1e6 and max 0, feeds the part's values into the copy by input ID, and returns
        /// each input's resulting maximum in input order. For example, planar surfaces with areas 5
        /// and 8 give NeuronPlanarSurfArea a signal of 8. An input that received no value yields 0,
        /// and null stats or a network without neurons yield an empty list.
        /// </summary>
        public List<double> getSignalsFromData(PartExpStatistics stats)
        {
            List<double> ldSignals = new List<double>();

            if (stats != null && this._lNeurons != null && this._lNeurons.Count > 0)
            {
                double dValue;

                // Working on a copy leaves the loaded ranges untouched; only the copy's inputs are
                // reset and written.
                Neuron neuron = new Neuron(this._lNeurons[0]);

                // Each ID is looked up ignoring case. An ID with no matching input in the loaded
                // file is ignored without error.
                neuron.SetValue("NeuronBBMin", stats.MainBB._dBoxMin);
                neuron.SetValue("NeuronBBMoy", PartExpStatistics.GetBBMoy(stats.MainBB));
                neuron.SetValue("NeuronBBMax", stats.MainBB._dBoxMax);
                neuron.SetValue("NeuronNBPlanarSurface", stats._iNbPlanarSurfaces);
                neuron.SetValue("NeuronNBPlanarSurfaceWithHoles", stats._iNbPlanarSurfacesWithHoles);
                neuron.SetValue("NeuronNBCylindricalSurface", stats._iNbCylindricalSurfaces);
                neuron.SetValue("NeuronNBCylindricalSurfaceWithHoles", stats._iNbCylindricalSurfacesWithHoles);
                neuron.SetValue("NeuronNBConicalSurface", stats._iNbConicalSurfaces);

                SurfaceStatistics planarStatsMax = null;
                double dPlanarSurfaceMaxArea = 0;
                SurfaceStatistics planarStatsMax2d = null;
                double dPlanarSurfaceMax2dArea = 0;

                // Same top-two search by strictly greater area as ModelCreator.CreateModel uses.
                // For cylindrical surfaces, only the generatrix length is fed here.
                foreach (SurfaceStatistics sStats in stats._lSurfaceStat)
                {
                    if (sStats._ce.IsPlanar)
                    {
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

                        neuron.SetValue("NeuronPlanarSurfArea", sStats._ce.Area);
                        dValue = 0;
                        if (sStats._ce.BoundingBox != null)
                        {
                            dValue = new Segment3D(sStats._ce.BoundingBox._pA, sStats._ce.BoundingBox._pB).Length;
                        }
                        neuron.SetValue("NeuronPlanarBBDiagonal", dValue);


                        neuron.SetValue("NeuronPlanarExtContourLength", sStats._EXTContour._dLength);
                        neuron.SetValue("neuron_PlanarExtContourNbLines", sStats._EXTContour._iNbLines);
                        neuron.SetValue("neuron_PlanarExtContourNbCircles", sStats._EXTContour._iNbCircles);
                        neuron.SetValue("neuron_PlanarExtContourNbArcs", sStats._EXTContour._iNbArcs);
                        neuron.SetValue("neuron_PlanarExtContourNbCurves", sStats._EXTContour._iNbCurves);
                    }
                    else if (sStats._ce.IsCylindrical)
                    {
                        neuron.SetValue("NeuronCylindricalGenerativeLength", sStats._ce.Generatrix.Length());
                    }
                }

                // Gestion des plans supplementaires


                if (planarStatsMax != null)
                {

                    neuron.SetValue("neuron_Planar1stSurfArea", planarStatsMax._ce.Area);
                    dValue = 0;
                    if (planarStatsMax._ce.BoundingBox != null)
                    {
                        dValue = new Segment3D(planarStatsMax._ce.BoundingBox._pA, planarStatsMax._ce.BoundingBox._pB).Length;
                    }
                    neuron.SetValue("neuron_Planar1stSurfBBDiagonal", dValue);


                    neuron.SetValue("neuron_Planar1stSurfExtContourLength", planarStatsMax._EXTContour._dLength);
                    neuron.SetValue("neuron_Planar1stSurfExtContourNbLines", planarStatsMax._EXTContour._iNbLines);
                    neuron.SetValue("neuron_Planar1stSurfExtContourNbCircles", planarStatsMax._EXTContour._iNbCircles);
                    neuron.SetValue("neuron_Planar1stSurfExtContourNbArcs", planarStatsMax._EXTContour._iNbArcs);
                    neuron.SetValue("neuron_Planar1stSurfExtContourNbCurves", planarStatsMax._EXTContour._iNbCurves);
                }

                if (planarStatsMax2d != null)
                {
                    neuron.SetValue("neuron_Planar2dSurfArea", planarStatsMax2d._ce.Area);
                    dValue = 0;
                    if (planarStatsMax2d._ce.BoundingBox != null)
                    {
                        dValue = new Segment3D(planarStatsMax2d._ce.BoundingBox._pA, planarStatsMax2d._ce.BoundingBox._pB).Length;
                    }
                    neuron.SetValue("neuron_Planar2dSurfBBDiagonal", dValue);


                    neuron.SetValue("neuron_Planar2dSurfExtContourLength", planarStatsMax2d._EXTContour._dLength);
                    neuron.SetValue("neuron_Planar2dSurfExtContourNbLines", planarStatsMax2d._EXTContour._iNbLines);
                    neuron.SetValue("neuron_Planar2dSurfExtContourNbCircles", planarStatsMax2d._EXTContour._iNbCircles);
                    neuron.SetValue("neuron_Planar2dSurfExtContourNbArcs", planarStatsMax2d._EXTContour._iNbArcs);
                    neuron.SetValue("neuron_Planar2dSurfExtContourNbCurves", planarStatsMax2d._EXTContour._iNbCurves);
                }

                // Using _dMaxValue makes each signal the largest value fed to that input for this
                // part. The list therefore has exactly one entry per input and lines up index for
                // index with Neuron.IsActivated.
                foreach (InputNeuron ineu in neuron._lInputs)
                {
                    ldSignals.Add(ineu._dMaxValue);
                }
            }

            return ldSignals;
        }
    }

    public class Neuron
    {
        public string _sNeuronID;
        public List<InputNeuron> _lInputs;
        /// <summary>
        /// One weight per input, each 1 when the neuron is built from an input list.
        /// </summary>
        public List<double> _ldInputWeight;
        public TransferFunction _eTransferFunction;

        /// <summary>
        /// Keeps the given list itself, so the caller's InputNeurons become this neuron's inputs.
        /// </summary>
        public Neuron(string sNeuronID, List<InputNeuron> lInputs, TransferFunction eTransferFunction)
        {
            _sNeuronID = sNeuronID;
            _lInputs = lInputs;

            _eTransferFunction = eTransferFunction;

            _ldInputWeight = new List<double>();
            for (int i = 0; i < _lInputs.Count; i++)
            {
                _ldInputWeight.Add(1);
            }
        }

        /// <summary>
        /// Copies the ID, transfer function and weights, and gives the copy its own InputNeurons
        /// with ranges reset to min 1e6 and max 0, so values set on the copy never reach the
        /// original. A null input list on the source becomes an empty list.
        /// </summary>
        public Neuron(Neuron neuron)
        {
            _sNeuronID = neuron._sNeuronID;
            _eTransferFunction = neuron._eTransferFunction;
            _ldInputWeight = new List<double>();
            double dWeight;
            foreach (double d in neuron._ldInputWeight)
            {
                dWeight = (double)d;
                _ldInputWeight.Add(dWeight);
            }

            InputNeuron inputNeuron;
            _lInputs = new List<InputNeuron>();
            if (neuron._lInputs != null)
            {
                foreach (InputNeuron input in neuron._lInputs)
                {
                    inputNeuron = new InputNeuron(input, false);
                    inputNeuron.ResetValues();
                    _lInputs.Add(inputNeuron);
                }
            }
        }

        /// <summary>
        /// True only if the transfer function is AND, the signal count equals the input count and
        /// is above zero, and each signal lies in the range of the input at the same index. For
        /// ranges [0,10] and [2,4], the signals (5,3) pass and (5,6) fail at the second input.
        /// </summary>
        public bool IsActivated(List<double> ldSignals)
        {
            bool bIsActivated = false;

            if (_eTransferFunction == TransferFunction.AND_FUNCTION &&
                ldSignals.Count == _lInputs.Count && _lInputs.Count > 0)
            {
                bool bResult = true;
                for (int i = 0; i < _lInputs.Count; i++)
                {
                    bResult &= _lInputs[i].IsActivated(ldSignals[i]);
                    if (!bResult)
                    {
                        break;
                    }
                }
                bIsActivated = bResult;
            }

            return bIsActivated;
        }

        /// <summary>
        /// Returns the first input whose ID matches under an ordinal, case-insensitive comparison,
        /// or null.
        /// </summary>
        private InputNeuron GetInputNeuron(string sInputNeuronID)
        {
            InputNeuron result = null;
            foreach (InputNeuron inst in this._lInputs)
            {
                if (string.Equals(inst._sInputNeuronID, sInputNeuronID, StringComparison.OrdinalIgnoreCase))
                {
                    result = inst;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns 0 whether or not an input with that ID exists.
        /// </summary>
        public int SetValue(string sInputNeuronID, double dValue)
        {
            InputNeuron inputNeuron = GetInputNeuron(sInputNeuronID);
            if (inputNeuron != null)
            {
                inputNeuron.SetValue(dValue);
            }
            return 0;
        }

    }

    public class InputNeuron
    {
        public string _sInputNeuronID;
        public string _sProperty;
        public double _dMinValue;
        public double _dMaxValue;

        public InputNeuron(string sInputNeuronID, string sProperty)
        {
            _sInputNeuronID = sInputNeuronID;
            _sProperty = sProperty;
            // Starts with min 1e6 above max 0, an empty range that IsActivated rejects for every
            // signal until SetValue widens it. A first value of 5 gives [5, 5]. A first value of
            // -3 gives [-3, 0] because max stays 0, and a first value of 2e6 gives [1e6, 2e6]
            // because min stays 1e6.
            _dMinValue = 1e6;
            _dMaxValue = 0;
        }

        public InputNeuron(string sInputNeuronID, string sProperty, double dMinValue, double dMaxValue)
        {
            _sInputNeuronID = sInputNeuronID;
            _sProperty = sProperty;
            _dMinValue = dMinValue;
            _dMaxValue = dMaxValue;
        }

        /// <summary>
        /// With bReset true, the ID and property are copied and the range starts empty as in the
        /// two-argument constructor; otherwise the range is copied too.
        /// </summary>
        public InputNeuron(InputNeuron refInputNeuron, bool bReset = false)
        {
            if (bReset)
            {
                _sInputNeuronID = refInputNeuron._sInputNeuronID;
                _sProperty = refInputNeuron._sProperty;
                _dMinValue = 1e6;
                _dMaxValue = 0;
            }
            else
            {
                _sInputNeuronID = refInputNeuron._sInputNeuronID;
                _sProperty = refInputNeuron._sProperty;
                _dMinValue = refInputNeuron._dMinValue;
                _dMaxValue = refInputNeuron._dMaxValue;
            }
        }

        /// <summary>
        /// The two tests are independent, so the first value after a reset can move both ends of
        /// the range at once.
        /// </summary>
        public void SetValue(double dValue)
        {
            if (dValue < _dMinValue)
            {
                _dMinValue = dValue;
            }
            if (dValue > _dMaxValue)
            {
                _dMaxValue = dValue;
            }
        }

        public void ResetValues()
        {
            _dMinValue = 1e6;
            _dMaxValue = 0;
        }

        /// <summary>
        /// Both bounds are inclusive, and a NaN signal fails both comparisons and returns false.
        /// </summary>
        public bool IsActivated(double dSignal)
        {
            return (dSignal >= _dMinValue && dSignal <= _dMaxValue);
        }
    }
}
