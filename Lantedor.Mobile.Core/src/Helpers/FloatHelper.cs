/*
 * Divides and multiplies floats only after checking that the result stays within float.MaxValue in
 * magnitude, and throws instead of returning infinity. Division is checked as multiplication by
 * the reciprocal. Failures are reported as divide-by-zero, as overflow for like-signed operands,
 * or with the underflow message for unlike signs.
 */
using System;

namespace Lantedor.Mobile.Core.Helpers
{
    public static class FloatHelper
    {
        #region Fields
        private static readonly string m_overflowErrorMessage = "Overflow Error";
        private static readonly string m_underflowErrorMessage = "Underflow Error";
        #endregion

        #region Methods
        #region Public
        public static float SafeDivide(float lhs, float rhs) {
            if (IsDivisionValid(lhs, rhs)) {
                return lhs / rhs;
            }
            else {
                // rhs.Equals(0) compares with 0f, so both positive and negative zero match.
                if (rhs.Equals(0)) {
                    throw new DivideByZeroException();
                }
                else if ((lhs < 0) == (rhs < 0)) {
                    throw new ArithmeticException(m_overflowErrorMessage);
                }
                else {
                    throw new ArithmeticException(m_underflowErrorMessage);
                }
            }
        }

        public static float SafeMultiply(float lhs, float rhs) {
            if (IsMultiplicationValid(lhs, rhs)) {
                return lhs * rhs;
            }
            else {
                if ((lhs < 0) == (rhs < 0)) {
                    throw new ArithmeticException(m_overflowErrorMessage);
                }
                else {
                    throw new ArithmeticException(m_underflowErrorMessage);
                }
            }
        }
        #endregion

        #region Private
        private static bool IsDivisionValid(float lhs, float rhs) {
            if (rhs.Equals(0)) {
                return false;
            }

            // lhs / rhs is valid if lhs * (1 / rhs) is valid
            return IsMultiplicationValid(lhs, 1 / rhs);
        }

        private static bool IsMultiplicationValid(float lhs, float rhs) {
            // A zero operand gives a zero product, so it is valid whatever the other operand is.
            if (lhs.Equals(0) || rhs.Equals(0)) {
                return true;
            }
            // Example: lhs = 1e20 and rhs = 1e20 gives float.MaxValue / 1e20 of about 3.4e18.
            // Since 1e20 is not below that, the product counts as invalid.
            return (Math.Abs(rhs) < float.MaxValue / Math.Abs(lhs));
        }
        #endregion
        #endregion
    }
}
