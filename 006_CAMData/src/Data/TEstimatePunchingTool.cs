using System;

namespace CAMData.Data
{

    /// <summary>
    /// Classe mappant la table TEstimatePunchingTool
    /// </summary>

    public class TEstimatePunchingTool
    {


        /// <summary>
        /// Tool rows are selected by material and thickness. DIAMETERINF and DIAMETERSUP bound a
        /// range of int values, and either bound may be null.
        /// </summary>
        public virtual Nullable<int> IDMATERIAL { get; set; }
        public virtual Nullable<int> IDTHICKNESS { get; set; }
        public virtual Nullable<int> TOOLTYP { get; set; }
        public virtual Nullable<int> DIAMETERINF { get; set; }
        public virtual Nullable<int> DIAMETERSUP { get; set; }

        /// <summary>
        /// Constructeur de la classe TEstimatePunchingTool
        /// </summary>
        public TEstimatePunchingTool()
        {
        }

    }
}
