/*
 * Asks the user to prove their identity through the LocalAuthentication framework and reports the
 * outcome through a callback. AuthenticatedLocallyInternal does the work for every entry point
 * that prompts: its bool return only tells whether the prompt was started, and success or failure
 * arrives later in the callback. OpenPinAuthentication and VerifyLocallyAsync first consult
 * CanSupportAuthentication and report failure at once when it gives None.
 */
using Ralmefen.SafeId.Base.Interfaces;
using Ralmefen.SafeId.Base.Models;
using Foundation;
using LocalAuthentication;
using System;
using System.Threading.Tasks;

namespace Ralmefen.SafeId.Authenticator.Mc.Services
{
    public class LocalAuthenticateService : ILocalAuthenticateService
    {
        /// <summary>
        /// Biometrics only; returns false, with no callback, when biometrics cannot be evaluated on
        /// this machine.
        /// </summary>
        public Boolean AuthenticateLocally(Action<Boolean> resultCallback)
        {
            return AuthenticatedLocallyInternal(resultCallback, LAPolicy.DeviceOwnerAuthenticationWithBiometrics);
        }

        private static Boolean AuthenticatedLocallyInternal(Action<Boolean> resultCallback, LAPolicy lAPolicy)
        {
            LAContext context = new LAContext();
            // When the policy cannot be evaluated, the callback is never invoked and false is
            // returned, so callers must treat false as the final answer.
            if(context.CanEvaluatePolicy(lAPolicy, out NSError policyError))
            {
                // The reply handler calls resultCallback directly rather than on the main queue,
                // so callers that update UI must dispatch the work themselves.
                LAContextReplyHandler handler = new LAContextReplyHandler((success, error) =>
                {
                    if(success)
                    {
                        resultCallback.Invoke(true);
                    } else
                    {
                        resultCallback.Invoke(false);
                    }
                });
                context.EvaluatePolicy(lAPolicy, "Please verify yourself", handler);
                return true;
            }


            return false;

        }

        /// <summary>
        /// Reports None; the two prompt methods below check this value before they start a prompt.
        /// </summary>
        public LocalAuthentications CanSupportAuthentication()
        {
            return LocalAuthentications.None;
        }

        public Task<Boolean> OpenPinAuthentication(string title, string message, Action<Boolean> resultCallback)
        {
            // Failure is reported both through the callback and through the task, so callers that
            // use either one see false.
            if (CanSupportAuthentication() == LocalAuthentications.None)
            {
                resultCallback.Invoke(false);
                return Task.FromResult(false);
            }

            AuthenticatedLocallyInternal(resultCallback, LAPolicy.DeviceOwnerAuthentication);

            return Task.FromResult(true);
        }

        public Task<Boolean> VerifyLocallyAsync(string title, string message, Action<Boolean> resultCallback)
        {

            if (CanSupportAuthentication() == LocalAuthentications.None)
            {
                resultCallback.Invoke(false);
                return Task.FromResult(false);
            }

            AuthenticatedLocallyInternal(resultCallback, LAPolicy.DeviceOwnerAuthentication);

            return Task.FromResult(true);
        }
    }
}
