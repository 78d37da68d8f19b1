/*
 * Lists five token interaction modes, with Select as the default value 0.
 */
namespace Ralmefen.SafeId.Base.Models
{
    public enum TokenSelectMode
    {
        Select,
        Edit,
        Delete,
        View,
        Zoom
    }
}
