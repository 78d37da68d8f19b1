using System;
using Ralmefen.SafeId.Base.Helpers;
using Ralmefen.SafeId.Base.Interfaces;

namespace Ralmefen.SafeId.Base.Services
{
    public class EncryptionService : IEncryptionService
    {
        private const string Tag = "EncryptionService";

        private readonly IPlatformService _platformService;
        private readonly ILoggerService _loggerService;

        private string _key1;
        private string _key2;
        private string _serverBackupKey;

        public EncryptionService(IPlatformService platformService, ILoggerService loggerService)
        {
            _platformService = platformService;
            _loggerService = loggerService;
        }

        public void ClearKey()
        {
            _key1 = null;
            _key2 = null;
            _serverBackupKey = null;
        }

        public bool ValidateKey()
        {
            return !string.IsNullOrEmpty(_key1);
        }

        public void SetKey(string key1, string key2)
        {
            _key1 = key1;
            _key2 = key2;
        }

        public void SetServerBackupKey(string key)
        {
            _serverBackupKey = key;
        }

        public bool IsServerBackupKeySetup()
        {
            return !string.IsNullOrEmpty(_serverBackupKey);
        }

        public string GetKey()
        {
            return _key1;
        }

        public string GetKey2()
        {
            return _key2;
        }

        public string EncryptString(string valueToEncrypt, bool isKey2)
        {
            return Encrypt(valueToEncrypt, isKey2 ? _key2 : _key1);
        }

        public string DecryptString(string valueToDecrypt, bool isKey2)
        {
            return Decrypt(valueToDecrypt, isKey2 ? _key2 : _key1);
        }

        public string EncryptServerString(string valueToEncrypt)
        {
            return Encrypt(valueToEncrypt, _serverBackupKey);
        }

        public string DecryptServerString(string valueToDecrypt)
        {
            return Decrypt(valueToDecrypt, _serverBackupKey);
        }

        private string Encrypt(string value, string key)
        {
            if (value == null || string.IsNullOrEmpty(key))
            {
                return null;
            }

            try
            {
                return StringCipher.Encrypt(value, key, _platformService.EncryptionKeySize, _platformService.EncryptionByteLength);
            }
            catch (Exception ex)
            {
                _loggerService.Error(Tag, ex);
                return null;
            }
        }

        private string Decrypt(string value, string key)
        {
            if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(key))
            {
                return null;
            }

            try
            {
                return StringCipher.Decrypt(value, key, _platformService.EncryptionKeySize, _platformService.EncryptionByteLength);
            }
            catch (Exception ex)
            {
                _loggerService.Error(Tag, ex);
                return null;
            }
        }
    }
}
