/*
 * Holds one TBRIDGE record: an id, a nullable nested sheet id, a start and an end point, and type,
 * distance, direction and two angles.
 */
using System;

namespace CAMData.Data
{
    public class TTBridge
    {
        public virtual System.Int32 IDTBRIDGE { get; set; }

        public virtual System.Nullable<System.Int32> IDNESTEDSHEET { get; set; }

        /// <summary>
        /// Start and end coordinates are single-precision floats, each of which can be null
        /// independently.
        /// </summary>
        public virtual System.Nullable<System.Single> STARTX { get; set; }

        public virtual System.Nullable<System.Single> STARTY { get; set; }

        public virtual System.Nullable<System.Single> ENDX { get; set; }

        public virtual System.Nullable<System.Single> ENDY { get; set; }

        /// <summary>
        /// TYPE and DIRECTION are nullable Int16 codes.
        /// </summary>
        public virtual System.Nullable<System.Int16> TYPE { get; set; }

        public virtual System.Nullable<System.Single> DISTANCE { get; set; }

        public virtual System.Nullable<System.Int16> DIRECTION { get; set; }

        public virtual System.Nullable<System.Single> LIANGLE { get; set; }

        /// <summary>
        /// LOANGLE is an integer while LIANGLE is a float, so LOANGLE holds only whole values.
        /// </summary>
        public virtual System.Nullable<System.Int32> LOANGLE { get; set; }
    }
}
