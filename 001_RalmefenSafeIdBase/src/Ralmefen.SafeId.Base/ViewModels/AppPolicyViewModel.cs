/*
 * Shows the active app policy as text. Four properties are computed from
 * PlatformService.ActivePolicy each time they are read. LoadDataAsync fills seven PIN-rule
 * strings, starting from localized no-restriction texts and replacing each one whose policy value
 * is above zero. It then raises change notifications for all eleven on the main thread, so
 * bindings pick up both groups.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ralmefen.SafeId.Base.Interfaces;
using Ralmefen.SafeId.Base.Services;

namespace Ralmefen.SafeId.Base.ViewModels
{
    public class AppPolicyViewModel : HomeNavBaseViewModel
    {
      

        public List<string>  PinSafe { get; private set; } = new List<string>();

        public AppPolicyViewModel(
            ILoggerService loggerService,
            IPlatformService platformService) :
                base(loggerService, platformService, "AppPolicyVM")
        {
        }

        /// <summary>
        /// A null policy and a MaxPinRetries of 0 both show the localized "no"; a value of 5 shows
        /// "5".
        /// </summary>
        public string AppPolicyPinRetry
        {
            get
            {
                if ((PlatformService.ActivePolicy?.MaxPinRetries ?? 0) != 0)
                {
                    return string.Format("{0}", PlatformService.ActivePolicy.MaxPinRetries);
                }
                return TextProvider.GetValue("no");
            }
        }
        /// <summary>
        /// Value and unit are joined by a space, so a PinLifetime of 90 gives "90" followed by the
        /// localized days text. With no active policy the number part is empty and only the unit
        /// follows a leading space.
        /// </summary>
        public string AppPolicyPinLife
        {
            get
            {
                return string.Format("{0} {1}", PlatformService.ActivePolicy?.PinLifetime, TextProvider.GetValue("days"));
            }
        }
        /// <summary>
        /// Same format with a seconds unit, and the same empty number when there is no policy.
        /// </summary>
        public string AppPolicyPinLock
        {
            get
            {
                return string.Format("{0} {1}", PlatformService.ActivePolicy?.PinLockoutTimeSeconds, TextProvider.GetValue("seconds_sim"));
            }
        }
        public string AppIdleTimetoLock
        {
            get
            {
                return string.Format("{0} {1}", PlatformService.ActivePolicy?.AppIdleLockTimeSeconds, TextProvider.GetValue("seconds_sim"));
            }
        }
       
        public Action FillPolicyContainerCallback { get; set; }

        public string PinLengthValidationRule { get; set; }
        public string PinNumbersValidationRule { get; set; }
        public string PinLowerValidationRule { get; set; }
        public string PinUpperValidationRule { get; set; }
        public string PinSpecialValidationRule { get; set; }
        public string PinSeqValidationRule { get; set; }
        public string PinPairsValidationRule { get; set; }

        /// <summary>
        /// Every rule is reset to its default on each load, so a rule whose policy value has
        /// dropped to zero goes back to the no-restriction text.
        /// </summary>
        protected override Task<bool> LoadDataAsync(bool force = false)
        {
            PinLengthValidationRule = TextProvider.GetValue("no_restricion_min_length");
            PinNumbersValidationRule = TextProvider.GetValue("no_restricion_min_number");
            PinLowerValidationRule = TextProvider.GetValue("no_restricion_min_lower");
            PinUpperValidationRule = TextProvider.GetValue("no_restricion_min_upper");
            PinSpecialValidationRule = TextProvider.GetValue("no_restricion_min_special");
            PinSeqValidationRule = TextProvider.GetValue("no_restricion_min_seq");
            PinPairsValidationRule = TextProvider.GetValue("no_restricion_min_pairs");

            if (PlatformService.ActivePolicy != null)
            {
                // The localized template is passed to string.Format, so the policy value fills its
                // first placeholder; a PinLength of 6 puts "6" into the length text.
                if (PlatformService.ActivePolicy.PinLength > 0)
                {
                    PinLengthValidationRule =
                        string.Format(TextProvider.GetValue("valid_length_error"),
                            PlatformService.ActivePolicy.PinLength);
                }

                if (PlatformService.ActivePolicy.MinNumberOfNumbers > 0)
                {
                    PinNumbersValidationRule =
                        string.Format(TextProvider.GetValue("must_contain_numbers"),
                            PlatformService.ActivePolicy.MinNumberOfNumbers);
                }

                if (PlatformService.ActivePolicy.MinNumberOfLowercaseCharacters > 0)
                {
                    PinLowerValidationRule =
                        string.Format(TextProvider.GetValue("must_contain_lower"),
                            PlatformService.ActivePolicy.MinNumberOfLowercaseCharacters);
                }

                if (PlatformService.ActivePolicy.MinNumberOfUppercaseCharacters > 0)
                {
                    PinUpperValidationRule =
                        string.Format(TextProvider.GetValue("must_contain_upper"),
                            PlatformService.ActivePolicy.MinNumberOfUppercaseCharacters);
                }

                if (PlatformService.ActivePolicy.MinNumberOfSpecialCharacters > 0)
                {
                    PinSpecialValidationRule =
                        string.Format(TextProvider.GetValue("must_contain_special"),
                            PlatformService.ActivePolicy.MinNumberOfSpecialCharacters);
                }

                // These two rules append the value after the localized label with a space instead
                // of formatting a template; a MaxSequentialLength of 3 yields the label followed
                // by " 3".
                if (PlatformService.ActivePolicy.MaxSequentialLength > 0)
                {
                    PinSeqValidationRule =
                        $"{TextProvider.GetValue("max_seq_length")} {PlatformService.ActivePolicy.MaxSequentialLength}";
                }

                if (PlatformService.ActivePolicy.MaxSimilarPairs > 0)
                {
                    PinPairsValidationRule =
                        $"{TextProvider.GetValue("max_similar_adj_length")} {PlatformService.ActivePolicy.MaxSimilarPairs}";
                }

            }

            // The computed properties are notified too, because their values depend on
            // ActivePolicy and they have no setters that would raise notifications.
            PlatformService.BeginInvokeOnMainThread(() =>
            {
                OnPropertyChanged(nameof(AppPolicyPinRetry));
                OnPropertyChanged(nameof(AppPolicyPinLife));
                OnPropertyChanged(nameof(AppPolicyPinLock));
                OnPropertyChanged(nameof(AppIdleTimetoLock));
                OnPropertyChanged(nameof(PinLengthValidationRule));
                OnPropertyChanged(nameof(PinNumbersValidationRule));
                OnPropertyChanged(nameof(PinLowerValidationRule));
                OnPropertyChanged(nameof(PinUpperValidationRule));
                OnPropertyChanged(nameof(PinSpecialValidationRule));
                OnPropertyChanged(nameof(PinSeqValidationRule));
                OnPropertyChanged(nameof(PinPairsValidationRule));
            });

            // Completes synchronously; the notifications are only queued on the main thread and
            // may run after the task has returned true.
            return Task.FromResult(true);
        }
    }
}
