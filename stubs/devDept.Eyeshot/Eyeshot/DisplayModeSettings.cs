// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
namespace devDept.Eyeshot
{
    /// <summary>The settings of one display style (nothing is drawn in the stand-in).</summary>
    public class DisplayModeSettings
    {
        public shadowType ShadowMode { get; set; }
        public bool ShowInternalWires { get; set; }
        public bool ShowEdges { get; set; } = true;
        public silhouettesDrawingType SilhouettesDrawingMode { get; set; }
        public realisticShadowQualityType RealisticShadowQuality { get; set; }
        public bool EnvironmentMapping { get; set; }
    }
}
