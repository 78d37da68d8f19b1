/*
 * Prepares the read-only details for one token passed in through the constructor. LoadDataAsync
 * runs synchronously. It decrypts the secrets where needed to pick their status texts, turns the
 * token's PIN policy into localized rule descriptions and converts stored tick counts into backup
 * and expiry dates. It then queues property-change notifications on the main thread. Other display
 * properties, such as PIN retry, lifetime and backup permission, are computed from the token on
 * every read.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ralmefen.SafeId.Base.Interfaces;
using Ralmefen.SafeId.Base.Models;
using Ralmefen.SafeId.Base.Services;
using Ralmefen.SafeId.Base.Utils;
using Newtonsoft.Json;
using Ralmefen.SafeId.Base.Helpers;
using Ralmefen.SafeId.Base.Validation;

namespace Ralmefen.SafeId.Base.ViewModels
{
    public class ViewTokenViewModel : HomeNavBaseViewModel
    {
        private readonly ILocalDatabaseService _localDatabaseService;
        private readonly IEncryptionService _encryptionService;


        /// <summary>
        /// Set only by the constructor and may be null, in which case LoadDataAsync leaves every
        /// status and rule text unset.
        /// </summary>
        private TokenModel _tokenModel;

        public TokenModel TokenModel => _tokenModel;

        public string LastBackupTime { get; set; }
        public string TokenExpireTime { get; set; }

        public string TokenAuthentication => _tokenModel.TkAuth.ToString();

        public string SecretStatus { get; set; }
        public string HostSecretStatus { get; set; }

        /// <summary>
        /// False when no token is loaded, because the null-conditional comparison yields null,
        /// which is not equal to Hotp.
        /// </summary>
        public bool HotpToken => _tokenModel?.Type == OtpType.Hotp;


        public string PinRetry
        {
            get
            {
                // A limit of zero or a missing token shows the localized "no"; a limit of 3 shows
                // "3".
                if ((_tokenModel?.PinReTryLimit ?? 0) != 0)
                    return $"{_tokenModel?.PinReTryLimit}";
                return TextProvider.GetValue("no");
            }
        }

        public List<string> PinSafe { get; private set; } = new List<string>();

        /// <summary>
        /// With no token the interpolation yields only a leading space and the unit text.
        /// </summary>
        public string PinLife => $"{_tokenModel?.PinLife} {TextProvider.GetValue("days")}";
        public string PinLock => $"{_tokenModel?.PinLock} {TextProvider.GetValue("seconds_sim")}";
        public string AppIdleTimetoLock => $"{_tokenModel?.AppIdle} {TextProvider.GetValue("seconds_sim")}";

        /// <summary>
        /// ?? binds tighter than ?:, so a null token or a false flag picks "no"; the outer ?? ""
        /// turns a null text lookup into an empty string.
        /// </summary>
        public string AllowBackup => (_tokenModel?.TkBak ?? false ? TextProvider.GetValue("yes") : TextProvider.GetValue("no")) ?? "";

        public string AllowMultipleDevices => (_tokenModel?.TkMtd ?? false ? TextProvider.GetValue("yes") : TextProvider.GetValue("no")) ?? "";

        public string PinNumbersValidationRule { get; set; }
        public string PinLowerValidationRule { get; set; }
        public string PinUpperValidationRule { get; set; }
        public string PinSpecialValidationRule { get; set; }
        public string PinSeqValidationRule { get; set; }
        public string PinPairsValidationRule { get; set; }



    
        /// <summary>
        /// The token is a constructor argument, so it has to be supplied when the view model is
        /// created, for example through a NamedParameter named tokenModel.
        /// </summary>
        public ViewTokenViewModel(ILoggerService loggerService,
            ILocalDatabaseService localDatabaseService,
            IPlatformService platformService,
            IEncryptionService encryptionService, TokenModel tokenModel) : base(loggerService, platformService, "ViewTokenVM")
        {
            _localDatabaseService = localDatabaseService;
            _encryptionService = encryptionService;
            _tokenModel = tokenModel;
        }


        protected override Task<bool> LoadDataAsync(bool force = false)
        {
            if (_tokenModel == null)
                return Task.FromResult(true);

            HostSecretStatus = string.IsNullOrEmpty(_tokenModel.Hostsecret) ? TextProvider.GetValue("na") : string.Empty;

            string secret = null;
            string hostSecret = null;
            // Decryption runs only for a token that is not yet decrypted, has an unlock mode other
            // than None, and when GetKey2 returns a non-empty value; otherwise secret and
            // hostSecret stay null. A token already decrypted holds plaintext, which is copied as
            // it is.
            if (!_tokenModel.Decrypted) //if token is not yet decrypted
            {
                if (_tokenModel.TkAuth != UnlockMode.None && !string.IsNullOrEmpty(_encryptionService.GetKey2()))
                {
                    secret = _encryptionService.DecryptString(_tokenModel.Secret, true);
                    if (!string.IsNullOrEmpty(_tokenModel.Hostsecret))
                    {
                        hostSecret = _encryptionService.DecryptString(_tokenModel.Hostsecret, true);
                    }
                }
            }
            else
            {
                secret = _tokenModel.Secret;
                hostSecret = _tokenModel.Hostsecret;
            }

            // A non-empty plaintext gives the valid status. A stored secret with no plaintext
            // under an unlock mode other than None gives "present". Under mode None a stored
            // secret gives "failed", and no stored secret at all gives "empty".
            if (!string.IsNullOrEmpty(secret))
            {
                SecretStatus = TextProvider.GetValue("secret_present_valid");
            }
            else
            {
                if (!string.IsNullOrEmpty(_tokenModel.Secret) && _tokenModel.TkAuth != UnlockMode.None)
                {
                    SecretStatus = TextProvider.GetValue("secret_present");
                }
                else
                {
                    SecretStatus = string.IsNullOrEmpty(_tokenModel.Secret)
                        ? TextProvider.GetValue("secret_empty")
                        : TextProvider.GetValue("secret_failed");
                }
            }
            // The host secret follows the same order, except that a missing host secret leaves the
            // text empty instead of showing an "empty" status.
            if (!string.IsNullOrEmpty(hostSecret))
            {
                HostSecretStatus = TextProvider.GetValue("secret_present_valid");
            }
            else
            {
                if (!string.IsNullOrEmpty(_tokenModel.Hostsecret) && _tokenModel.TkAuth != UnlockMode.None)
                {
                    HostSecretStatus = TextProvider.GetValue("secret_present");
                }
                else
                {
                    HostSecretStatus = string.IsNullOrEmpty(_tokenModel.Hostsecret) ? string.Empty : TextProvider.GetValue("secret_failed");
                }
            }

            // With no PIN policy string, every rule line shows its no-restriction text.
            if (string.IsNullOrEmpty(_tokenModel.PinSafe))
            {

                PinNumbersValidationRule = TextProvider.GetValue("no_restricion_min_number");
                PinLowerValidationRule = TextProvider.GetValue("no_restricion_min_lower");
                PinUpperValidationRule = TextProvider.GetValue("no_restricion_min_upper");
                PinSpecialValidationRule = TextProvider.GetValue("no_restricion_min_special");
                PinSeqValidationRule = TextProvider.GetValue("no_restricion_min_seq");
                PinPairsValidationRule = TextProvider.GetValue("no_restricion_min_pairs");

            }
            else
            {
                Policy policy = Policy.GetPolicyFromTokenData(_tokenModel, false);
                // A minimum above zero fills the localized template with the count, for example 2;
                // zero or less falls back to the no-restriction text.
                if (policy.MinNumberOfNumbers > 0)
                {
                    PinNumbersValidationRule = string.Format(TextProvider.GetValue("must_contain_numbers"),
                        policy.MinNumberOfNumbers);
                }
                else
                {
                    PinNumbersValidationRule = TextProvider.GetValue("no_restricion_min_number");
                }

                if (policy.MinNumberOfLowercaseCharacters > 0)
                {
                    PinLowerValidationRule = string.Format(TextProvider.GetValue("must_contain_lower"),
                        policy.MinNumberOfLowercaseCharacters);
                }
                else
                {
                    PinLowerValidationRule = TextProvider.GetValue("no_restricion_min_lower");
                }

                if (policy.MinNumberOfUppercaseCharacters > 0)
                {
                    PinUpperValidationRule = string.Format(TextProvider.GetValue("must_contain_upper"),
                        policy.MinNumberOfUppercaseCharacters);
                }
                else
                {
                    PinUpperValidationRule = TextProvider.GetValue("no_restricion_min_upper");
                }

                if (policy.MinNumberOfSpecialCharacters > 0)
                {
                    PinSpecialValidationRule = string.Format(TextProvider.GetValue("must_contain_special"),
                        policy.MinNumberOfSpecialCharacters);
                }
                else
                {
                    PinSpecialValidationRule = TextProvider.GetValue("no_restricion_min_special");
                }


                // The sequence and pair limits use a label, a colon and the number, such as the
                // label followed by ": 3", instead of a template.
                if (policy.MaxSequentialLength > 0)
                {
                    PinSeqValidationRule =
                        $"{TextProvider.GetValue("max_seq_length")}: {policy.MaxSequentialLength}";
                }
                else
                {
                    PinSeqValidationRule = TextProvider.GetValue("no_restricion_min_seq");
                }

                if (policy.MaxSimilarPairs > 0)
                {
                    PinPairsValidationRule =
                        $"{TextProvider.GetValue("max_similar_adj_length")}: {policy.MaxSimilarPairs}";
                }
                else
                {
                    PinPairsValidationRule = TextProvider.GetValue("no_restricion_min_pairs");
                }
            }

            

            // LastBackupTime holds ticks. A value older than ten years, including 0, which is year
            // 1, shows "na"; otherwise the date is shown in the current culture's full date and
            // time pattern.
            DateTime dt = new DateTime(_tokenModel.LastBackupTime);
            if (dt < DateTime.Now.AddYears(-10))
                LastBackupTime = TextProvider.GetValue("na");
            else
            {
                LastBackupTime = dt.ToString("F");
            }

            // TkExp is read as UTC ticks and formatted without conversion to local time; DateTime
            // comparison uses only ticks, so the UTC kind does not move the ten-year cut-off.
            DateTime dt2 = new DateTime(_tokenModel.TkExp,DateTimeKind.Utc);
            if (dt2 < DateTime.Now.AddYears(-10))
                TokenExpireTime = TextProvider.GetValue("na");
            else
                TokenExpireTime = dt2.ToString("F");


            // The notifications are queued for the main thread and may fire after this method
            // returns; the values they announce are already assigned.
            PlatformService.BeginInvokeOnMainThread(() =>
            {
                OnPropertyChanged(nameof(SecretStatus));
                OnPropertyChanged(nameof(HostSecretStatus));
                OnPropertyChanged(nameof(LastBackupTime));
                OnPropertyChanged(nameof(TokenExpireTime));

                OnPropertyChanged(nameof(PinNumbersValidationRule));

                OnPropertyChanged(nameof(PinLowerValidationRule));

                OnPropertyChanged(nameof(PinUpperValidationRule));

                OnPropertyChanged(nameof(PinSpecialValidationRule));

                OnPropertyChanged(nameof(PinSeqValidationRule));


                OnPropertyChanged(nameof(PinPairsValidationRule));

                OnPropertyChanged(nameof(AppIdleTimetoLock));

            });

            // Completes at once with true, also on the early return when no token is present.
            return Task.FromResult(true);
        }


    }
}
