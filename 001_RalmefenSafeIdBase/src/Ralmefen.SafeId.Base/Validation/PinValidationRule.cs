/*
 * Minimum-length check: null, empty or whitespace-only input fails, and otherwise the length must
 * reach the configured value, 4 by default.
 */
namespace Ralmefen.SafeId.Base.Validation
{
    public class PinValidationRule : IValidationRule<string>
    {
        private int _length = 4;


        public string ValidationMessage { get; set; }

        public PinValidationRule(int length = 4)
        {
            _length = length;
        }

        public bool Check(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                IsValid = false;
                return false;
            }

            // Length counts UTF-16 characters including inner spaces, so "12 4" reaches 4 and
            // passes.
            IsValid = value.Length >= _length;
            return IsValid;
        }
        public bool IsValid { get; private set; }
    }
}
