/*
 * Kinds of user identity, with explicit numbers; Email 0 and Phone 1 match ContactType.
 */
namespace Ralmefen.SafeID.Common.Models
{
    public enum IdType
    {
        Email = 0,

        Phone = 1,

        Username = 2,

        Facebook = 3,

        Google = 4,
    }
}
