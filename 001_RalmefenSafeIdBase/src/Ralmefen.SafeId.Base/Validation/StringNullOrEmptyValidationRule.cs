/*
 * Passes any non-null, non-empty string, whitespace-only ones such as " " included, and records
 * the outcome in IsValid.
 */
namespace Ralmefen.SafeId.Base.Validation
{
    public class StringNullOrEmptyValidationRule : IValidationRule<string>
    {
        public string ValidationMessage { get; set; }

        public bool IsValid { get; private set; }
        public bool Check(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                this.IsValid = false;
                return false;
            }

            IsValid = true;
            return true;
        }
    }
}
