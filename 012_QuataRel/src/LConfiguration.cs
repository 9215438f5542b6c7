using System.Collections.Generic;

namespace QuataRel
{
    /// <summary>
    /// Defines the key for checking if a module is available.
    /// </summary>
    public static class LConfiguration
    {
        /// <summary>
        /// Base CAD Module.
        /// </summary>
        public const string CADLite = "CADLite";

        /// <summary>
        /// CAD Pro Module.
        /// </summary>
        public const string CADPro = "CADPro";

        /// <summary>
        /// Standard CAM Module (without shared points).
        /// </summary>
        public const string StrictCAMLite = "StrictCAMLite";

        /// <summary>
        /// CAM DB Module.
        /// </summary>
        public const string CAMDb = "CAMDb";

        /// <summary>
        /// Macroprocess Module.
        /// </summary>
        public const string Macro = "Macro";

        /// <summary>
        /// Shapes Module.
        /// </summary>
        public const string Shapes = "Shapes";

        /// <summary>
        /// Lettering Module.
        /// </summary>
        public const string Lettering = "Lettering";

        /// <summary>
        /// Euro Module.
        /// </summary>
        public const string Euro = "Euro";

        /// <summary>
        /// Order stats Module.
        /// </summary>
        public const string OrderStats = "OrderStats";

        /// <summary>
        /// NCSim Module.
        /// </summary>
        public const string NCSim = "NCSim";
        
        /// <summary>
        /// Multiheads Module.
        /// </summary>
        public const string MultiHeads = "MultiHeads";

        /// <summary>
        /// Bridges Module.
        /// </summary>
        public const string Bridges = "Bridges";

        /// <summary>
        /// Common Cut Module.
        /// </summary>
        public const string CommonCut = "CommonCut";

        /// <summary>
        /// Power Nesting Module.
        /// </summary>
        public const string PowerNesting = "PowerNesting";

        /// <summary>
        /// CAM 1 Part Module.
        /// </summary>
        public const string CAM1Part = "CAM1Part";

        /// <summary>
        /// Quotation Module.
        /// </summary>
        public const string Quotation = "Quotation";

        /// <summary>
        /// Import 3D Module.
        /// </summary>
        public const string Import3D = "Import3D";

        /// <summary>
        /// Quotation Batch Module.
        /// </summary>
        public const string QuotationBatch = "QuotationBatch";

        /// <summary>
        /// CAM Pro Module.
        /// </summary>
        public const string CAMPro = "CAMPro";

        /// <summary>
        /// CAM Lite Module.
        /// </summary>
        public const string CAMLite = "CAMLite";

        /// <summary>
        /// Bitmaps Module.
        /// </summary>
        public const string Bitmap = "Bitmap";

        /// <summary>
        /// GEO Module.
        /// </summary>
        public const string Geo = "Geo";

        /// <summary>
        /// Built once when the class is first used. HasFeature looks names up here, so a name
        /// constant without an entry is always reported as inactive.
        /// </summary>
        static private Dictionary<string, EOptions> _Features = LoadOptions();
        static private Dictionary<string, EOptions> LoadOptions()
        {
            // Keys use the default case-sensitive comparer, so "cadlite" does not match CADLite.
            // Some values combine bits: 2050 is 2048 + 2 and 134 is 128 + 4 + 2, so a check on
            // them passes only when every one of those bits is licensed.
            return new Dictionary<string, EOptions>
            {
                { CADLite, EOptions.CADLITE },
                { CADPro, EOptions.CADPRO },
                { StrictCAMLite, EOptions.STRICTCAMLITE },
                { CAMDb, EOptions.CAMDB },
                { Macro, EOptions.MACRO },
                { Shapes, EOptions.SHAPES },
                { Lettering, EOptions.LETTERING },
                { Euro, EOptions.EURO },
                { OrderStats, EOptions.ORDERSTATS },
                { NCSim, EOptions.NCSIM },
                { MultiHeads, EOptions.MULTIHEADS },
                { Bridges, EOptions.BRIDGES },
                { CommonCut, EOptions.COMMONCUT },
                { PowerNesting, EOptions.POWERNESTING },
                { CAM1Part, EOptions.CAM1PART },
                { Quotation, EOptions.QUOTATION },
                { Import3D, EOptions.IMPORT3D },
                { QuotationBatch, EOptions.QUOTATIONBATCH },
                { CAMPro, EOptions.CAMLITE },
                { CAMLite, EOptions.CAMPRO },
                { Bitmap, EOptions.BITMAP },
                { Geo, EOptions.GEO },
            };
        }

        /// <summary>
        /// Asks for feature activation.
        /// </summary>
        /// <param name="Feature">The feature to check.</param>
        /// <returns>True if the feature is active.</returns>
        static public bool HasFeature(string Feature)
        {
            // A null name throws ArgumentNullException here. An unknown name returns false without
            // asking the license manager.
            if (!_Features.ContainsKey(Feature))
            {
                return false;
            }

            // IsEnabled may rerun the key check and wait up to 30 seconds for the external
            // checker, so this call can block.
            return LManager.IsEnabled(_Features[Feature]);
        }

        static public bool IsDemo
        {
            get
            {
                // Reads the last completed check without taking the lock or rechecking.
                return LManager.IsDemo();
            }
        }

        /// <summary>
        /// Initializes the License library.
        /// </summary>
        static public void Initialize()
        {
            // Runs the first key check synchronously and starts the periodic recheck. Until this
            // has run, every feature reads as inactive, because the manager starts in demo mode.
            LManager.Initialize();
        }

        /// <summary>
        /// Releases all library resources.
        /// </summary>
        static public void Uninitialize()
        {
            // Stops the recheck timer. The license is released only when no other instance of the
            // program is still running.
            LManager.Uninitialize();
        }
    }
}
