/*
 * Holds two integer key-code constants named for the return and enter keys.
 */
namespace Ralmefen.SafeId.Authenticator.Mc.Helpers
{
    public class KeyCodes
    {
        public const int ReturnCode = 0x24;
        public const int EnterCode = 0x4C;
    }
}
