/*
 * Reflects over a type's public static fields and returns the values typed as, or directly derived
 * from, the requested type.
 */
using System.Reflection;

namespace Lantedor.Mobile.Core.Services;

internal sealed class StaticPropertiesValueProvider : IStaticPropertiesValueProvider
{
    public IEnumerable<TStaticPropertyType> GetAll<TStaticPropertyType>(Type from)
    {
        // A field whose type derives two levels down is excluded, since only BaseType is compared.
        return from.GetFields(BindingFlags.Static | BindingFlags.Public)
            .Where(fieldInfo => fieldInfo.FieldType == typeof(TStaticPropertyType)
             || fieldInfo.FieldType.BaseType == typeof(TStaticPropertyType))
            .Select(fieldInfo => (TStaticPropertyType)fieldInfo.GetValue(null)!)
            .ToList();
    }
}
