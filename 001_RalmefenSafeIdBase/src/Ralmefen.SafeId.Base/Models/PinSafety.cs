/*
 * Defines a type with no fields, properties or methods.
 */
namespace Ralmefen.SafeId.Base.Models
{
    public class PinSafety
    {
    }
}
