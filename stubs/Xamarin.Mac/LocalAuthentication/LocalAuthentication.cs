// A plain stand-in for Apple's API: LocalAuthentication's LAContext. There is no biometric device and no
// device owner check here: no policy can be evaluated.
using Foundation;

namespace LocalAuthentication
{
    public enum LAPolicy
    {
        DeviceOwnerAuthenticationWithBiometrics,
        DeviceOwnerAuthentication,
    }

    public delegate void LAContextReplyHandler(bool success, NSError error);

    public class LAContext : NSObject
    {
        public LAContext()
        {
        }

        public bool CanEvaluatePolicy(LAPolicy policy, out NSError error)
        {
            error = new NSError();
            return false;
        }

        public void EvaluatePolicy(LAPolicy policy, string localizedReason, LAContextReplyHandler reply)
        {
            reply(false, new NSError());
        }
    }
}
