using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Lantedor.Mobile.Core.Services
{
    /// <summary>
    /// Interface of services providing values from static properties.
    /// </summary>
    public interface IStaticPropertiesValueProvider
    {
        /// <summary>
        /// The values of the static properties of the requested type.
        /// </summary>
        /// <typeparam name="TStaticPropertyType">The type of the static properties.</typeparam>
        /// <param name="from">The type from which get the properties from.</param>
        IEnumerable<TStaticPropertyType> GetAll<TStaticPropertyType>(Type from);
    }
}
