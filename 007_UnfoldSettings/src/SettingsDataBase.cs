/*
 * Stores the integer identifiers of profile families through RegistryMgr, with one static int
 * property per family. Each getter asks RegistryMgr for the text under its key, passing a default
 * text as the second argument, and parses that text as an invariant-culture integer. Each setter
 * writes the value's ToString back under the same key. Nothing is cached in this class, so every
 * read goes through RegistryMgr again and returns whatever the last save stored.
 */
using Common.RegistryManager;
using System.Globalization;

namespace UnfoldSettings
{
    /// <summary>
    /// Every property follows the same read-parse and write pattern. A new identifier needs the
    /// same key string in both its getter and its setter, or saved values will never be read back.
    /// </summary>
    public static class SettingsDatabase
    {
        #region IdSection
        public static int IdRoundPipe 
        {
            get
            {
                int iValue;
                // When the text does not parse, TryParse leaves iValue at 0, so a stored "abc"
                // reads as 0 and not as the "-1" default text.
                int.TryParse(RegistryMgr.GetParameter("IdRoundPipe", "-1"), NumberStyles.Integer, CultureInfo.InvariantCulture, out iValue);
                return iValue;
            }
            set
            {
                // Written as a plain integer string so that the NumberStyles.Integer parse in the
                // getter reads it back unchanged; for example, 7 is saved as "7" and returns 7.
                RegistryMgr.SaveParameter("IdRoundPipe", value.ToString());
            }
        }

        public static int IdSquarePipe 
        {
            get
            {
                int iValue;
                // Same pattern as IdRoundPipe, with key IdSquarePipe and default text "-1".
                int.TryParse(RegistryMgr.GetParameter("IdSquarePipe", "-1"), NumberStyles.Integer, CultureInfo.InvariantCulture, out iValue);
                return iValue;
            }
            set
            {
                RegistryMgr.SaveParameter("IdSquarePipe", value.ToString());
            }
        }

        public static int IdRectangularPipe 
        {
            get
            {
                int iValue;
                // Key IdRectangularPipe, default text "-1".
                int.TryParse(RegistryMgr.GetParameter("IdRectangularPipe", "-1"), NumberStyles.Integer, CultureInfo.InvariantCulture, out iValue);
                return iValue;
            }
            set
            {
                RegistryMgr.SaveParameter("IdRectangularPipe", value.ToString());
            }
        }

        public static int IdUPN 
        {
            get
            {
                int iValue;
                // Key IdUPN with default text "3"; a parse failure still gives 0.
                int.TryParse(RegistryMgr.GetParameter("IdUPN", "3"), NumberStyles.Integer, CultureInfo.InvariantCulture, out iValue);
                return iValue;
            }
            set
            {
                RegistryMgr.SaveParameter("IdUPN", value.ToString());
            }
        }

        public static int IdUAP 
        {
            get
            {
                int iValue;
                int.TryParse(RegistryMgr.GetParameter("IdUAP", "4"), NumberStyles.Integer, CultureInfo.InvariantCulture, out iValue);
                return iValue;
            }
            set
            {
                RegistryMgr.SaveParameter("IdUAP", value.ToString());
            }
        }

        /// <summary>
        /// The property name and the stored key differ: both accessors use the key IdEqualLegTee.
        /// Renaming the property is harmless, but changing either key string alone would orphan the
        /// saved value.
        /// </summary>
        public static int IdTeeEqualLeg 
        {
            get
            {
                int iValue;
                int.TryParse(RegistryMgr.GetParameter("IdEqualLegTee", "12"), NumberStyles.Integer, CultureInfo.InvariantCulture, out iValue);
                return iValue;
            }
            set
            {
                RegistryMgr.SaveParameter("IdEqualLegTee", value.ToString());
            }
        }

        public static int IdEqualLegAngle 
        {
            get
            {
                int iValue;
                // Key IdEqualLegAngle with default text "10"; IdUnequalLegAngle below uses "11".
                int.TryParse(RegistryMgr.GetParameter("IdEqualLegAngle", "10"), NumberStyles.Integer, CultureInfo.InvariantCulture, out iValue);
                return iValue;
            }
            set
            {
                RegistryMgr.SaveParameter("IdEqualLegAngle", value.ToString());
            }
        }

        public static int IdUnequalLegAngle 
        {
            get
            {
                int iValue;
                int.TryParse(RegistryMgr.GetParameter("IdUnequalLegAngle", "11"), NumberStyles.Integer, CultureInfo.InvariantCulture, out iValue);
                return iValue;
            }
            set
            {
                RegistryMgr.SaveParameter("IdUnequalLegAngle", value.ToString());
            }
        }

        public static int IdRound 
        {
            get
            {
                int iValue;
                int.TryParse(RegistryMgr.GetParameter("IdRound", "8"), NumberStyles.Integer, CultureInfo.InvariantCulture, out iValue);
                return iValue;
            }
            set
            {
                RegistryMgr.SaveParameter("IdRound", value.ToString());
            }
        }

        public static int IdSquareBar 
        {
            get
            {
                int iValue;
                int.TryParse(RegistryMgr.GetParameter("IdSquareBar", "9"), NumberStyles.Integer, CultureInfo.InvariantCulture, out iValue);
                return iValue;
            }
            set
            {
                RegistryMgr.SaveParameter("IdSquareBar", value.ToString());
            }
        }

        public static int IdHEA 
        {
            get
            {
                int iValue;
                // IdHEA and IdHEB differ only in key and default text, "5" and "6".
                int.TryParse(RegistryMgr.GetParameter("IdHEA", "5"), NumberStyles.Integer, CultureInfo.InvariantCulture, out iValue);
                return iValue;
            }
            set
            {
                RegistryMgr.SaveParameter("IdHEA", value.ToString());
            }
        }

        public static int IdHEB 
        {
            get
            {
                int iValue;
                int.TryParse(RegistryMgr.GetParameter("IdHEB", "6"), NumberStyles.Integer, CultureInfo.InvariantCulture, out iValue);
                return iValue;
            }
            set
            {
                RegistryMgr.SaveParameter("IdHEB", value.ToString());
            }
        }

        public static int IdIPN
        {
            get
            {
                int iValue;
                // Key IdIPN with default "2"; the IdIPE key that follows uses "18".
                int.TryParse(RegistryMgr.GetParameter("IdIPN", "2"), NumberStyles.Integer, CultureInfo.InvariantCulture, out iValue);
                return iValue;
            }
            set
            {
                RegistryMgr.SaveParameter("IdIPN", value.ToString());
            }
        }

        public static int IdIPE
        {
            get
            {
                int iValue;
                int.TryParse(RegistryMgr.GetParameter("IdIPE", "18"), NumberStyles.Integer, CultureInfo.InvariantCulture, out iValue);
                return iValue;
            }
            set
            {
                RegistryMgr.SaveParameter("IdIPE", value.ToString());
            }
        }

        #endregion
    }
}
