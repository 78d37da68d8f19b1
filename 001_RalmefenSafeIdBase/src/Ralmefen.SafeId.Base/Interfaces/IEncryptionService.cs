/*
 * Declares string encryption with up to two keys held by the implementation, plus a separate
 * server backup key. SetKey's second key is optional, and EncryptString and DecryptString take an
 * isKey2 flag that defaults to false.
 */
namespace Ralmefen.SafeId.Base.Interfaces
{
    public interface IEncryptionService
    {
        void ClearKey();

        bool ValidateKey();

        void SetKey(string key1, string key2 = null);

        void SetServerBackupKey(string key);

        bool IsServerBackupKeySetup();

        string GetKey();

        string GetKey2();

        string EncryptString(string valueToEncrypt, bool isKey2 = false);
        string DecryptString(string valueToDecrypt, bool isKey2 = false);

        string EncryptServerString(string valueToEncrypt);
        string DecryptServerString(string valueToDecrypt);
        
    }
}
