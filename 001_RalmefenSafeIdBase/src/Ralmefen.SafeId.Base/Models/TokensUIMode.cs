/*
 * Lists two token layouts, with Hero as the default value 0.
 */
namespace Ralmefen.SafeId.Base.Models
{
    public enum TokensUIMode
    {
        Hero,
        List
    }
}
