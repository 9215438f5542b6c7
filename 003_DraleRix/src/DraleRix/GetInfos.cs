/*
 * A static cache of material and product-template data handed in by Init, with lookups over it.
 * Init must run before GetMaterial or the pipe fallbacks return anything useful; until then the
 * lists are null and the pipe ids are -1. GetIDProductTemplate first reads the template id for a
 * product from UnfoldSettings.SettingsDatabase. For the three pipe kinds only, it falls back to
 * the id given to Init when that setting is -1.
 */
using System.Collections.Generic;
using CAMData.Data;
using DraleRix;

namespace DraleRix
{
    public static class GetInfos
    {
        static List<TProductTemplate> _lProductTemplate = null;
        static List<TProductProfile> _lProductProfile = null;
        static List<TMaterial> _lMaterial = null;
        static List<ProductTemplateEntry> _lProductTemplateEntries = null;
        /// <summary>
        /// -1 marks "not set", and GetIDProductTemplate treats the same value in the settings as
        /// missing.
        /// </summary>
        static int _IdRoundPipe = -1;
        static int _IdRectangularPipe = -1;
        static int _IdSquarePipe = -1;


        public static string GetArchitecture()
        {
            // Fixed string; nothing is checked at run time.
            return "32 bits";
        }

        public static List<ProductTemplateEntry> ProductTemplateEntries
        {
            get { return _lProductTemplateEntries; }
            // Lets the entries be swapped without calling Init again, whereas the other cached
            // lists change only through Init.
            set
            {
                _lProductTemplateEntries = value;
            }
        }

        public static void Init(List<TProductTemplate> lProductTemplate, List<TProductProfile> lProductProfile, List<TMaterial> lMaterial, List<ProductTemplateEntry> lProductTemplateEntries, int IdRoundPipe, int IdRectangularPipe, int IdSquarePipe)
        {
            // Stores the references as given, so later changes the caller makes to these lists are
            // visible here.
            _lProductTemplate = lProductTemplate;
            _lProductProfile = lProductProfile;
            _lMaterial = lMaterial;
            _lProductTemplateEntries = lProductTemplateEntries;
            _IdRoundPipe = IdRoundPipe;
            _IdRectangularPipe = IdRectangularPipe;
            _IdSquarePipe = IdSquarePipe;
        }

        public static TMaterial GetMaterial(int iBaseMaterialID)
        {
            // A linear scan that returns the first material whose IDMATERIAL matches. A null list
            // or no match gives null, and duplicate ids resolve to the earliest entry.
            if (_lMaterial != null)
            {
                foreach (TMaterial mat in _lMaterial)
                {
                    if (mat.IDMATERIAL == iBaseMaterialID)
                    {
                        return mat;
                    }
                }
            }
            return null;
        }

        public static int GetIDProductTemplate(PRODUCT_NAME eProduct)
        {
            // Stays -1 for any product not listed below.
            int idTemplate = -1;
            if (eProduct == PRODUCT_NAME.TUBE_ROND)
            {
                idTemplate = UnfoldSettings.SettingsDatabase.IdRoundPipe;
                // Example: with the setting IdRoundPipe at -1 and Init given 12, TUBE_ROND yields
                // 12; with the setting at 5 it yields 5, whatever Init received.
                if (idTemplate == -1)
                    idTemplate = _IdRoundPipe;
            }
            else if (eProduct == PRODUCT_NAME.TUBE_CARRE)
            {
                idTemplate = UnfoldSettings.SettingsDatabase.IdSquarePipe;
                if (idTemplate == -1)
                    idTemplate = _IdSquarePipe;
            }
            else if (eProduct == PRODUCT_NAME.TUBE_RECTANGULAIRE)
            {
                idTemplate = UnfoldSettings.SettingsDatabase.IdRectangularPipe;
                if (idTemplate == -1)
                    idTemplate = _IdRectangularPipe;
            }
            else if (eProduct == PRODUCT_NAME.FER_UPN)
            {
                // From here on there is no fallback: the settings value, -1 included, is returned
                // as is.
                idTemplate = UnfoldSettings.SettingsDatabase.IdUPN;
            }
            else if (eProduct == PRODUCT_NAME.FER_UAP)
            {
                idTemplate = UnfoldSettings.SettingsDatabase.IdUAP;
            }
            else if (eProduct == PRODUCT_NAME.CORNIERE_AILES_EGALES)
            {
                idTemplate = UnfoldSettings.SettingsDatabase.IdEqualLegAngle;
            }
            else if (eProduct == PRODUCT_NAME.CORNIERE_AILES_INEGALES)
            {
                idTemplate = UnfoldSettings.SettingsDatabase.IdUnequalLegAngle;
            }
            else if (eProduct == PRODUCT_NAME.FER_TE_AILES_EGALES)
            {
                idTemplate = UnfoldSettings.SettingsDatabase.IdTeeEqualLeg;
            }
            else if (eProduct == PRODUCT_NAME.ROND)
            {
                idTemplate = UnfoldSettings.SettingsDatabase.IdRound;
            }
            else if (eProduct == PRODUCT_NAME.CARRE)
            {
                idTemplate = UnfoldSettings.SettingsDatabase.IdSquareBar;
            }
            else if (eProduct == PRODUCT_NAME.HEA)
            {
                idTemplate = UnfoldSettings.SettingsDatabase.IdHEA;
            }
            else if (eProduct == PRODUCT_NAME.HEB)
            {
                idTemplate = UnfoldSettings.SettingsDatabase.IdHEB;
            }
            else if (eProduct == PRODUCT_NAME.IPN)
            {
                idTemplate = UnfoldSettings.SettingsDatabase.IdIPN;
            }
            else if (eProduct == PRODUCT_NAME.IPE)
            {
                idTemplate = UnfoldSettings.SettingsDatabase.IdIPE;
            }

            return idTemplate;
        }
    }
}
