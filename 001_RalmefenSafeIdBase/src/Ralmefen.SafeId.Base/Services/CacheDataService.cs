/*
 * Keeps an in-memory copy of values from the local key-value store and of the token list, so
 * repeated reads can skip the database. Each getter loads its key once and sets a loaded flag, so
 * a stored null is cached too. Later calls are served from the field until ClearCacheData resets
 * the flag. SaveKeyValue writes through: it updates the matching field and flag first, then adds
 * or removes the database entry, so getters and storage stay in step. Token methods edit the
 * cached TokenModel objects in place when the list is loaded and always pass the change on to the
 * database service. A few time-based fields hold DateTime ticks to space out merge and sync work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ralmefen.SafeId.Base.Database;
using Ralmefen.SafeId.Base.Interfaces;
using Ralmefen.SafeId.Base.Models;
using Ralmefen.SafeID.Common.Models;
using Newtonsoft.Json;

namespace Ralmefen.SafeId.Base.Services
{
    public class CacheDataService : ICacheDataService
    {
        /// <summary>
        /// Minutes a loaded hashed PIN is reused before GetAppHashedPin reads it again; 1440
        /// minutes is one day.
        /// </summary>
        private const int MaxPinCacheMins = 1440;
        /// <summary>
        /// Minutes that SetIsPendingTimelySync(false) pushes the sync expiry forward.
        /// </summary>
        private const int MaxSyncPendingCacheMins = 60;
        /// <summary>
        /// Minutes that a successful merge puts off the next DoesTokenMergeCheckRequired result of
        /// true.
        /// </summary>
        private const int MaxTokenPolicyMergeCacheMins = 60;
        /// <summary>
        /// Local DateTime ticks after which a token merge check is due; the starting value 0 makes
        /// the first check due at once.
        /// </summary>
        private long _tokenMergeCheckExpire;
        /// <summary>
        /// Local ticks until which the cached hashed PIN is served without a database read;
        /// GetAppHashedPin needs both this and _hashedPinChecked to skip the read.
        /// </summary>
        private long _hashedPinCheckedExpire;

        private readonly ILocalDatabaseService _localDatabaseService;
        private readonly ILocalAuthenticateService _localAuthenticateService;
        private readonly IPlatformService _platformService;
        private readonly IEncryptionService _encryptionService;

        /// <summary>
        /// Each Checked flag pairs with the value field after it. The flag, not a null value, marks
        /// that the key was loaded, so a missing key is cached as null and not read again on every
        /// call.
        /// </summary>
        private bool _hashedPinChecked;
        private string _hashedPin;
        private bool _masterKey1Checked;
        private string _masterKey1;
        private bool _masterKey2Checked;
        private string _masterKey2;
        private bool _appLoginEncryptCheckKey1Checked;
        private string _appLoginEncryptCheckKey1;
        private bool _appLoginEncryptCheckKey2Checked;
        private string _appLoginEncryptCheckKey2;
        private bool _appBackupMasterKey1Checked;

        private string _appBackupMasterKey1;
        private bool _appBackupMasterKey2Checked;

        private string _appBackupMasterKey2;

        private bool _biometricAuthSetupChecked;
        private bool _biometricAuthSetup;
        private bool _bioLoginTypeChecked;
        private string _bioLoginType;
        /// <summary>
        /// Set only as a side effect of GetBioLoginType; true when the device reports any local
        /// authentication kind other than None.
        /// </summary>
        private bool _canSupportLocalAuthentication;
        /// <summary>
        /// Absolute expiry in local ticks, taken from the stored record or from the expiryTime
        /// passed to SaveKeyValue; 0 makes every cached read after the first return null.
        /// </summary>
        private long _accessTokenExpireTime;
        private bool _accessTokenChecked;
        private string _accessToken;
        private bool _appLoginTypeChecked;
        private string _appLoginType;

        private bool _showDeleteTokenManualDownloadMessageChecked;
        private bool _showDeleteTokenManualDownloadMessage;

        private bool _backupKeyCancelChecked;
        public bool _backupKeyCancel;

        private bool _userChecked;
        private Account _user;

        private bool _onlineAccountSkipChecked;
        private bool _onlineAccountSkip;

        /// <summary>
        /// Null also means not loaded here, so a missing or empty setting is read from the database
        /// again on each call.
        /// </summary>
        private AnalyticsSettings _analyticsSettings;
        /// <summary>
        /// Local ticks until which IsPendingTimelySync reports false; 0 makes it report true.
        /// </summary>
        private long _isPendingTimelySyncExpire;

        private bool _remoteTokensListCheck;
        private RemoteCacheItem<TokenCache> _remoteTokensList;

        /// <summary>
        /// Cached token list. Null means not loaded, and most token methods then skip the in-memory
        /// update and only write to the database.
        /// </summary>
        private List<TokenModel> _tokenList;

        public CacheDataService(ILocalDatabaseService localDatabaseService,
                                ILocalAuthenticateService localAuthenticateService,
                                IEncryptionService encryptionService,
                                IPlatformService platformService)
        {
            _localDatabaseService = localDatabaseService;
            _localAuthenticateService = localAuthenticateService;
            _platformService = platformService;
            _encryptionService = encryptionService;
        }

        /// <summary>
        /// Forgets loaded values by clearing their flags and fields, so the next getter call goes
        /// back to the database; nothing in storage is changed.
        /// </summary>
        public void ClearCacheData()
        {
            _hashedPinChecked = false;
            _hashedPin = null;
            _masterKey1Checked = false;
            _masterKey1 = null;
            _masterKey2Checked = false;
            _masterKey2 = null;
            _appLoginEncryptCheckKey1Checked = false;
            _appLoginEncryptCheckKey1 = null;
            _appLoginEncryptCheckKey2Checked = false;
            _appLoginEncryptCheckKey2 = null;
            _appBackupMasterKey1Checked = false;
            _appBackupMasterKey1 = null;
            _appBackupMasterKey2Checked = false;
            _appBackupMasterKey2 = null;
            _biometricAuthSetupChecked = false;
            _biometricAuthSetup = false;
            _bioLoginTypeChecked = false;
            _bioLoginType = null;
            _userChecked = false;
            _user = null;
            _onlineAccountSkipChecked = false;
            _analyticsSettings = null;
            _remoteTokensListCheck = false;
            _remoteTokensList = null;
            _tokenList = null;
            _accessTokenChecked = false;
            _accessToken = null;
            _backupKeyCancelChecked = false;
        }

        /// <summary>
        /// The rule is inverted: the message is shown when no value is stored under the key, and
        /// storing any non-empty value turns it off.
        /// </summary>
        public async Task<bool> ShowDeleteTokenManualDownloadMessage()
        {
            if (_showDeleteTokenManualDownloadMessageChecked)
            {
                return _showDeleteTokenManualDownloadMessage;
            }

            var result =
                await _localDatabaseService.GetKeyValueAsync(DbConstants.ShowDeletedTokenManualDownload).ConfigureAwait(false);

            _showDeleteTokenManualDownloadMessage = string.IsNullOrEmpty(result?.Value);
            _showDeleteTokenManualDownloadMessageChecked = true;

            return _showDeleteTokenManualDownloadMessage;
        }

        /// <summary>
        /// Returns the stored hashed PIN and, when one exists, updates the platform's PIN-set and
        /// PIN-expired flags as a side effect. A loaded value is reused for MaxPinCacheMins.
        /// </summary>
        public async Task<string> GetAppHashedPin()
        {
            if (_hashedPinChecked && _hashedPinCheckedExpire > DateTime.Now.Ticks)
            {
                return _hashedPin;
            }

            var result =
                    await _localDatabaseService.GetKeyValueAsync(DbConstants.DnAppHashedPinKey).ConfigureAwait(false);
            _hashedPin = result?.Value;
            _hashedPinChecked = true;

            // The window starts at this load; for example, a load at 09:00 serves the cached PIN
            // until 09:00 the next day.
            _hashedPinCheckedExpire =  DateTime.Now.AddMinutes(MaxPinCacheMins).Ticks;

            if (!string.IsNullOrEmpty(_hashedPin))
            {
                _platformService.IsPinSetuped = true;

                // Starts 100 years back to mark that no usable creation date has been found yet.
                var pinCreatedDate = DateTime.Now.AddYears(-100);
                var pinCreatedDateResult = await _localDatabaseService.GetKeyValueAsync(DbConstants.PinCreatedDate);
                if (!string.IsNullOrEmpty(pinCreatedDateResult?.Value))
                {
                    // A failed parse sets pinCreatedDate to DateTime.MinValue, which is also
                    // caught by the 99-year test below.
                    DateTime.TryParse(pinCreatedDateResult.Value, out pinCreatedDate);
                }

                // A missing or unparseable record ends up here, and today's date is stored so that
                // later expiry checks count from now.
                if (pinCreatedDate < DateTime.Now.AddYears(-99))
                {
                    pinCreatedDate = DateTime.Now;
                    // Stored with expiry 0 and the flag false, so the creation date is kept beyond
                    // the cache window.
                    await _localDatabaseService.AddKeyValuePair(DbConstants.PinCreatedDate, DateTime.Now.Date.ToString(), 0, false);
                }

                // If ActivePolicy is null, the lifted comparison null > 0 is false and the PIN is
                // not expired. With PinLifetime 90 and a PIN created 100 days ago, the creation
                // date plus 90 days is 10 days before today, so the PIN is expired.
                _platformService.IsPinExpired = _platformService.ActivePolicy?.PinLifetime > 0 &&
                                                pinCreatedDate.AddDays(_platformService.ActivePolicy.PinLifetime) < DateTime.Now.Date;
            }

            return _hashedPin;
        }

        /// <summary>
        /// After the first load, the token is returned only while the current local ticks are
        /// before the stored expiry. Once that time has passed, null is returned without reading
        /// the database until SaveKeyValue stores a token or ClearCacheData clears the flag.
        /// </summary>
        public async Task<string> GetAccessToken()
        {
            if (_accessTokenChecked)
            {
                if (DateTime.Now.Ticks < _accessTokenExpireTime)
                {
                    return _accessToken;
                }

                return null;
            }

            var result =
                await _localDatabaseService.GetKeyValueAsync(DbConstants.CloudAccessToken).ConfigureAwait(false);

            _accessToken = result?.Value;
            // A missing record gives an expiry of 0, so every later cached read returns null.
            _accessTokenExpireTime = result?.ExpiryTime ?? 0;
            _accessTokenChecked = true;

            return _accessToken;
        }

        /// <summary>
        /// Follows the same load-once pattern as the other key getters; the value is returned
        /// exactly as stored.
        /// </summary>
        public async Task<string> GetAppMasterKey1()
        {
            if (_masterKey1Checked)
            {
                return _masterKey1;
            }

            var result =
                    await _localDatabaseService.GetKeyValueAsync(DbConstants.DnAppMasterKey1).ConfigureAwait(false);

            _masterKey1 = result?.Value;
            _masterKey1Checked = true;

            return _masterKey1;
        }

        public async Task<string> GetAppMasterKey2()
        {
            if (_masterKey2Checked)
            {
                return _masterKey2;
            }

            var result =
                    await _localDatabaseService.GetKeyValueAsync(DbConstants.DnAppMasterKey2).ConfigureAwait(false);

            _masterKey2 = result?.Value;
            _masterKey2Checked = true;

            return _masterKey2;
        }

        public async Task<string> GetAppLoginEncryptCheckKey1()
        {
            if (_appLoginEncryptCheckKey1Checked)
            {
                return _appLoginEncryptCheckKey1;
            }

            var result =
                    await _localDatabaseService.GetKeyValueAsync(DbConstants.DnAppLoginEncryptCheckKey1).ConfigureAwait(false);

            _appLoginEncryptCheckKey1 = result?.Value;
            _appLoginEncryptCheckKey1Checked = true;

            return _appLoginEncryptCheckKey1;
        }

        public async Task<string> GetAppLoginEncryptCheckKey2()
        {
            if (_appLoginEncryptCheckKey2Checked)
            {
                return _appLoginEncryptCheckKey2;
            }

            var result =
                    await _localDatabaseService.GetKeyValueAsync(DbConstants.DnAppLoginEncryptCheckKey2).ConfigureAwait(false);

            _appLoginEncryptCheckKey2 = result?.Value;
            _appLoginEncryptCheckKey2Checked = true;

            return _appLoginEncryptCheckKey2;
        }

        public async Task<string> GetAppBackupMasterKey1()
        {
            if (_appBackupMasterKey1Checked)
            {
                return _appBackupMasterKey1;
            }

            var result =
                    await _localDatabaseService.GetKeyValueAsync(DbConstants.DnAppBackupMasterKey1).ConfigureAwait(false);
            _appBackupMasterKey1 = result?.Value;
            _appBackupMasterKey1Checked = true;
            return _appBackupMasterKey1;
        }

        public async Task<string> GetAppBackupMasterKey2()
        {
            if (_appBackupMasterKey2Checked)
            {
                return _appBackupMasterKey2;
            }

            var result =
                    await _localDatabaseService.GetKeyValueAsync(DbConstants.DnAppBackupMasterKey2).ConfigureAwait(false);
            _appBackupMasterKey2 = result?.Value;
            _appBackupMasterKey2Checked = true;
            return _appBackupMasterKey2;
        }

        public async Task<string> GetAppLoginType()
        {
            if (_appLoginTypeChecked)
            {
                return _appLoginType;
            }

            var result =
                    await _localDatabaseService.GetKeyValueAsync(DbConstants.DnAppLoginTypeKey).ConfigureAwait(false);

            _appLoginType = result?.Value;
            _appLoginTypeChecked = true;

            return _appLoginType;
        }

        /// <summary>
        /// True only when the stored value equals DbConstants.BiometricEnabled; a missing key or
        /// any other value gives false.
        /// </summary>
        public async Task<bool> GetBiometricAuthSetup()
        {
            if (_biometricAuthSetupChecked)
            {
                return _biometricAuthSetup;
            }

            var result =
                    await _localDatabaseService.GetKeyValueAsync(DbConstants.DnBiometricAuthSetup).ConfigureAwait(false);
            _biometricAuthSetup = result?.Value == DbConstants.BiometricEnabled;
            _biometricAuthSetupChecked = true;

            return _biometricAuthSetup;
        }

        /// <summary>
        /// Relies on GetBioLoginType to fill _canSupportLocalAuthentication, so it runs that
        /// detection once if it has not run yet.
        /// </summary>
        public bool GetCanSupportLocalAuthentication()
        {
            if (!_bioLoginTypeChecked)
            {
                GetBioLoginType();
            }

            return _canSupportLocalAuthentication;
        }

        /// <summary>
        /// Asks the local authentication service once and caches a localized label from
        /// TextProvider for the detected kind.
        /// </summary>
        public string GetBioLoginType()
        {
            if (_bioLoginTypeChecked)
            {
                return _bioLoginType;
            }

            var supportedAuthentication = _localAuthenticateService.CanSupportAuthentication();
            // The label stays empty for None and for any kind not matched below. In that second
            // case _canSupportLocalAuthentication is still true.
            _bioLoginType = string.Empty;

            if (supportedAuthentication == LocalAuthentications.FaceId)
            {
                _bioLoginType = TextProvider.GetValue("faceid");
            }
            else if (supportedAuthentication == LocalAuthentications.TouchId)
            {
                _bioLoginType = TextProvider.GetValue("touchid");
            }
            else if (supportedAuthentication == LocalAuthentications.FingerPrint)
            {
                _bioLoginType = TextProvider.GetValue("fingerprint");
            }
            else if (supportedAuthentication == LocalAuthentications.Face)
            {
                _bioLoginType = TextProvider.GetValue("face");
            }
            _canSupportLocalAuthentication = supportedAuthentication != LocalAuthentications.None;
            _bioLoginTypeChecked = true;

            return _bioLoginType;
        }

        /// <summary>
        /// Deserializes the stored JSON into an Account. An empty or missing value leaves the
        /// cached user null but still marks it as loaded.
        /// </summary>
        public async Task<Account> GetUser()
        {
            if (_userChecked)
            {
                return _user;
            }

            var result =
                    await _localDatabaseService.GetKeyValueAsync(DbConstants.DnServerUserKey).ConfigureAwait(true);

            if (!string.IsNullOrEmpty(result?.Value))
            {
                _user = JsonConvert.DeserializeObject<Account>(result.Value);
            }

            _userChecked = true;

            return _user;
        }

        /// <summary>
        /// Any non-empty stored value means the skip was chosen; the content of the value is not
        /// read.
        /// </summary>
        public async Task<bool> GetOnlineAccountSkip()
        {
            if (_onlineAccountSkipChecked)
            {
                return _onlineAccountSkip;
            }

            var result =
                    await _localDatabaseService.GetKeyValueAsync(DbConstants.DnOnlineAccountSkip).ConfigureAwait(false);
            _onlineAccountSkip = !string.IsNullOrEmpty(result?.Value);
            _onlineAccountSkipChecked = true;

            return _onlineAccountSkip;
        }

        /// <summary>
        /// True once the current local ticks pass the stored expiry, including at start when the
        /// field is 0.
        /// </summary>
        public bool DoesTokenMergeCheckRequired()
        {
            return _tokenMergeCheckExpire < DateTime.Now.Ticks;
        }

        /// <summary>
        /// A failed merge sets the expiry to now, so the next check is due at once; a completed
        /// merge puts it off by MaxTokenPolicyMergeCacheMins.
        /// </summary>
        public void TokenMergeTimeUpdate(bool mergeDone)
        {
            _tokenMergeCheckExpire = !mergeDone ? DateTime.Now.Ticks : DateTime.Now.AddMinutes(MaxTokenPolicyMergeCacheMins).Ticks;
        }

        /// <summary>
        /// Any non-empty stored value counts as cancelled.
        /// </summary>
        public async Task<bool> IsBackupKeyCancelled()
        {
            if (_backupKeyCancelChecked)
            {
                return _backupKeyCancel;
            }

            var result =
                    await _localDatabaseService.GetKeyValueAsync(DbConstants.BackupKeyCancel).ConfigureAwait(false);
            _backupKeyCancel = !string.IsNullOrEmpty(result?.Value);
            _backupKeyCancelChecked = true;

            return _backupKeyCancel;
        }

        /// <summary>
        /// True when the expiry has passed. SetIsPendingTimelySync(true) makes it true at once, and
        /// SetIsPendingTimelySync(false) keeps it false for MaxSyncPendingCacheMins.
        /// </summary>
        public bool IsPendingTimelySync()
        {
            return _isPendingTimelySyncExpire < DateTime.Now.Ticks;
        }

        public void SetIsPendingTimelySync(bool clear)
        {
            if (clear)
            {
                _isPendingTimelySyncExpire = 0;
            }
            else
            {
                _isPendingTimelySyncExpire = DateTime.Now.AddMinutes(MaxSyncPendingCacheMins).Ticks;
            }
        }

        /// <summary>
        /// Deserializes and caches the settings only when they are present. A null result is not
        /// cached, so the key is looked up again on the next call.
        /// </summary>
        public async Task<AnalyticsSettings> GetAnalyticsSettings()
        {
            if (_analyticsSettings != null)
            {
                return _analyticsSettings;
            }

            var result =
                    await _localDatabaseService.GetKeyValueAsync(DbConstants.AnalyticsSettings).ConfigureAwait(true);

            if (string.IsNullOrEmpty(result?.Value))
            {
                return null;
            }

            var settings = JsonConvert.DeserializeObject<AnalyticsSettings>(result.Value);
            if (settings == null)
            {
                return null;
            }

            _analyticsSettings = settings;

            return _analyticsSettings;
        }

        /// <summary>
        /// Loads the remote token list JSON once. A missing value is cached as null because the
        /// flag is set either way.
        /// </summary>
        public async Task<RemoteCacheItem<TokenCache>> GetRemoteTokensList()
        {
            if (_remoteTokensListCheck)
            {
                return _remoteTokensList;
            }

            var result =
                    await _localDatabaseService.GetKeyValueAsync(DbConstants.DnRemoteTokensListKey).ConfigureAwait(true);

            if (!string.IsNullOrEmpty(result?.Value))
            {
                _remoteTokensList = JsonConvert.DeserializeObject<RemoteCacheItem<TokenCache>>(result.Value);
            }

            _remoteTokensListCheck = true;

            return _remoteTokensList;
        }

        /// <summary>
        /// Writes one supported key through the cache: the field and its loaded flag are set from
        /// value, then the database entry is added or removed. An unsupported key throws before any
        /// database call, so storage is not written for a key the cache does not hold.
        /// </summary>
        public async Task<bool> SaveKeyValue(string key, string value, bool isRemove = false, long expiryTime = 0)
        {
            // Removal is treated as storing null, so each case below resets its field the same way
            // it does for an empty value.
            if (isRemove)
            {
                value = null;
            }

            switch (key)
            {
                case DbConstants.DnRemoteTokensListKey:
                    if (!string.IsNullOrEmpty(value))
                    {
                        _remoteTokensList =
                                JsonConvert.DeserializeObject<RemoteCacheItem<TokenCache>>(value);
                    }
                    else
                    {
                        _remoteTokensList = null;
                    }

                    _remoteTokensListCheck = true;
                    break;
                case DbConstants.AnalyticsSettings:
                    if (!string.IsNullOrEmpty(value))
                    {
                        _analyticsSettings = JsonConvert.DeserializeObject<AnalyticsSettings>(value);
                    }
                    else
                    {
                        _analyticsSettings = null;
                    }

                    break;
                case DbConstants.DnOnlineAccountSkip:
                    _onlineAccountSkip = !string.IsNullOrEmpty(value);
                    _onlineAccountSkipChecked = true;
                    break;
                case DbConstants.ShowDeletedTokenManualDownload:
                    // Inverted like the getter: an empty value means the message is shown.
                    _showDeleteTokenManualDownloadMessage = string.IsNullOrEmpty(value);
                    _showDeleteTokenManualDownloadMessageChecked = true;
                    break;
                case DbConstants.DnServerUserKey:
                    if (!string.IsNullOrEmpty(value))
                    {
                        _user = JsonConvert.DeserializeObject<Account>(value);
                    }
                    else
                    {
                        _user = null;
                    }

                    _userChecked = true;
                    break;
                case DbConstants.BackupKeyCancel:
                    _backupKeyCancel = !string.IsNullOrEmpty(value);
                    _backupKeyCancelChecked = true;
                    break;
                case DbConstants.DnAppLoginTypeKey:
                    _appLoginType = value;
                    _appLoginTypeChecked = true;
                    break;
                case DbConstants.CloudAccessToken:
                    _accessToken = value;
                    _accessTokenChecked = true;
                    // Only this key keeps expiryTime in memory, matching the expiry that
                    // GetAccessToken checks.
                    _accessTokenExpireTime = expiryTime;
                    break;
                case DbConstants.DnAppLoginEncryptCheckKey1:
                    _appLoginEncryptCheckKey1 = value;
                    _appLoginEncryptCheckKey1Checked = true;
                    break;
                case DbConstants.DnAppBackupMasterKey1:
                    _appBackupMasterKey1 = value;
                    _appBackupMasterKey1Checked = true;
                    break;
                case DbConstants.DnAppMasterKey1:
                    _masterKey1 = value;
                    _masterKey1Checked = true;
                    break;
                case DbConstants.DnBiometricAuthSetup:
                    _biometricAuthSetup = value == DbConstants.BiometricEnabled;
                    _biometricAuthSetupChecked = true;
                    break;
                case DbConstants.DnAppHashedPinKey:
                    _hashedPin = value;
                    _hashedPinChecked = true;
                    // Keeps the platform flag in line with whether a PIN now exists.
                    _platformService.IsPinSetuped = !string.IsNullOrEmpty(_hashedPin);
                    break;
                case DbConstants.DnAppMasterKey2:
                    _masterKey2 = value;
                    _masterKey2Checked = true;
                    break;
                case DbConstants.DnAppLoginEncryptCheckKey2:
                    _appLoginEncryptCheckKey2 = value;
                    _appLoginEncryptCheckKey2Checked = true;
                    break;
                case DbConstants.DnAppBackupMasterKey2:
                    _appBackupMasterKey2 = value;
                    _appBackupMasterKey2Checked = true;
                    break;
                default:
                    throw new InvalidOperationException(key + " doen't support in CacheDataService");
            }

            if (isRemove)
            {
                return await _localDatabaseService.RemoveKeyValuePair(key).ConfigureAwait(false);
            }

            // The flag passed with expiryTime is true only for a positive expiry, so 0 stores a
            // value that does not expire.
            return await _localDatabaseService.AddKeyValuePair(key, value, expiryTime, expiryTime > 0).ConfigureAwait(false);
        }

        /// <summary>
        /// Drops the token list so the next GetTokenList call reloads and decrypts it from the
        /// database.
        /// </summary>
        public void ClearTokenCache()
        {
            _tokenList = null;
        }

        /// <summary>
        /// Loads and decrypts the token list on the first call, then serves the cached objects. The
        /// edit methods below update those same objects. With getDeletes false a new filtered list
        /// is returned, but its items are still the cached instances.
        /// </summary>
        public async Task<List<TokenModel>> GetTokenList(bool getDeletes = false)
        {
            if (_tokenList == null)
            {
                _tokenList = await _localDatabaseService.DnGetTokenList(true);

                // A null or empty result returns early. A null result leaves the cache unloaded,
                // so the next call reads the database again.
                if (_tokenList == null || _tokenList.Count == 0)
                {
                    return _tokenList;
                }

                // The second key decides whether tokens with an unlock mode other than None can be
                // decrypted now.
                var shouldDecryptNewSecret = !string.IsNullOrEmpty(_encryptionService.GetKey2());

                foreach (var token in _tokenList)
                {
                    // Deleted tokens and tokens already decrypted are left as they are.
                    if (!token.IsDeleted && !token.Decrypted)
                    {
                        if (token.TkAuth == UnlockMode.None)
                        {
                            if (!string.IsNullOrEmpty(token.Hostsecret))
                            {
                                token.Hostsecret = _encryptionService.DecryptString(token.Hostsecret, false);
                            }
                            else
                            {
                                // A token with no host secret is marked as server-OTP verified
                                // instead.
                                token.ServerOTPVerified = true;
                            }

                            // Tokens with UnlockMode.None are decrypted with DecryptString's flag
                            // set to false; the branch below uses true.
                            token.Secret = _encryptionService.DecryptString(token.Secret, false);

                            token.Decrypted = true;
                        }
                        else if (shouldDecryptNewSecret)
                        {
                            // Runs only when the second key exists. Otherwise these tokens stay
                            // encrypted with Decrypted false, and because the list stays cached
                            // they are not tried again until ClearTokenCache or SetDecryptedData.
                            if (!string.IsNullOrEmpty(token.Hostsecret))
                            {
                                token.Hostsecret = _encryptionService.DecryptString(token.Hostsecret, true);
                            }
                            else
                            {
                                token.ServerOTPVerified = true;
                            }

                            token.Secret = _encryptionService.DecryptString(token.Secret, true);

                            token.Decrypted = true;
                        }
                    }
                }
            }

            // With getDeletes true the cached list itself is returned, so any change a caller
            // makes to it changes the cache.
            return getDeletes ? _tokenList : _tokenList.Where(i => !i.IsDeleted).ToList();
        }

        /// <summary>
        /// Searches the loaded list, including soft-deleted tokens, and returns null for an unknown
        /// id. Calling it before the list is loaded throws.
        /// </summary>
        public TokenModel GetTokenById(Guid id)
        {
            if (_tokenList == null)
            {
                throw new InvalidOperationException("shouldn't call GetTokenById before gettoken list");
            }

            return _tokenList.FirstOrDefault(i => i.Id == id);
        }

        /// <summary>
        /// Copies the caller's secrets into the cached token with the same id and sets its
        /// Decrypted flag, so GetTokenList treats it according to that flag. Does nothing if the
        /// list is not loaded or the id is not found.
        /// </summary>
        public void SetDecryptedData(TokenModel token, bool decrypted)
        {
            if (_tokenList == null)
            {
                return;
            }

            var listToken = _tokenList.FirstOrDefault(i => i.Id == token.Id);
            if (listToken != null)
            {
                listToken.Secret = token.Secret;
                listToken.Hostsecret = token.Hostsecret;
                listToken.Decrypted = decrypted;
            }
        }

        /// <summary>
        /// Writes the token to the database first, with its fields as passed in. Only if that
        /// succeeds and the list is loaded does it overwrite the same object with the decrypted
        /// secrets and append it. As a result the caller's object holds the decrypted values
        /// afterward.
        /// </summary>
        public async Task<bool> AddToken(TokenModel token, string decryptedSecret, string decryptedHostSecret)
        {
            var result = await _localDatabaseService.DnAddToken(token);

            if (result && _tokenList != null)
            {
                token.Secret = decryptedSecret;
                token.Hostsecret = decryptedHostSecret;
                token.Decrypted = true;
                // Same rule as in GetTokenList: no host secret means server-OTP verified.
                token.ServerOTPVerified = string.IsNullOrEmpty(decryptedHostSecret);
                _tokenList.Add(token);
            }

            return result;
        }

        /// <summary>
        /// With removeFromDb the cached token is dropped. Otherwise it is soft-deleted: secrets and
        /// display fields are cleared, and WaitingForSync is set unless synced is true. The
        /// database call runs either way, even when the list is not loaded.
        /// </summary>
        public Task<bool> DeleteToken(Guid tokenId, bool isLocalDelete, bool removeFromDb = false, bool synced = false)
        {
            if (_tokenList != null)
            {
                var tokenItem = _tokenList.FirstOrDefault(i => i.Id == tokenId);
                if (tokenItem != null)
                {
                    if (removeFromDb)
                    {
                        _tokenList.Remove(tokenItem);
                    }
                    else
                    {
                        tokenItem.IsLocalDelete = isLocalDelete;
                        tokenItem.WaitingForSync = !synced;
                        tokenItem.IsDeleted = true;
                        tokenItem.Hostsecret = null;
                        tokenItem.Secret = null;
                        tokenItem.Appicon = null;
                        tokenItem.Applogo = null;
                        tokenItem.Appurl = null;
                    }
                }
            }

            return _localDatabaseService.DnDeleteToken(tokenId, isLocalDelete, removeFromDb, synced);
        }

        /// <summary>
        /// Empties the cached list in place, so it stays loaded but empty.
        /// </summary>
        public Task<bool> DeleteTokenList()
        {
            _tokenList?.Clear();

            return _localDatabaseService.DnDeleteTokenList();
        }

        /// <summary>
        /// Keeps only tokens with LastBackupTime at most 1, in a new list. Lists returned earlier
        /// by GetTokenList with getDeletes true still refer to the old list.
        /// </summary>
        public Task<bool> DeleteCloudTokenList()
        {
            if (_tokenList != null)
            {
                _tokenList = _tokenList.Where(i => i.LastBackupTime <= 1).ToList();
            }

            return _localDatabaseService.DnDeleteCloudTokenList();
        }

        /// <summary>
        /// Copies only the name fields and the sync flag into the cached token; the result of the
        /// database update is returned.
        /// </summary>
        public Task<bool> EditTokenNameData(TokenModel token)
        {
            if (_tokenList != null)
            {
                var listToken = _tokenList.FirstOrDefault(i => i.Id == token.Id);

                if (listToken != null)
                {
                    listToken.AccountName = token.AccountName;
                    listToken.OrganisationName = token.OrganisationName;
                    listToken.Issuer = token.Issuer;
                    listToken.LastNameDataUpdatedTime = token.LastNameDataUpdatedTime;
                    listToken.WaitingForSync = token.WaitingForSync;
                }
            }

            return _localDatabaseService.DnEditTokenNameData(token);
        }

        /// <summary>
        /// Same pattern as EditTokenNameData, applied to the appearance, organisation and version
        /// fields.
        /// </summary>
        public Task<bool> EditTokenGeneralData(TokenModel token)
        {
            if (_tokenList != null)
            {
                var listToken = _tokenList.FirstOrDefault(i => i.Id == token.Id);

                if (listToken != null)
                {
                    listToken.Appicon = token.Appicon;
                    listToken.Applogo = token.Applogo;
                    listToken.Appurl = token.Appurl;
                    listToken.BackgroundColor = token.BackgroundColor;
                    listToken.OrganisationId = token.OrganisationId;
                    listToken.TextColor = token.TextColor;
                    listToken.MobileIdVersion = token.MobileIdVersion;
                    listToken.LastGeneralDataUpdatedTime = token.LastGeneralDataUpdatedTime;
                    listToken.WaitingForSync = token.WaitingForSync;
                }
            }

            return _localDatabaseService.DnEditTokenGeneralData(token);
        }

        /// <summary>
        /// Writes to the database first because the returned counter feeds the cache. A positive
        /// counter replaces the cached value; otherwise token.Counter is used, so a return of 0
        /// keeps token.Counter. The raw counter is returned, and SaveTokenFromRemote treats -2 as a
        /// failure.
        /// </summary>
        public async Task<long> EditTokenRuntimeData(TokenModel token, bool updateCounter)
        {
            var newCounter = await _localDatabaseService.DnEditTokenRuntimeData(token, updateCounter);

            if (_tokenList != null)
            {
                var listToken = _tokenList.FirstOrDefault(i => i.Id == token.Id);

                if (listToken != null)
                {
                    listToken.Counter = newCounter > 0 ? newCounter : token.Counter;
                    listToken.HostCounter = token.HostCounter;
                    listToken.DisplayOrder = token.DisplayOrder;
                    listToken.LastRuntimeDataUpdatedTime = token.LastRuntimeDataUpdatedTime;
                    listToken.WaitingForSync = token.WaitingForSync;
                }
            }

            return newCounter;
        }

        /// <summary>
        /// Updates only the host counter, its timestamp and the sync flag in the cache; the result
        /// comes from the database write made first.
        /// </summary>
        public async Task<bool> EditTokenRuntimeDataHostCounter(TokenModel token)
        {
            var result = await _localDatabaseService.DnEditTokenRuntimeDataHostCounter(token);

            if (_tokenList != null)
            {
                var listToken = _tokenList.FirstOrDefault(i => i.Id == token.Id);

                if (listToken != null)
                {
                    listToken.HostCounter = token.HostCounter;
                    listToken.LastRuntimeDataUpdatedTime = token.LastRuntimeDataUpdatedTime;
                    listToken.WaitingForSync = token.WaitingForSync;
                }
            }

            return result;
        }

        /// <summary>
        /// Mirrors the backup state into the cached token before returning the database update.
        /// </summary>
        public Task<bool> UpdateTokenBackupData(TokenModel token)
        {
            if (_tokenList != null)
            {
                var listToken = _tokenList.FirstOrDefault(i => i.Id == token.Id);

                if (listToken != null)
                {
                    listToken.IsBackuped = token.IsBackuped;
                    listToken.LastBackupTime = token.LastBackupTime;
                    listToken.WaitingForSync = token.WaitingForSync;
                }
            }

            return _localDatabaseService.DnUpdateTokenBackupData(token);
        }

        /// <summary>
        /// Resets the backup state on every non-deleted cached token so all of them are sent again;
        /// deleted tokens keep their state.
        /// </summary>
        public Task<bool> PrepareAllTokensForSync()
        {
            if (_tokenList != null)
            {
                foreach (var token in _tokenList)
                {
                    if (!token.IsDeleted)
                    {
                        token.IsBackuped = false;
                        token.LastBackupTime = 0;
                        token.WaitingForSync = true;
                    }
                }
            }

            return _localDatabaseService.DnPrepareAllTokensForSync();
        }

        /// <summary>
        /// Without a loaded list, the whole item goes to the database in one call. With the list
        /// loaded, each changed part goes through the edit methods, which update both the cache and
        /// the database. Any failure returns false before the backup marks and the final save.
        /// </summary>
        public async Task<bool> SaveTokenFromRemote(TokenSyncModel item)
        {
            if (_tokenList == null)
            {
                return await _localDatabaseService.DnSaveTokenFromRemote(item);
            }

            var noError = true;

            if (item.NameDataChanged)
            {
                if (!await EditTokenNameData(item.Token))
                {
                    noError = false;
                }
            }

            if (item.GeneralDataChanged)
            {
                if (!await EditTokenGeneralData(item.Token))
                {
                    noError = false;
                }
            }

            if (item.RuntimeDataChanged)
            {
                // Passes updateCounter as false; -2 is the only return value treated as a failure
                // here.
                if (await EditTokenRuntimeData(item.Token, false) == -2)
                {
                    noError = false;
                }
            }

            if (!noError)
            {
                return false;
            }
            var token =
                            _tokenList.FirstOrDefault(
                                    i =>
                                            i.Id ==
                                            item.Token.Id);

            if (token != null)
            {
                token.IsBackuped = true;
                // This stamp uses UTC ticks, while the expiry fields in this class use local time.
                token.LastBackupTime = DateTimeOffset.UtcNow.Ticks;
                token.WaitingForSync = false;
            }

            return await _localDatabaseService.DnSaveTokenFromRemoteViaCacheService(item);
        }

        /// <summary>
        /// Runs in order: drop the cloud-backed tokens, reset the remaining ones for sync, then
        /// clear remote data in storage. Only the last call's result is returned.
        /// </summary>
        public async Task<bool> CleanRemoteDataOnUnauthorize()
        {
            await DeleteCloudTokenList();
            await PrepareAllTokensForSync();

            return await _localDatabaseService.DnCleanRemoteDataOnUnauthorize();
        }
    }
}
