/*
 * The explicit numbers keep stored or sent values stable even if members are reordered.
 */
namespace Ralmefen.SafeID.Common.Models
{
    public enum ContactType
    {
        Email = 0,

        Phone = 1
    }
}
