using System;
using System.Collections.Generic;

using Lantedor.Mobile.Core.Data;

namespace Lantedor.Mobile.Core.Services
{
    /// <summary>
    /// Validate reports failure by throwing ValidationErrorException, the TryValidate overloads by
    /// returning false, so choose by whether failure is expected. The filter decides which errors
    /// count, so a filter that matches no error lets every object pass. The class constraint keeps
    /// value types out of all three methods.
    /// </summary>
    public interface IValidationService
    {
        /// <summary>
        /// Validate an object against any applicable validator.
        /// </summary>
        /// <param name="obj">Object to validate.</param>
        /// <param name="filter">Expression describing the rules to follow to select the validation errors. Only errors with a matching predicate will be tested.</param>
        /// <typeparam name="T">Type of the object to validate.</typeparam>
        /// <exception cref="ValidationErrorException">Object fails validation and generates a validation error.</exception>
        void Validate<T>(T obj, Func<IValidationError, bool> filter = null)
            where T : class;

        /// <summary>
        /// Validate an object against any applicable validator.
        /// </summary>
        /// <param name="obj">Object to validate.</param>
        /// <param name="filter">Expression describing the rules to follow to select the validation errors. Only errors with a matching predicate will be tested.</param>
        /// <typeparam name="T">Type of the object to validate.</typeparam>
        /// <returns><c>true</c> if the object succeeds validation. <c>false</c> otherwise.</returns>
        bool TryValidate<T>(T obj, Func<IValidationError, bool> filter = null)
            where T : class;
        
        /// <summary>
        /// Validate an object against any applicable validator.
        /// </summary>
        /// <param name="obj">Object to validate.</param>
        /// <param name="errors">Collection of validation errors</param>
        /// <param name="filter">Expression describing the rules to follow to select the validation errors. Only errors with a matching predicate will be tested.</param>
        /// <typeparam name="T">Type of the object to validate.</typeparam>
        /// <returns><c>true</c> if the object succeeds validation. <c>false</c> otherwise.</returns>
        bool TryValidate<T>(T obj, out IEnumerable<IValidationError> errors, Func<IValidationError, bool> filter = null)
            where T : class;
    }
}
