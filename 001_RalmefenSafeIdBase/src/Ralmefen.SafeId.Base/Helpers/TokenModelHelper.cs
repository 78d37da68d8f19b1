/*
 * Converts tokens between the local TokenModel and the server-facing Token and TokenUpdateRequest.
 * On the way out, the Get*TokenData builders split a model into five groups: name, general,
 * runtime, policy and secret. Each group is serialized to JSON with Newtonsoft and passed through
 * EncryptServerString, giving one ciphertext string per group. Update requests re-encrypt only the
 * name, general and runtime groups that the sync model flags as changed. On the way in,
 * DnGetTokenModel decrypts each present group and copies its fields back, giving null if any
 * present group decrypts to empty. Timestamps are long ticks locally and DateTimeOffset values at
 * zero offset on the wire.
 */
using Ralmefen.SafeId.Base.Interfaces;
using Newtonsoft.Json;
using Ralmefen.SafeID.Common.Models;
using Ralmefen.SafeId.Base.Models;
using System;

namespace Ralmefen.SafeId.Base.Helpers
{
   /// <summary>
   /// Every member is static and no state is kept between calls. Each Get*TokenData builder decides
   /// which fields travel in one encrypted group, and the matching block in DnGetTokenModel copies
   /// those same fields back. A field added to a builder therefore also needs a line in its decrypt
   /// block, or it will not survive a round trip.
   /// </summary>
   public class TokenModelHelper
    {
        //====================== AddRequest =========================
        public static Token DnGetAddRequestFromModel(IEncryptionService encryptionService, TokenModel tokenModel, int deviceId, int backupKeyRevision, bool sendNotification)
        {
            // Builds a full add request from a bare TokenModel and encrypts all five groups.
            // TokenName is set straight from AccountName, outside the encrypted groups.
            // IsBusinessAccount is true only when OrganisationId is neither null nor empty. The
            // Last*UpdatedTime longs are read as ticks at zero offset, so 0 becomes 0001-01-01
            // UTC. A CreatedTime of 0 or below is replaced by the current UTC time minus 100
            // years, so a token created now with CreatedTime 0 reports a date one century back.
            return new Token
            {
                Id = tokenModel.Id,
                DeviceId = deviceId,
                MultipleDeviceAllow = tokenModel.TkMtd,
                GeneralData = encryptionService.EncryptServerString(JsonConvert.SerializeObject(GetGeneralTokenData(tokenModel))),
                NameData = encryptionService.EncryptServerString(JsonConvert.SerializeObject(GetNameTokenData(tokenModel))),
                RuntimeData = encryptionService.EncryptServerString(JsonConvert.SerializeObject(GetRuntimeTokenData(tokenModel))),
                PolicyData = encryptionService.EncryptServerString(JsonConvert.SerializeObject(GetPolicyTokenData(tokenModel))),
                SecretData = encryptionService.EncryptServerString(JsonConvert.SerializeObject(GetSecretTokenData(tokenModel))),
                TokenName = tokenModel.AccountName,
                BackupKeyRevision = backupKeyRevision,
                SendNotifications = sendNotification,
                LastGeneralDataUpdatedTime = new DateTimeOffset(tokenModel.LastGeneralDataUpdatedTime, TimeSpan.Zero),
                LastNameDataUpdatedTime = new DateTimeOffset(tokenModel.LastNameDataUpdatedTime, TimeSpan.Zero),
                LastRuntimeDataUpdatedTime = new DateTimeOffset(tokenModel.LastRuntimeDataUpdatedTime, TimeSpan.Zero),
                IsBusinessAccount = !string.IsNullOrEmpty(tokenModel.OrganisationId),
                CreatedTime = tokenModel.CreatedTime > 0 ? new DateTimeOffset(tokenModel.CreatedTime, TimeSpan.Zero) : DateTimeOffset.UtcNow.AddYears(-100)
            };

        }

