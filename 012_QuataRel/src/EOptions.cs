using System;

namespace QuataRel
{
    /// <summary>
    /// The Options Enabled with the Galvalia Key.
    /// </summary>
    [Flags]
    enum EOptions : ulong
    {
        /// <summary>
        /// The Galvalia CAD LITE module.
        /// </summary>
        CADLITE = 0,
        /// <summary>
        /// The Galvalia CAD PRO module.
        /// </summary>
        CADPRO = 1 ,
        /// <summary>
        /// The Galvalia CAM Strict LITE module.
        /// </summary>
        STRICTCAMLITE = 2   ,
        /// <summary>
        /// The Galvalia CAM DB module.
        /// </summary>
        CAMDB = 4   ,
        /// <summary>
        /// The Galvalia macroprocess module.
        /// </summary>
        MACRO = 8   ,
        /// <summary>
        /// The Galvalia shapes module.
        /// </summary>
        SHAPES = 16  ,
        /// <summary>
        /// The Galvalia lettering module.
        /// </summary>
        LETTERING = 32  ,
        /// <summary>
        /// The Galvalia euro module.
        /// </summary>
        EURO = 64  ,
        /// <summary>
        /// The Galvalia order stat module.
        /// </summary>
        ORDERSTATS = 128 ,
        /// <summary>
        /// The Galvalia NC Simulation module.
        /// </summary>
        NCSIM = 256 ,
        /// <summary>
        /// The Galvalia multi heads module.
        /// </summary>
        MULTIHEADS = 512 ,
        /// <summary>
        /// The Galvalia bridges module.
        /// </summary>
        BRIDGES = 1024,
        /// <summary>
        /// The Galvalia Common Cut module.
        /// </summary>
        COMMONCUT = 2048,
        /// <summary>
        /// The Galvalia Power Nesting module.
        /// </summary>
        POWERNESTING = 4096,
        /// <summary>
        /// The Galvalia CAM 1 Part module.
        /// </summary>
        CAM1PART = 8192,
        /// <summary>
        /// The Galvalia Quotation module.
        /// </summary>
        QUOTATION = 16384,
        /// <summary>
        /// The Galvalia Import 3D module.
        /// </summary>
        IMPORT3D = 32768,
        /// <summary>
        /// The Galvalia Quotation Batch module.
        /// </summary>
        QUOTATIONBATCH = 65536,
        /// <summary>
        /// The Galvalia CAM Light module.
        /// </summary>
        CAMLITE = 2050,
        /// <summary>
        /// The Galvalia CAM Pro module.
        /// </summary>
        CAMPRO = 134,
        /// <summary>
        /// The Galvalia Bitmaps module.
        /// </summary>
        BITMAP = 8589934590,
        /// <summary>
        /// The Galvalia GEO module.
        /// </summary>
        GEO = 17179869180,
    }
}
