/*
 * Exposes two fixed strings, an account name and a service name, as read-only properties.
 */
namespace Ralmefen.SafeId.Base.Interfaces
{
    public interface IHardCodedSettings
    {
        string EncAccountName { get; }
        string EncServiceName { get; }
    }
}
