/*
 * Wraps a database machine record and reads and writes its named parameters as strings, with typed
 * int, double and bool views on top. The public constructor needs DBMachine set first. It then
 * builds the correspondence table from parameters whose names start with CORRESP. Next it creates
 * every PGSubSet property object by reflection, with its CurrentMachine pointed back here. Last it
 * builds one MaterialParameters per material. Lookups by name go through SearchParameter, which
 * tries the name, an alternate name and then a correspondence. Writers encode values with
 * ConvertValue, add or update entries in DBMachine.Parameters, and flag them with ChangeTracking
 * states.
 */
using Dapper.Contrib.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace CAMData.Data.Model
{
    /// <summary>
    /// Represents a production machine and relative settings.
    /// </summary>
    public class Machine : PGSubsetBase
    {
        ////////////////////////////////////
        ///// Properties Grid Subsets /////
        //////////////////////////////////
        [PGSubSet]
        public ProgramParameters ProgrammingSettings { get; set; }

        /// <summary>
        /// Every property marked PGSubSet, like this one, is filled with a fresh instance of its
        /// declared type by InitializePG during the public constructor. A Machine built through the
        /// internal constructor alone leaves them null.
        /// </summary>
        [PGSubSet]
        public MachineGeometry Geometry { get; set; }

        [PGSubSet]
        public HeadsConfiguration HeadsSetup { get; set; }

        [PGSubSet]
        public RepositioningParameters RepositioningSettings { get; set; }

        [PGSubSet]
        public ClampParameters ClampSettings { get; set; }

        [PGSubSet]
        public TrajectoryParameters TrajectorySettings { get; set; }

        [PGSubSet]
        public SpeedAndTimeParameters SpeedAndTimeSettings { get; set; }

        [PGSubSet]
        public MachineCosts CostsSettings { get; set; }

        [PGSubSet]
        public ChamferParameters ChamferSettings { get; set; }

        /// <summary>
        /// Creates a new instance of the Machine class and sets itself as the current machine.
        /// </summary>
        internal Machine()
        {
            // Machine derives from PGSubsetBase itself, so it points its own inherited
            // CurrentMachine at itself. InitializePG later gives each subset object the same link.
            CurrentMachine = this;
        }

        /// <summary>
        /// Creates a new instance of the Machine class setting DBMachine to the passed one.
        /// </summary>
        /// <param name="dbMachine"></param>
        public Machine(TMachine dbMachine, IEnumerable<TMaterial> Materials, IEnumerable<TThickness> Thicknesses) : this()
        {
            // LoadCorrespondences reads DBMachine.Parameters, so DBMachine has to be assigned
            // before it runs. With a null dbMachine that call throws a NullReferenceException.
            DBMachine = dbMachine;
            LoadCorrespondences();
            InitializePG();
            // A null Materials makes the foreach in InitializeTT throw. A null Thicknesses throws
            // as soon as the first material is processed.
            InitializeTT(Materials, Thicknesses);
        }

        /// <summary>
        /// Maps a parameter name, stripped of its CORRESP prefix, to the name of another parameter.
        /// SearchParameter tries that other name when nothing is stored under the requested name or
        /// its alternate.
        /// </summary>
        public Dictionary<string, string> Correspondences = new Dictionary<string, string>();

        /// <summary>
        /// Rebuilds Correspondences from the current DBMachine.Parameters, so a later call drops
        /// mappings whose CORRESP parameters are gone.
        /// </summary>
        private void LoadCorrespondences()
        {
            // The field is public and may have been set to null. Otherwise the existing dictionary
            // is cleared in place, so anything holding a reference to it sees the rebuilt
            // contents.
            if(Correspondences == null)
            {
                Correspondences = new Dictionary<string, string>();
            }
            else
            {
                Correspondences.Clear();
            }
            // The name is upper-cased before the prefix test, so corresp and Corresp prefixes
            // qualify too. ToList takes a snapshot before the loop.
            var pars = DBMachine.Parameters.Values.Where(x => x.NAME.ToUpper().StartsWith("CORRESP")).ToList();
            foreach (var par in pars)
            {
                // Removes the seven characters of the prefix and keeps the rest in its stored
                // case: a parameter named CORRESPFEED yields the key FEED.
                var str = par.NAME.Remove(0, 7);
                var value = par.DEFAULTVALUE;
                // The mapped name is the parameter's DEFAULTVALUE unless it has stored values. In
                // that case the first entry's STRVALUE wins, even when it is empty.
                if(par.Values.Count > 0)
                {
                    value = par.Values.First().Value.STRVALUE;
                }
                // The first CORRESP parameter for a key is kept and later ones are ignored. A name
                // mapped to itself is skipped, since it would only repeat the direct lookup
                // SearchParameter has already made.
                if(!Correspondences.ContainsKey(str) && str != value)
                {
                    Correspondences.Add(str, value);
                }
            }
        }

        /////---------Subsets Initialization----------/////
        private void InitializePG()
        {
            // Reflects over the public properties of the runtime type, so PGSubSet properties
            // declared in a subclass are filled too. The indexer and the plain properties carry no
            // such attribute and are passed over.
            var props = GetType().GetProperties();
            foreach (var prop in props)
            {
                // FirstOrDefault gives null for any property without a PGSubSetAttribute, and that
                // property is left untouched.
                var Attrs = prop.GetCustomAttributes().Where(x => x is PGSubSetAttribute).Select(x => x as PGSubSetAttribute).FirstOrDefault();
                if (Attrs != null)
                {
                    // Activator.CreateInstance needs a public parameterless constructor on the
                    // property type. Without one it throws, and construction of the Machine fails.
                    var obj = Activator.CreateInstance(prop.PropertyType);
                    // Subsets deriving from PGSubsetBase are linked back to this machine before
                    // being assigned. Objects of any other type are set without a link.
                    if (obj is PGSubsetBase)
                    {
                        (obj as PGSubsetBase).CurrentMachine = this;
                    }
                    // Whatever the property held before is replaced by the new object.
                    prop.SetValue(this, obj, null);
                }
            }
        }

        /////---------Technology Initialization----------/////
        private void InitializeTT(IEnumerable<TMaterial> Materials, IEnumerable<TThickness> Thicknesses)
        {
            // Replaces any earlier Technology table with one MaterialParameters per material,
            // keyed by the material objects passed in. A material equal to one already added makes
            // Dictionary.Add throw.
            Technology = new Dictionary<TMaterial, MaterialParameters>();
            foreach (var material in Materials)
            {
                // The thickness filter is a deferred LINQ query matched on IDMATERIAL and
                // evaluated whenever it is enumerated. A material with no thicknesses gets an
                // empty sequence rather than null.
                Technology.Add(material, new MaterialParameters(this, material, Thicknesses.Where(x => x.IDMATERIAL == material.IDMATERIAL)));
            }
        }

        /////---------Public Shortcut Properties----------/////
        public TMachine DBMachine { get; set; }
        /// <summary>
        /// Gives an empty string, not null, when no DBMachine is attached.
        /// </summary>
        public string Name { get { return DBMachine != null ? DBMachine.NAME : ""; } }

        /// <summary>
        /// Passes straight through to EXPORTFILTER. With no DBMachine the getter gives an empty
        /// string and an assigned value is discarded. ImportConfigurationPath and ExportPath below
        /// behave the same way on IMPORTFILTER and EXPORTPATH.
        /// </summary>
        public string PostProcessorPath
        {
            get { return DBMachine != null ? DBMachine.EXPORTFILTER : ""; }
            set
            {
                if(DBMachine != null)
                    DBMachine.EXPORTFILTER = value;
            }
        }
        public string ImportConfigurationPath
        {
            get { return DBMachine != null ? DBMachine.IMPORTFILTER : ""; }
            set
            {
                if(DBMachine != null)
                    DBMachine.IMPORTFILTER = value;
            }
        }
        public string ExportPath
        {
            get { return DBMachine != null ? DBMachine.EXPORTPATH : ""; }
            set
            {
                if (DBMachine != null)
                    DBMachine.EXPORTPATH = value;
            }
        }

        /// <summary>
        /// Unlike the string shortcuts above, this gives null rather than an empty list when no
        /// DBMachine is attached.
        /// </summary>
        public IList<TPostProcessor> Files { get { return DBMachine != null ? DBMachine.PostProcessorFiles : null; } }


        /////---------Machine General Parameters----------/////
        // These values are not interdependent with the production rule

        [MachineParameter("TECH1", UseCaption = true)] public string Technology1 { get { return GetProperty<string>(); } set { SetProperty(value); } }
        /// <summary>
        /// Technology1, Technology2 and MachineGroup have no backing field here; their values go
        /// through the inherited GetProperty and SetProperty helpers.
        /// </summary>
        [MachineParameter("TECH2", UseCaption = true)] public string Technology2 { get { return GetProperty<string>(); } set { SetProperty(value); } }
        /// <summary>
        /// DefaultValueAttribute only records -1 as metadata; it does not assign that value to the
        /// property by itself.
        /// </summary>
        [MachineParameter("MACHINEGROUP")][System.ComponentModel.DefaultValue(-1)] public int MachineGroup { get { return GetProperty<int>(); } set { SetProperty(value); } }

        /// <summary>
        /// Reading an unknown name gives an empty string through GetGeneralParameter. Assigning
        /// null changes nothing, because SetGeneralParameter does nothing for a null value.
        /// </summary>
        public string this[string ParameterName]
        {
            get { return GetGeneralParameter(ParameterName); }
            set { SetGeneralParameter(ParameterName, value); }
        }



        /////---------Technology Dependent Values----------/////
        // There's a production rule for each material/thickness combination but there are also more generic rules (not related to the thickness or the material of the panel)
        public Dictionary<TMaterial, MaterialParameters> Technology { get; set; }



        /////--------------------Methods--------------------/////

        /// <summary>
        /// Returns the parameter specified by the name. Alternatively searches it by the default name.
        /// If the parameter is not found in the DataBase returns null.
        /// </summary>
        /// <param name="Name">The name of the parameter to be retrieved.</param>
        /// <param name="AlternateName">The default name of the parameter to be searched if the passed one fails.</param>
        /// <returns>The retrieved parameter.</returns>
        protected internal TParameter SearchParameter(string Name, string AlternateName = "")
        {
            // Lookup order is Name, then AlternateName, then one correspondence: Name's if
            // Correspondences has it, otherwise AlternateName's. Suppose nothing is stored as FEED
            // or SPEED and Correspondences maps FEED to VEL. Then SearchParameter("FEED", "SPEED")
            // returns the VEL parameter, or null if VEL is absent too. DBMachine is dereferenced
            // without a check, so it must be set.
            TParameter Par = null;
            // A key that exists but holds a null parameter is treated like a missing key, so the
            // fallbacks still run.
            if(!DBMachine.Parameters.TryGetValue(Name, out Par) || Par == null)
            {
                if (Par == null && !string.IsNullOrEmpty(AlternateName))
                {
                    DBMachine.Parameters.TryGetValue(AlternateName, out Par);
                }
                if (Par == null)
                {
                    // A correspondence target is looked up directly and not mapped again, so a
                    // chain of mappings resolves only one step.
                    if(Correspondences.ContainsKey(Name))
                    {
                        DBMachine.Parameters.TryGetValue(Correspondences[Name], out Par);
                    }
                    else if(!string.IsNullOrEmpty(AlternateName) && Correspondences.ContainsKey(AlternateName))
                    {
                        DBMachine.Parameters.TryGetValue(Correspondences[AlternateName], out Par);
                    }
                }
            }
            return Par;
        }

        /// <summary>
        /// Encodes a value as the text stored in the parameter tables. Null and empty strings
        /// become an empty string, ints become plain invariant digits, and bools become 1 or 0. The
        /// typed bool readers accept only 1 as true.
        /// </summary>
        private string ConvertValue(object Value)
        {
            string ret = "";
            if (Value != null)
            {
                if(Value is string)
                {
                    if(!string.IsNullOrEmpty((string)Value))
                        ret = (string)Value;
                }
                else if(Value is int)
                {
                    // The d format with the invariant culture gives bare digits with a leading
                    // minus when negative, such as -12, whatever the current culture.
                    ret = ((int)Value).ToString("d", CultureInfo.InvariantCulture);
                }
                else if(Value is double)
                {
                    // Doubles are written in fixed-point form in the invariant culture, with at
                    // least two decimals as before, so their full precision is kept.
                    ret = ((double)Value).ToString("0.00##############", CultureInfo.InvariantCulture);
                }
                else if(Value is bool)
                {
                    if((bool)Value)
                    {
                        ret = "1";
                    }
                    else
                    {
                        ret = "0";
                    }
                }
                else
                {
                    // Any other type falls back to its own ToString. Float or decimal values
                    // therefore follow the current culture and may carry a decimal comma, unlike
                    // the double branch, and enums come out as their names.
                    ret = Value.ToString();
                }
            }            
            return ret;
        }

        /// <summary>
        /// Retrieves a machine general parameter (not related to the Material/Thickness/Rule production rule).
        /// If the parameter is not found an empty string will be returned.
        /// </summary>
        /// <param name="Name">The parameter default name.</param>
        /// <returns>The retrieved parameter value.</returns>
        public string GetGeneralParameter(string Name, string AlternateName = null, string DefaultValue = null, System.IO.StreamWriter sw = null)
        {
            // The result is built in steps. It starts from DefaultValue when that is non-empty, is
            // replaced by the found parameter's DEFAULTVALUE, and then by the first stored
            // STRVALUE if that is non-empty. A found parameter therefore overrides the caller's
            // default even when its own DEFAULTVALUE is empty or null, and in that case the method
            // returns that empty or null text.
            string Value = "";
            string SearchedItem = null;
            if (!string.IsNullOrEmpty(DefaultValue))
            {
                Value = DefaultValue;
            }
            // Without a DBMachine no lookup is made, and the caller's default or an empty string
            // is returned.
            if (DBMachine != null)
            {
                TParameter Parameter = SearchParameter(Name, AlternateName);
                if (Parameter != null)
                {
                    Value = Parameter.DEFAULTVALUE;
                    if (Parameter.Values.Count > 0)
                    {
                        // An empty stored STRVALUE does not override the value here.
                        // GetTechnologyParameter, by contrast, takes an unlinked parameter's first
                        // stored value even when it is empty.
                        if (!string.IsNullOrEmpty(Parameter.Values.First().Value.STRVALUE))
                        {
                            Value = Parameter.Values.First().Value.STRVALUE;
                        }
                    }
                }
            }
            // With a writer, each lookup appends one tab-separated line. The fields are machine
            // id, 0 for thickness, Name, AlternateName, DefaultValue, Name's correspondence target
            // or an empty string, and 0 for rule. Null arguments print as empty fields, so
            // GetGeneralParameter("FEED", sw: w) on machine 5 writes 5, 0, FEED, three empty
            // fields and 0.
            if(sw != null)
            {
                SearchedItem = "";
                if(Correspondences.ContainsKey(Name))
                {
                    SearchedItem = Correspondences[Name];
                }
                sw.WriteLine(string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}", DBMachine.IDMACHINE, 0, Name, AlternateName, DefaultValue, SearchedItem, 0));
            }
            return Value;
        }

        /// <summary>
        /// Retrieves a machine general parameter (not related to the Material/Thickness/Rule production rule) as an int.
        /// If the parameter is not found the default value is returned.
        /// </summary>
        /// <param name="Name">The parameter default name.</param>
        /// <param name="DefaultValue">The Default value of the parameter.</param>
        /// <returns>The retrieved parameter value as an int.</returns>
        public int GetGeneralParameterAsInt(string Name, string AlternateName = null, int DefaultValue = 0, System.IO.StreamWriter sw = null)
        {
            int Value = DefaultValue;
            // DefaultValue is also handed down as text, so a missing parameter comes back as that
            // text and parses to the same number.
            string ret = GetGeneralParameter(Name, AlternateName, DefaultValue.ToString(), sw);
            if(!string.IsNullOrEmpty(ret))
            {
                // int.TryParse uses the current culture and sets Value to 0 on failure rather than
                // keeping DefaultValue, so stored text 12.5 or abc yields 0. Only an empty result
                // skips parsing and keeps DefaultValue.
                int.TryParse(ret, out Value);
            }
            return Value;
        }

        /// <summary>
        /// Retrieves a machine general parameter (not related to the Material/Thickness/Rule production rule) as a double.
        /// If the parameter is not found the default value is returned.
        /// </summary>
        /// <param name="Name">The parameter default name.</param>
        /// <param name="DefaultValue">The Default value of the parameter.</param>
        /// <returns>The retrieved parameter value as a double.</returns>
        public double GetGeneralParameterAsDouble(string Name, string AlternateName = null, double DefaultValue = 0, System.IO.StreamWriter sw = null)
        {
            double Value = DefaultValue;
            // The default is written with the invariant culture so that the invariant parse below
            // reads it back, whatever the regional settings.
            string ret = GetGeneralParameter(Name, AlternateName, DefaultValue.ToString(CultureInfo.InvariantCulture), sw);
            if (!string.IsNullOrEmpty(ret))
            {
                // NumberStyles.Any with the invariant culture accepts a point as decimal
                // separator, signs, exponents and a comma as thousands separator. So 1.25E2 gives
                // 125 and 1,5 gives 15, not 1.5. Text that fails to parse leaves Value at 0, not
                // DefaultValue.
                double.TryParse(ret, NumberStyles.Any , CultureInfo.InvariantCulture ,out Value);
            }
            return Value;
        }

        /// <summary>
        /// Retrieves a machine general parameter (not related to the Material/Thickness/Rule production rule) as a bool.
        /// If the parameter is not found the default value is returned.
        /// </summary>
        /// <param name="Name">The parameter default name.</param>
        /// <param name="DefaultValue">The Default value of the parameter.</param>
        /// <returns>The retrieved parameter value as a bool.</returns>
        public bool GetGeneralParameterAsBool(string Name, string AlternateName = null, bool DefaultValue = false, System.IO.StreamWriter sw = null)
        {
            bool Value = DefaultValue;
            // The default is encoded the way ConvertValue encodes bools, so a missing parameter
            // returns it unchanged.
            string DefVal = "0";
            if(DefaultValue)
            {
                DefVal = "1";
            }
            string ret = GetGeneralParameter(Name, AlternateName, DefVal, sw);
            if (!string.IsNullOrEmpty(ret))
            {
                // Only the exact text 1 counts as true. Stored values such as true, TRUE, 2 or 1.0
                // all read as false, and only an empty result keeps DefaultValue.
                if(ret == "1")
                {
                    Value = true;
                }
                else
                {
                    Value = false;
                }
            }
            return Value;
        }

        /// <summary>
        /// Returns a thickness/rule dependent technology parameter as a string.
        /// If the parameter is not found returns an empty string.
        /// </summary>
        /// <param name="Name">The parameter name.</param>
        /// <param name="IDThickness">The thickness of the panel.</param>
        /// <param name="IDRule">The production rule of the panel.</param>
        /// <returns>The requested parameter.</returns>
        public string GetTechnologyParameter(string Name, int IDThickness, int IDRule = 0, string AlternateName = null, string DefaultValue = null, System.IO.StreamWriter sw = null)
        {
            // Starts like GetGeneralParameter, but once a parameter is found the value depends on
            // its link. An unlinked parameter takes its first stored value. A linked
            // ProductionRule parameter takes the entry for the (IDThickness, IDRule) pair, and a
            // linked GenericRule parameter takes the material entry for that pair. A linked
            // parameter with no entry for the pair yields its DEFAULTVALUE, not the caller's
            // default, and no other rule is tried.
            string Value = "";
            string SearchedItem = null;
            if (!string.IsNullOrEmpty(DefaultValue))
            {
                Value = DefaultValue;
            }
            if (DBMachine != null)
            {
                TParameter Parameter = SearchParameter(Name, AlternateName);
                if (Parameter != null)
                {
                    Value = Parameter.DEFAULTVALUE;
                    // For an unlinked parameter, IDThickness and IDRule play no part in choosing
                    // the value.
                    if (Parameter.MATERIALLINKED == false && Parameter.Values.Count > 0)
                    {
                        Value = Parameter.Values.First().Value.STRVALUE;
                    }
                    else if (Parameter.MATERIALLINKED == true)
                    {
                        if (Parameter.LINKTYPE == (short)CAMData.LinkType.ProductionRule)
                        {
                            var tmpPar = new TParameterValue();
                            // Tuple equality compares the items, so a fresh key (12, 2) finds the
                            // entry stored under (12, 2). On a miss TryGetValue resets tmpPar to
                            // null and discards the placeholder instance, which is what the null
                            // test below relies on.
                            Parameter.Values.TryGetValue(new Tuple<int?, int?>(IDThickness, IDRule), out tmpPar);
                            if (tmpPar != null)
                            {
                                Value = tmpPar.STRVALUE;
                            }
                        }
                        else if (Parameter.LINKTYPE == (short)CAMData.LinkType.GenericRule)
                        {
                            // For GenericRule parameters the IDThickness argument is read as a
                            // material id. This matches the (IDMaterial, IDRule) keys
                            // SetMaterialParameter writes into ParameterMaterialValues, so reading
                            // material 7 means passing 7 as IDThickness.
                            var IDMaterial = IDThickness;
                            var tmpPar = new TParameterMaterialValue();
                            Parameter.ParameterMaterialValues.TryGetValue(new Tuple<int?, int?>(IDMaterial, IDRule), out tmpPar);
                            if (tmpPar != null)
                            {
                                Value = tmpPar.STRVALUE;
                            }
                        }                        
                    }
                }
            }
            if (sw != null)
            {
                SearchedItem = "";
                if(Correspondences.ContainsKey(Name))
                {
                    SearchedItem = Correspondences[Name];
                }
                // Same seven-column trace line as GetGeneralParameter, but with the actual
                // IDThickness and IDRule in the second and last columns.
                sw.WriteLine(string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}", DBMachine.IDMACHINE, IDThickness, Name, AlternateName, DefaultValue, SearchedItem, IDRule));
            }
            return Value;
        }

        /// <summary>
        /// Returns a thickness/rule dependent technology parameter as an int.
        /// If the parameter is not found returns the passed default value.
        /// </summary>
        /// <param name="Name">The parameter name.</param>
        /// <param name="IDThickness">The thickness of the panel.</param>
        /// <param name="IDRule">The production rule of the panel.</param>
        /// <param name="DefaultValue">The default value returned if the passed parameter is not found.</param>
        /// <returns>The requested parameter.</returns>
        public int GetTechnologyParameterAsInt(string Name, int IDThickness, int IDRule = 0, string AlternateName = null, int DefaultValue = 0, System.IO.StreamWriter sw = null)
        {
            int Value = DefaultValue;
            // Same default round-trip and parse rule as GetGeneralParameterAsInt: unparsable text
            // yields 0, and an empty result keeps DefaultValue.
            string ret = GetTechnologyParameter(Name, IDThickness, IDRule, AlternateName, DefaultValue.ToString(), sw);
            if (!string.IsNullOrEmpty(ret))
            {
                int.TryParse(ret, out Value);
            }
            return Value;
        }
        
        /// <summary>
        /// Returns a thickness/rule dependent technology parameter as a double.
        /// If the parameter is not found returns the passed default value.
        /// </summary>
        /// <param name="Name">The parameter name.</param>
        /// <param name="IDThickness">The thickness of the panel.</param>
        /// <param name="IDRule">The production rule of the panel.</param>
        /// <param name="DefaultValue">The default value returned if the passed parameter is not found.</param>
        /// <returns>The requested parameter.</returns>
        public double GetTechnologyParameterAsDouble(string Name, int IDThickness, int IDRule = 0, string AlternateName = null, double DefaultValue = 0, System.IO.StreamWriter sw = null)
        {
            double Value = DefaultValue;
            // Take SetTechnologyParameter("X", 3.5, 12, 2) on a machine without X. Afterwards this
            // returns 3.5 for ("X", 12, 2), because the stored text is 3.50. For ("X", 12, 1) it
            // returns DefaultValue, because the new parameter's DEFAULTVALUE is an empty string.
            string ret = GetTechnologyParameter(Name, IDThickness, IDRule, AlternateName, DefaultValue.ToString(CultureInfo.InvariantCulture), sw);
            if (!string.IsNullOrEmpty(ret))
            {
                double.TryParse(ret, NumberStyles.Any, CultureInfo.InvariantCulture, out Value);
            }
            return Value;
        }

        /// <summary>
        /// Returns a thickness/rule dependent technology parameter as a bool.
        /// If the parameter is not found returns the passed default value.
        /// </summary>
        /// <param name="Name">The parameter name.</param>
        /// <param name="IDThickness">The thickness of the panel.</param>
        /// <param name="IDRule">The production rule of the panel.</param>
        /// <param name="DefaultValue">The default value returned if the passed parameter is not found.</param>
        /// <returns>The requested parameter.</returns>
        public bool GetTechnologyParameterAsBool(string Name, int IDThickness, int IDRule = 0, string AlternateName = null, bool DefaultValue = false, System.IO.StreamWriter sw = null)
        {
            bool Value = DefaultValue;
            string DefVal = "0";
            if (DefaultValue)
            {
                DefVal = "1";
            }
            // Uses the same 1 or 0 convention as GetGeneralParameterAsBool. After
            // SetMaterialParameter("Y", true, 7, 1), calling this with ("Y", 7, 1) gives true,
            // since the GenericRule entry under (7, 1) holds 1.
            string ret = GetTechnologyParameter(Name, IDThickness, IDRule, AlternateName, DefVal, sw);
            if (!string.IsNullOrEmpty(ret))
            {
                if (ret == "1")
                {
                    Value = true;
                }
                else
                {
                    Value = false;
                }
            }
            return Value;
        }
        
        //////////////////--------------------SETTING FUNCTIONS------------------------///////////////////

        //---------------------General Parameters---------------------//
        public bool SetGeneralParameter(string Name, object Value, object DefaultValue = null)
        {
            // Converts Value with ConvertValue, then updates the entry GetGeneralParameter reads
            // or creates the parameter. A null Value changes nothing and returns false; any other
            // value returns true. DefaultValue is used only when a new parameter is created, and
            // an existing DEFAULTVALUE is left as it is. SearchParameter and the new entries
            // dereference DBMachine, so it must be set.
            bool ret = false;

            // The empty alternate name leaves only Name and its correspondence to try. An existing
            // parameter reached through a correspondence is updated in place rather than
            // duplicated under Name.
            TParameter Parameter = SearchParameter(Name, "");
            string Val = "";
            string DefVal = "";
            if (Value != null)
            {
                Val = ConvertValue(Value);
            }
            if (DefaultValue != null)
            {
                DefVal = ConvertValue(DefaultValue);
            }
            if (Value != null)
            {
                if (Parameter != null)
                {
                    // Whether Values is null or empty, it gets one entry under the (null, null)
                    // key, the key used for values independent of thickness and rule.
                    if (Parameter.Values == null)
                    {
                        Parameter.Values = new Dictionary<Tuple<int?, int?>, TParameterValue>();
                        Parameter.Values.Add(new Tuple<int?, int?>(null, null),
                                                                new TParameterValue() {
                                                                    IDMACHINE = DBMachine.IDMACHINE,
                                                                    IDPARAMETER = Parameter.IDPARAMETER,
                                                                    QUALITY = 0,
                                                                    IDTHICKNESS = 0,
                                                                    STRVALUE = Val,
                                                                    CurrentState = ChangeTracking.EntityState.Added
                        });
                    }
                    else if (Parameter.Values.Count == 0)
                    {
                        Parameter.Values.Add(new Tuple<int?, int?>(null, null),
                                                                new TParameterValue() {
                                                                    IDMACHINE = DBMachine.IDMACHINE,
                                                                    IDPARAMETER = Parameter.IDPARAMETER,
                                                                    QUALITY = 0,
                                                                    IDTHICKNESS = 0,
                                                                    STRVALUE = Val,
                                                                    CurrentState = ChangeTracking.EntityState.Added
                        });
                    }
                    else
                    {
                        // ElementAt(0) is the entry enumerated first, the same one
                        // GetGeneralParameter reads through First(), so writes land where reads
                        // look. MATERIALLINKED is not consulted here.
                        var pv = Parameter.Values.ElementAt(0).Value;
                        if (pv == null)
                        {
                            // A null value object cannot be updated, so the dictionary is emptied
                            // and rebuilt with a single fresh (null, null) entry; any other
                            // entries are dropped along with it.
                            Parameter.Values.Clear();
                            Parameter.Values.Add(new Tuple<int?, int?>(null, null),
                                                                    new TParameterValue()
                                                                    {
                                                                        IDMACHINE = DBMachine.IDMACHINE,
                                                                        IDPARAMETER = Parameter.IDPARAMETER,
                                                                        QUALITY = 0,
                                                                        IDTHICKNESS = 0,
                                                                        STRVALUE = Val,
                                                                        CurrentState = ChangeTracking.EntityState.Added
                            });
                        }
                        else
                        {
                            // The existing value keeps its key and object identity; only its text
                            // changes and it is flagged Modified.
                            pv.STRVALUE = Val;
                            pv.CurrentState = ChangeTracking.EntityState.Modified;
                        }
                    }
                    // An Added parameter keeps that flag, since overwriting it with Modified would
                    // lose the mark that it is new. Any other state becomes Modified because one
                    // of its values changed.
                    if (Parameter.CurrentState != ChangeTracking.EntityState.Added)
                    {
                        Parameter.CurrentState = ChangeTracking.EntityState.Modified;
                    }
                }
                else
                {
                    // With no stored parameter, a new unlinked ProductionRule parameter is built,
                    // with DefVal as its default and one (null, null) value, both flagged Added.
                    // It is stored under Name, so the next lookup of Name finds it directly.
                    Parameter = new TParameter()
                    {
                        IDMACHINE = DBMachine.IDMACHINE,
                        NAME = Name,
                        MATERIALLINKED = false,
                        LINKTYPE = (short)CAMData.LinkType.ProductionRule,
                        DEFAULTVALUE = DefVal,
                        CurrentState = ChangeTracking.EntityState.Added
                    };
                    Parameter.Values = new Dictionary<Tuple<int?, int?>, TParameterValue>();
                    Parameter.Values.Add(new Tuple<int?, int?>(null, null), 
                                                            new TParameterValue() {
                                                                IDMACHINE = DBMachine.IDMACHINE,
                                                                IDPARAMETER = Parameter.IDPARAMETER,
                                                                QUALITY = 0,
                                                                IDTHICKNESS = 0,
                                                                STRVALUE = Val,
                                                                CurrentState = ChangeTracking.EntityState.Added
                    });
                    DBMachine.Parameters.Add(Name, Parameter);
                }
                ret = true;                
            }
            return ret;
        }

        //---------------------Technology---------------------//
        /// <summary>
        /// Attempts to modify the value of the passed parameter with the given one.
        /// If the passed parameter is not found create a new one.
        /// </summary>
        /// <param name="Name"></param>
        /// <param name="Value"></param>
        /// <returns></returns>
        internal bool SetTechnologyParameter(string Name, object Value, int IDThickness, short IDRule = 0, object DefaultValue = null)
        {
            // On an unlinked parameter the thickness and rule are ignored, and the single (null,
            // null) entry is created or updated as in SetGeneralParameter. On a linked one the
            // entry under (IDThickness, IDRule) is created or updated, with QUALITY set to IDRule
            // and IDTHICKNESS to IDThickness. A missing parameter is created linked as a
            // ProductionRule parameter. A null Value returns false with no change.
            bool ret = false;

            TParameter Parameter = SearchParameter(Name, "");
            string Val = "";
            string DefVal = "";
            if(Value != null)
            {
                Val = ConvertValue(Value);
            }
            if(DefaultValue != null)
            {
                DefVal = ConvertValue(DefaultValue);
            }
            bool ValuesNoMaterial = false;
            if (Value != null)
            {
                if (Parameter != null)
                {
                    // ValuesNoMaterial is worked out once here and used in every branch below to
                    // pick between the (null, null) key and the (IDThickness, IDRule) key.
                    ValuesNoMaterial = Parameter.MATERIALLINKED == false;
                    if(Parameter.Values == null)
                    {
                        Parameter.Values = new Dictionary<Tuple<int?, int?>, TParameterValue>();
                        if(ValuesNoMaterial)
                        {
                            Parameter.Values.Add(new Tuple<int?, int?>(null, null),
                                                                    new TParameterValue()
                                                                    {
                                                                        IDMACHINE = DBMachine.IDMACHINE,
                                                                        IDPARAMETER = Parameter.IDPARAMETER,
                                                                        QUALITY = 0,
                                                                        IDTHICKNESS = 0,
                                                                        STRVALUE = Val,
                                                                        CurrentState = ChangeTracking.EntityState.Added
                            });
                        }
                        else
                        {
                            Parameter.Values.Add(new Tuple<int?, int?>(IDThickness, IDRule),
                                                                        new TParameterValue()
                                                                        {
                                                                            IDMACHINE = DBMachine.IDMACHINE,
                                                                            IDPARAMETER = Parameter.IDPARAMETER,
                                                                            QUALITY = IDRule,
                                                                            IDTHICKNESS = IDThickness,
                                                                            STRVALUE = Val,
                                                                            CurrentState = ChangeTracking.EntityState.Added
                            });
                        }
                    }
                    else if(Parameter.Values.Count == 0)
                    {
                        if (ValuesNoMaterial)
                        {
                            Parameter.Values.Add(new Tuple<int?, int?>(null, null),
                                                                    new TParameterValue()
                                                                    {
                                                                        IDMACHINE = DBMachine.IDMACHINE,
                                                                        IDPARAMETER = Parameter.IDPARAMETER,
                                                                        QUALITY = 0,
                                                                        IDTHICKNESS = 0,
                                                                        STRVALUE = Val,
                                                                        CurrentState = ChangeTracking.EntityState.Added
                            });
                        }
                        else
                        {
                            Parameter.Values.Add(new Tuple<int?, int?>(IDThickness, IDRule),
                                                                        new TParameterValue()
                                                                        {
                                                                            IDMACHINE = DBMachine.IDMACHINE,
                                                                            IDPARAMETER = Parameter.IDPARAMETER,
                                                                            QUALITY = IDRule,
                                                                            IDTHICKNESS = IDThickness,
                                                                            STRVALUE = Val,
                                                                            CurrentState = ChangeTracking.EntityState.Added
                            });
                        }
                    }
                    else
                    {
                        TParameterValue pv = null;
                        // For a linked parameter only the exact pair is touched. Writing (12, 2)
                        // leaves (12, 1) alone, and an absent (12, 2) entry is added.
                        if (Parameter.MATERIALLINKED == true)
                        {
                            pv = null;
                            Parameter.Values.TryGetValue(new Tuple<int?, int?>(IDThickness, IDRule), out pv);
                        }
                        else
                        {
                            if(Parameter.Values.Count > 0)
                                pv = Parameter.Values.First().Value;
                        }
                        if (pv == null)
                        {
                            if(ValuesNoMaterial)
                            {
                                Parameter.Values.Add(new Tuple<int?, int?>(null, null),
                                                                        new TParameterValue()
                                                                        {
                                                                            IDMACHINE = DBMachine.IDMACHINE,
                                                                            IDPARAMETER = Parameter.IDPARAMETER,
                                                                            QUALITY = 0,
                                                                            IDTHICKNESS = 0,
                                                                            STRVALUE = Val,
                                                                            CurrentState = ChangeTracking.EntityState.Added
                                });
                            }
                            else
                            {
                                Parameter.Values.Add(new Tuple<int?, int?>(IDThickness, IDRule),
                                                                            new TParameterValue()
                                                                            {
                                                                                IDMACHINE = DBMachine.IDMACHINE,
                                                                                IDPARAMETER = Parameter.IDPARAMETER,
                                                                                QUALITY = IDRule,
                                                                                IDTHICKNESS = IDThickness,
                                                                                STRVALUE = Val,
                                                                                CurrentState = ChangeTracking.EntityState.Added
                                });
                            }
                        }
                        else
                        {
                            pv.STRVALUE = Val;
                            pv.CurrentState = ChangeTracking.EntityState.Modified;
                        }
                    }
                    if (Parameter.CurrentState != ChangeTracking.EntityState.Added)
                    {
                        Parameter.CurrentState = ChangeTracking.EntityState.Modified;
                    }
                }
                else
                {
                    // A new technology parameter is linked and of type ProductionRule, so
                    // GetTechnologyParameter reads it back from Values with the same (IDThickness,
                    // IDRule) pair.
                    Parameter = new TParameter()
                    {
                        IDMACHINE = DBMachine.IDMACHINE,
                        NAME = Name,
                        MATERIALLINKED = true,
                        LINKTYPE = (short)CAMData.LinkType.ProductionRule,
                        DEFAULTVALUE = DefVal,
                        CurrentState = ChangeTracking.EntityState.Added
                    };
                    Parameter.Values = new Dictionary<Tuple<int?, int?>, TParameterValue>();
                    Parameter.Values.Add(new Tuple<int?, int?>(IDThickness, IDRule),
                                                                new TParameterValue()
                                                                {
                                                                    IDMACHINE = DBMachine.IDMACHINE,
                                                                    QUALITY = IDRule,
                                                                    IDTHICKNESS = IDThickness,
                                                                    STRVALUE = Val,
                                                                    CurrentState = ChangeTracking.EntityState.Added
                    });
                    DBMachine.Parameters.Add(Name, Parameter);
                }
                ret = true;                
            }
            return ret;
        }

        //---------------------Materials---------------------//
        /// <summary>
        /// Attempts to modify the material parameter with the passed Name with the given value.
        /// If the passed parameter is not found create a new one.
        /// </summary>
        /// <param name="Name"></param>
        /// <param name="Value"></param>
        /// <param name="IDMaterial"></param>
        /// <param name="IDRule"></param>
        /// <returns></returns>
        internal bool SetMaterialParameter(string Name, object Value, int IDMaterial, int IDRule = 0, object DefaultValue = null)
        {
            // Follows the pattern of SetTechnologyParameter, but works on ParameterMaterialValues
            // keyed by (IDMaterial, IDRule), which GetTechnologyParameter reads for GenericRule
            // parameters. An existing ProductionRule parameter is rejected with an exception
            // before anything is changed. A missing parameter is created linked and of type
            // GenericRule.
            bool ret = false;

            TParameter Parameter = SearchParameter(Name, "");
            string Val = "";
            string DefVal = "";
            if (Value != null)
            {
                Val = ConvertValue(Value);
            }
            if (DefaultValue != null)
            {
                DefVal = ConvertValue(DefaultValue);
            }
            bool ValuesNoMaterial = false;
            if (Value != null)
            {
                if (Parameter != null)
                {
                    ValuesNoMaterial = Parameter.MATERIALLINKED == false;
                    // The check runs only for an existing parameter when Value is not null; a null
                    // Value returns false even for a ProductionRule parameter.
                    if(Parameter.LINKTYPE == (int)CAMData.LinkType.ProductionRule)
                    {
                        throw new Exception("Invalid parameter: " + Name + " expected as material parameter");
                    }
                    if (Parameter.ParameterMaterialValues == null)
                    {
                        Parameter.ParameterMaterialValues = new Dictionary<Tuple<int?, int?>, TParameterMaterialValue>();
                        if(ValuesNoMaterial)
                        {
                            Parameter.ParameterMaterialValues.Add(new Tuple<int?, int?>(null, null),
                                                                    new TParameterMaterialValue()
                                                                    {
                                                                        IDMACHINE = DBMachine.IDMACHINE,
                                                                        IDPARAMETER = Parameter.IDPARAMETER,
                                                                        QUALITY = 0,
                                                                        IDMATERIAL = 0,
                                                                        STRVALUE = Val,
                                                                        CurrentState = ChangeTracking.EntityState.Added
                            });
                        }
                        else
                        {
                            // QUALITY is a byte here, so in an unchecked context only the low byte
                            // of IDRule is kept, 258 becoming 2, while the dictionary key keeps
                            // the full 258.
                            Parameter.ParameterMaterialValues.Add(new Tuple<int?, int?>(IDMaterial, IDRule),
                                                                    new TParameterMaterialValue()
                                                                    {
                                                                        IDMACHINE = DBMachine.IDMACHINE,
                                                                        IDPARAMETER = Parameter.IDPARAMETER,
                                                                        QUALITY = (byte)IDRule,
                                                                        IDMATERIAL = IDMaterial,
                                                                        STRVALUE = Val,
                                                                        CurrentState = ChangeTracking.EntityState.Added
                            });
                        }
                    }
                    else if(Parameter.ParameterMaterialValues.Count == 0)
                    {
                        if (ValuesNoMaterial)
                        {
                            Parameter.ParameterMaterialValues.Add(new Tuple<int?, int?>(null, null),
                                                                    new TParameterMaterialValue()
                                                                    {
                                                                        IDMACHINE = DBMachine.IDMACHINE,
                                                                        IDPARAMETER = Parameter.IDPARAMETER,
                                                                        QUALITY = 0,
                                                                        IDMATERIAL = 0,
                                                                        STRVALUE = Val,
                                                                        CurrentState = ChangeTracking.EntityState.Added
                            });
                        }
                        else
                        {
                            Parameter.ParameterMaterialValues.Add(new Tuple<int?, int?>(IDMaterial, IDRule),
                                                                    new TParameterMaterialValue()
                                                                    {
                                                                        IDMACHINE = DBMachine.IDMACHINE,
                                                                        IDPARAMETER = Parameter.IDPARAMETER,
                                                                        QUALITY = (byte)IDRule,
                                                                        IDMATERIAL = IDMaterial,
                                                                        STRVALUE = Val,
                                                                        CurrentState = ChangeTracking.EntityState.Added
                            });
                        }
                    }
                    else
                    {
                        TParameterMaterialValue pv = null;
                        // As in SetTechnologyParameter, a linked parameter updates only the exact
                        // (IDMaterial, IDRule) entry and an unlinked one updates its first entry.
                        if (Parameter.MATERIALLINKED == true)
                        {
                            pv = null;
                            Parameter.ParameterMaterialValues.TryGetValue(new Tuple<int?, int?>(IDMaterial, IDRule), out pv);
                        }
                        else
                        {
                            if(Parameter.ParameterMaterialValues.Count > 0)
                                pv = Parameter.ParameterMaterialValues.First().Value;
                        }
                        if (pv == null)
                        {
                            if(ValuesNoMaterial)
                            {
                                Parameter.ParameterMaterialValues.Add(new Tuple<int?, int?>(null, null),
                                                                        new TParameterMaterialValue()
                                                                        {
                                                                            IDMACHINE = DBMachine.IDMACHINE,
                                                                            IDPARAMETER = Parameter.IDPARAMETER,
                                                                            QUALITY = 0,
                                                                            IDMATERIAL = 0,
                                                                            STRVALUE = Val,
                                                                            CurrentState = ChangeTracking.EntityState.Added
                                });
                            }
                            else
                            {
                                Parameter.ParameterMaterialValues.Add(new Tuple<int?, int?>(IDMaterial, IDRule),
                                                                        new TParameterMaterialValue()
                                                                        {
                                                                            IDMACHINE = DBMachine.IDMACHINE,
                                                                            IDPARAMETER = Parameter.IDPARAMETER,
                                                                            QUALITY = (byte)IDRule,
                                                                            IDMATERIAL = IDMaterial,
                                                                            STRVALUE = Val,
                                                                            CurrentState = ChangeTracking.EntityState.Added
                                });
                            }
                        }
                        else
                        {
                            pv.STRVALUE = Val;
                            pv.CurrentState = ChangeTracking.EntityState.Modified;
                        }
                    }
                    if (Parameter.CurrentState != ChangeTracking.EntityState.Added)
                    {
                        Parameter.CurrentState = ChangeTracking.EntityState.Modified;
                    }
                }
                else
                {
                    // The GenericRule link type is what lets GetTechnologyParameter find this
                    // value. Called with the material id in the thickness position and the same
                    // rule, it looks up the (IDMaterial, IDRule) entry created below.
                    Parameter = new TParameter()
                    {
                        IDMACHINE = DBMachine.IDMACHINE,
                        NAME = Name,
                        MATERIALLINKED = true,
                        LINKTYPE = (short)CAMData.LinkType.GenericRule,
                        DEFAULTVALUE = DefVal,
                        CurrentState = ChangeTracking.EntityState.Added
                    };
                    Parameter.ParameterMaterialValues = new Dictionary<Tuple<int?, int?>, TParameterMaterialValue>();
                    Parameter.ParameterMaterialValues.Add(new Tuple<int?, int?>(IDMaterial, IDRule),
                                                            new TParameterMaterialValue()
                                                            {
                                                                IDMACHINE = DBMachine.IDMACHINE,
                                                                QUALITY = (byte)IDRule,
                                                                IDMATERIAL = IDMaterial,
                                                                STRVALUE = Val,
                                                                CurrentState = ChangeTracking.EntityState.Added
                    });
                    DBMachine.Parameters.Add(Name, Parameter);
                }
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// Removes the passed parameter from the current machine Parameters collection.
        /// </summary>
        /// <param name="Name"></param>
        /// <returns></returns>
        public bool RemoveParameter(string Name)
        {
            // Returns true whenever DBMachine is set and Name is not in TParameter.StandardNames,
            // whether or not such a parameter existed. A standard name or a missing DBMachine
            // gives false and changes nothing.
            bool ret = false;
            if (DBMachine != null && !TParameter.StandardNames.Contains(Name))
            {
                TParameter Parameter = SearchParameter(Name, "");
                // Dictionary.Remove on a missing key just returns false, so an unknown name does
                // not throw.
                DBMachine.Parameters.Remove(Name);
                // A parameter still flagged Added is just dropped from the dictionary. Any other
                // is flagged Deleted and kept in RemovedParameters, so it stays reachable after
                // leaving Parameters.
                if(Parameter != null && Parameter.CurrentState != ChangeTracking.EntityState.Added)
                {
                    Parameter.CurrentState = ChangeTracking.EntityState.Deleted;
                    DBMachine.RemovedParameters.Add(Parameter);
                }
                ret = true;
            }
            return ret;
        }
    }
}
