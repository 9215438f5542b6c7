/*
 * Keeps the micro-joint settings for outer and inner contours, each stored as one slash-separated
 * string of four numbers: minimum contour size, maximum contour size, joint length and lead-out
 * length. Each string property reads and writes the stored value through the base class and
 * decodes it into four cached double fields. Each numeric property loads the string on first use,
 * then returns its cached field. A numeric setter rebuilds the whole string from all four fields
 * and stores it again. The external and internal sets share no state and mirror each other
 * exactly.
 */
using System;
using System.Linq;

namespace CAMData.Data.Model
{
    /// <summary>
    /// Classe définissant les paramètres pour les micro-joints.
    /// </summary>
    public class TechMicroJoint : TTSubsetBase
    {
        #region Variables privées
        /// <summary>
        /// Cached copy of the stored external string; it stays null until the string getter or
        /// setter runs, and CheckExternalMJParameters uses that to decide whether to load.
        /// </summary>
        private string _ExternalMJParameters;
        /// <summary>
        /// The four external numbers are only filled by DecodeParameterString, so they stay 0 until
        /// the external string has been loaded or set.
        /// </summary>
        private double _ExternalContourMinSize;
        private double _ExternalContourMaxSize;

        private double _ExternalMJLength;
        private double _ExternalMJLeadOutLength;

        /// <summary>
        /// Internal counterpart of _ExternalMJParameters, cached and loaded by the same rules but
        /// under the "InternalMJParameters" key.
        /// </summary>
        private string _InternalMJParameters;
        private double _InternalContourMinSize;
        private double _InternalContourMaxSize;

