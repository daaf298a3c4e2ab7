/*
 * Returns the name of the property selected by a lambda such as x => x.Name.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace Lantedor.Mobile.Core.Helpers
{
    public class ReflectionHelper<T>
    {
        #region Methods
        #region Public
        public static string GetPropertyName<TValue>(Expression<Func<T, TValue>> propertySelector) {
            var memberExpression = propertySelector.Body as MemberExpression;
            // A field, a method call, or a body wrapped in a conversion (a value-type property
            // selected as object) throws ArgumentException.
            if (memberExpression == null) {
                throw new ArgumentException("propertySelector");
            }

            var prop = memberExpression.Member as PropertyInfo;

            if (prop == null) {
                throw new ArgumentException("propertySelector");
            }

            return prop.Name;
        }
        #endregion
        #endregion
    }
}
