/*
 * Declares PIN-related key handling: a login lock check and failed-PIN reporting that pass lock
 * messages to a caller-supplied callback, main key encryption and decryption, device-bound value
 * encryption, and backup key encryption with a PIN.
 */
using System.Threading.Tasks;

namespace Ralmefen.SafeId.Base.Interfaces
{
    public interface IEncryptionKeyService
    {
        Task<bool> CheckIsLockedForLogin(System.Action<string> showLockMessageCallback);
        Task InvalidLoginPin(System.Action<string> showLockMessageCallback);
        void Setup(int maxTries, int pinLockTime);
        Task<string> DecryptMainKey(string encryptedMainKey, string pin, string encryptedCheckValue, bool isNoAuthenticateMode = false);
        string EncryptMainKeyRegisterModeOnly(string mainKeyToBeEncrypted, string pin = null, bool reuseKey = false);
        /// <summary>
        /// GetDeviceId receives a decrypt delegate and an encrypt delegate, each mapping one string
        /// to another, so the implementation reads and writes the id through conversions that the
        /// caller provides.
        /// </summary>
        Task<string> GetDeviceId(System.Func<string,string> getDecryptedValueCallback, System.Func<string, string> getEncryptedValueCallback);
        string GetDeviceEncryptedValue(string value);
        string GetDeviceDecryptedValue(string value);

        string EncryptBackupKeyWithPIN(string mainKeyToBeEncrypted, string pin);
        string DecryptBackupKeyWithPIN(string mainKeyToBeDecrypted, string pin);
        void RemoveBiometricKey();
    }
}
