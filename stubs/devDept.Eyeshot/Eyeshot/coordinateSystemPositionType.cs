// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
namespace devDept.Eyeshot
{
    /// <summary>Corner of the coordinate system icon.</summary>
    public enum coordinateSystemPositionType
    {
        BottomLeft
    }
}
