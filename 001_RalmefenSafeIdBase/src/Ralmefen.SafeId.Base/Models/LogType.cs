/*
 * Lists log severities as distinct powers of two from 1 to 0x20, so the values can be combined as
 * bit flags.
 */
namespace Ralmefen.SafeId.Base.Models
{
    public enum LogType
    {
        Error = 1,
        Warning = 2,
        Information = 4,
        Success = 8,
        Failure = 0x10,
        Debug = 0x20
    }
}
