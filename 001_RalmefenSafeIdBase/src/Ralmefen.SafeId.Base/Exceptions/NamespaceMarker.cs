namespace Ralmefen.SafeId.Base.Exceptions
{
    // Nothing of this namespace is used yet; its callers only import it.
    internal static class NamespaceMarker
    {
    }
}
