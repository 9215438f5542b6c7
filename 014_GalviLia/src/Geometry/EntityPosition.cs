/*
 * Holds a 2D placement (translation, scales and angle) as plain settable values; ToString prints
 * all five for display or logging.
 */
namespace GalviLia.Geometry
{
    public class EntityPosition
    {
        public override string ToString()
        {
            return string.Format("2D position: Tx={0} Ty={1} Sx={2} Sy={3} Angle={4}", Tx, Ty, Sx, Sy, Angle);
        }

        public double Tx { get; set; }

        public double Ty { get; set; }

        public double Sx { get; set; }

        public double Sy { get; set; }

        public double Angle { get; set; }
    }
}
