using System.Collections.Generic;
using System.Reflection;
using Microsoft.Maui.Controls;

namespace Lantedor.Mobile.Core.Mvvm
{
    // This behavior will raise either the ConditionMatched or
    // ConditionUnmatched when the evaluate condition gets triggered.
    public class ConditionnalBehavior<T> : BindingBehavior<T> where T : BindableObject
    {
        // The expected value the property given by the PropertyName
        // must be in order to match the condition.
        public object ConditionValue { get; set; }


        /// <summary>
        /// Every binding-context property change re-runs the whole evaluation, so callbacks may
        /// fire repeatedly with the same result.
        /// </summary>
        protected override void OnPropertyChanged(object bindingContext)
        {
            EvaluateCondition(bindingContext);
        }


        // Virtual method that will be called back when the condition
        // is matched.
        protected virtual void ConditionMatched(T bindable)
        {
        }


        // Virtual method that will be called back when the condition
        // don't match.
        protected virtual void ConditionUnmatched(T bindable)
        {
        }


        private void EvaluateCondition(object bindingContext)
        {
            if (bindingContext == null)
                return;

            // We first resolve the bound elements.
            var bindables = new List<T>();
            // The bound elements are looked up by their binding context; if none matches, the
            // callbacks receive default, which is null for a reference T.
            foreach (var entry in Bindables)
            {
                if (object.Equals(entry.Value, bindingContext))
                {
                    bindables.Add(entry.Key);
                }
            }
            if (bindables.Count == 0)
                bindables.Add(default);

            if (PropertyName != null)
            {
                // The property is found by reflection on the runtime type, so a missing name gives
                // a null PropertyInfo and no callback.
                var propertyInfo = bindingContext.GetType()?.GetProperty(PropertyName);
                var conditionalValue = propertyInfo?.GetValue(bindingContext);
                // A null property value fires neither callback, even when ConditionValue is null.
                if (conditionalValue != null)
                {
                    // Uses the property value's own Equals, so a boxed 1 does not match a
                    // ConditionValue of "1" or 1L.
                    foreach (var bindable in bindables)
                    {
                        if (conditionalValue.Equals(ConditionValue))
                            ConditionMatched(bindable);
                        else
                            ConditionUnmatched(bindable);
                    }
                }
            }
        }
    }
}
