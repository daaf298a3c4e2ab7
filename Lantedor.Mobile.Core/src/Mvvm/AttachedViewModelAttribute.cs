/*
 * Tags a class with one view model type, which reflection can read back from the class.
 */
using System;

namespace Lantedor.Mobile.Core.Mvvm
{
    /// <summary>
    /// AllowMultiple keeps its default of false, so a class carries at most one such attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class AttachedViewModelAttribute : Attribute
    {
        public Type ViewModelType { get; }

        public AttachedViewModelAttribute(Type viewModelType)
        {
            // The type is stored as given and a null argument is not rejected.
            ViewModelType = viewModelType;
        }
    }
}
