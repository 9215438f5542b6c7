namespace UnfoldFileFormat
{
    using System;
    using System.ComponentModel;
    using System.Reflection;

    /// <summary> Display helpers for enum values.
    /// </summary>
    public static class EnumExtender
    {
        /// <summary> The Description of the value when it has one, else its name.</summary>
        /// <param name="value">Enum value.</param>
        public static string GetDisplayName(this Enum value)
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            DescriptionAttribute attribute = field == null ? null : field.GetCustomAttribute<DescriptionAttribute>();
            return attribute != null ? attribute.Description : value.ToString();
        }
    }
}
