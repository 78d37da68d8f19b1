/*
 * Bundles a settings action type with a policy and flags for the PIN and biometric steps.
 */
namespace Ralmefen.SafeId.Base.Models
{
    public class SettingsAction
    {
        public Policy Policy { get; set; }
        public bool BiometricUpdateRequired { get; set; }
        public bool PinUpdateRequired { get; set; }
        public bool PinVerifyOnly { get; set; }
        public SettingsActionType SettingsActionType { get; set; }
    }
}
