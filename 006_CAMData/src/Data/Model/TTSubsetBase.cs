/*
 * Base class for groups of technology parameters. A derived property calls GetProperty or
 * SetProperty, and CallerMemberName supplies that property's name. Reflection on that property
 * then yields the parameter name (from MachineParameterAttribute, otherwise the property name), an
 * optional alternate name, and a default taken from DefaultValueAttribute. The request is
 * forwarded to the attached ThicknessTechnology. With no Technology attached, reads return
 * default(T) and writes return false.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace CAMData.Data.Model
{
	public class TTSubsetBase
	{
		public ThicknessTechnology Technology { get; set; } = null;

		protected T GetProperty<T>([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
		{
			if (string.IsNullOrEmpty(propertyName) || Technology == null)
				return default(T);

			PropertyInfo prop = GetType().GetProperty(propertyName);
			if (prop == null)
				return default(T);

			var attrs = prop.GetCustomAttributes();
			MachineParameterAttribute attrParameterInfo = attrs.Where(x => x is MachineParameterAttribute).FirstOrDefault() as MachineParameterAttribute;
			DefaultValueAttribute attrDefault = attrs.Where(x => x is DefaultValueAttribute).FirstOrDefault() as DefaultValueAttribute;

			// For a property with no MachineParameterAttribute, the property's own name is the
			// parameter name and there is no alternate name.
			string name = attrParameterInfo != null ? attrParameterInfo.ParameterName : propertyName;
			string alternate = attrParameterInfo != null ? attrParameterInfo.AlternateName : null;
			var dflt = attrDefault != null ? attrDefault.Value : null;

			// The default value is cast to exactly T. A DefaultValue of the wrong type, such as an
			// int on a double property, throws an InvalidCastException here.
			if (typeof(T) == typeof(double))
			{
				double d = dflt == null ? 0.0 : (double)dflt;
				return (T)Convert.ChangeType(Technology.GetParameter(name, alternate, d), typeof(T));
			}
			else if (typeof(T) == typeof(int))
			{
				int d = dflt == null ? 0 : (int)dflt;
				return (T)Convert.ChangeType(Technology.GetParameter(name, alternate, d), typeof(T));
			}
			else if (typeof(T) == typeof(string))
			{
				string d = dflt == null ? "" : (string)dflt;
				return (T)Convert.ChangeType(Technology.GetParameter(name, alternate, d), typeof(T));
			}
			else if (typeof(T) == typeof(bool))
			{
				bool d = dflt != null && (bool)dflt;
				return (T)Convert.ChangeType(Technology.GetParameter(name, alternate, d), typeof(T));
			}
			else if (typeof(T).IsSubclassOf(typeof(Enum)))
			{
				string ds = "";

				if (dflt == null)
					ds = String.Empty;
				else if (Enum.GetUnderlyingType(dflt.GetType()) == typeof(string))
					ds = (string)dflt;
				else if (Enum.GetUnderlyingType(dflt.GetType()) == typeof(int))
					ds = ((int)dflt).ToString();
				string retval = Technology.GetParameter(name, alternate, ds);
				return (T)Enum.Parse(typeof(T), retval);
			}
			else
				throw new InvalidEnumArgumentException("Property defaut value attribute not allowed for custom types");
		}

		protected bool SetProperty<T>(T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
		{
			if (string.IsNullOrEmpty(propertyName) || Technology == null)
				return false;

			PropertyInfo prop = GetType().GetProperty(propertyName);
			if (prop == null)
				return false;

			var attrs = prop.GetCustomAttributes();
			MachineParameterAttribute attrParameterInfo = attrs.Where(x => x is MachineParameterAttribute).FirstOrDefault() as MachineParameterAttribute;

			string name = attrParameterInfo != null ? attrParameterInfo.ParameterName : propertyName;
			string alternate = attrParameterInfo != null ? attrParameterInfo.AlternateName : null;

			// The primary name is tried first. The alternate name is tried only when the first
			// write fails and an alternate name exists.
			bool ok = Technology.SetTechnologyParameter(name, value, 0, -1, null);
			if (!ok && !string.IsNullOrEmpty(alternate))
				ok = Technology.SetTechnologyParameter(alternate, value, 0, -1, null);
			return ok;
		}
	}
}
