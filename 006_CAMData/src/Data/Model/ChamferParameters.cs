/*
 * Holds the chamfer-related machine settings as typed properties and converts the
 * reference-contour enum to and from its stored text. Every property reads and writes through the
 * GetProperty and SetProperty helpers inherited from PGSubsetBase and carries a MachineParameter
 * code that ties it to a machine setting. The two static methods are stand-alone conversions that
 * need no instance.
 */
using System;
using System.ComponentModel;

namespace CAMData.Data.Model
{
    public class ChamferParameters : PGSubsetBase
    {
        [MachineParameter("CHMF")]
        public bool AllowsChamfers
        {
            get { return GetProperty<bool>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// Declares UP as the default, which matches the fallback used by
        /// FromChamferReferenceContourString for null or empty text.
        /// </summary>
        [DefaultValue(ChamferReferenceContour.UP)]
        [MachineParameter("CHMFDEFCTR")]
        public ChamferReferenceContour ReferenceContour
        {
            get { return GetProperty<ChamferReferenceContour>(); }
            set { SetProperty(value); }
        }

        [MachineParameter("CHMFMINC")]
        public double CMinValue
        {
            get { return GetProperty<double>(); }
            set { SetProperty(value); }
        }

        [MachineParameter("CHMFMAXC")]
        public double CMaxValue
        {
            get { return GetProperty<double>(); }
            set { SetProperty(value); }
        }

        [MachineParameter("CHMFZAUTOROT")]
        public bool ZAutoRotation
        {
            get { return GetProperty<bool>(); }
            set { SetProperty(value); }
        }

        [MachineParameter("CHMFCHANGEAXE_C_AXEB_0")]
        public bool AllowsCRotationWithoutChamfer
        {
            get { return GetProperty<bool>(); }
            set { SetProperty(value); }
        }

        [MachineParameter("CHMFCUTLEADIN")]
        public double CutLeadIn
        {
            get { return GetProperty<double>(); }
            set { SetProperty(value); }
        }

        [MachineParameter("CHMFNOBEFOREEND")]
        public bool NoBeforeEnd
        {
            get { return GetProperty<bool>(); }
            set { SetProperty(value); }
        }

        [MachineParameter("CHMFKAC")]
        public bool AllowsKAC
        {
            get { return GetProperty<bool>(); }
            set { SetProperty(value); }
        }

        [MachineParameter("CHMFKACVERTICALCUT")]
        public bool AllowsVerticalCutsKAC
        {
            get { return GetProperty<bool>(); }
            set { SetProperty(value); }
        }

        [MachineParameter("CHMFKACTGMGT")]
        public bool AllowsKACTangentManagement
        {
            get { return GetProperty<bool>(); }
            set { SetProperty(value); }
        }

        [MachineParameter("CHMFKACNOOFFSET")]
        public bool NoKACOffset
        {
            get { return GetProperty<bool>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// Returns UP for null or empty input; otherwise it returns whatever Enum.TryParse
        /// produces. This TryParse overload is case-sensitive and also accepts numeric text, and on
        /// failure it overwrites the out variable with the enum's zero value, so a failed parse
        /// returns the zero-valued member, which is UP only if UP is declared as zero. Example:
        /// "UP" gives UP, "" gives UP, "up" fails and gives the zero-valued member.
        /// </summary>
        public static ChamferReferenceContour FromChamferReferenceContourString(string ReferenceCode)
        {
            if (!string.IsNullOrEmpty(ReferenceCode))
            {
                ChamferReferenceContour PartReferenceType = ChamferReferenceContour.UP;
                Enum.TryParse<ChamferReferenceContour>(ReferenceCode, out PartReferenceType);

                return PartReferenceType;
            }
            else
            {
                return ChamferReferenceContour.UP;
            }
        }

        /// <summary>
        /// Produces the stored text through the DBParameterValue extension defined for this enum.
        /// </summary>
        public static string FromChamferReferenceContour(ChamferReferenceContour Position)
        {
            return Position.DBParameterValue();
        }
    }
}
