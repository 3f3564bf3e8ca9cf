/*
 * Reads and writes public properties by name through reflection on the object's runtime type. A
 * null object yields null or does nothing.
 */
using System.Linq.Expressions;
using System.Reflection;

namespace BriteRa.Infrastructure.Utilities.Extensions
{
    public static class ObjectExtensions
    {
        public static T GetPropertyValue<T>(this object obj, string propName) where T : class
        {
            if (obj == null) return null;

            // A value that is not a T comes back as null, the same as for a missing property.
            return obj.GetPropertyValue(propName) as T;
        }

        public static object GetPropertyValue(this object obj, string propName)
        {
            if (obj == null)
                return null;

            return obj.GetType().GetProperty(propName)?.GetValue(obj, null);
        }

        public static void SetPropertyValue(this object obj, string propName, object value)
        {
            if (obj == null) return;

            var objType = obj.GetType();
            var propInfo = objType.GetProperty(propName);
            // An unknown property name leaves propInfo null, so this call throws
            // NullReferenceException.
            propInfo.SetValue(obj, value);
        }


    }
}