        private double _InternalMJLength;
        private double _InternalMJLeadOutLength;
        #endregion
        #region Properties et méthode
        #region Méthodes relatives au MJ extérieur
        /// <summary>
        /// Paramètres de micro joint extérieurs (paramètre technologique)
        /// </summary>
        [System.ComponentModel.DefaultValue("0/0/0/0")]
        [MachineParameter("MICROJOINTEXT", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public string ExternalMJParameters
        {
            // Each read fetches the stored string again and re-decodes it, which overwrites all
            // four cached external numbers. A value rounded by BuildParameterString therefore
            // comes back rounded after this getter runs.
            get
            {
                _ExternalMJParameters = this.GetProperty<string>("ExternalMJParameters");
                DecodeParameterString(_ExternalMJParameters, out _ExternalContourMinSize, out _ExternalContourMaxSize, out _ExternalMJLength, out _ExternalMJLeadOutLength);
                return _ExternalMJParameters;
            }
            set
            {
                // Compared with the cached copy, not the stored one, so before any read a null
                // cache lets any non-null value through.
                if (value != _ExternalMJParameters)
                {
                    // The new string is stored first, then cached and decoded so that the numeric
                    // getters match it.
                    this.SetProperty<string>(value,"ExternalMJParameters");
                    _ExternalMJParameters = value;
                    DecodeParameterString(_ExternalMJParameters, out _ExternalContourMinSize, out _ExternalContourMaxSize, out _ExternalMJLength, out _ExternalMJLeadOutLength);
                }
            }
        }

        /// <summary>
        /// Loads the external string only when nothing non-empty is cached; if the stored string is
        /// itself null or empty, every numeric read reloads it.
        /// </summary>
        private void CheckExternalMJParameters()
        {
            if (!string.IsNullOrEmpty(_ExternalMJParameters))
                return;
            // The value is discarded; the read is made only for the getter's side effect of
            // caching and decoding.
            var tmp = ExternalMJParameters;
        }
        /// <summary>
        /// Taille min des contour externes concernés
        /// </summary>
        public double ExternalContourMinSize
        {
            get
            {
                // Once loaded, this returns the cached number and sees later stored changes only
                // through the string property.
                CheckExternalMJParameters();
                return _ExternalContourMinSize;
            }
            set
            {
                // Exact double comparison; setting the same value skips both the rebuild and the
                // store.
                if(value!=_ExternalContourMinSize)
                {
                    _ExternalContourMinSize = value;
                    // All four cached fields go into the new string. Fields not yet loaded are
                    // still 0, so read a property first if the other three stored numbers must be
                    // kept.
                    _ExternalMJParameters = BuildParameterString(_ExternalContourMinSize, _ExternalContourMaxSize, _ExternalMJLength, _ExternalMJLeadOutLength);
                    // Stores the rebuilt string under the same key the string property uses, so
                    // its next read decodes this value.
                    this.SetProperty<string>(_ExternalMJParameters, "ExternalMJParameters");
                }
            }
        }
        /// <summary>
        /// Taille max des contours externes concernés
        /// </summary>
        public double ExternalContourMaxSize
        {
            get
            {
                CheckExternalMJParameters();
                return _ExternalContourMaxSize;
            }
            set
            {
                if(value!= _ExternalContourMaxSize)
                {
                    _ExternalContourMaxSize = value;
                    _ExternalMJParameters = BuildParameterString(_ExternalContourMinSize, _ExternalContourMaxSize, _ExternalMJLength, _ExternalMJLeadOutLength);
                    this.SetProperty<string>(_ExternalMJParameters, "ExternalMJParameters");
                }
            }
        }

        /// <summary>
        /// Longueur des micro joints extérieurs
        /// </summary>
        public double ExternalMJLength
        {
            get
            {
                CheckExternalMJParameters();
                return _ExternalMJLength;
            }
            set
            {
                if(value !=_ExternalMJLength)
                {
                    _ExternalMJLength = value;
                    _ExternalMJParameters = BuildParameterString(_ExternalContourMinSize, _ExternalContourMaxSize, _ExternalMJLength, _ExternalMJLeadOutLength);
                    this.SetProperty<string>(_ExternalMJParameters, "ExternalMJParameters");
                }
            }
        }
        /// <summary>
        /// Longueur des LeadOut des micro joints extérieurs
        /// </summary>
        public double ExternalMJLeadOutLength
        {
            get
            {
                CheckExternalMJParameters();
                return _ExternalMJLeadOutLength;
            }
            set
            {
                if(value!=_ExternalMJLeadOutLength)
                {
                    _ExternalMJLeadOutLength = value;
                    _ExternalMJParameters = BuildParameterString(_ExternalContourMinSize, _ExternalContourMaxSize, _ExternalMJLength, _ExternalMJLeadOutLength);
                    this.SetProperty<string>(_ExternalMJParameters, "ExternalMJParameters");
                }
            }
        }

        /// <summary>
        /// LeadOut du micro joint exterieur
        /// </summary>
        public object ExternalMJLeadOutModel { get; set; }
        #endregion
        #region Internal Micro Joints
        /// <summary>
        /// Paramètres de micro joint intérieurs (paramètre technologique)
        /// </summary>
        [System.ComponentModel.DefaultValue("0/0/0/0")]
        [MachineParameter("MICROJOINTINT", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public string InternalMJParameters
        {
            get
            {
                // Same load-and-decode path as the external getter, using only the internal
                // fields.
                _InternalMJParameters = this.GetProperty<string>("InternalMJParameters");
                DecodeParameterString(_InternalMJParameters, out _InternalContourMinSize, out _InternalContourMaxSize, out _InternalMJLength, out _InternalMJLeadOutLength);
                return _InternalMJParameters;
            }
            set
            {
                if (value != _InternalMJParameters)
                {
                    this.SetProperty<string>(value, "InternalMJParameters");
                    _InternalMJParameters = value;
                    DecodeParameterString(_InternalMJParameters, out _InternalContourMinSize, out _InternalContourMaxSize, out _InternalMJLength, out _InternalMJLeadOutLength);
                }
            }
        }

        private void CheckInternalMJParameters()
        {
            // Same lazy-load rule as CheckExternalMJParameters, applied to the internal cache.
            if (!string.IsNullOrEmpty(_InternalMJParameters))
                return;
            var tmp = InternalMJParameters;
        }
        /// <summary>
        /// Taille min des contour internes concernés
        /// </summary>
        public double InternalContourMinSize
        {
            get
            {
                CheckInternalMJParameters();
                return _InternalContourMinSize;
            }
            set
            {
                if (value != _InternalContourMinSize)
                {
                    _InternalContourMinSize = value;
                    // Rebuilds from the four internal fields, which are 0 unless already loaded,
                    // as on the external side.
                    _InternalMJParameters = BuildParameterString(_InternalContourMinSize, _InternalContourMaxSize, _InternalMJLength, _InternalMJLeadOutLength);
                    this.SetProperty<string>(_InternalMJParameters, "InternalMJParameters");
                }
            }
        }
        /// <summary>
        /// Taille max des contours internes concernés
        /// </summary>
        public double InternalContourMaxSize
        {
            get
            {
                CheckInternalMJParameters();
                return _InternalContourMaxSize;
            }
            set
            {
                if (value != _InternalContourMaxSize)
                {
                    _InternalContourMaxSize = value;
                    _InternalMJParameters = BuildParameterString(_InternalContourMinSize, _InternalContourMaxSize, _InternalMJLength, _InternalMJLeadOutLength);
                    this.SetProperty<string>(_InternalMJParameters, "InternalMJParameters");
                }
            }
        }

        /// <summary>
        /// Longueur des micro joints intérieurs
        /// </summary>
        public double InternalMJLength
        {
            get
            {
                CheckInternalMJParameters();
                return _InternalMJLength;
            }
            set
            {
                if (value != _InternalMJLength)
                {
                    _InternalMJLength = value;
                    _InternalMJParameters = BuildParameterString(_InternalContourMinSize, _InternalContourMaxSize, _InternalMJLength, _InternalMJLeadOutLength);
                    this.SetProperty<string>(_InternalMJParameters, "InternalMJParameters");
                }
            }
        }
        /// <summary>
        /// Longueur des LeadOut des micro joints intérieurs
        /// </summary>
        public double InternalMJLeadOutLength
        {
            get
            {
                CheckInternalMJParameters();
                return _InternalMJLeadOutLength;
            }
            set
            {
                if (value != _InternalMJLeadOutLength)
                {
                    _InternalMJLeadOutLength = value;
                    _InternalMJParameters = BuildParameterString(_InternalContourMinSize, _InternalContourMaxSize, _InternalMJLength, _InternalMJLeadOutLength);
                    this.SetProperty<string>(_InternalMJParameters, "InternalMJParameters");
                }
            }
        }

        /// <summary>
        /// LeadOut du micro joint intérieur
        /// </summary>
        public object InternalMJLeadOutModel { get; set; }
        #endregion

        #region Methodes de gestion des paramètres MJ
        /// <summary>
        /// Resets all four outputs to 0, then parses at most the first four '/'-separated items
        /// with the invariant culture. A missing item or one that fails to parse leaves its output
        /// at 0, and extra items are ignored. For example, "5/100/0.8" gives 5, 100, 0.8 and 0, and
        /// "x/2" gives 0, 2, 0 and 0.
        /// </summary>
        private void DecodeParameterString(string Parameters, out double ContourMin, out double ContourMax, out double MJLength, out double LeadOutLength)
        {
            ContourMin = 0.0;
            ContourMax = 0.0;
            MJLength = 0.0;
            LeadOutLength = 0.0;
            // A null or empty string returns all four outputs as 0.
            if (!string.IsNullOrEmpty(Parameters))
            {
                // Split returns at least one item even for a string with no '/', so the first
                // check below always passes.
                var items = Parameters.Split('/');
                if (items.Length > 0)
                    double.TryParse(items[0], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out ContourMin);
                if (items.Length > 1)
                    double.TryParse(items[1], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out ContourMax);
                if (items.Length > 2)
                    double.TryParse(items[2], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out MJLength);
                if (items.Length > 3)
                    double.TryParse(items[3], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out LeadOutLength);
            }
        }
        /// <summary>
        /// Cette méthode retourne une string au format des technologies machines
        /// </summary>
        private string BuildParameterString(double ContourMin, double ContourMax, double MJLength, double LeadOutLength)
        {
            // The "f" format with the invariant number format writes two decimals and a '.'
            // separator. For example, 10, 200, 0.5 and 1 give "10.00/200.00/0.50/1.00". Values
            // with more decimals are rounded in the stored string.
            return string.Format(System.Globalization.CultureInfo.InvariantCulture.NumberFormat, "{0:f}/{1:f}/{2:f}/{3:f}", ContourMin, ContourMax, MJLength, LeadOutLength);
        }
        #endregion
        #endregion
    }
}
