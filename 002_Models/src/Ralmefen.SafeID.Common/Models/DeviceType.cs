/*
 * Device platforms with explicit numbers, so stored values stay fixed if members move.
 */
namespace Ralmefen.SafeID.Common.Models
{
    public enum DeviceType
    {
        iOS = 0,

        Android = 1,

        UWP = 2,

        Mac = 3
    }
}
