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
            var attribs = fieldInfo.GetCustomAttributes(typeof(DescriptionAttribute), true);
            return attribs.Length == 0 ? value.ToString() : ((DescriptionAttribute)attribs[0]).Description;
        }
    }
}
