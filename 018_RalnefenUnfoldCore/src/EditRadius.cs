using System.Collections.Generic;

namespace RalnefenUnfoldCore
{
    /// <summary>
    /// One row of the bend radius grid: the folding object's name, its radius as text and the
    /// radii the VE settings suggest for its sheet thickness.
    /// </summary>
    public class EditRadius
    {
        public string SRadiusName { get; set; }
        public string SRadiusValue { get; set; }
        public List<SuggestedRadius> LSuggestedRadius { get; set; }
        public SuggestedRadius SelectedSuggestedRadius { get; set; }

        public EditRadius(string sRadiusName, string sRadiusValue)
        {
            SRadiusName = sRadiusName;
            SRadiusValue = sRadiusValue;
            LSuggestedRadius = new List<SuggestedRadius>();
            SelectedSuggestedRadius = new SuggestedRadius(sRadiusValue, "");
        }
    }

    public class SuggestedRadius
    {
        public string SSuggestedRadius { get; set; }
        public string SSuggestedVe { get; set; }

        public SuggestedRadius(string sSuggestedRadius, string sSuggestedVe)
        {
            SSuggestedRadius = sSuggestedRadius;
            SSuggestedVe = sSuggestedVe;
        }
    }

    /// <summary>
    /// Translation, rotation (degrees) and scale of the object being transformed.
    /// </summary>
    public class CustomTransformation
    {
        public double TranslationX { get; set; }
        public double TranslationY { get; set; }
        public double TranslationZ { get; set; }
        public double RotationX { get; set; }
        public double RotationY { get; set; }
        public double RotationZ { get; set; }
        public double ScaleX { get; set; } = 1;
        public double ScaleY { get; set; } = 1;
        public double ScaleZ { get; set; } = 1;
    }
}
