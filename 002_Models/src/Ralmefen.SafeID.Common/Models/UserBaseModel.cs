/*
 * Base class giving Token, TokenUpdateRequest, UserDevice and UserIdentity their UserId.
 */
namespace Ralmefen.SafeID.Common.Models
{
    public class UserBaseModel
    {
        public int UserId { get; set; }
    }
}
