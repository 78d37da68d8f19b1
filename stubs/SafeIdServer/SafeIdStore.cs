// A small working replacement for the SafeID REST server (stand-in: the real server cannot be had here).
// The in-memory state of the replacement: accounts keyed by identity, verification codes, bearer access
// tokens, devices (one primary), identities (one primary), tokens per account and per device, the backup key
// hash and revision, and the outbox that stands in for the mail and SMS channel.
using System.Security.Cryptography;
using System.Text.Json;
using Ralmefen.SafeID.Common.Models;

namespace SafeIdServer
{
    public class SafeIdStore
    {
        public const string EmailBackupKeyPassPhrase = "EMAIL_BACKUP_KEY_PLACEHOLDER";
        private const int CodeLifetimeMinutes = 15;

        private readonly object _lock = new object();
        private readonly List<StoredAccount> _accounts = new List<StoredAccount>();
        private readonly Dictionary<string, PendingLogin> _pendingLogins = new Dictionary<string, PendingLogin>();
        private readonly Dictionary<string, Session> _sessions = new Dictionary<string, Session>();
        private readonly Dictionary<string, List<OutboxMessage>> _outbox = new Dictionary<string, List<OutboxMessage>>();
        private readonly List<WellKnownCompany> _wellKnownCompanies;
        private int _lastAccountId;
        private int _lastDeviceId;
        private int _lastIdentityId;

        public SafeIdStore(List<WellKnownCompany> wellKnownCompanies)
        {
            _wellKnownCompanies = wellKnownCompanies ?? new List<WellKnownCompany>();
        }

        public static SafeIdStore FromFile(string wellKnownPath)
        {
            var companies = File.Exists(wellKnownPath)
                ? JsonSerializer.Deserialize<List<WellKnownCompany>>(File.ReadAllText(wellKnownPath),
                    new JsonSerializerOptions { ReadCommentHandling = JsonCommentHandling.Skip, PropertyNameCaseInsensitive = true })
                : new List<WellKnownCompany>();
            return new SafeIdStore(companies);
        }

        // ---------------------------------------------------------------- sessions

