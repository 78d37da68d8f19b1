/*
 * Declares a rule that checks a value of type T, with a settable message and a read-only IsValid
 * flag.
 */
namespace Ralmefen.SafeId.Base.Validation
{
    public interface IValidationRule<T>
    {
        string ValidationMessage { get; set; }
        bool Check(T value);
        bool IsValid { get; }
    }
}
