/*
 * Corner flags, one bit each, combinable with OR; All equals 15.
 */
namespace devDept.Eyeshot.Design
{
	public enum RectangleEdgeFilter
	{
		None       = 0,
		TopLeft    = 1,
		TopRight   = 2,
		BottomLeft = 4,
		BottomRight= 8,
		All = TopLeft | TopRight | BottomLeft | BottomRight
	}
}
