/*
 * Push services with explicit numbers that stay fixed if members are reordered.
 */
namespace Ralmefen.SafeID.Common.Models
{
    public enum PushType
    {
        Firebase = 0,

        Apple = 1,

        Windows = 2
    }
}
