using FluentValidation;

namespace Lantedor.Mobile.Core.Data;

public interface IValidationError
{
    string PropertyName { get; }

    string ErrorMessage { get; }
}

public sealed record ValidationError(string PropertyName, string ErrorMessage) : IValidationError;

public sealed class ValidationException : Exception
{
    /// <summary>
    /// The message holds each error message on its own line, and no errors give an empty message.
    /// The sequence is enumerated twice: once here and once for the list.
    /// </summary>
    public ValidationException(IEnumerable<ValidationError> validationErrors)
        : base(string.Join(Environment.NewLine, validationErrors.Select(e => e.ErrorMessage)))
    {
        ValidationErrors = validationErrors.ToList();
    }

    public IEnumerable<IValidationError> ValidationErrors { get; }
}

public interface IValidator<in T>
{
    IEnumerable<ValidationError> Validate(T instance);
}

/// <summary>
/// A validator that runs a FluentValidation validator and reports its failures.
/// </summary>
public abstract class ValidatorBase<T> : IValidator<T>
{
    private readonly AbstractValidator<T> _validator;

    protected ValidatorBase(AbstractValidator<T> validator)
    {
        _validator = validator;
    }

    public IEnumerable<ValidationError> Validate(T instance) =>
        _validator.Validate(instance).Errors.Select(e => new ValidationError(e.PropertyName, e.ErrorMessage)).ToList();
}

public interface IValidatorFactory
{
    IValidator<T>? GetValidator<T>();
}

/// <summary>Gives the validator registered for the type, or null.</summary>
internal sealed class ValidatorFactory(Container.IContainerProvider containerProvider) : IValidatorFactory
{
    /// <summary>
    /// Returns null, not an exception, when no IValidator&lt;T&gt; is registered.
    /// </summary>
    public IValidator<T>? GetValidator<T>() =>
        containerProvider.Resolve(typeof(IValidator<T>), Container.IfUnresolved.ReturnDefault) as IValidator<T>;
}
