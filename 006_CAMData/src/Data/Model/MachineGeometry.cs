/*
 * Machine table geometry stored as named machine parameters: the nesting and reference corners,
 * the sheet size and thickness limits, the axis rotation and symmetry flags, and a tube-machine
 * flag. Numeric and boolean values pass straight through GetProperty and SetProperty. Corners are
 * kept as text: the getter reads the stored string and parses it to TableCorner, and the setter
 * writes the enum member name.
 */
using IxreZa;
using System;
using System.ComponentModel.DataAnnotations;
using System.Drawing.Design;

namespace CAMData.Data.Model
{
    public class MachineGeometry : PGSubsetBase
    {
        [MachineParameter("NEST_CORNER")]
        public TableCorner NestingCorner
        {
            // The stored code is uppercased before parsing because Enum.TryParse is case-sensitive
            // here, so a stored "ll" still matches the member LL.
            get => FromTableCornerString(GetProperty<string>().ToUpper());
            set => SetProperty(FromTableCorner(value));
        }

        [MachineParameter("REF_CORNER")]
        public TableCorner ReferenceCorner
        {
            get => FromTableCornerString(GetProperty<string>().ToUpper());
            set => SetProperty(FromTableCorner(value));
        }

        [MachineParameter("SHEETMAXLENGTH")]
        public double MaxSheetLength { get => GetProperty<double>(); set => SetProperty(value); }

        [MachineParameter("SHEETMAXWIDTH")]
        public double MaxSheetWidth { get => GetProperty<double>(); set => SetProperty(value); }

        [MachineParameter("MAXTHICKNESS")]
        public double MaxThickness { get => GetProperty<double>(); set => SetProperty(value); }

        /// <summary>
        /// The range is only attribute metadata; the setter passes any value to SetProperty without
        /// checking it.
        /// </summary>
        [MachineParameter("AXIS_ROTATION")]
        [Range(-359, 359)]
        public double AxisRotation { get => GetProperty<double>(); set => SetProperty(value); }

        [MachineParameter("AXIS_X_SYMETRY")]
        public bool AxisXSymetry { get => GetProperty<bool>(); set => SetProperty(value); }

        [MachineParameter("AXIS_Y_SYMETRY")]
        public bool AxisYSymetry { get => GetProperty<bool>(); set => SetProperty(value); }

        [MachineParameter("TUBE")]
        public bool IsTubeCuttingMachine { get => GetProperty<bool>(); set => SetProperty(value); }

        /// <summary>
        /// Converts a stored corner code to TableCorner, for example "LL" becomes TableCorner.LL.
        /// </summary>
        public static TableCorner FromTableCornerString(string CornerCode)
        {
            // A null or empty code, such as an unset parameter read back as the empty default
            // string, falls through to LL.
            if (!string.IsNullOrEmpty(CornerCode))
            {
                TableCorner corner = TableCorner.LL;
                Enum.TryParse(CornerCode, out corner);
                return corner;
            }

            return TableCorner.LL;
        }

        /// <summary>
        /// Produces the text that FromTableCornerString parses back, so the two calls round-trip a
        /// corner.
        /// </summary>
        public static string FromTableCorner(TableCorner Corner)
        {
            return Corner.DBParameterValue();
        }
    }
}
