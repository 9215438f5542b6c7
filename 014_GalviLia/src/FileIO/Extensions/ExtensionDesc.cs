/*
 * Describes one group of file extensions and turns it into the strings a file dialog needs.
 * Setting Extension splits a semicolon list into Extensions. BuildDescriptionString and
 * BuildFilterString then read that list, so Extension must be set before either of them is called
 * if they are to produce patterns.
 */
using System.Collections.Generic;

namespace GalviLia.FileIO.Extensions
{

    public class ExtensionDesc
    {
        private bool _CanSave = false;
        private string _Extension = "";

        /// <summary>
        /// Stays null until Extension is set or this list is assigned directly. Each Extension
        /// assignment rebuilds it from scratch, so items added here by hand are lost then.
        /// </summary>
        public List<string> Extensions { get; set; }
        public string Extension
        {
            get { return _Extension; }
            set
            {
                _Extension = value;
                Extensions = new List<string>();
                if (!string.IsNullOrEmpty(_Extension))
                {
                    // Splits on ';' and drops empty pieces, so "dxf;;dwg" gives [dxf, dwg]. Pieces
                    // are kept exactly as given, with no trimming and no leading dot.
                    string[] splittedexts = _Extension.Split(';');
                    foreach (string item in splittedexts)
                    {
                        if (!string.IsNullOrEmpty(item))
                        {
                            Extensions.Add(item);
                        }
                    }
                }
            }
        }

        public string Filter { get; set; }

        public string Description { get; set; }
        public int Filterindex { get; set; }

        public bool CanSave
        {
            get { return _CanSave; }
            set { _CanSave = value; }
        }

        public ExtensionCategories Category { get; set; }

        /// <summary>
        /// Appends to Description instead of replacing it, so each call adds another suffix.
        /// Description "STEP" with [step, stp] becomes "STEP (*.step;*.stp)", and an empty
        /// Description gives "(*.step;*.stp)".
        /// </summary>
        public void BuildDescriptionString()
        {
            bool first = true;
            string openString = " (";
            string closeString = "";
            if (string.IsNullOrEmpty(Description))
            {
                openString = "(";
            }

            if (Extensions != null)
            {
                foreach (string item in Extensions)
                {
                    if (first)
                    {
                        closeString = openString;
                        first = false;
                    }
                    else
                    {
                        closeString += ";";
                    }
                    closeString += "*." + item;
                }
                closeString += ")";
            }
            Description += closeString;
        }

        public void BuildFilterString()
        {
            bool first = true;
            string filterConstruct = "";

            // A null list yields the catch-all "*.*". Otherwise the patterns are joined with ';',
            // so [step, stp] gives "*.step;*.stp".
            if (Extensions != null)
            {
                foreach (string item in Extensions)
                {
                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        filterConstruct += ";";
                    }
                    filterConstruct += "*." + item;
                }
            }
            else
            {
                filterConstruct = "*.*";
            }
            Filter = filterConstruct;
        }
    }

}
