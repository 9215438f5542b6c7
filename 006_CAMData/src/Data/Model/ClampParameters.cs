/*
 * Holds clamp settings backed by machine parameters and converts the clamp-position enum to and
 * from its stored name. Each property delegates to the inherited GetProperty and SetProperty
 * helpers and is tagged with a MachineParameter code equal to its own name. FromClampPosition
 * writes the member name through ClampPositionExt.DBParameterValue, and FromClampPositionString
 * reads it back, so a defined value round-trips unchanged.
 */
using System;
using System.ComponentModel;

namespace CAMData.Data.Model
{
    public class ClampParameters : PGSubsetBase
    {
        [MachineParameter("CLAMPMOVE")]
        public bool CLAMPMOVE
        {
            get { return GetProperty<bool>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// A plain int with no range check here; zero or negative values pass to the base helpers
        /// unchanged.
        /// </summary>
        [MachineParameter("CLAMPNB")]
        public int CLAMPNB
        {
            get { return GetProperty<int>(); }
            set { SetProperty(value); }
        }

        [DefaultValue(TableCorner.LL)]
        [MachineParameter("CLAMPORGIN")]
        public TableCorner CLAMPORGIN
        {
            get { return GetProperty<TableCorner>(); }
            set { SetProperty(value); }
        }
        
        /// <summary>
        /// Declares BOTTOM as the default, the same value FromClampPositionString falls back to for
        /// null or empty text.
        /// </summary>
        [DefaultValue(ClampPosition.BOTTOM)]
        [MachineParameter("CLAMPPOS")]
        public ClampPosition CLAMPPOS {
            get { return GetProperty<ClampPosition>(); }
            set { SetProperty(value); }
        }

        [MachineParameter("CLAMPOFFSET")]
        public double CLAMPOFFSET {
            get { return GetProperty<double>(); }
            set { SetProperty(value); }
        }

        [MachineParameter("CLAMPDIMLEFT")]
        public double CLAMPDIMLEFT {
            get { return GetProperty<double>(); }
            set { SetProperty(value); }
        }

        [MachineParameter("CLAMPDIMRIGHT")]
        public double CLAMPDIMRIGHT {
            get { return GetProperty<double>(); }
            set { SetProperty(value); }
        }

        [MachineParameter("CLAMPDIMHEIGHT")]
        public double CLAMPDIMHEIGHT {
            get { return GetProperty<double>(); }
            set { SetProperty(value); }
        }

        [MachineParameter("CLAMPDIMLEFTZONE")]
        public double CLAMPDIMLEFTZONE {
            get { return GetProperty<double>(); }
            set { SetProperty(value); }
        }

        [MachineParameter("CLAMPDIMRIGHTZONE")]
        public double CLAMPDIMRIGHTZONE {
            get { return GetProperty<double>(); }
            set { SetProperty(value); }
        }

        [MachineParameter("CLAMPDIMHEIGHTZONE")]
        public double CLAMPDIMHEIGHTZONE {
            get { return GetProperty<double>(); }
            set { SetProperty(value); }
        }

        [MachineParameter("CLAMPOFFSETOPTION")]
        public double CLAMPOFFSETOPTION {
            get { return GetProperty<double>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// CLAMPX1 through CLAMPX6 are six separate double settings, each with its own code, and
        /// none declares a default.
        /// </summary>
        [MachineParameter("CLAMPX1")]
        public double CLAMPX1 {
            get { return GetProperty<double>(); }
            set { SetProperty(value); }
        }

        [MachineParameter("CLAMPX2")]
        public double CLAMPX2 {
            get { return GetProperty<double>(); }
            set { SetProperty(value); }
        }

        [MachineParameter("CLAMPX3")]
        public double CLAMPX3 {
            get { return GetProperty<double>(); }
            set { SetProperty(value); }
        }

        [MachineParameter("CLAMPX4")]
        public double CLAMPX4 {
            get { return GetProperty<double>(); }
            set { SetProperty(value); }
        }

        [MachineParameter("CLAMPX5")]
        public double CLAMPX5 {
            get { return GetProperty<double>(); }
            set { SetProperty(value); }
        }

        [MachineParameter("CLAMPX6")]
        public double CLAMPX6 {
            get { return GetProperty<double>(); }
            set { SetProperty(value); }
        }


        /// <summary>
        /// Null or empty input gives BOTTOM; other text goes to a case-sensitive Enum.TryParse that
        /// also accepts numeric strings. On a failed parse TryParse resets the out variable to the
        /// enum's zero value, so the BOTTOM assigned first is returned only if BOTTOM is that zero
        /// value. Example: an undefined enum value passed to FromClampPosition yields a null name,
        /// and feeding that null back here returns BOTTOM.
        /// </summary>
        public static ClampPosition FromClampPositionString(string PositionCode)
        {
            if (!string.IsNullOrEmpty(PositionCode)) {
                ClampPosition Clamp = ClampPosition.BOTTOM;
                Enum.TryParse<ClampPosition>(PositionCode, out Clamp);

                return Clamp;
            } else
            {
                return ClampPosition.BOTTOM;
            }
        }

        public static string FromClampPosition(ClampPosition Position)
        {
            return Position.DBParameterValue();
        }
    }
}
