/*
 * Records an NC event that sits at a distance along a contour, with an optional position, and
 * renders the call as text.
 */
using devDept.Geometry;
using System.Linq;
using System.Text;

namespace CAMData.CAMGeometry
{
    public class NCFunctionCall
    {
        public NCFunctionCall()
        {
            LengthFromContourStart = 0.0;
            Position = null;
            Event = null;
        }
        /// <summary>
        /// Takes Position and Event from other and only sets the new distance. This puts the same
        /// call at another point along a contour.
        /// </summary>
        public NCFunctionCall (NCFunctionCall other, double lengthFromContourStart)
            :this ()
        {
            LengthFromContourStart = lengthFromContourStart;
            Position = other.Position;
            Event = other.Event;
        }
        public double LengthFromContourStart { get; set; }
        public Point3D Position { get; set; }
        public NCEvent Event { get; set; }

        /// <summary>
        /// Starts from base.ToString(), which is the full type name, then appends FunctionName and,
        /// if there are parameters, key:value pairs in parentheses. For example:
        /// "CAMData.CAMGeometry.NCFunctionCall Drill(D:5, Z:null)".
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder(base.ToString());
            if (Event != null)
            {
                sb.Append(" ");
                sb.Append(Event.FunctionName);
                // The parentheses are left out when Parameters is null or empty, so only the
                // function name follows the type name.
                if (Event.Parameters != null && Event.Parameters.Count > 0)
                {
                    sb.Append("(");
                    var first = true;
                    foreach (var p in Event.Parameters)
                    {
                        if (!first)
                            sb.Append(", ");
                        first = false;
                        sb.Append(p.Key);
                        sb.Append(":");
                        // A null value prints as "null" so its key still appears.
                        if (p.Value == null)
                            sb.Append("null");
                        else
                            sb.Append(p.Value.ToString());
                    }
                    sb.Append(")");
                }
            }
            return sb.ToString();
        }
    }
}
