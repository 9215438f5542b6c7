/*
 * Builds a runtime Machine from a database machine record by reflecting over its properties and
 * filling each one marked with MachineParameterAttribute from general or technology parameters.
 * LoadMachineFromPOCO makes a new loader, which first builds the name correspondence map and then
 * walks the Machine through LoadParametersIntoObject. That walk recurses into subset objects and
 * into the material dictionary, which fans out into per-material spacing, per-rule and
 * per-rule-per-thickness objects. The current material, rule and thickness are passed down the
 * recursion and pick which technology values are read. Three caches, keyed by type name and
 * property name, hold attribute lookups and are reset at each load.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace CAMData.Data.Model
{
    public class MachineLoader
    {
        /// <summary>
        /// Lists made from the caller's sequences at load time; the materials give the keys of the
        /// material dictionary, and the thicknesses are filtered per material.
        /// </summary>
        List<TMaterial> _Materials;
        List<TThickness> _Thicknesses;

        /// <summary>
        /// Map from type name to property name to the attribute found on it, or null when there is
        /// none, so the absence is remembered too and GetCustomAttribute runs once per type and
        /// property.
        /// </summary>
        Dictionary<string, Dictionary<string, MachineParameterAttribute>> _CacheTypePropertyAttributes;
        Dictionary<string, Dictionary<string, PGSubSetAttribute>> _CacheTypePropertyPGSubSetAttributes;
        Dictionary<string, Dictionary<string, TTSubSetAttribute>> _CacheTypePropertyTTSubSetAttributes;

        /// <summary>
        /// Returns null for a null record. Each call uses a new loader, so no cached attribute
        /// lookups carry over between calls. DBMachine must be set before LoadMachine, because the
        /// correspondence and parameter lookups read it.
        /// </summary>
        public static Machine LoadMachineFromPOCO(TMachine POCOMachine, IEnumerable<TMaterial> Materials, IEnumerable<TThickness> Thicknesses)
        {
            if (POCOMachine == null)
                return null;

            var OMachine = new Machine();
            var ML = new MachineLoader();
            OMachine.DBMachine = POCOMachine;
            ML.LoadMachine(OMachine, Materials, Thicknesses);
            return OMachine;
        }

        private void LoadMachine(Machine Mch, IEnumerable<TMaterial> Materials, IEnumerable<TThickness> Thicknesses)
        {
            // Materialised once because the material loop and the per-material thickness filters
            // enumerate these several times; a null sequence throws here.
            _Materials = Materials.ToList();
            _Thicknesses = Thicknesses.ToList();

            // The loader is always new when this runs, so these checks always take the create
            // path; the Clear branches only matter if LoadMachine is called again on the same
            // loader.
            if (_CacheTypePropertyAttributes == null)
                _CacheTypePropertyAttributes = new Dictionary<string, Dictionary<string, MachineParameterAttribute>>();
            else
                _CacheTypePropertyAttributes.Clear();

            if (_CacheTypePropertyPGSubSetAttributes == null)
                _CacheTypePropertyPGSubSetAttributes = new Dictionary<string, Dictionary<string, PGSubSetAttribute>>();
            else
                _CacheTypePropertyPGSubSetAttributes.Clear();

            if (_CacheTypePropertyTTSubSetAttributes == null)
                _CacheTypePropertyTTSubSetAttributes = new Dictionary<string, Dictionary<string, TTSubSetAttribute>>();
            else
                _CacheTypePropertyTTSubSetAttributes.Clear();

            // Correspondences must exist before parameters load, because the caption lookup in
            // SetPGPropertyValue falls back to them.
            LoadCorrespondences(Mch);
            LoadParametersIntoObject(Mch, Mch, null, null, null);
        }

        private void LoadCorrespondences(Machine Mch)
        {
            if (Mch.Correspondences == null)
                Mch.Correspondences = new Dictionary<string,string>();
            else
                Mch.Correspondences.Clear();

            // Prefix match ignores case because the name is upper-cased first, so "Corresp..." and
            // "CORRESP..." both qualify.
            var ParamCorrespList = Mch.DBMachine.Parameters.Values.Where(x => x.NAME.ToUpper().StartsWith("CORRESP")).ToList();

            foreach (var Par in ParamCorrespList)
            {
                // Strips the seven-character prefix whatever its case, e.g. "CorrespSpeed" gives
                // "Speed". The value is the first stored value if there is one, otherwise the
                // default.
                string ParamName = Par.NAME.Remove(0, 7);
                string ParamValue = Par.DEFAULTVALUE;
                if (Par.Values.Count > 0)
                {
                    ParamValue = Par.Values.First().Value.STRVALUE;
                }
                // The first parameter found for a name wins, and a name mapped to itself is
                // skipped, e.g. "CORRESPX" with value "X" is not added.
                if(!Mch.Correspondences.ContainsKey(ParamName) 
                    && ParamName != ParamValue)
                    Mch.Correspondences.Add(ParamName, ParamValue);
            }
        }

        /// <summary>
        /// Reads the property's DefaultValueAttribute as a string default, then picks a typed
        /// general-parameter getter by the property's type. The enum, double, short, int and bool
        /// branches come first, so UseCaption only takes effect for other property types.
        /// </summary>
        private void SetPGPropertyValue(object Obj, System.Reflection.PropertyInfo property, MachineParameterAttribute attribute, Machine Mch)
        {
            //Leggo il default value dal property corrente della classe dell'oggetto
            DefaultValueAttribute dv = (DefaultValueAttribute)TypeDescriptor.GetProperties(Obj)
                [property.Name].Attributes[typeof(DefaultValueAttribute)];

            if (property.PropertyType.IsEnum)
            {
                try
                {
                    var ParValue = Mch.GetGeneralParameter(attribute.ParameterName, attribute.AlternateName, dv == null ? "" : dv.Value.ToString());
                    // An empty result leaves the enum property unchanged, and a value that does
                    // not parse to the enum is swallowed by the catch.
                    if (!string.IsNullOrEmpty(ParValue))
                        property.SetValue(Obj, Enum.Parse(property.PropertyType, ParValue));
                }
                catch (Exception E) { }
            }
            else if (property.PropertyType == typeof(double))
            {
                double defValue = 0;
                // The default is parsed with the invariant culture, so "0.5" gives 0.5 on any
                // locale; a missing or unparseable default leaves 0, because TryParse sets its out
                // value to 0 on failure.
                double.TryParse(dv == null ? "" : dv.Value.ToString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out defValue);
                property.SetValue(Obj, Mch.GetGeneralParameterAsDouble(attribute.ParameterName, attribute.AlternateName, defValue));
            }
            else if (property.PropertyType == typeof(short))
            {
                short defValue = 0;
                short.TryParse(dv == null ? "" : dv.Value.ToString(), out defValue);
                // The int result is cast to short without a range check, so in the default
                // unchecked context 70000 would become 4464.
                property.SetValue(Obj, (short)Mch.GetGeneralParameterAsInt(attribute.ParameterName, attribute.AlternateName, defValue));
            }
            else if (property.PropertyType == typeof(int))
            {
                int defValue = 0;
                int.TryParse(dv == null ? "" : dv.Value.ToString(), out defValue);
                property.SetValue(Obj, Mch.GetGeneralParameterAsInt(attribute.ParameterName, attribute.AlternateName, defValue));
            }
            else if (property.PropertyType == typeof(bool))
            {
                bool defValue = false;
                // bool.TryParse accepts only "True"/"False" in any case; "1" fails and the default
                // stays false.
                bool.TryParse(dv == null ? "" : dv.Value.ToString(), out defValue);
                property.SetValue(Obj, Mch.GetGeneralParameterAsBool(attribute.ParameterName, attribute.AlternateName, defValue));
            }
            else if (attribute.UseCaption)
            {
                // Lookup order: primary or alternate name directly, then the correspondence of the
                // primary name, and only if the primary has a correspondence, the correspondence
                // of the alternate name.
                var Par = Mch.SearchParameter(attribute.ParameterName, attribute.AlternateName);
                if (Par == null && Mch.Correspondences.ContainsKey(attribute.ParameterName))
                {
                    Par = Mch.SearchParameter(Mch.Correspondences[attribute.ParameterName], "");
                    if (Par == null && Mch.Correspondences.ContainsKey(attribute.AlternateName))
                    {
                        Par = Mch.SearchParameter(Mch.Correspondences[attribute.AlternateName], "");
                    }
                }

                if (Par != null)
                {
                    // Caption choice: current language first, then code "e", then the first
                    // caption of any language; with no captions at all the property keeps its
                    // value.
                    var t = Par.LocalCaptions.Where(x => x.LANGUAGECODE == General.GlobalContext.LanguageCode).FirstOrDefault();
                    if (t == null)
                    {
                        t = Par.LocalCaptions.Where(x => x.LANGUAGECODE == "e").FirstOrDefault();
                    }
                    if (t == null)
                    {
                        t = Par.LocalCaptions.FirstOrDefault();
                    }
                    if (t != null)
                        property.SetValue(Obj, t.CAPTION);
                }
            }
            else
            {
                try
                {
                    // The raw string result is assigned; if the property type cannot take a
                    // string, SetValue throws and the catch leaves the property unchanged.
                    property.SetValue(Obj, Mch.GetGeneralParameter(attribute.ParameterName, attribute.AlternateName, dv == null ? "" : dv.Value.ToString()));
                }
                catch (Exception E) { }
            }
        }

        /// <summary>
        /// Same type dispatch as SetPGPropertyValue, but reads technology parameters keyed by
        /// thickness and rule id, and has no caption branch. A missing rule or thickness is passed
        /// as id -1, which is how the callers ask for values that do not depend on it.
        /// </summary>
        private void SetTTPropertyValue(object Obj, System.Reflection.PropertyInfo property, MachineParameterAttribute attribute, Machine Mch, TMaterial CurrentMaterial, TCutRule CurrentRule, TThickness CurrentThickness)
        {
            //Leggo il default value dal property corrente della classe dell'oggetto
            DefaultValueAttribute dv = (DefaultValueAttribute)TypeDescriptor.GetProperties(Obj)
                [property.Name].Attributes[typeof(DefaultValueAttribute)];

            int IDTHICKNESS = -1;
            int IDRULE = -1;
            if (CurrentRule != null)
                IDRULE = CurrentRule.IDRule;
            if (CurrentThickness != null)
                IDTHICKNESS = CurrentThickness.IDTHICKNESS;

            if (property.PropertyType.IsEnum)
            {
                try
                {
                    var ParValue = Mch.GetTechnologyParameter(attribute.ParameterName, IDTHICKNESS, IDRULE, attribute.AlternateName, dv == null ? "" : dv.Value.ToString());
                    if (!string.IsNullOrEmpty(ParValue))
                        property.SetValue(Obj, Enum.Parse(property.PropertyType, ParValue));
                }
                catch (Exception E) { }
            }
            else if (property.PropertyType == typeof(double))
            {
                double defValue = 0;
                // This overload parses the default with the current culture, unlike the invariant
                // parsing in the general double branch.
                double.TryParse(dv == null ? "" : dv.Value.ToString(), out defValue);
                property.SetValue(Obj, Mch.GetTechnologyParameterAsDouble(attribute.ParameterName, IDTHICKNESS, IDRULE, attribute.AlternateName, defValue));
                return;
            }
            else if (property.PropertyType == typeof(short))
            {
                short defValue = 0;
                short.TryParse(dv == null ? "" : dv.Value.ToString(), out defValue);
                property.SetValue(Obj, (short)Mch.GetTechnologyParameterAsInt(attribute.ParameterName, IDTHICKNESS, IDRULE, attribute.AlternateName, defValue));
                return;
            }
            else if (property.PropertyType == typeof(int))
            {
                int defValue = 0;
                int.TryParse(dv == null ? "" : dv.Value.ToString(), out defValue);
                property.SetValue(Obj, Mch.GetTechnologyParameterAsInt(attribute.ParameterName, IDTHICKNESS, IDRULE, attribute.AlternateName, defValue));
                return;
            }
            else if (property.PropertyType == typeof(bool))
            {
                bool defValue = false;
                bool.TryParse(dv == null ? "" : dv.Value.ToString(), out defValue);
                property.SetValue(Obj, Mch.GetTechnologyParameterAsBool(attribute.ParameterName, IDTHICKNESS, IDRULE, attribute.AlternateName, defValue));
                return;
            }
            else
            {
                try
                {
                    property.SetValue(Obj, Mch.GetTechnologyParameter(attribute.ParameterName, IDTHICKNESS, IDRULE, attribute.AlternateName, dv == null ? "" : dv.Value.ToString()));
                }
                catch (Exception E) { }
            }
        }

        /// <summary>
        /// Creates one ThicknessTechnology per thickness under a rule and loads it with the full
        /// material, rule and thickness context. Back-links are set before loading so the object is
        /// complete when its subsets are built; a thickness key equal to one already added would
        /// make Add throw.
        /// </summary>
        private void LoadTechologyDictionary(RuleTechnology ruleTech, Machine Mch, TMaterial CurrentMaterial, IEnumerable<TThickness> Thicknesses)
        {
            ruleTech.ThicknessesThechnologies = new Dictionary<TThickness, ThicknessTechnology>();

            foreach (var th in Thicknesses)
            {
                var RuleTech = new ThicknessTechnology();

                ruleTech.ThicknessesThechnologies.Add(th, RuleTech);
                RuleTech.CurrentRuleTechnology = ruleTech;
                RuleTech.Thickness = th;
                LoadParametersIntoObject(RuleTech, Mch, CurrentMaterial, ruleTech.Rule, th);
            }
        }

        private void LoadRuleParametersDictionary(MaterialParameters matParams, Machine Mch, TMaterial CurrentMaterial, IEnumerable<TThickness> Thicknesses)
        {
            // Rules are those of the current material; each gets a RuleTechnology loaded with the
            // rule but no thickness, so it reads rule-level values, and then its per-thickness
            // dictionary is filled.
            var Rules = Mch.DBMachine.Rules.Where(x => x.IDMATERIAL == CurrentMaterial.IDMATERIAL);
            matParams.RulesTechnologies = new Dictionary<TCutRule, RuleTechnology>();

            foreach (var rule in Rules)
            {
                var RuleTech = new RuleTechnology();

                matParams.RulesTechnologies.Add(rule, RuleTech);
                RuleTech.CurrentMaterialParameters = matParams;
                RuleTech.Rule = rule;
                LoadParametersIntoObject(RuleTech, Mch, CurrentMaterial, rule, null);
                LoadTechologyDictionary(RuleTech, Mch, CurrentMaterial, Thicknesses);
            }
        }

        /// <summary>
        /// One SpacingParameters per thickness, loaded with material and thickness but no rule, so
        /// rule-linked values inside it are read with rule id -1.
        /// </summary>
        private void LoadSpacingParametersDictionary(MaterialParameters matParams, Machine Mch, TMaterial CurrentMaterial, IEnumerable<TThickness> Thicknesses)
        {
            matParams.SpacingSettings = new Dictionary<TThickness, SpacingParameters>();
            
            foreach (var th in Thicknesses)
            {
                var SpacingSettings = new SpacingParameters();

                matParams.SpacingSettings.Add(th, SpacingSettings);
                SpacingSettings.CurrentMaterialParameters = matParams;
                SpacingSettings.CurrentThickness = th;
                LoadParametersIntoObject(SpacingSettings, Mch, CurrentMaterial, null, th);
            }
        }

        /// <summary>
        /// Builds the material dictionary and assigns it to the property before filling it. Each
        /// material gets its default rule, then spacing and rule objects for its thicknesses.
        /// </summary>
        private void LoadMaterialParametersDictionary(object Obj, System.Reflection.PropertyInfo property, Machine Mch)
        {
            var CutTech = new Dictionary<TMaterial, MaterialParameters>();
            property.SetValue(Obj, CutTech);

            // Upper bound on thickness used when the machine has no geometry.
            var epMax = 10000.0;
            if (Mch.Geometry != null)
            {
                epMax = Mch.Geometry.MaxThickness;
            }

            foreach (var material in _Materials)
            {
                var matParams = new MaterialParameters();

                CutTech.Add(material, matParams);
                matParams.CurrentMachine = Mch;
                matParams.CurrentMaterial = material;
                // Default rule is the one with the lowest IDRule for this material, or null when
                // the material has no rules.
                matParams.DefaultRule = Mch.DBMachine.Rules.Where(x => x.IDMATERIAL == material.IDMATERIAL).OrderBy(x => x.IDRule).FirstOrDefault();

                // Keeps this material's thicknesses that have a value not above epMax, in
                // ascending order; with epMax 20, thicknesses 5, 25 and null leave only 5. The
                // query is lazy and runs again in each loader below.
                var FilterThicknessess = _Thicknesses.Where(x => x.IDMATERIAL == material.IDMATERIAL && x.THICKNESS <= epMax && x.THICKNESS.HasValue).OrderBy(x => x.THICKNESS);

                LoadSpacingParametersDictionary(matParams, Mch, material, FilterThicknessess);
                LoadRuleParametersDictionary(matParams, Mch, material, FilterThicknessess);
            }
        }

        private void LoadTTSubSet(object Obj, System.Reflection.PropertyInfo property, Machine Mch, TMaterial CurrentMaterial, TCutRule CurrentRule, TThickness CurrentThickness)
        {
            // The subset type needs a public parameterless constructor. When the owner is a
            // ThicknessTechnology, a "Technology" property on the subset, if present, is pointed
            // back at it.
            var GS = Activator.CreateInstance(property.PropertyType);
            property.SetValue(Obj, GS);
            if (Obj is ThicknessTechnology)
            {
                var PropT = GS.GetType().GetProperty("Technology");
                if (PropT != null)
                    PropT.SetValue(GS, Obj);
            }

            // The subset is loaded with the same material, rule and thickness as its owner.
            LoadParametersIntoObject(GS, Mch, CurrentMaterial, CurrentRule, CurrentThickness);
        }

        private void LoadPGSubSet(object Obj, System.Reflection.PropertyInfo property, Machine Mch)
        {
            // General subsets get the machine through a "CurrentMachine" property when they have
            // one, and are loaded with no material context, so they can hold further general
            // subsets or a material dictionary.
            var GS = Activator.CreateInstance(property.PropertyType);
            var Prop = GS.GetType().GetProperty("CurrentMachine");
            if (Prop != null)
                Prop.SetValue(GS, Mch);

            property.SetValue(Obj, GS);
            LoadParametersIntoObject(GS, Mch, null, null, null);
        }

        /// <summary>
        /// Fills every public property of Obj. A property with MachineParameterAttribute gets a
        /// value by its linking flags; a property without it may be a subset object or the material
        /// dictionary, and those are created and loaded recursively.
        /// </summary>
        private void LoadParametersIntoObject(object Obj, Machine Mch, TMaterial CurrentMaterial, TCutRule CurrentRule, TThickness CurrentThickness)
        {
            if (Obj == null)
                return;

            var OType = Obj.GetType();
            Dictionary<string, MachineParameterAttribute> PropAttr = null;
            // Cache key is the type's short name, so all instances of one type share the lookups.
            if (!_CacheTypePropertyAttributes.TryGetValue(OType.Name, out PropAttr))
            {
                PropAttr = new Dictionary<string, MachineParameterAttribute>();
                _CacheTypePropertyAttributes.Add(OType.Name, PropAttr);
            }

            foreach (System.Reflection.PropertyInfo Prop in Obj.GetType().GetProperties())
            {
                MachineParameterAttribute Att = null;
                if (!PropAttr.TryGetValue(Prop.Name, out Att))
                {
                    Att = Attribute.GetCustomAttribute(Prop, typeof(MachineParameterAttribute)) as MachineParameterAttribute;
                    PropAttr.Add(Prop.Name, Att);
                }
                if (Att != null)
                {
                    // Properties that are not material-linked always read general values, even
                    // inside a material, rule or thickness object.
                    if (!Att.MaterialLinked)//Se è PG
                    {
                        SetPGPropertyValue(Obj, Prop, Att, Mch);
                    }
                    else if (Att.MaterialLinked && Att.RuleLinked && Att.ThicknessLinked)//Caso di parametro regola sulla lastra -> la spacing delle passate materiale lineare
                    {
                        SetTTPropertyValue(Obj, Prop, Att, Mch, CurrentMaterial, CurrentRule, CurrentThickness);
                    }
                    else if (Att.MaterialLinked && Att.ThicknessLinked && !Att.RuleLinked)//Caso di parametro registrato sulla lastra -> spacing setting
                    {
                        SetTTPropertyValue(Obj, Prop, Att, Mch, CurrentMaterial, null, CurrentThickness);
                    }
                    else//Parametro che vale su ogni spessore -> definito sulla regola 
                    {
                        SetTTPropertyValue(Obj, Prop, Att, Mch, CurrentMaterial, CurrentRule, null);
                    }
                }
                else
                {
                    // Without a material context only general subsets and the material dictionary
                    // are expanded; once inside a material, only technology subsets are. This is
                    // how the two kinds of subset stay apart.
                    if (CurrentMaterial == null)
                    {
                        Dictionary<string, PGSubSetAttribute> PropPGSubSetAttr = null;
                        if (!_CacheTypePropertyPGSubSetAttributes.TryGetValue(OType.Name, out PropPGSubSetAttr))
                        {
                            PropPGSubSetAttr = new Dictionary<string, PGSubSetAttribute>();
                            _CacheTypePropertyPGSubSetAttributes.Add(OType.Name, PropPGSubSetAttr);
                        }

                        PGSubSetAttribute PGSubAtt = null;
                        if (!PropPGSubSetAttr.TryGetValue(Prop.Name, out PGSubAtt))
                        {
                            PGSubAtt = Attribute.GetCustomAttribute(Prop, typeof(PGSubSetAttribute)) as PGSubSetAttribute;
                            PropPGSubSetAttr.Add(Prop.Name, PGSubAtt);
                        }
                        if (PGSubAtt != null)//Caso di proprietà di suddivisione dei parametri
                        {
                            LoadPGSubSet(Obj, Prop, Mch);
                        }
                        else if (Prop.PropertyType == typeof(Dictionary<TMaterial, MaterialParameters>))//Caso dei materiali
                        {
                            LoadMaterialParametersDictionary(Obj, Prop, Mch);
                        }
                    }
                    else
                    {
                        //Caso di proprietà di suddivisione dei parametri
                        Dictionary<string, TTSubSetAttribute> PropTTSubSetAttr = null;
                        if (!_CacheTypePropertyTTSubSetAttributes.TryGetValue(OType.Name, out PropTTSubSetAttr))
                        {
                            PropTTSubSetAttr = new Dictionary<string, TTSubSetAttribute>();
                            _CacheTypePropertyTTSubSetAttributes.Add(OType.Name, PropTTSubSetAttr);
                        }

                        TTSubSetAttribute TTSubAtt = null;
                        if (!PropTTSubSetAttr.TryGetValue(Prop.Name, out TTSubAtt))
                        {
                            TTSubAtt = Attribute.GetCustomAttribute(Prop, typeof(TTSubSetAttribute)) as TTSubSetAttribute;
                            PropTTSubSetAttr.Add(Prop.Name, TTSubAtt);
                        }
                        // Properties with neither attribute are left untouched.
                        if (TTSubAtt != null)
                        {
                            LoadTTSubSet(Obj, Prop, Mch, CurrentMaterial, CurrentRule, CurrentThickness);
                        }
                    }
                }
            }
        }
    }
}
