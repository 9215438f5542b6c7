/*
 * Contract linking an Eyeshot Dimension entity with a PFDimStyle, plus measurement, style
 * application and XData filling.
 */
using devDept.Eyeshot.Entities;
using UnfoldFileProcessing.CADSettings;

namespace UnfoldFileProcessing.Dimensions
{
    internal interface IPFDim
    {
        Dimension ReferenceDim {get; set;}
        PFDimStyle DimensionStyle {get; set;}
        double GetMeasurement();
        void ApplyPFDimStyle( PFDimStyle style );
        void FillXData();
    }
}
