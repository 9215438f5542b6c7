/*
 * Stores start and end B and C bevel angles in degrees for one contour element, serialized with
 * protobuf-net. It splits them linearly when the element is split. The fractional SplitAt
 * interpolates each axis on its own. The length-based overload turns a split length into a
 * fraction and delegates to it, and NCSegment calls that overload from its parametric split.
 */
using ProtoBuf;

namespace CAMData.CAMGeometry
{
    [ProtoContract]
    public class NCCHMFAngles
    {
        //------------------------------------------------------------------------------
        // Constructeur de NCCHMFAngles
        public NCCHMFAngles()
        {
            StartB = 0;
            EndB = 0;
            StartC = 0;
            EndC = 0;
        }
        /// <summary>
        /// Copies the four angles into a new instance, so each split half can be edited without
        /// touching the source.
        /// </summary>
        public NCCHMFAngles(NCCHMFAngles other) : this()
        {
            StartB = other.StartB;
            EndB = other.EndB;
            StartC = other.StartC;
            EndC = other.EndC;
        }
        //------------------------------------------------------------------------------
        // Angle démarrage B en degrés
        [ProtoMember(1)]
        public double StartB { get; set; }
        //------------------------------------------------------------------------------
        // Angle arrivée B en degrés
        [ProtoMember(2)]
        public double EndB { get; set; }
        //------------------------------------------------------------------------------
        // Angle démarrage C en degrés
        [ProtoMember(3)]
        public double StartC { get; set; }
        //------------------------------------------------------------------------------
        // Angle arrivée C en degrés
        [ProtoMember(4)]
        public double EndC { get; set; }

        //------------------------------------------------------------------------------
        // Stockage des pente B et C en fonction de la position Long
        public bool SplitAt(double l, out NCCHMFAngles lower, out NCCHMFAngles upper)
        {
            bool res = false;
            lower = new NCCHMFAngles(this);
            upper = new NCCHMFAngles(this);

            // Fractions below 0.001 or above 0.999 are refused: both outputs are set to null and
            // false is returned, discarding the copies made above.
            if (l < 0.001 || l > 0.999)
            {
                upper = null;
                lower = null;
                return res;
            }
            // An axis whose start and end match keeps its constant angle on both halves; otherwise
            // the value at the split is linear, e.g. StartB 10, EndB 30, l 0.25 gives lower 10 to
            // 15 and upper 15 to 30.
            if (StartB != EndB)
            {
                double dDeltaB = EndB - StartB;
                lower.EndB = StartB + dDeltaB * l;
                upper.StartB = lower.EndB;
            }
            // C is interpolated the same way, independently of B.
            if (StartC != EndC)
            {
                double dDeltaC = EndC - StartC;
                lower.EndC = StartC + dDeltaC * l;
                upper.StartC = lower.EndC;

            }
            res = true;
            return res;

        }

        public bool SplitAt(double elementLength, double splitLength,
         out NCCHMFAngles lower, out NCCHMFAngles upper)
        {
            bool res = false;
            // Refuses a split within 0.001 of either end, or an element shorter than 0.001, which
            // also keeps the division below away from zero.
            if (splitLength < 0.001 || splitLength > elementLength - 0.001
              || elementLength < 0.001)
            {
                upper = null;
                lower = null;
                return res;
            }
            // E.g. element length 50 and split length 20 give fraction 0.4, which then passes the
            // 0.001 to 0.999 check.
            double l = splitLength / elementLength;
            res = SplitAt(l, out lower, out upper);
            return res;
        }

        public override string ToString()
        {
            return $"STARTB={StartB}, ENDB={EndB}, STARTC={StartC}, ENDC={EndC}";
        }
    }


}
