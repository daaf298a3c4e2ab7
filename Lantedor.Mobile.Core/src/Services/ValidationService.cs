/*
 * Runs the validator the factory supplies for the object's type and reports errors, optionally
 * filtered, either by throwing ValidationException or through the TryValidate overloads that catch
 * it and return false.
 */
using Lantedor.Mobile.Core.Data;

namespace Lantedor.Mobile.Core.Services;

internal class ValidationService : IValidationService
{
    private readonly IValidatorFactory _validatorFactory;

    public ValidationService(IValidatorFactory validatorFactory)
    {
        _validatorFactory = validatorFactory;
    }

    public void Validate<T>(T obj, Func<IValidationError, bool>? filter = null) where T : class
    {
        IEnumerable<ValidationError> validationErrors;

        try
        {
            var validator = _validatorFactory.GetValidator<T>();
            if (validator == null)
                throw new ArgumentNullException($"Validator not found for type {typeof(T)}");

            // A null filter keeps every error; the Where is deferred, so the filter runs at Any
            // below, outside this try, and again whenever the errors are enumerated.
            validationErrors = validator.Validate(obj).Where(x => filter?.Invoke(x) ?? true);
        }
        catch (Exception ex)
        {
            // Any failure here, including a missing validator, is rethrown as a plain Exception,
            // which TryValidate does not catch.
            throw new Exception($"Could not validate type {typeof(T)}", ex);
        }

        if (validationErrors.Any())
        {
            throw new ValidationException(validationErrors);
        }
    }

    public bool TryValidate<T>(T obj, Func<IValidationError, bool>? filter = null) where T : class
    {
        IEnumerable<IValidationError> errors;
        return this.TryValidate(obj, out errors, filter);
    }

    public bool TryValidate<T>(T obj, out IEnumerable<IValidationError> errors, Func<IValidationError, bool>? filter = null) where T : class
    {
        errors = new List<IValidationError>();

        try
        {
            this.Validate(obj, filter);
        }
        catch (ValidationException ex)
        {
            errors = ex.ValidationErrors;
            return false;
        }

        return true;
    }
}
