/*
 * Holds a flat set of string constants: lower-case snake_case names alongside upper-case words
 * such as LOGIN_PIN, VERIFY and SKIP. Every value is distinct, so no two constants collide if they
 * are used as keys in one store. Because they are const fields, each string is compiled into the
 * assembly that reads it. A changed value reaches only callers rebuilt against this class, and
 * anything saved under the old string is not found through the new one.
 */
namespace Ralmefen.SafeId.Base.Database
{
    public class DbConstants
    {
        public const string PinCreatedDate = "pin_created_date";
        public const string DnAppMasterKey1 = "app_key_1";
        public const string DnAppMasterKey2 = "app_key_2";
        public const string DnAppBackupMasterKey1 = "app_bk_key_1";
        public const string DnAppBackupMasterKey2 = "app_bk_key_2";
        public const string DnAppHashedPinKey = "app_login_encrypted_pin_key";
        public const string DnAppLoginTypeKey = "app_login_type_key";
        public const string ShowDeletedTokenManualDownload = "show_manual_download_dialog";
        public const string DnBiometricAuthSetup = "biometric_auth_setup";
        public const string DnAppLoginEncryptCheckKey1 = "app_login_encryptcheck_key1";
        public const string DnAppLoginEncryptCheckKey2 = "app_login_encryptcheck_key2";
        public const string LoginTriesKey = "app_login_tries";
        public const string ActivePolicyKey = "app_active_policy_key";
        public const string DeviceUuidKey = "device_key";
        public const string AnalyticsSettings = "analytics_settings";
        public const string UIStyleKey = "ui_style";
        public const string DcsConnectionid = "dcs_connection_id";
        public const string TutorialsCompleted = "tutorials_completed";
        public const string BiometricEnabled = "BIO_ENABLED";
        /// <summary>
        /// The LOGIN_ strings are not uniformly upper-case: LOGIN_None differs from LOGIN_PIN,
        /// LOGIN_BIO and LOGIN_BOTH. C# string equality is ordinal and case-sensitive, so each
        /// value must keep its exact casing to match.
        /// </summary>
        public const string LoginTypeNone = "LOGIN_None";
        public const string LoginTypePin = "LOGIN_PIN";
        public const string LoginTypeBIO = "LOGIN_BIO";
        public const string LoginTypeBoth = "LOGIN_BOTH";
        public const string AppDefaultAccount = "APP_DEFAULT_ACCOUNT";
        public const string CloudAccessToken = "ACC_TOKEN_TEMP";
        public const string OTPODUIMode = "OTPOD_UI_MODE";
        public const string OTPODUIModeVerify = "VERIFY";
        public const string OTPODUIModeSend = "SEND";
        public const string DeviceIdKey = "device_id";
        public const string DeviceLoginCodeKey = "device_login_code";
        public const string CloudEncryptionKey = "cloud_enc_key";
        public const string BackupKeyCancel = "backup_key_cancel";
        public const string DnServerUserKey = "server_user";
        public const string DnOnlineAccountSkip = "safeid_cloud_skip";
        public const string OnlineAccountSkipValue = "SKIP";
        public const string DnRemoteTokensListKey = "remote_tokens";
        public const string RemoteDeviceListKey = "remote_devices";
        public const string PushNotificationKey = "push_key";
        public const string RemoteIdentitiesListKey = "remote_identities";
        public const string DatabaseVersion = "db_version";
        /// <summary>
        /// A short lower-case word like the key names above, but distinct from every other value
        /// here.
        /// </summary>
        public const string SyncTokenDone = "done";
    }
}
