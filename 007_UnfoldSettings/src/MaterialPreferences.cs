/*
 * Plain data holders for material choices: a material carries its tones and thicknesses, each
 * tagged with an integer base index, and MaterialSettingsEventArgs bundles a material list with
 * the current material and tone selection. MaterialQuotationEntry flattens a material and a tone
 * into one record built from a parameter list, and ViewEntry pairs a view name with its ViewType.
 */
using System.Collections.Generic;

namespace UnfoldSettings
{
    public class MaterialEntry
    {
        private string _sMaterialName;//sMaterialmaterial name
        public int _iMaterialBase; //As a int to ease moving forward and backward on the "queue"
        private List<MaterialToneEntry> _lMaterialTones;
        public List<MaterialThicknessEntry> _lMaterialThicknesses;

        public MaterialEntry()
        {
            _sMaterialName = null;
            // -1 marks an entry whose base index has not been assigned yet.
            _iMaterialBase = -1;
            _lMaterialTones = new List<MaterialToneEntry>();
            _lMaterialThicknesses = new List<MaterialThicknessEntry>();
        }

        /// <summary>
        /// Deep copy: each tone and thickness is cloned, so edits to the copy's lists or items
        /// leave the input untouched. A null list in the input becomes an empty list here.
        /// </summary>
        public MaterialEntry (MaterialEntry input)
        {
            _sMaterialName = input._sMaterialName;
            _iMaterialBase = input._iMaterialBase;

            _lMaterialTones = new List<MaterialToneEntry>();
            if (input._lMaterialTones != null)
            {
                foreach (MaterialToneEntry nextTone in input._lMaterialTones)
                {
                    _lMaterialTones.Add(new MaterialToneEntry(nextTone));
                }
            }

            _lMaterialThicknesses = new List<MaterialThicknessEntry>();
            if (input._lMaterialThicknesses != null)
            {
                foreach (MaterialThicknessEntry nextThickness in input._lMaterialThicknesses)
                {
                    _lMaterialThicknesses.Add(new MaterialThicknessEntry(nextThickness));
                }
            }
        }

        /// <summary>
        /// Stores the given lists by reference, so the caller and this entry share them; the second
        /// argument sets _iMaterialBase.
        /// </summary>
        public MaterialEntry(string sMaterialName, int iMaterialName, List<MaterialToneEntry> lMaterialTones, List<MaterialThicknessEntry> lMaterialThicknesses)
        {
            _sMaterialName = sMaterialName;
            _iMaterialBase = iMaterialName;
            _lMaterialTones = lMaterialTones;
            _lMaterialThicknesses = lMaterialThicknesses;
        }

        //***Setter and getter
        public string MaterialName { get { return _sMaterialName; } set { _sMaterialName = value; } }
        public List<MaterialToneEntry> MaterialTones { get { return _lMaterialTones; } set { _lMaterialTones = value; } }
    }

    public class MaterialToneEntry
    {
        public string _sMaterialToneName; //sMaterialmaterial name
        public int _iMaterialToneBase; //As a int to ease moving forward and backward on the "queue"

        public MaterialToneEntry()
        {
            _sMaterialToneName = null;
            _iMaterialToneBase = -1;
        }

        /// <summary>
        /// Field-by-field copy; input must not be null.
        /// </summary>
        public MaterialToneEntry(MaterialToneEntry input)
        {
            _sMaterialToneName = input._sMaterialToneName;
            _iMaterialToneBase = input._iMaterialToneBase;
        }

        public MaterialToneEntry(string sMaterialToneName, int iMaterialToneBase)
        {
            _sMaterialToneName = sMaterialToneName;
            _iMaterialToneBase = iMaterialToneBase;
        }

        //***Setter and getter
        public string MaterialToneName { get { return _sMaterialToneName; } set { _sMaterialToneName = value; } }
    }

    public class MaterialThicknessEntry
    {
        public double _dMaterialThickness; //Thickness value
        public int _iMaterialThicknessBase;

        public MaterialThicknessEntry()
        {
            _dMaterialThickness = 0;
            _iMaterialThicknessBase = -1;
        }

        public MaterialThicknessEntry(MaterialThicknessEntry input)
        {
            // A null input leaves both fields at the language default of 0, not the -1 base that
            // the parameterless constructor sets.
            if (input == null) return;

            _dMaterialThickness = input._dMaterialThickness;
            _iMaterialThicknessBase = input._iMaterialThicknessBase;
        }

        public MaterialThicknessEntry (double dMaterialThickness, int iMaterialThicknessBase)
        {
            _dMaterialThickness = dMaterialThickness;
            _iMaterialThicknessBase = iMaterialThicknessBase;
        }
    }

    public class MaterialQuotationEntry
    {
        public string _sMaterialName; //sMaterialmaterial name
        public int _iMaterialBase;
        public string _sMaterialToneName; //sMaterialmaterial name
        public int _iMaterialToneBase; //As a int to ease moving forward and backward on the "queue"

        /// <summary>
        /// Fills the fields only when there are exactly five parameters. Index 0 is ignored, and
        /// indexes 2 and 4 must be integer text or int.Parse throws a FormatException. With any
        /// other count the strings stay null and the bases stay 0.
        /// </summary>
        public MaterialQuotationEntry(List<string> lParameters)
        {
            if (lParameters.Count == 5)
            {
                _sMaterialName = lParameters[1];
                _iMaterialBase = int.Parse(lParameters[2]);
                _sMaterialToneName = lParameters[3];
                _iMaterialToneBase = int.Parse(lParameters[4]);
            }
        }
    }

    public class ViewEntry
    {
        private string _sViewName; //View name
        private ViewType _View; //View type

        public ViewEntry()
        {
            _sViewName = null;
            // A new view defaults to ViewType.UNFOLD.
            _View = ViewType.UNFOLD;
        }

        public ViewEntry(string sViewName, ViewType view)
        {
            _sViewName = sViewName;
            _View = view;
        }

        //***Setter and getter
        public string ViewName { get { return _sViewName; } set { _sViewName = value; } }
        public ViewType View { get { return _View; } set { _View = value; } }
    }

    /// <summary>
    /// Not derived from EventArgs; it only carries the full material list plus the selected
    /// material and tone, and any of these may be null.
    /// </summary>
    public class MaterialSettingsEventArgs
    {
        public List<MaterialEntry> lMaterialEntries;
        public MaterialEntry selectedMaterialEntry;
        public MaterialToneEntry selectedMaterialToneEntry;

        public MaterialSettingsEventArgs() { }
    }
}
