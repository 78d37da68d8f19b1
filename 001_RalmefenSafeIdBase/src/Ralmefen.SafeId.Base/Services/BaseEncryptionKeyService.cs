using System;
using System.Threading.Tasks;
using Ralmefen.SafeId.Base.Database;
using Ralmefen.SafeId.Base.Helpers;
using Ralmefen.SafeId.Base.Interfaces;

namespace Ralmefen.SafeId.Base.Services
{
    public abstract class BaseEncryptionKeyService : IEncryptionKeyService
    {
        private const string Tag = "BaseEKeyService";
        private const string CheckValue = "SAFEIDCLIENT";

        private readonly ILoggerService _loggerService;
        private readonly ILocalDatabaseService _localDatabaseService;

        private int _maxTries;
        private int _pinLockTime;

        protected BaseEncryptionKeyService(ILoggerService loggerService, ILocalDatabaseService localDatabaseService, IPlatformService platformService)
        {
            _loggerService = loggerService;
            _localDatabaseService = localDatabaseService;
            PlatformService = platformService;
        }

        protected IPlatformService PlatformService { get; }

        public abstract string EncryptMainKeyRegisterModeOnly(string mainKeyToBeEncrypted, string pin, bool reuseKey);
        public abstract string GetDeviceEncryptedValue(string value);
        public abstract string GetDeviceDecryptedValue(string value);
        public abstract void RemoveBiometricKey();

        public void Setup(int maxTries, int pinLockTime)
        {
            _maxTries = maxTries;
            _pinLockTime = pinLockTime;
        }

        public async Task<bool> CheckIsLockedForLogin(Action<string> showLockMessageCallback)
        {
            var loginTries = await _localDatabaseService.GetKeyValueAsync(DbConstants.LoginTriesKey);

            if (loginTries == null || !loginTries.IsExpire)
            {
                return false;
            }

            showLockMessageCallback?.Invoke(GetLockMessage(loginTries.ExpiryTime));
            return true;
        }

        public async Task InvalidLoginPin(Action<string> showLockMessageCallback)
        {
            var loginTries = await _localDatabaseService.GetKeyValueAsync(DbConstants.LoginTriesKey);

            if (loginTries != null && loginTries.IsExpire)
            {
                showLockMessageCallback?.Invoke(GetLockMessage(loginTries.ExpiryTime));
                return;
            }

            if (_maxTries <= 0 || _pinLockTime <= 0)
            {
                showLockMessageCallback?.Invoke(TextProvider.GetValue("invalid_pin"));
                return;
            }

            int.TryParse(loginTries?.Value, out var tries);
            tries++;

            if (tries >= _maxTries)
            {
                var lockedUntil = DateTime.Now.AddSeconds(_pinLockTime).Ticks;
                await _localDatabaseService.AddKeyValuePair(DbConstants.LoginTriesKey, tries.ToString(), lockedUntil, true);
                showLockMessageCallback?.Invoke(GetLockMessage(lockedUntil));
                return;
            }

            await _localDatabaseService.AddKeyValuePair(DbConstants.LoginTriesKey, tries.ToString());
            showLockMessageCallback?.Invoke(string.Format(TextProvider.GetValue("invalid_pin_tries_left"), _maxTries - tries));
        }

        protected async Task RemoveLockedDataFromDb()
        {
            await _localDatabaseService.RemoveKeyValuePair(DbConstants.LoginTriesKey).ConfigureAwait(false);
        }

        private static string GetLockMessage(long lockedUntil)
        {
            var seconds = (int)Math.Ceiling(TimeSpan.FromTicks(lockedUntil - DateTime.Now.Ticks).TotalSeconds);

            return string.Format(TextProvider.GetValue("pin_locked_try_again_in_seconds"), Math.Max(seconds, 1));
        }

        protected string EncryptMainKeyRegisterModeOnlyWithoutPIN(string mainKeyToBeEncrypted)
        {
            return GetDeviceEncryptedValue(mainKeyToBeEncrypted);
        }

        public virtual Task<string> DecryptMainKey(string encryptedMainKey, string pin, string encryptedCheckValue, bool isNoAuthenticateMode)
        {
            try
            {
                if (string.IsNullOrEmpty(encryptedMainKey))
                {
                    return Task.FromResult<string>(null);
                }

                var mainKey = GetDeviceDecryptedValue(encryptedMainKey);

                if (string.IsNullOrEmpty(mainKey) ||
                    StringCipher.Decrypt(encryptedCheckValue, mainKey, PlatformService.EncryptionKeySize, PlatformService.EncryptionByteLength) != CheckValue)
                {
                    return Task.FromResult<string>(null);
                }

                return Task.FromResult(mainKey);
            }
            catch (Exception ex)
            {
                _loggerService.Error(Tag, ex);
                return Task.FromResult<string>(null);
            }
        }

        public string EncryptBackupKeyWithPIN(string mainKeyToBeEncrypted, string pin)
        {
            if (string.IsNullOrEmpty(mainKeyToBeEncrypted) || string.IsNullOrEmpty(pin))
            {
                return null;
            }

            try
            {
                return StringCipher.Encrypt(mainKeyToBeEncrypted, pin, PlatformService.EncryptionKeySize, PlatformService.EncryptionByteLength);
            }
            catch (Exception ex)
            {
                _loggerService.Error(Tag, ex);
                return null;
            }
        }

        public string DecryptBackupKeyWithPIN(string mainKeyToBeDecrypted, string pin)
        {
            if (string.IsNullOrEmpty(mainKeyToBeDecrypted) || string.IsNullOrEmpty(pin))
            {
                return null;
            }

            try
            {
                return StringCipher.Decrypt(mainKeyToBeDecrypted, pin, PlatformService.EncryptionKeySize, PlatformService.EncryptionByteLength);
            }
            catch (Exception ex)
            {
                _loggerService.Error(Tag, ex);
                return null;
            }
        }

        public async Task<string> GetDeviceId(Func<string, string> getDecryptedValueCallback, Func<string, string> getEncryptedValueCallback)
        {
            var storedDeviceId = await _localDatabaseService.GetKeyValueAsync(DbConstants.DeviceUuidKey).ConfigureAwait(false);

            if (!string.IsNullOrEmpty(storedDeviceId?.Value))
            {
                var deviceId = getDecryptedValueCallback(storedDeviceId.Value);
                if (!string.IsNullOrEmpty(deviceId))
                {
                    return deviceId;
                }
            }

            var newDeviceId = Guid.NewGuid().ToString();
            await _localDatabaseService.AddKeyValuePair(DbConstants.DeviceUuidKey, getEncryptedValueCallback(newDeviceId)).ConfigureAwait(false);

            return newDeviceId;
        }
    }
}
