/*
 * Carries new first and last names, matching Account's name fields.
 */
namespace Ralmefen.SafeID.Common.Models
{
    public class UserUpdateRequest
    {
        public string FirstName { get; set; }

        public string LastName { get; set; }
    }
}
