/*
 * An empty type with no members; its instances carry no data.
 */
namespace Ralmefen.SafeId.Authenticator.Mc.Models
{
    public class MacOnlyAppResetNavVM
    {
    }
}
