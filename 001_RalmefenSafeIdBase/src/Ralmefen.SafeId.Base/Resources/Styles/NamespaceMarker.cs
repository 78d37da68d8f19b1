namespace Ralmefen.SafeId.Base.Resources.Styles
{
    // Nothing of this namespace is used yet; its callers only import it.
    internal static class NamespaceMarker
    {
    }
}
