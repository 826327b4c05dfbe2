/*
 * Builds a default-value attribute from a type and an invariant-culture string, converting the
 * text once when the attribute is constructed.
 */
using System;
using System.ComponentModel;

namespace Attributes
{
    internal class ConvertedDefaultValueAttribute : DefaultValueAttribute
    {
        public ConvertedDefaultValueAttribute(Type type, string value) : base(null)
        {
            // If conversion throws, the value stays null from the base constructor.
            try
            {
                if (type == typeof(Version))
                {
                    base.SetValue(new Version(value));
                    return;
                }
                base.SetValue(TypeDescriptor.GetConverter(type).ConvertFromInvariantString(value));
            }
            catch
            {
            }
        }
    }
}
