// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
namespace devDept.Geometry
{
    /// <summary>Drawing units.</summary>
    public enum linearUnitsType
    {
        Undefined,
        Unitless,
        Millimeters,
        Centimeters,
        Meters,
        Kilometers,
        Inches,
        Feet,
        Miles,
        Mils,
        USSurveyFeet
    }
}
