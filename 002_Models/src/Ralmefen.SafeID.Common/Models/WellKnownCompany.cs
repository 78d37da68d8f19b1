/*
 * A company name with logo and icon URL strings.
 */
namespace Ralmefen.SafeID.Common.Models
{
    public class WellKnownCompany
    {
        public string Name { get; set; }

        public string LogoUrl { get; set; }

        public string IconUrl { get; set; }
    }
}
