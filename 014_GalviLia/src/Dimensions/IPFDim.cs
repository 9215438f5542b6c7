using devDept.Eyeshot.Entities;

namespace GalviLia.Dimensions
{
    /// <summary>
    /// An interface which can be applied to a PFCad Dimension in PFCad in order to have a common interface for them, so that special PFCAd Dimensions can also work the same other Dimension Objects
    /// </summary>
    internal interface IPFDim
    {
        /// <summary>
        /// The "Parent" Property needed for working with Eyeshot library
        /// <para>A reference to the inner wrapped Eyeshot Dim Entitiy</para>
        /// </summary>
        Dimension ReferenceDim { get; set; }
        /// <summary>
        /// The PFDim Style in order to define the PFdDim style.
        /// </summary>
        PFDimStyle DimensionStyle { get; set; }
        /// <summary>
        /// A method to override in any case
        /// </summary>
        /// <returns>The measured value</returns>
        double GetMeasurement();
        /// <summary>
        /// A method to define the PFDim Style
        /// </summary>
        /// <param name="style">The PFDimStyle to apply</param>
        void ApplyPFDimStyle(PFDimStyle style);
        /// <summary>
        /// A method to serialize the X Datas in Defined DWG File
        /// </summary>
        void FillXData();

    }
}
