// Namespaces that Mac files import (CircleProgress, CircleProgressHero, CircleProgressWithText,
// UserDevicesViewController) and that nothing else declares. None of those files takes a type from them;
// each holds one marker type so that the namespace exists.

namespace Decorators
{
    internal static class DecoratorsNamespace
    {
    }
}

namespace Ralmefen.SafeId.Base.Utilities
{
    internal static class UtilitiesNamespace
    {
    }
}

namespace Ralmefen.SafeId.Common.Models.DTO
{
    internal static class DtoNamespace
    {
    }
}
