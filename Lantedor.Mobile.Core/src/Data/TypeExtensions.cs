/*
 * Returns the type's first custom attribute whose type is exactly T, rebuilt from its
 * CustomAttributeData by ToAttribute, or null when there is none; derived attribute types do not
 * match.
 */
using System;
using System.Linq;
using System.Reflection;
using Lantedor.Mobile.Core.Helpers;

namespace Lantedor.Mobile.Core.Data
{
    public static class TypeExtensions
    {
        public static T GetCustomTypeAttribute<T>(this Type type) where T : Attribute {
            var attributes = type.GetTypeInfo().CustomAttributes.Where (attr => attr.AttributeType == typeof(T)).ToArray();
            if (attributes.Any()) {
                 return attributes.First().ToAttribute() as T;
            }
            return null;
        }
    }
}
