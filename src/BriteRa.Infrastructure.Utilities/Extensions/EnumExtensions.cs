using System;
using System.ComponentModel;

namespace BriteRa.Infrastructure.Utilities.Extensions
{
    public static class EnumExtensions
    {
        public static string GetEnumDescription(this Enum value)
        {
            Type type = value.GetType();
            System.Reflection.FieldInfo fieldInfo = type.GetField(value.ToString());
            // A combination of flags or an undefined value has no field of its own and keeps its name.
            var attribs = fieldInfo?.GetCustomAttributes(typeof(DescriptionAttribute), true) ?? Array.Empty<object>();
            return attribs.Length == 0 ? value.ToString() : ((DescriptionAttribute)attribs[0]).Description;
        }
    }
}