        /// <summary>
        /// Produces the same request as DnGetAddRequestFromModel but reads every field from
        /// syncModel.Token. The NameDataChanged, GeneralDataChanged and RuntimeDataChanged flags
        /// play no part here: all five groups are always encrypted and sent. The two bodies match
        /// line for line, so a change to one should be made in the other. A null syncModel or
        /// syncModel.Token throws NullReferenceException on the first field access.
        /// </summary>
        public static Token DnGetAddRequest(IEncryptionService encryptionService, TokenSyncModel syncModel, int deviceId, int backupKeyRevision, bool sendNotification)
        {
            return new Token
            {
                Id = syncModel.Token.Id,
                DeviceId = deviceId,
                MultipleDeviceAllow = syncModel.Token.TkMtd,
                GeneralData = encryptionService.EncryptServerString(JsonConvert.SerializeObject(GetGeneralTokenData(syncModel.Token))),
                NameData = encryptionService.EncryptServerString(JsonConvert.SerializeObject(GetNameTokenData(syncModel.Token))),
                RuntimeData = encryptionService.EncryptServerString(JsonConvert.SerializeObject(GetRuntimeTokenData(syncModel.Token))),
                PolicyData = encryptionService.EncryptServerString(JsonConvert.SerializeObject(GetPolicyTokenData(syncModel.Token))),
                SecretData = encryptionService.EncryptServerString(JsonConvert.SerializeObject(GetSecretTokenData(syncModel.Token))),
                TokenName = syncModel.Token.AccountName,
                BackupKeyRevision = backupKeyRevision,
                SendNotifications = sendNotification,
                LastGeneralDataUpdatedTime = new DateTimeOffset(syncModel.Token.LastGeneralDataUpdatedTime, TimeSpan.Zero),
                LastNameDataUpdatedTime = new DateTimeOffset(syncModel.Token.LastNameDataUpdatedTime, TimeSpan.Zero),
                LastRuntimeDataUpdatedTime = new DateTimeOffset(syncModel.Token.LastRuntimeDataUpdatedTime, TimeSpan.Zero),
                IsBusinessAccount = !string.IsNullOrEmpty(syncModel.Token.OrganisationId),
                CreatedTime = syncModel.Token.CreatedTime > 0 ? new DateTimeOffset(syncModel.Token.CreatedTime, TimeSpan.Zero) : DateTimeOffset.UtcNow.AddYears(-100)
            };

        }

        //==================== TokenUpdateRequest ================================

        public static TokenUpdateRequest DnGetUpdateRequest(IEncryptionService encryptionService, TokenSyncModel syncModel, int deviceId, int backupKeyRevision, bool sendNotification)
        {
            // Sends only the changed groups. Each of the name, general and runtime groups is
            // encrypted only when its flag is true, and is null otherwise. Policy, secret,
            // MultipleDeviceAllow and CreatedTime are never part of an update. All three
            // Last*UpdatedTime values are sent whatever the flags say. For example, if only
            // NameDataChanged is true, NameData holds ciphertext while GeneralData and RuntimeData
            // are null, and the three flags are copied through unchanged.
            return new TokenUpdateRequest
            {
                Id = syncModel.Token.Id,
                NameDataChanged = syncModel.NameDataChanged,
                GeneralDataChanged = syncModel.GeneralDataChanged,
                RuntimeDataChanged = syncModel.RuntimeDataChanged,
                GeneralData = syncModel.GeneralDataChanged ? encryptionService.EncryptServerString(JsonConvert.SerializeObject(GetGeneralTokenData(syncModel.Token))) : null,
                NameData = syncModel.NameDataChanged ? encryptionService.EncryptServerString(JsonConvert.SerializeObject(GetNameTokenData(syncModel.Token))) : null,
                RuntimeData = syncModel.RuntimeDataChanged ? encryptionService.EncryptServerString(JsonConvert.SerializeObject(GetRuntimeTokenData(syncModel.Token))) : null,
                TokenName = syncModel.Token.AccountName,
                DeviceId = deviceId,
                BackupKeyRevision = backupKeyRevision,
                SendNotifications = sendNotification,
                IsBusinessAccount = !string.IsNullOrEmpty(syncModel.Token.OrganisationId),
                LastGeneralDataUpdatedTime = new DateTimeOffset(syncModel.Token.LastGeneralDataUpdatedTime, TimeSpan.Zero),
                LastNameDataUpdatedTime = new DateTimeOffset(syncModel.Token.LastNameDataUpdatedTime, TimeSpan.Zero),
                LastRuntimeDataUpdatedTime = new DateTimeOffset(syncModel.Token.LastRuntimeDataUpdatedTime, TimeSpan.Zero),
            };
        }

