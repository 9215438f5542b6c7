/*
 * Holds lead-in and lead-out settings, several of them serialized strings mirrored by parsed
 * objects: LIOE, LIOEA, LIOI and LIOIA with LIOParameters, the triangle string with
 * LIOTriangleParameters and the hollow string with LIOHollowParameters. Setting a string parses it
 * into a new settings object and also stores the raw text through SetProperty. Once a settings
 * object exists, the string getter returns that object's ToString instead of the stored value, so
 * changes made to the object show up in the string. Plain numeric and boolean properties store
 * directly through the inherited GetProperty and SetProperty.
 */
using CAMData.CAMTrajectory;
using Dapper.Contrib.Extensions;
using System.ComponentModel.DataAnnotations.Schema;

namespace CAMData.Data.Model
{
    public class TechLIO : TTSubsetBase
    {
        [MachineParameter("LIOE", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public string LIOE
        {
            // Returns the cached object's serialization when there is one; for example, if LIOE is
            // set and LIOESettings is then edited, LIOE returns the edited form, while the value
            // passed to SetProperty stays the earlier text until LIOE is set again.
            get
            {
                if (_LIOESettings != null)
                    return LIOESettings.ToString();
                return GetProperty<string>();
            }
            // The parsed object is built before the raw string is stored, so if the LIOParameters
            // constructor throws, SetProperty is not reached and the stored text stays unchanged.
            set
            {
                LIOESettings = new LIOParameters(value);
                SetProperty(value);
            }
        }

        private LIOParameters _LIOESettings = null;
        /// <summary>
        /// Assigning null here makes the LIOE getter fall back to the stored string; in the code
        /// shown, only this setter and the LIOE setter fill the cache.
        /// </summary>
        public LIOParameters LIOESettings
        {
            get
            {
                if (_LIOESettings == null)
                {
                    string s = LIOE;

                }
                return _LIOESettings;
            }
            set { _LIOESettings = value; }
        }

        /// <summary>
        /// Same string-and-object pairing as LIOE, under the LIOEA key with its own LIOEASettings
        /// cache.
        /// </summary>
        [MachineParameter("LIOEA", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public string LIOEA
        {
            get
            {
                if (_LIOEASettings != null)
                    return LIOEASettings.ToString();
                return GetProperty<string>();
            }
            set
            {
                LIOEASettings = new LIOParameters(value);
                SetProperty(value);
            }
        }

        private LIOParameters _LIOEASettings = null;
        public LIOParameters LIOEASettings
        {
            get
            {
                if (_LIOEASettings == null)
                {
                    string s = LIOEA;
                }
                return _LIOEASettings;
            }
            set { _LIOEASettings = value; }
        }



        /// <summary>
        /// ExternalOverlap and InternalOverlap are plain numeric values with no parsed object
        /// behind them.
        /// </summary>
        [MachineParameter("LIORE", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public double ExternalOverlap
        {
            get { return GetProperty<double>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// Internal counterpart of LIOE; its setter writes the _LIOISettings field directly, which
        /// has the same effect as going through LIOISettings because that setter only assigns.
        /// </summary>
        [MachineParameter("LIOI", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public string LIOI
        {
            get
            {
                if (_LIOISettings != null)
                    return LIOISettings.ToString();
                return GetProperty<string>();
            }
            set
            {
                _LIOISettings = new LIOParameters(value);
                SetProperty(value);
            }
        }

        private LIOParameters _LIOISettings = null;
        public LIOParameters LIOISettings
        {
            get
            {
                if (_LIOISettings == null)
                {
                    string s = this.LIOI;
                }
                return _LIOISettings;
            }
            set { _LIOISettings = value; }
        }

        /// <summary>
        /// Same pairing again, under the LIOIA key.
        /// </summary>
        [MachineParameter("LIOIA", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public string LIOIA
        {
            get
            {
                if (_LIOIASettings != null)
                    return LIOIASettings.ToString();
                return GetProperty<string>();
            }
            set
            {
                LIOIASettings = new LIOParameters(value);
                SetProperty(value);
            }
        }

        private LIOParameters _LIOIASettings = null;
        public LIOParameters LIOIASettings
        {
            get
            {
                if (_LIOIASettings == null)
                {
                    string s = LIOIA;
                }
                return _LIOIASettings;
            }
            set { _LIOIASettings = value; }
        }

        [MachineParameter("LIORI", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public double InternalOverlap
        {
            get { return GetProperty<double>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// Protection diameter and width are stored as separate numbers under LIODP and LIOLP.
        /// </summary>
        [MachineParameter("LIODP", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public double ProtectionDiameter
        {
            get { return GetProperty<double>(); }
            set { SetProperty(value); }
        }

        [MachineParameter("LIOLP", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public double ProtectionWidth
        {
            get { return GetProperty<double>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// Parsed by LIOTriangleParameters rather than LIOParameters, but kept in step with
        /// TriangleSettings the same way as the LIOE pair.
        /// </summary>
        [MachineParameter("LIOT", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public string LeadInTriangleSettings
        {
            get
            {
                if (_TriangleSettings != null)
                    return TriangleSettings.ToString();
                return GetProperty<string>();
            }
            set
            {
                TriangleSettings = new LIOTriangleParameters(value);
                SetProperty(value);
            }
        }

        private LIOTriangleParameters _TriangleSettings = null;
        public LIOTriangleParameters TriangleSettings
        {
            get
            {
                if (_TriangleSettings == null)
                {
                    string s = LeadInTriangleSettings;
                }
                return _TriangleSettings;
            }
            set { _TriangleSettings = value; }
        }

        /// <summary>
        /// Hollow lead-in text paired with LIOHollowParameters; the getter and setter follow the
        /// same cache rule as the other string settings.
        /// </summary>
        [MachineParameter("LEADINHOLLOW", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public string LeadInHollowSettings
        {
            get
            {
                if (_HollowSettings != null)
                    return HollowSettings.ToString();
                return GetProperty<string>();
            }
            set
            {
                HollowSettings = new LIOHollowParameters(value);
                SetProperty(value);
            }
        }
        private LIOHollowParameters _HollowSettings = null;
        public LIOHollowParameters HollowSettings
        {
            get
            {
                if (_HollowSettings == null)
                {
                    string s = LeadInTriangleSettings;
                }
                return _HollowSettings;
            }
            set { _HollowSettings = value; }
        }



        /// <summary>
        /// DoSeparatedPiercing and SeparatedPercingPct are stored independently; nothing here ties
        /// the percentage to the flag being on.
        /// </summary>
        [MachineParameter("SEPPERCLEADIN", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public bool DoSeparatedPiercing
        {
            get { return GetProperty<bool>(); }
            set { SetProperty(value); }
        }

        [MachineParameter("SEPPERCLEADINPCT", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public double SeparatedPercingPct
        {
            get { return GetProperty<double>(); }
            set { SetProperty(value); }
        }
    }
}
