/*
 * Turns reflection's CustomAttributeData back into a live Attribute. The constructor arguments are
 * converted and passed to Activator.CreateInstance, and then each named field or property argument
 * is assigned on the new object.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;

namespace Lantedor.Mobile.Core.Helpers
{
    public static class CustomAttributeDataExtension
    {
        public static Attribute ToAttribute(this CustomAttributeData data)
        {
            var args = data.ConstructorArguments.Select(ToValue);
            var attribute = Activator.CreateInstance(data.AttributeType, args.ToArray()) as Attribute;

            foreach (var namedArg in data.NamedArguments)
            {
                if (namedArg.IsField)
                {
                    var field = data.AttributeType.GetRuntimeField(namedArg.MemberName);
                    // A named argument whose field or property cannot be found at runtime is
                    // skipped without error.
                    if (field != null)
                    {
                        field.SetValue(attribute, ToValue(namedArg.TypedValue));
                    }
                }
                else
                {
                    var property = data.AttributeType.GetRuntimeProperty(namedArg.MemberName);
                    if (property != null)
                    {
                        property.SetValue(attribute, ToValue(namedArg.TypedValue));
                    }
                }
            }

            return attribute;
        }

        private static object ToValue(CustomAttributeTypedArgument arg)
        {
            // An array argument arrives as a ReadOnlyCollection of typed arguments, while a scalar
            // is returned as stored. Example: a string[] holding "a" and "b" becomes a new
            // string[2], with each element converted recursively.
            var items = arg.Value as ReadOnlyCollection<CustomAttributeTypedArgument>;
            if (items == null)
            {
                return arg.Value;
            }

            var array = Array.CreateInstance(arg.ArgumentType.GetElementType(), items.Count);
            for (int i = 0; i < items.Count; i++)
            {
                array.SetValue(ToValue(items[i]), i);
            }
            return array;
        }
    }
}