        //==================== Decryption ================================


        public static TokenModel DnGetTokenModel(IEncryptionService encryptionService, Token remoteToken)
        {
            // Starts from a default TokenModel. Any group whose ciphertext is null or empty on the
            // remote token is skipped, so its fields stay at their defaults: null strings, 0
            // numbers and false flags.
            var model = new TokenModel();
            model.Id = remoteToken.Id;

            // DateTimeOffset.Ticks counts the clock time in the value's own offset, not UTC. These
            // values match what the request builders sent only when the received offset is zero.
            model.LastGeneralDataUpdatedTime = remoteToken.LastGeneralDataUpdatedTime.Ticks;
            model.LastNameDataUpdatedTime = remoteToken.LastNameDataUpdatedTime.Ticks;
            model.LastRuntimeDataUpdatedTime = remoteToken.LastRuntimeDataUpdatedTime.Ticks;


            if (!string.IsNullOrEmpty(remoteToken.NameData))
            {
                string nameJson = encryptionService.DecryptServerString(remoteToken.NameData);
                // An empty decryption result discards the whole model, including groups already
                // copied, so the caller receives null rather than a partial token. Groups are
                // handled in the order name, general, runtime, policy, secret, and the first
                // failure ends the method.
                if (string.IsNullOrEmpty(nameJson))
                {
                    return null;
                }

                NameTokenData nameToken = JsonConvert.DeserializeObject<NameTokenData>(nameJson);
                model.AccountName = nameToken.AccountName;
                model.Issuer = nameToken.Issuer;
                model.OrganisationName = nameToken.OrganisationName;
            }

            if (!string.IsNullOrEmpty(remoteToken.GeneralData))
            {
                string generalJson = encryptionService.DecryptServerString(remoteToken.GeneralData);
                if (string.IsNullOrEmpty(generalJson))
                {
                    return null;
                }
                GeneralTokenData generalToken = JsonConvert.DeserializeObject<GeneralTokenData>(generalJson);
                model.Appicon = generalToken.Appicon;
                model.Applogo = generalToken.Applogo;
                model.Appurl = generalToken.Appurl;
                // OrganisationId comes back through the general group. The outgoing builders
                // derive IsBusinessAccount from it, so a model rebuilt here keeps the same
                // business flag on its next upload.
                model.OrganisationId = generalToken.OrganisationId;
                model.BackgroundColor = generalToken.BackgroundColor;
                model.TextColor = generalToken.TextColor;
                model.MobileIdVersion = generalToken.MobileIdVersion;
                // CreatedTime is taken from the decrypted general group, not from
                // remoteToken.CreatedTime. A token whose GeneralData is empty keeps CreatedTime 0,
                // and re-uploading it would send the minus-100-years placeholder.
                model.CreatedTime = generalToken.CreatedTime;
            }

            if (!string.IsNullOrEmpty(remoteToken.RuntimeData))
            {
                string runtimeJson = encryptionService.DecryptServerString(remoteToken.RuntimeData);
                if (string.IsNullOrEmpty(runtimeJson))
                {
                    return null;
                }

                // The runtime group carries only Counter, DisplayOrder and HostCounter, matching
                // GetRuntimeTokenData.
                RuntimeTokenData runtimeToken = JsonConvert.DeserializeObject<RuntimeTokenData>(runtimeJson);
                model.Counter = runtimeToken.Counter;
                model.DisplayOrder = runtimeToken.DisplayOrder;
                model.HostCounter = runtimeToken.HostCounter;
            }

            if (!string.IsNullOrEmpty(remoteToken.PolicyData))
            {
                string policyJson = encryptionService.DecryptServerString(remoteToken.PolicyData);
                if (string.IsNullOrEmpty(policyJson))
                {
                    return null;
                }

                // The policy group arrives only through add requests, because DnGetUpdateRequest
                // never sends it. Its fields therefore reflect the most recent full upload.
                PolicyTokenData policyToken = JsonConvert.DeserializeObject<PolicyTokenData>(policyJson);
                model.AppIdle = policyToken.AppIdle;
                model.OtpDsp = policyToken.OtpDsp;
                model.OtpTap = policyToken.OtpTap;
                model.PinLen = policyToken.PinLen;
                model.PinLife = policyToken.PinLife;
                model.PinLock = policyToken.PinLock;
                model.PinReTryLimit = policyToken.PinReTryLimit;
                model.PinSafe = policyToken.PinSafe;
                model.TkAuth = policyToken.TkAuth;
                model.TkBak = policyToken.TkBak;
                model.TkExp = policyToken.TkExp;
                model.TkMtd = policyToken.TkMtd;
                model.PinReTryLimit = policyToken.PinReTryLimit;
            }

            if (!string.IsNullOrEmpty(remoteToken.SecretData))
            {
                string secretJson = encryptionService.DecryptServerString(remoteToken.SecretData);
                if (string.IsNullOrEmpty(secretJson))
                {
                    return null;
                }
                // The secret group is restored field for field from GetSecretTokenData's output,
                // and, like policy, it travels only in add requests.
                SecretTokenData secretToken = JsonConvert.DeserializeObject<SecretTokenData>(secretJson);
                model.Algorithm = secretToken.Algorithm;
                model.Digits = secretToken.Digits;
                model.Hostsecret = secretToken.Hostsecret;
                model.OCRASuite = secretToken.OCRASuite;
                model.Period = secretToken.Period;
                model.Secret = secretToken.Secret;
                model.TkSn = secretToken.TkSn;
                model.Type = secretToken.Type;
            }


            // The returned model carries only server-side fields. Local-only TokenModel state that
            // none of the groups covers keeps its default values.
            return model;
        }


