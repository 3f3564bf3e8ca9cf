/*
 * Empty marker attribute that can be placed once on a property.
 */
using System;

namespace BriteRa.Infrastructure.Utilities.Attributes
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class SearchModifierAttribute : Attribute
    {
    }
}
