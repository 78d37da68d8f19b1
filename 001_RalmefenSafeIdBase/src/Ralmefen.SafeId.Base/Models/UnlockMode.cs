/*
 * Lists the unlock options from None through Pin and Bio to Any, with None as 0.
 */
namespace Ralmefen.SafeId.Base.Models
{
    public enum UnlockMode
    {
        None,
        Pin,
        Bio,
        Any
    }
}
