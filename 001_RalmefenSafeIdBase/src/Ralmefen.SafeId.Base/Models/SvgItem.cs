/*
 * Lists two icon items with the explicit values 0 and 1.
 */
namespace Ralmefen.SafeId.Base.Models
{
    public enum SvgItem
    {
        Copy = 0,
        Refresh = 1
    }
}
