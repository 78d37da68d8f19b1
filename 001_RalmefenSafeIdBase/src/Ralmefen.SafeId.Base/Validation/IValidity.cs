namespace Ralmefen.SafeId.Base.Validation
{
    /// <summary>
    /// Declares a single settable IsValid flag for objects that track their own validity.
    /// </summary>
    public interface IValidity
    {
        bool IsValid { get; set; }
    }
}
