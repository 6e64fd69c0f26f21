using System;
using System.ComponentModel;
using System.Reflection;

namespace SupportLib
{
    public static class EnumSupport
    {
        /// <summary>
        /// The value's [Description], or its name when it has none.
        /// </summary>
        public static string GetEnumDescription(Enum value)
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            DescriptionAttribute description = field?.GetCustomAttribute<DescriptionAttribute>();
            return description?.Description ?? value.ToString();
        }
    }
}
