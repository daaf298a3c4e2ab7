namespace Lantedor.Mobile.Core.Extensions;

/// <summary>
/// Numeric extensions.
/// </summary>
public static class NumericExtensions
{
    /// <summary>
    /// Clamps a number within specified inclusive lower and upper bounds.
    /// </summary>
    /// <param name="value">The value to restrict to the interval between <see cref="minValue"/> and <see cref="maxValue"/>.</param>
    /// <param name="minValue">The inclusive lower bound.</param>
    /// <param name="maxValue">the inclusive upper bound.</param>
    /// <returns>The resulting number.</returns>
    public static int Clamp(this int value, int minValue, int maxValue) => Math.Clamp(value, minValue, maxValue);
}