        public Session Authenticate(string authorizationHeader)
        {
            const string bearer = "Bearer ";
            if (string.IsNullOrEmpty(authorizationHeader) || !authorizationHeader.StartsWith(bearer, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            var accessToken = authorizationHeader.Substring(bearer.Length).Trim();
            lock (_lock)
            {
                if (!_sessions.TryGetValue(accessToken, out var session))
                {
                    return null;
                }

                var device = FindAccount(session.AccountId)?.Devices.FirstOrDefault(i => i.Id == session.DeviceId);
                if (device == null)
                {
                    _sessions.Remove(accessToken);
                    return null;
                }

                device.LastActiveTime = DateTimeOffset.UtcNow;
                return session;
            }
        }

        // ---------------------------------------------------------------- accounts

        public Response<int> SignIn(AccountCreateRequest request)
        {
            var error = CheckAccountRequest(request);
            if (error != 0)
            {
                return Error<int>(error);
            }

            var identity = Normalize(request.Identity);
            lock (_lock)
            {
                var account = FindAccountByValidatedIdentity(identity);
                if (account == null)
                {
                    return Error<int>(ErrorCodes.NotFound);
                }

                StartLogin(identity, request.ContactType, account.Id, request.DeviceUUID, request.DeviceName);
                return Ok(0);
            }
        }

        public Response<int> Register(AccountCreateRequest request)
        {
            var error = CheckAccountRequest(request);
            if (error != 0)
            {
                return Error<int>(error);
            }

            var identity = Normalize(request.Identity);
            if (request.ContactType == ContactType.Email && !identity.Contains('@'))
            {
                return Error<int>(ErrorCodes.EmailInvalid);
            }

            lock (_lock)
            {
                if (FindAccountByValidatedIdentity(identity) != null)
                {
                    return Error<int>(ErrorCodes.AlreadyAdded);
                }

                StartLogin(identity, request.ContactType, 0, request.DeviceUUID, request.DeviceName);
                return Ok(0);
            }
        }

        public Response<Account> Verify(AccountVerificationRequest request)
        {
            if (request == null || string.IsNullOrWhiteSpace(request.Identity))
            {
                return Error<Account>(ErrorCodes.IdentityRequired);
            }

            if (string.IsNullOrWhiteSpace(request.DeviceUUID))
            {
                return Error<Account>(ErrorCodes.DeviceIdRequired);
            }

            if (string.IsNullOrWhiteSpace(request.DeviceLoginCodeHash))
            {
                return Error<Account>(ErrorCodes.DeviceLoginCodeRequired);
            }

            var identity = Normalize(request.Identity);
            var now = DateTimeOffset.UtcNow;
            lock (_lock)
            {
                if (!_pendingLogins.TryGetValue(identity, out var pending))
                {
                    return Error<Account>(ErrorCodes.NotFound);
                }

                if (pending.DeviceUUID != request.DeviceUUID)
                {
                    return Error<Account>(ErrorCodes.InvalidDevice);
                }

                if (pending.ExpireTime < now)
                {
                    _pendingLogins.Remove(identity);
                    return Error<Account>(ErrorCodes.CodeExpired);
                }

                if (pending.Code != request.Code?.Trim())
                {
                    return Error<Account>(ErrorCodes.InvalidCode);
                }

                StoredAccount account;
                if (pending.AccountId == 0)
                {
                    if (FindAccountByValidatedIdentity(identity) != null)
                    {
                        _pendingLogins.Remove(identity);
                        return Error<Account>(ErrorCodes.AlreadyAdded);
                    }

                    account = new StoredAccount { Id = ++_lastAccountId, CreatedTime = now.UtcTicks };
                    account.Identities.Add(new UserIdentity
                    {
                        Id = ++_lastIdentityId,
                        UserId = account.Id,
                        Identity = identity,
                        IdType = pending.ContactType == ContactType.Phone ? IdType.Phone : IdType.Email,
                        Validated = true,
                        IsPrimary = true,
                        LastUpdatedTime = now,
                        VerifyRequestDeviceUUID = pending.DeviceUUID,
                        DeviceName = pending.DeviceName
                    });
                    _accounts.Add(account);
                }
                else
                {
                    account = FindAccount(pending.AccountId);
                    if (account == null)
                    {
                        _pendingLogins.Remove(identity);
                        return Error<Account>(ErrorCodes.NotFound);
                    }
                }

                _pendingLogins.Remove(identity);

                var device = account.Devices.FirstOrDefault(i => i.DeviceUUID == request.DeviceUUID);
                if (device == null)
                {
                    device = new UserDevice
                    {
                        Id = ++_lastDeviceId,
                        UserId = account.Id,
                        DeviceUUID = request.DeviceUUID,
                        CreatedTime = now,
                        IsPrimary = !account.Devices.Any(i => i.IsPrimary)
                    };
                    account.Devices.Add(device);
                }

                device.DeviceIdHash = request.DeviceLoginCodeHash;
                device.DeviceName = string.IsNullOrEmpty(request.DeviceName) ? pending.DeviceName : request.DeviceName;
                device.DeviceType = request.DeviceType;
                device.PushType = request.PushType;
                device.PushNotificationId = request.PushnotificationId;
                device.Verified = true;
                device.LastUpdatedTime = now;
                device.LastActiveTime = now;

                var session = new Session
                {
                    AccountId = account.Id,
                    DeviceId = device.Id,
                    AccessToken = NewSecret(),
                    RefreshToken = NewSecret()
                };
                _sessions[session.AccessToken] = session;

                var result = ToAccount(account, device.Id);
                result.AccessToken = session.AccessToken;
                result.RefreshToken = session.RefreshToken;
                return Ok(result);
            }
        }

        public Response<Account> GetAccount(Session session, int id)
        {
            lock (_lock)
            {
                var account = FindAccount(session.AccountId);
                if (account == null || id != account.Id)
                {
                    return Error<Account>(ErrorCodes.NotFound);
                }

                return Ok(ToAccount(account, session.DeviceId));
            }
        }

        public Response<int> UpdateBackupKey(Session session, BackupKeyUpdateRequest request)
        {
            if (string.IsNullOrEmpty(request?.KeyHash))
            {
                return Error<int>(ErrorCodes.RequiredDataMissing);
            }

            lock (_lock)
            {
                var account = FindAccount(session.AccountId);
                account.BackupKeyHash = request.KeyHash;
                account.BackupKeyRevision++;

                // what was backed up under the former key cannot be read with the new one
                foreach (var id in account.Tokens.Values.Where(i => i.Token.BackupKeyRevision != account.BackupKeyRevision).Select(i => i.Token.Id).ToList())
                {
                    account.Tokens.Remove(id);
                }

                return Ok(account.BackupKeyRevision);
            }
        }

        public Response<bool> EmailBackupKey(Session session, BackupKeyEmailRequest request)
        {
            var key = string.IsNullOrEmpty(request?.Key) ? null : OpenSslText.Decrypt(request.Key, EmailBackupKeyPassPhrase);
            if (string.IsNullOrEmpty(key))
            {
                return Error<bool>(ErrorCodes.InvalidData);
            }

            lock (_lock)
            {
                var email = GetPrimaryEmail(FindAccount(session.AccountId));
                if (email == null)
                {
                    return Error<bool>(ErrorCodes.PrimaryEmailNotSet);
                }

                Send(email, OutboxMessage.BackupKeyKind, "Your SafeID backup key",
                    $"Your SafeID cloud backup key is {key}. Keep it safe: it unlocks your backed-up tokens on a new device.", key);
                return Ok(true);
            }
        }

        // ---------------------------------------------------------------- identities

        public Response<bool> SendVerifyMessage(Session session, VerificationMessageRequest request)
        {
            if (request == null || string.IsNullOrWhiteSpace(request.Identity))
            {
                return Error<bool>(ErrorCodes.IdentityRequired);
            }

            var identity = Normalize(request.Identity);
            var now = DateTimeOffset.UtcNow;
            lock (_lock)
            {
                // an identity the signed-in account is adding
                var userIdentity = session == null
                    ? null
                    : FindAccount(session.AccountId)?.Identities.FirstOrDefault(i => i.Identity == identity && !i.Validated);
                if (userIdentity != null)
                {
                    userIdentity.ValidationCode = NewCode();
                    userIdentity.ValidationCodeExpireTime = now.AddMinutes(CodeLifetimeMinutes);
                    userIdentity.VerificationTries = 0;
                    if (!string.IsNullOrEmpty(request.DeviceUUID))
                    {
                        userIdentity.VerifyRequestDeviceUUID = request.DeviceUUID;
                    }

                    SendCode(identity, userIdentity.ValidationCode);
                    return Ok(true);
                }

                // a sign-in or sign-up waiting for its code
                if (_pendingLogins.TryGetValue(identity, out var pending))
                {
                    pending.Code = NewCode();
                    pending.ExpireTime = now.AddMinutes(CodeLifetimeMinutes);
                    SendCode(identity, pending.Code);
                    return Ok(true);
                }

                return Error<bool>(ErrorCodes.NotFound);
            }
        }

        public List<UserIdentity> GetIdentities(Session session)
        {
            lock (_lock)
            {
                return FindAccount(session.AccountId).Identities.Select(CopyIdentity).ToList();
            }
        }

        public Response<bool> AddIdentity(Session session, UserIdentity request)
        {
            if (request == null || string.IsNullOrWhiteSpace(request.Identity))
            {
                return Error<bool>(ErrorCodes.IdentityRequired);
            }

            var identity = Normalize(request.Identity);
            var now = DateTimeOffset.UtcNow;
            lock (_lock)
            {
                var account = FindAccount(session.AccountId);
                if (account.Identities.Any(i => i.Identity == identity) || FindAccountByValidatedIdentity(identity) != null)
                {
                    return Error<bool>(ErrorCodes.AlreadyAdded);
                }

                var userIdentity = new UserIdentity
                {
                    Id = ++_lastIdentityId,
                    UserId = account.Id,
                    Identity = identity,
                    IdType = request.IdType,
                    Validated = false,
                    IsPrimary = false,
                    ValidationCode = NewCode(),
                    ValidationCodeExpireTime = now.AddMinutes(CodeLifetimeMinutes),
                    LastUpdatedTime = now,
                    VerifyRequestDeviceUUID = string.IsNullOrEmpty(request.VerifyRequestDeviceUUID)
                        ? account.Devices.FirstOrDefault(i => i.Id == session.DeviceId)?.DeviceUUID
                        : request.VerifyRequestDeviceUUID,
                    DeviceName = request.DeviceName
                };
                account.Identities.Add(userIdentity);

                SendCode(identity, userIdentity.ValidationCode);
                return Ok(true);
            }
        }

        public Response<UserIdentity> VerifyIdentity(Session session, IdentityValidationRequest request)
        {
            if (request == null || string.IsNullOrWhiteSpace(request.Identity))
            {
                return Error<UserIdentity>(ErrorCodes.IdentityRequired);
            }

            var identity = Normalize(request.Identity);
            var now = DateTimeOffset.UtcNow;
            lock (_lock)
            {
                var account = FindAccount(session.AccountId);
                var userIdentity = account.Identities.FirstOrDefault(i => i.Identity == identity);
                if (userIdentity == null)
                {
                    return Error<UserIdentity>(ErrorCodes.NotFound);
                }

                if (userIdentity.Validated)
                {
                    return Error<UserIdentity>(ErrorCodes.AlreadyValidated);
                }

                if (!string.IsNullOrEmpty(userIdentity.VerifyRequestDeviceUUID) && userIdentity.VerifyRequestDeviceUUID != request.DeviceUUID)
                {
                    return Error<UserIdentity>(ErrorCodes.InvalidDevice);
                }

                if (userIdentity.ValidationCodeExpireTime < now)
                {
                    return Error<UserIdentity>(ErrorCodes.CodeExpired);
                }

                if (userIdentity.ValidationCode != request.Code?.Trim())
                {
                    userIdentity.VerificationTries++;
                    return Error<UserIdentity>(ErrorCodes.InvalidCode);
                }

                if (FindAccountByValidatedIdentity(identity) != null)
                {
                    return Error<UserIdentity>(ErrorCodes.AlreadyAdded);
                }

                userIdentity.Validated = true;
                userIdentity.ValidationCode = null;
                userIdentity.VerificationTries = 0;
                userIdentity.LastUpdatedTime = now;
                return Ok(CopyIdentity(userIdentity));
            }
        }

        public Response<bool> DeleteIdentity(Session session, string identityValue)
        {
            var identity = Normalize(identityValue);
            lock (_lock)
            {
                var account = FindAccount(session.AccountId);
                var userIdentity = account.Identities.FirstOrDefault(i => i.Identity == identity);
                if (userIdentity == null)
                {
                    return Error<bool>(ErrorCodes.NotFound);
                }

                if (userIdentity.IsPrimary)
                {
                    return Error<bool>(ErrorCodes.CannotDeletePrimaryIdentity);
                }

                account.Identities.Remove(userIdentity);
                return Ok(true);
            }
        }

        public Response<bool> MakePrimaryIdentity(Session session, string identityValue)
        {
            var identity = Normalize(identityValue);
            lock (_lock)
            {
                var account = FindAccount(session.AccountId);
                var userIdentity = account.Identities.FirstOrDefault(i => i.Identity == identity);
                if (userIdentity == null)
                {
                    return Error<bool>(ErrorCodes.NotFound);
                }

                if (!userIdentity.Validated)
                {
                    return Error<bool>(ErrorCodes.NotValidated);
                }

                foreach (var item in account.Identities)
                {
                    item.IsPrimary = item == userIdentity;
                }

                userIdentity.LastUpdatedTime = DateTimeOffset.UtcNow;
                return Ok(true);
            }
        }

        // ---------------------------------------------------------------- devices

        public Response<int> GetPrimaryDevice(Session session)
        {
            lock (_lock)
            {
                return Ok(GetPrimaryDeviceId(FindAccount(session.AccountId)));
            }
        }

        public List<UserDevice> GetDevices(Session session)
        {
            lock (_lock)
            {
                return FindAccount(session.AccountId).Devices.Select(CopyDevice).ToList();
            }
        }

        public Response<bool> DeleteDevice(Session session, int deviceId)
        {
            lock (_lock)
            {
                var account = FindAccount(session.AccountId);
                var device = account.Devices.FirstOrDefault(i => i.Id == deviceId);
                if (device == null)
                {
                    return Error<bool>(ErrorCodes.NotFound);
                }

                if (device.IsPrimary)
                {
                    return Error<bool>(ErrorCodes.CannotDeletePrimaryDevice);
                }

                account.Devices.Remove(device);
                foreach (var accessToken in _sessions.Values.Where(i => i.DeviceId == deviceId).Select(i => i.AccessToken).ToList())
                {
                    _sessions.Remove(accessToken);
                }

                foreach (var token in account.Tokens.Values.ToList())
                {
                    RemoveHolder(account, token, deviceId);
                }

                return Ok(true);
            }
        }

        public Response<bool> MakePrimaryDevice(Session session, int deviceId)
        {
            lock (_lock)
            {
                var account = FindAccount(session.AccountId);
                var device = account.Devices.FirstOrDefault(i => i.Id == deviceId);
                if (device == null)
                {
                    return Error<bool>(ErrorCodes.NotFound);
                }

                foreach (var item in account.Devices)
                {
                    item.IsPrimary = item == device;
                }

                device.LastUpdatedTime = DateTimeOffset.UtcNow;
                return Ok(true);
            }
        }

        public Response<bool> UpdateDevice(Session session, int deviceId, UserDevice request)
        {
            if (request == null)
            {
                return Error<bool>(ErrorCodes.RequiredDataMissing);
            }

            lock (_lock)
            {
                var device = FindAccount(session.AccountId).Devices.FirstOrDefault(i => i.Id == deviceId);
                if (device == null)
                {
                    return Error<bool>(ErrorCodes.InvalidDevice);
                }

                if (!string.IsNullOrEmpty(request.DeviceName))
                {
                    device.DeviceName = request.DeviceName;
                }

                device.PushType = request.PushType;
                device.PushNotificationId = request.PushNotificationId;
                device.LastUpdatedTime = DateTimeOffset.UtcNow;
                return Ok(true);
            }
        }

        public Response<bool> RegisterDeviceTokens(Session session, int deviceId, DeviceTokenRegister request)
        {
            lock (_lock)
            {
                var account = FindAccount(session.AccountId);
                if (account.Devices.All(i => i.Id != deviceId))
                {
                    return Error<bool>(ErrorCodes.InvalidDevice);
                }

                foreach (var id in request?.Ids ?? new List<Guid>())
                {
                    if (account.Tokens.TryGetValue(id, out var token) && !token.Token.ToBeDeleted)
                    {
                        token.DeviceIds.Add(deviceId);
                    }
                }

                return Ok(true);
            }
        }

        // ---------------------------------------------------------------- tokens

        // null: the device is not one of the account's
        public TokenListResponse GetTokens(Session session, int deviceId)
        {
            lock (_lock)
            {
                var account = FindAccount(session.AccountId);
                if (account.Devices.All(i => i.Id != deviceId))
                {
                    return null;
                }

                var list = new List<Token>();
                foreach (var token in account.Tokens.Values.ToList())
                {
                    if (token.Token.ToBeDeleted)
                    {
                        // a device that still holds a deleted token hears of it once
                        if (token.DeviceIds.Contains(deviceId))
                        {
                            list.Add(CopyToken(token, deviceId, false, false, false, false));
                            RemoveHolder(account, token, deviceId);
                        }

                        continue;
                    }

                    list.Add(CopyToken(token, deviceId, false, false, false, false));
                }

                return new TokenListResponse { TokenList = list, BackupKeyRevision = account.BackupKeyRevision };
            }
        }

        public Response<bool> AddToken(Session session, Token request)
        {
            if (request == null || request.Id == Guid.Empty)
            {
                return Error<bool>(ErrorCodes.RequiredDataMissing);
            }

            lock (_lock)
            {
                var account = FindAccount(session.AccountId);
                if (account.Tokens.TryGetValue(request.Id, out var existing) && !existing.Token.ToBeDeleted)
                {
                    return Error<bool>(ErrorCodes.AlreadyAdded);
                }

                request.UserId = account.Id;
                request.DeviceId = session.DeviceId;
                request.ToBeDeleted = false;
                request.Downloadable = false;
                var token = new StoredToken { Token = request };
                token.DeviceIds.Add(session.DeviceId);
                account.Tokens[request.Id] = token;
                return Ok(true);
            }
        }

        public Response<bool> UpdateToken(Session session, Guid id, TokenUpdateRequest request)
        {
            if (request == null)
            {
                return Error<bool>(ErrorCodes.RequiredDataMissing);
            }

            lock (_lock)
            {
                var account = FindAccount(session.AccountId);
                if (!account.Tokens.TryGetValue(id, out var token) || token.Token.ToBeDeleted)
                {
                    return Error<bool>(ErrorCodes.NotFound);
                }

                if (request.NameDataChanged)
                {
                    token.Token.NameData = request.NameData;
                    token.Token.LastNameDataUpdatedTime = request.LastNameDataUpdatedTime;
                }

                if (request.GeneralDataChanged)
                {
                    token.Token.GeneralData = request.GeneralData;
                    token.Token.LastGeneralDataUpdatedTime = request.LastGeneralDataUpdatedTime;
                }

                if (request.RuntimeDataChanged)
                {
                    token.Token.RuntimeData = request.RuntimeData;
                    token.Token.LastRuntimeDataUpdatedTime = request.LastRuntimeDataUpdatedTime;
                }

                if (!string.IsNullOrEmpty(request.TokenName))
                {
                    token.Token.TokenName = request.TokenName;
                }

                token.Token.IsBusinessAccount = request.IsBusinessAccount;
                token.Token.BackupKeyRevision = request.BackupKeyRevision;
                token.Token.SendNotifications = request.SendNotifications;
                token.DeviceIds.Add(session.DeviceId);
                return Ok(true);
            }
        }

        public Response<Token> GetToken(Session session, Guid id, int deviceId, TokenGetMode getMode)
        {
            lock (_lock)
            {
                var account = FindAccount(session.AccountId);
                if (!account.Tokens.TryGetValue(id, out var token) || token.Token.ToBeDeleted)
                {
                    return Error<Token>(ErrorCodes.NotFound);
                }

                if (account.Devices.All(i => i.Id != deviceId))
                {
                    return Error<Token>(ErrorCodes.InvalidDevice);
                }

                if (!IsDownloadable(token, deviceId))
                {
                    return Error<Token>(ErrorCodes.DownloadNotAllowedForThisDevice);
                }

                var all = getMode == TokenGetMode.All || getMode == TokenGetMode.UploadFromAnotherAccount || getMode == TokenGetMode.DownloadFromAnotherAccount;
                var name = all || getMode == TokenGetMode.Name || getMode == TokenGetMode.NameNGen || getMode == TokenGetMode.NameNRuntime || getMode == TokenGetMode.NameNGenNRuntime;
                var general = all || getMode == TokenGetMode.General || getMode == TokenGetMode.NameNGen || getMode == TokenGetMode.GenNRuntime || getMode == TokenGetMode.NameNGenNRuntime;
                var runtime = all || getMode == TokenGetMode.Runtime || getMode == TokenGetMode.NameNRuntime || getMode == TokenGetMode.GenNRuntime || getMode == TokenGetMode.NameNGenNRuntime;

                return Ok(CopyToken(token, deviceId, name, general, runtime, all));
            }
        }

        public Response<bool> RemoveTokenFromDevice(Session session, Guid id, int deviceId)
        {
            lock (_lock)
            {
                var account = FindAccount(session.AccountId);
                if (!account.Tokens.TryGetValue(id, out var token))
                {
                    return Error<bool>(ErrorCodes.NotFound);
                }

                RemoveHolder(account, token, deviceId);
                return Ok(true);
            }
        }

        public Response<bool> DeleteToken(Session session, Guid id)
        {
            lock (_lock)
            {
                var account = FindAccount(session.AccountId);
                if (!account.Tokens.TryGetValue(id, out var token) || token.Token.ToBeDeleted)
                {
                    return Error<bool>(ErrorCodes.NotFound);
                }

                // the other devices that hold it are told at their next list
                token.Token.ToBeDeleted = true;
                token.Token.NameData = null;
                token.Token.GeneralData = null;
                token.Token.RuntimeData = null;
                token.Token.PolicyData = null;
                token.Token.SecretData = null;
                RemoveHolder(account, token, session.DeviceId);
                return Ok(true);
            }
        }

        // ---------------------------------------------------------------- well-known companies and outbox

        public WellKnownCompany FindWellKnownCompany(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return null;
            }

            return _wellKnownCompanies.FirstOrDefault(i => string.Equals(i.Name, name.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        public List<OutboxMessage> GetOutbox(string identity)
        {
            lock (_lock)
            {
                return _outbox.TryGetValue(Normalize(identity), out var messages) ? messages.ToList() : new List<OutboxMessage>();
            }
        }

        // ---------------------------------------------------------------- helpers

        private static int CheckAccountRequest(AccountCreateRequest request)
        {
            if (request == null || string.IsNullOrWhiteSpace(request.Identity))
            {
                return ErrorCodes.IdentityRequired;
            }

            if (string.IsNullOrWhiteSpace(request.DeviceUUID))
            {
                return ErrorCodes.DeviceIdRequired;
            }

            return 0;
        }

        private void StartLogin(string identity, ContactType contactType, int accountId, string deviceUUID, string deviceName)
        {
            var pending = new PendingLogin
            {
                Identity = identity,
                ContactType = contactType,
                AccountId = accountId,
                DeviceUUID = deviceUUID,
                DeviceName = deviceName,
                Code = NewCode(),
                ExpireTime = DateTimeOffset.UtcNow.AddMinutes(CodeLifetimeMinutes)
            };
            _pendingLogins[identity] = pending;
            SendCode(identity, pending.Code);
        }

        private void SendCode(string identity, string code)
        {
            Send(identity, OutboxMessage.VerificationCodeKind, "Your SafeID verification code",
                $"Your SafeID verification code is {code}. It expires in {CodeLifetimeMinutes} minutes.", code);
        }

        private void Send(string to, string kind, string subject, string text, string value)
        {
            var message = new OutboxMessage
            {
                To = to,
                Kind = kind,
                Subject = subject,
                Text = text,
                Value = value,
                SentTime = DateTimeOffset.UtcNow
            };

            if (!_outbox.TryGetValue(to, out var messages))
            {
                messages = new List<OutboxMessage>();
                _outbox[to] = messages;
            }

            messages.Add(message);
            Console.WriteLine($"[outbox] to {to}: {subject}: {text}");
        }

        private StoredAccount FindAccount(int id)
        {
            return _accounts.FirstOrDefault(i => i.Id == id);
        }

        private StoredAccount FindAccountByValidatedIdentity(string identity)
        {
            return _accounts.FirstOrDefault(a => a.Identities.Any(i => i.Validated && i.Identity == identity));
        }

        private static void RemoveHolder(StoredAccount account, StoredToken token, int deviceId)
        {
            token.DeviceIds.Remove(deviceId);
            if (token.Token.ToBeDeleted && token.DeviceIds.Count == 0)
            {
                account.Tokens.Remove(token.Token.Id);
            }
        }

        private static bool IsDownloadable(StoredToken token, int deviceId)
        {
            return token.Token.MultipleDeviceAllow || token.Token.DeviceId == deviceId || token.DeviceIds.Contains(deviceId);
        }

        private static int GetPrimaryDeviceId(StoredAccount account)
        {
            return account.Devices.FirstOrDefault(i => i.IsPrimary)?.Id ?? 0;
        }

        private static string GetPrimaryEmail(StoredAccount account)
        {
            var identities = account.Identities.Where(i => i.Validated && i.IdType == IdType.Email).ToList();
            return (identities.FirstOrDefault(i => i.IsPrimary) ?? identities.FirstOrDefault())?.Identity;
        }

        private static Account ToAccount(StoredAccount account, int deviceId)
        {
            var phones = account.Identities.Where(i => i.Validated && i.IdType == IdType.Phone).ToList();
            return new Account
            {
                Id = account.Id,
                DeviceId = deviceId,
                FirstName = account.FirstName,
                LastName = account.LastName,
                PrimaryEmailAddress = GetPrimaryEmail(account),
                PrimaryPhone = (phones.FirstOrDefault(i => i.IsPrimary) ?? phones.FirstOrDefault())?.Identity,
                PrimaryDeviceId = GetPrimaryDeviceId(account),
                CreatedTime = account.CreatedTime,
                BackupKeyHash = account.BackupKeyHash,
                BackupKeyRevision = account.BackupKeyRevision
            };
        }

        private static Token CopyToken(StoredToken stored, int deviceId, bool name, bool general, bool runtime, bool all)
        {
            var token = stored.Token;
            return new Token
            {
                Id = token.Id,
                UserId = token.UserId,
                DeviceId = token.DeviceId,
                ToBeDeleted = token.ToBeDeleted,
                MultipleDeviceAllow = token.MultipleDeviceAllow,
                CreatedTime = token.CreatedTime,
                LastNameDataUpdatedTime = token.LastNameDataUpdatedTime,
                LastGeneralDataUpdatedTime = token.LastGeneralDataUpdatedTime,
                LastRuntimeDataUpdatedTime = token.LastRuntimeDataUpdatedTime,
                TokenName = token.TokenName,
                NameData = name ? token.NameData : null,
                GeneralData = general ? token.GeneralData : null,
                RuntimeData = runtime ? token.RuntimeData : null,
                PolicyData = all ? token.PolicyData : null,
                SecretData = all ? token.SecretData : null,
                Downloadable = !token.ToBeDeleted && IsDownloadable(stored, deviceId),
                BackupKeyRevision = token.BackupKeyRevision,
                SendNotifications = token.SendNotifications,
                IsBusinessAccount = token.IsBusinessAccount
            };
        }

        private static UserDevice CopyDevice(UserDevice device)
        {
            return new UserDevice
            {
                Id = device.Id,
                UserId = device.UserId,
                DeviceUUID = device.DeviceUUID,
                DeviceName = device.DeviceName,
                PushNotificationId = device.PushNotificationId,
                DeviceType = device.DeviceType,
                PushType = device.PushType,
                Verified = device.Verified,
                IsPrimary = device.IsPrimary,
                CreatedTime = device.CreatedTime,
                LastUpdatedTime = device.LastUpdatedTime,
                LastActiveTime = device.LastActiveTime
            };
        }

        private static UserIdentity CopyIdentity(UserIdentity identity)
        {
            return new UserIdentity
            {
                Id = identity.Id,
                UserId = identity.UserId,
                Identity = identity.Identity,
                Validated = identity.Validated,
                IdType = identity.IdType,
                ValidationCodeExpireTime = identity.ValidationCodeExpireTime,
                LastUpdatedTime = identity.LastUpdatedTime,
                VerificationTries = identity.VerificationTries,
                IsPrimary = identity.IsPrimary,
                VerifyRequestDeviceUUID = identity.VerifyRequestDeviceUUID,
                DeviceName = identity.DeviceName
            };
        }

        private static string Normalize(string identity)
        {
            return identity?.Trim().ToLowerInvariant();
        }

        private static string NewCode()
        {
            return RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");
        }

        private static string NewSecret()
        {
            return Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        private static Response<T> Ok<T>(T data)
        {
            return new Response<T> { Data = data };
        }

        private static Response<T> Error<T>(int errorCode)
        {
            return new Response<T> { ErrorCode = errorCode, ErrorMessage = GetErrorName(errorCode) };
        }

        private static string GetErrorName(int errorCode)
        {
            return typeof(ErrorCodes).GetFields().FirstOrDefault(i => (int)i.GetRawConstantValue() == errorCode)?.Name;
        }

        private class StoredAccount
        {
            public int Id { get; set; }

            public string FirstName { get; set; }

            public string LastName { get; set; }

            public long CreatedTime { get; set; }

            public string BackupKeyHash { get; set; }

            public int BackupKeyRevision { get; set; }

            public List<UserIdentity> Identities { get; } = new List<UserIdentity>();

            public List<UserDevice> Devices { get; } = new List<UserDevice>();

            public Dictionary<Guid, StoredToken> Tokens { get; } = new Dictionary<Guid, StoredToken>();
        }

        private class StoredToken
        {
            public Token Token { get; set; }

            // the devices that hold the token
            public HashSet<int> DeviceIds { get; } = new HashSet<int>();
        }

        private class PendingLogin
        {
            public string Identity { get; set; }

            public ContactType ContactType { get; set; }

            // 0 for a sign-up: the account is made when the code is verified
            public int AccountId { get; set; }

            public string DeviceUUID { get; set; }

            public string DeviceName { get; set; }

            public string Code { get; set; }

            public DateTimeOffset ExpireTime { get; set; }
        }
    }

    public class Session
    {
        public int AccountId { get; set; }

        public int DeviceId { get; set; }

        public string AccessToken { get; set; }

        public string RefreshToken { get; set; }
    }

    // A message the real server would e-mail or text; the outbox stands in for the mail and SMS channel.
    public class OutboxMessage
    {
        public const string VerificationCodeKind = "verification_code";
        public const string BackupKeyKind = "backup_key";

        public string To { get; set; }

        public string Kind { get; set; }

        public string Subject { get; set; }

        public string Text { get; set; }

        // the code or the backup key the message carries
        public string Value { get; set; }

        public DateTimeOffset SentTime { get; set; }
    }
}
