/*
 * Lists the local authentication kinds, with None first as the default value 0.
 */
namespace Ralmefen.SafeId.Base.Models
{
    public enum LocalAuthentications
    {
        None,
        FingerPrint,
        Face,
        TouchId,
        FaceId,
        Hello
    }
}