        /// <summary>
        /// The name group holds AccountName, Issuer and OrganisationName. It is one of the three
        /// groups an update request can resend. A null model throws NullReferenceException, as in
        /// every builder here.
        /// </summary>
        public static NameTokenData GetNameTokenData(TokenModel model)
        {
            return new NameTokenData
            {
                AccountName = model.AccountName,
                Issuer = model.Issuer,
                OrganisationName = model.OrganisationName
            };
        }

        /// <summary>
        /// The general group holds branding, OrganisationId, MobileIdVersion and CreatedTime.
        /// DnGetTokenModel restores CreatedTime from this group.
        /// </summary>
        public static GeneralTokenData GetGeneralTokenData(TokenModel model)
        {
            return new GeneralTokenData
            {
                Appicon = model.Appicon,
                Applogo = model.Applogo,
                Appurl = model.Appurl,
                BackgroundColor = model.BackgroundColor,
                OrganisationId = model.OrganisationId,
                TextColor = model.TextColor,
                MobileIdVersion = model.MobileIdVersion,
                CreatedTime = model.CreatedTime
            };
        }

        /// <summary>
        /// The runtime group holds only the two counters and DisplayOrder, so these values can be
        /// updated on their own through RuntimeDataChanged.
        /// </summary>
        public static RuntimeTokenData GetRuntimeTokenData(TokenModel model)
        {
            return new RuntimeTokenData
            {
                Counter = model.Counter,
                DisplayOrder = model.DisplayOrder,
                HostCounter = model.HostCounter,
            };
        }

        /// <summary>
        /// The policy group holds the PIN, OTP display and token flags. It is built only for add
        /// requests and never appears in DnGetUpdateRequest.
        /// </summary>
        public static PolicyTokenData GetPolicyTokenData(TokenModel model)
        {
            return new PolicyTokenData
            {
                AppIdle = model.AppIdle,
                OtpDsp = model.OtpDsp,
                OtpTap = model.OtpTap,
                PinLen = model.PinLen,
                PinLife = model.PinLife,
                PinLock = model.PinLock,
                PinReTryLimit = model.PinReTryLimit,
                PinSafe = model.PinSafe,
                TkAuth = model.TkAuth,
                TkBak = model.TkBak,
                TkExp = model.TkExp,
                TkMtd = model.TkMtd
            };
        }

        /// <summary>
        /// The secret group holds the values needed to generate codes, including Secret and
        /// Hostsecret. Like policy, it travels only in full add requests.
        /// </summary>
        public static SecretTokenData GetSecretTokenData(TokenModel model)
        {
            return new SecretTokenData
            {
                Algorithm = model.Algorithm,
                Digits = model.Digits,
                Hostsecret = model.Hostsecret,
                OCRASuite = model.OCRASuite,
                Period = model.Period,
                Secret = model.Secret,
                TkSn = model.TkSn,
                Type = model.Type
            };
        }
    }
}
