/*
 * Passes when a string holds at least the configured number of numeric characters; null or empty
 * always fails, even with a minimum of zero.
 */
using System.Linq;

namespace Ralmefen.SafeId.Base.Validation
{
    public class NumericRule : IValidationRule<string>
    {
        private int _min;
        public string ValidationMessage { get; set; }

        public NumericRule(int min)
        {
            _min = min;
        }

        public bool Check(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                IsValid = false;
                return false;
            }
            // char.IsNumber counts any Unicode numeric character, not only 0 to 9; "a1b2" with a
            // minimum of 2 passes.
            var count = value.Count(i => char.IsNumber(i));

            IsValid = count >= _min;


            return IsValid;
        }
        public bool IsValid { get; private set; }
    }
}
