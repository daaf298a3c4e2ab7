namespace Lantedor.Mobile.Core.Data;

/// <summary>
/// The outcome of an operation: whether it succeeded and the value it gave.
/// </summary>
public record Result<T>(bool IsSuccessful, T Value);
