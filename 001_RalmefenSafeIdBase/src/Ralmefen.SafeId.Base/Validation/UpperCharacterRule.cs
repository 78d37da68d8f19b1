/*
 * Passes when a string holds at least the configured number of uppercase letters; null or empty
 * always fails, even with a minimum of zero.
 */
using System.Linq;

namespace Ralmefen.SafeId.Base.Validation
{
    public class UpperCharacterRule : IValidationRule<string>
    {
        private int _min;
        public string ValidationMessage { get; set; }

        public UpperCharacterRule(int min)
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

            // char.IsUpper is Unicode-aware, so 'É' counts too; "AbC" with a minimum of 2 counts 2
            // and passes.
            var count = value.Count(i => char.IsUpper(i));

            IsValid = count >= _min;


            return IsValid;
        }
        public bool IsValid { get; private set; }
    }
}
