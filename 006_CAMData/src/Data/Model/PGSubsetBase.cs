/*
 * Base class for parameter groups whose properties are stored as named machine parameters instead
 * of fields. Each property accessor calls GetProperty or SetProperty. These use the caller's
 * member name to find the property by reflection, read its MachineParameter and DefaultValue
 * attributes, and then work through CurrentMachine. With UseCaption set, the value is the
 * localized caption of a machine parameter found by name, alternate name or the machine's
 * Correspondences map. Otherwise it is a general parameter, read with typed getters and written
 * with SetGeneralParameter.
 */
using IxreZa;
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace CAMData.Data.Model
{
    /// <summary>
    /// Marker attribute with no members or behaviour of its own.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class PGSubSetAttribute : Attribute
    {
    }

    /// <summary>
    /// Derived classes supply only attributed properties. CurrentMachine must be assigned before
    /// any of them is read.
    /// </summary>
    public class PGSubsetBase
    {
        /// <summary>
        /// Machine courante
        /// </summary>
        public virtual Machine CurrentMachine { get; set; }

        /// <summary>
        /// propertyName comes from CallerMemberName, so calling this inside a property getter
        /// resolves that property without a string literal.
        /// </summary>
        protected T GetProperty<T>([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (string.IsNullOrEmpty(propertyName))
                return default(T);
            // Resolves the property on the runtime type, so attributes declared on a derived class
            // are found.
            System.Reflection.PropertyInfo pi = GetType().GetProperty(propertyName);

            if (pi == null) return default(T);

            var attrList = pi.GetCustomAttributes();
            MachineParameterAttribute mpa = attrList.Where(x => x is MachineParameterAttribute).FirstOrDefault() as MachineParameterAttribute;
            DefaultValueAttribute defaultValue = attrList.Where(x => x is DefaultValueAttribute).FirstOrDefault() as DefaultValueAttribute;

            // Without a MachineParameter attribute, the property name itself is used as the
            // parameter name and there is no alternate.
            string PName = mpa != null ? mpa.ParameterName :  propertyName;
            string AltName = mpa != null ? mpa.AlternateName : null;
            bool UseCaption =  mpa != null ? mpa.UseCaption : false;
            // The DefaultValue attribute's object is kept boxed. Each typed branch below unboxes
            // it to the property's type.
            object defaultVar = defaultValue != null ? defaultValue.Value : null;

            if (UseCaption)
            {
                // Caption lookup order: ParameterName or AlternateName first, then the
                // Correspondences entry for ParameterName, and then the one for AlternateName.
                var paramData = this.CurrentMachine.SearchParameter(mpa.ParameterName, mpa.AlternateName);
                if (paramData == null)
                {
                    if (this.CurrentMachine.Correspondences.ContainsKey(mpa.ParameterName))
                    {
                        paramData = this.CurrentMachine.SearchParameter(this.CurrentMachine.Correspondences[mpa.ParameterName], "");
                        if(paramData==null && this.CurrentMachine.Correspondences.ContainsKey(mpa.AlternateName))
                            paramData = this.CurrentMachine.SearchParameter(this.CurrentMachine.Correspondences[mpa.AlternateName], "");
                    };
                    
                };
                if (paramData != null)
                {
                    // Caption language fallback: the current context language, then "e", then the
                    // first caption in the list.
                    var paramCaption = paramData.LocalCaptions.Where(x => x.LANGUAGECODE == CAMData.General.GlobalContext.LanguageCode).FirstOrDefault();
                    if(paramCaption == null)
                        paramCaption = paramData.LocalCaptions.Where(x => x.LANGUAGECODE == "e").FirstOrDefault();
                    if (paramCaption == null)
                        paramCaption = paramData.LocalCaptions[0];
                    if(paramCaption != null)
                        return (T)Convert.ChangeType(paramCaption.CAPTION, typeof(T));
                    else return default(T);
                }
                else return default(T);

            }
            else
            {
                // Each supported type gets its own typed getter and a default of the same type,
                // which is 0, 0, "", false or the attribute value.
                if (typeof(T) == typeof(double))
                {
                    // The default must be boxed as a double, as with DefaultValue(4000d). An int
                    // literal such as DefaultValue(5) would fail this unboxing cast.
                    double def = defaultVar == null ? 0 : (double)defaultVar;
                    return (T)Convert.ChangeType(this.CurrentMachine.GetGeneralParameterAsDouble(PName, AltName, def), typeof(T));

                }
                else if (typeof(T) == typeof(int))
                {
                    // Properties typed short, such as XSortDirection, call GetProperty<int> and
                    // cast the result, because short has no branch of its own.
                    int def = defaultVar == null ? 0 : (int)defaultVar;
                    return (T)Convert.ChangeType(this.CurrentMachine.GetGeneralParameterAsInt(PName, AltName, def), typeof(T));
                }
                else if (typeof(T) == typeof(string))
                {
                    // A default that is not a string becomes null through the as cast, so
                    // ProgramNameIncrement declares its default as the string "1".
                    string def = defaultVar == null ? "" : defaultVar as string;
                    return (T)Convert.ChangeType(this.CurrentMachine.GetGeneralParameter(PName, AltName, def), typeof(T));
                }
                else if (typeof(T) == typeof(bool))
                {
                    bool def = defaultVar == null ? false : (bool)defaultVar;
                    return (T)Convert.ChangeType(this.CurrentMachine.GetGeneralParameterAsBool(PName, AltName, def), typeof(T));
                }
                else if (typeof(T).IsSubclassOf(typeof(Enum)))
                {
                    // For enums the default is passed as text: either the string itself or the
                    // underlying int written as digits.
                    string def = "";
                    if (defaultVar == null) def = string.Empty;
                    else if (defaultVar is string) def = defaultVar as string;
                    else if(Enum.GetUnderlyingType(defaultVar.GetType()) == typeof(int)) def = ((int)defaultVar).ToString();
                    
                    var ret = this.CurrentMachine.GetGeneralParameter(PName, AltName, def);
                    // Enum.Parse accepts a member name or a numeric string and throws on any other
                    // text.
                    return (T)Enum.Parse(typeof(T), ret);


                }
                else
                    throw new System.ComponentModel.InvalidEnumArgumentException("Property defaut value attribute not allowed for custom types");

            }

        }

        /// <summary>
        /// Returns false when there is no caller name, no machine or no such property. In the value
        /// branch it returns whatever SetGeneralParameter reports.
        /// </summary>
        protected bool SetProperty<T>(T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // Unlike GetProperty, a missing CurrentMachine is reported as false here rather than
            // reached.
            if (string.IsNullOrEmpty(propertyName) || this.CurrentMachine == null)
                return false;
            System.Reflection.PropertyInfo pi = GetType().GetProperty(propertyName);

            if (pi == null) return false;

            var attrList = pi.GetCustomAttributes();
            MachineParameterAttribute mpa = attrList.Where(x => x is MachineParameterAttribute).FirstOrDefault() as MachineParameterAttribute;

            string PName =mpa != null ?  mpa.ParameterName : propertyName;
            string AltName = mpa != null ? mpa.AlternateName : null;
            // The parameter name and caption flag are resolved the same way as in GetProperty.
            bool UseCaption = mpa != null ? mpa.UseCaption : false;

            bool result = false;

            // Case  machine parameter
            if (UseCaption)
            {
                 // Same three-step search as in GetProperty, so reads and writes hit the same
                 // parameter.
                 var paramData = this.CurrentMachine.SearchParameter(mpa.ParameterName, mpa.AlternateName);
                if (paramData == null)
                {
                    if(this.CurrentMachine.Correspondences.ContainsKey(mpa.ParameterName))
                    {
                        // First search by Parameter Group
                        paramData = this.CurrentMachine.SearchParameter(this.CurrentMachine.Correspondences[mpa.ParameterName], "");
                        // Second search by Parameter Name
                        if(paramData==null && this.CurrentMachine.Correspondences.ContainsKey(mpa.AlternateName))
                            paramData = this.CurrentMachine.SearchParameter(this.CurrentMachine.Correspondences[mpa.AlternateName], "");
                    };
                    
                };
                if(paramData != null)
                {
                    // Writes always target the current language. There is no fallback to "e" or
                    // the first caption, so a missing caption is added for this language.
                    var paramCaption = paramData.LocalCaptions.Where(x => x.LANGUAGECODE == CAMData.General.GlobalContext.LanguageCode).FirstOrDefault();
                    if (paramCaption != null)
                        paramCaption.CAPTION = Convert.ToString ( value);
                    else
                    {
                        paramCaption = new TParameterCaption()
                        {
                            IDPARAMETER = paramData.IDPARAMETER,
                            LANGUAGECODE = CAMData.General.GlobalContext.LanguageCode,
                            CAPTION = Convert.ToString ( value),
                        };
                        paramData.LocalCaptions.Add(paramCaption);
                    }
                    result = true;
                }
                else throw new System.ComponentModel.InvalidEnumArgumentException("Parameter " + mpa.ParameterName + " not found!");
            }
            // Case global parameter
            else
            {
                // The value is written under the primary name first, and under the alternate name
                // only if that write reports failure and an alternate exists.
                result = this.CurrentMachine.SetGeneralParameter(PName, value);
                if (!result && !string.IsNullOrEmpty(AltName))
                    result = this.CurrentMachine.SetGeneralParameter(AltName, value);
            }
            return result;
        }
    }
}
