/*
 * Passes only when the value is not blank and equals, by ordinal comparison, the string returned
 * by the supplied delegate.
 */
using System;

namespace Ralmefen.SafeId.Base.Validation
{
    public class ConfirmPinValidationRule : IValidationRule<string>
    {

        private Func<string> _getOtherValue;
        public string ValidationMessage { get; set; }

        public ConfirmPinValidationRule(Func<string> getOtherValue)
        {
            _getOtherValue = getOtherValue;
        }

        public bool Check(string value)
        {

            if (string.IsNullOrWhiteSpace(value))
            {
                IsValid = false;
                return false;
            }

            // The delegate is read on each check, so the comparison uses the other field's current
            // value, not the value it had at construction.
            IsValid = _getOtherValue.Invoke() == value;
            return IsValid;
        }
        public bool IsValid { get; private set; }
    }
}
