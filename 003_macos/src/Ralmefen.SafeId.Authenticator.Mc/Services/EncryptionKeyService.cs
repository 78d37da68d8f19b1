/*
 * Encrypts and decrypts the main key and device values with a random key kept as a
 * generic-password item in the macOS keychain, identified by the account and service names from
 * IHardCodedSettings. CheckForKeyItem reads that item through GetKeyItem and creates it when it is
 * absent, while DecryptMainKey only reads it, so decryption never creates a key. Calls without a
 * PIN or in no-authentication mode are handed to BaseEncryptionKeyService. RemoveBiometricKey
 * deletes the item, and the next encryption after that generates a different key.
 */
using Ralmefen.SafeId.Base.Helpers;
using Ralmefen.SafeId.Base.Interfaces;
using Ralmefen.SafeId.Base.Services;
using Foundation;
using Security;
using System;
using System.Text;
using System.Threading.Tasks;

namespace Ralmefen.SafeId.Authenticator.Mc.Services
{
    public class EncryptionKeyService : BaseEncryptionKeyService
    {
        private const string Tag = "EKeyService";
        private readonly ILoggerService _loggerService;

        /// <summary>
        /// Supplies the keychain account and service names; every keychain call here uses the same
        /// pair, so they all address one item.
        /// </summary>
        private readonly IHardCodedSettings _hardCodedSettings;


        /// <summary>
        /// Hands the logger, database and platform services to the base class in its own parameter
        /// order, which differs from this constructor's order.
        /// </summary>
        public EncryptionKeyService(ILoggerService loggerService,
            IPlatformService platformService,
            ILocalDatabaseService localDatabaseService,
            IHardCodedSettings hardCodedSettings) : base(loggerService, localDatabaseService, platformService)
        {
            _loggerService = loggerService;
            _hardCodedSettings = hardCodedSettings;
        }

        

        /// <summary>
        /// A null or empty pin takes the base path that encrypts without a PIN; otherwise the main
        /// key is encrypted with the keychain key, which is created on first use. Any exception, a
        /// failed keychain write included, is logged and gives a null result.
        /// </summary>
        public override string EncryptMainKeyRegisterModeOnly(string mainKeyToBeEncrypted, string pin, bool reuseKey)
        {
            try
            {

                if (string.IsNullOrEmpty(pin))
                {
                    return base.EncryptMainKeyRegisterModeOnlyWithoutPIN(mainKeyToBeEncrypted);

                }
                string encryptKey = CheckForKeyItem();
                return StringCipher.Encrypt(mainKeyToBeEncrypted, encryptKey, PlatformService.EncryptionKeySize, PlatformService.EncryptionByteLength);
            }
            catch (Exception ex)
            {
                _loggerService.Error("failed to encrypt main key", ex);
                return null;
            }
        }

        /// <summary>
        /// Returns the plain main key, "key-na" when the check value does not decrypt to
        /// SAFEIDCLIENT under the recovered key, or null when any step throws. No-authentication
        /// mode is handled entirely by the base class.
        /// </summary>
        public override async Task<string> DecryptMainKey(string encryptedMainKey, string pin, string encryptedCheckValue, bool isNoAuthenticateMode)
        {
            try
            {

                if (isNoAuthenticateMode)
                {
                    return await base.DecryptMainKey(encryptedMainKey, pin, encryptedCheckValue, isNoAuthenticateMode);
                }


                string encryptKey = GetKeyItem();
                string decryptKey = StringCipher.Decrypt(encryptedMainKey, encryptKey, PlatformService.EncryptionKeySize, PlatformService.EncryptionByteLength);

                // The check value is decrypted with the recovered main key itself, so comparing
                // the result with the fixed marker confirms the recovered key is the right one.
                if (StringCipher.Decrypt(encryptedCheckValue, decryptKey, PlatformService.EncryptionKeySize, PlatformService.EncryptionByteLength) != "SAFEIDCLIENT")
                {
                    return "key-na";
                }
                // Locked data is removed from the database only after the check passes, so a
                // failed check leaves it in place.
                await RemoveLockedDataFromDb();
                return decryptKey;
            }
            catch (Exception ex)
            {
                _loggerService.Error("failed to decrypt main key", ex);
                return null;

            }

        }

        /// <summary>
        /// Looks up the item by account and service; returns its value data as a string on success
        /// and null for any other status, item-not-found included.
        /// </summary>
        private string GetKeyItem()
        {

            
            SecRecord queryRecord = new SecRecord(SecKind.GenericPassword)
            {

                Account = _hardCodedSettings.EncAccountName,
                Service = _hardCodedSettings.EncServiceName
            };
            SecRecord record = SecKeyChain.QueryAsRecord(queryRecord, out SecStatusCode resultCode);
            if (resultCode == SecStatusCode.Success)
            {
                return record.ValueData.ToString();
            }

            return null;

        }

        private string CheckForKeyItem()
        {
            string secureKey = GetKeyItem();
            if (!string.IsNullOrEmpty(secureKey))
            {
                return secureKey;
            }



            // A new key is a GUID string that is UTF-8 encoded and then Base64 encoded: the
            // 36-character GUID gives 36 bytes, which Base64 turns into 48 characters. The Base64
            // text is both what is stored and what is returned.
            string keyValue = Convert.ToBase64String(Encoding.UTF8.GetBytes(Guid.NewGuid().ToString()));
            SecRecord record = new SecRecord(SecKind.GenericPassword)
            {

                Account = _hardCodedSettings.EncAccountName,
                Service = _hardCodedSettings.EncServiceName,
                Description = "safeid client key",
                ValueData = NSData.FromString(keyValue),

            };
            SecStatusCode code = SecKeyChain.Add(record);

            // Any status other than Success throws with the code in the message, so a key that was
            // not stored is never handed out.
            if (code != SecStatusCode.Success)
            {
                throw new Exception($"Cannot save key in keychain {code}");
            }
            return keyValue;
        }
        
        

        /// <summary>
        /// Uses the same keychain key as main-key encryption and creates it if absent; after
        /// RemoveBiometricKey the next call here creates a new key, so values encrypted earlier
        /// remain under the old one.
        /// </summary>
        public override string GetDeviceEncryptedValue(string value)
        {
            string key = CheckForKeyItem();
            if (string.IsNullOrEmpty(key))
            {
                throw new InvalidOperationException("cannot obtain device id");
            }
            return StringCipher.Encrypt(value, key, PlatformService.EncryptionKeySize, PlatformService.EncryptionByteLength);
        }

        public override string GetDeviceDecryptedValue(string value)
        {
            string key = CheckForKeyItem();
            if (string.IsNullOrEmpty(key))
            {
                throw new InvalidOperationException("cannot obtain device id");
            }
            return StringCipher.Decrypt(value, key, PlatformService.EncryptionKeySize, PlatformService.EncryptionByteLength);
        }

        /// <summary>
        /// Deletes the keychain item that every method here shares; the next CheckForKeyItem call
        /// then stores a new random key.
        /// </summary>
        public override void RemoveBiometricKey()
        {

            SecRecord queryRecord = new SecRecord(SecKind.GenericPassword)
            {

                Account = _hardCodedSettings.EncAccountName,
                Service = _hardCodedSettings.EncServiceName
            };
            SecKeyChain.Remove(queryRecord);
        }
    }
}
