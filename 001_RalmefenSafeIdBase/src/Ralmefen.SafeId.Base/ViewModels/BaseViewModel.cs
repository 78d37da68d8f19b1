/*
 * Base view model holding the logger, the platform service and a log tag. It exposes bindable
 * state for the busy indicator, the title, a snack-bar message and an inline status message with
 * its colour, and each setter raises a change notice through the parent class. Loading, alerts,
 * yes/no prompts and navigation all go through the platform service. Exceptions are logged under
 * the tag, and UI failures are turned into navigation to an error view.
 */
using Ralmefen.SafeId.Base.Helpers;
using Ralmefen.SafeId.Base.Interfaces;
using Ralmefen.SafeId.Base.Models;
using Ralmefen.SafeId.Base.Services;
using Ralmefen.SafeId.Base.Utils;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Ralmefen.SafeId.Base.ViewModels
{
    public class BaseViewModel : SimpleBaseViewModel
    {
        #region private Properties
        private bool _isBusy;
        private string _title = string.Empty;
        private string _errorMessage;
        private string _messageColor;
        private bool _isErrorMessageVisible;
        private bool _showSnackBar;
        private string _dialogMessage;
        private bool _isMessageView;
        #endregion

        #region Constructor
        /// <summary>
        /// The tag labels every log entry from this instance, for example "AppResetVM" from the
        /// reset view model.
        /// </summary>
        public BaseViewModel(ILoggerService loggerService, IPlatformService platformService, string tag)
        {
            LoggerService = loggerService;
            PlatformService = platformService;
            Tag = tag;
        }
        #endregion

        #region public Properties

        public bool IsMessageView
        {
            get
            {
                return _isMessageView;
            }
            set
            {
                _isMessageView = value;
                OnPropertyChanged(nameof(IsMessageView));
            }
        }

        public bool ShowSnackBar
        {
            get
            {
                return _showSnackBar;
            }
            set
            {
                _showSnackBar = value;
                // The snack-bar state is mirrored into IsMessageView, whose notice is raised
                // before the ShowSnackBar notice.
                IsMessageView = value;
                OnPropertyChanged(nameof(ShowSnackBar));
            }
        }

        public string DialogMessage
        {
            get
            {
                return _dialogMessage;
            }
            set
            {
                _dialogMessage = value;
                OnPropertyChanged(nameof(DialogMessage));
            }
        }

        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }
            set
            {
                _errorMessage = value;
                OnPropertyChanged(nameof(ErrorMessage));
                // Non-empty text shows the message in the error colour. Null or empty text hides
                // it and leaves MessageColor as it was.
                if (!string.IsNullOrEmpty(value))
                {
                    IsErrorMessageVisible = true;
                    MessageColor = AppStyles.AppErrorTextColor;
                }

                else
                {
                    IsErrorMessageVisible = false;
                }
            }
        }

        public string MessageColor
        {
            get
            {
                return _messageColor;
            }
            set
            {
                _messageColor = value;
                OnPropertyChanged(nameof(MessageColor));
            }
        }

        public bool IsErrorMessageVisible
        {
            get
            {
                return _isErrorMessageVisible;
            }
            set
            {
                _isErrorMessageVisible = value;
                OnPropertyChanged(nameof(IsErrorMessageVisible));
            }
        }

        /// <summary>
        /// Being expression-bodied, each read builds a new ActionCommand. A navigation failure is
        /// routed to OnExceptionAsyncUI, which opens the error view, instead of escaping the
        /// command.
        /// </summary>
        public ICommand BackCommand => new ActionCommand(async () =>
                                    {
                                        try
                                        {
                                            await PlatformService.NavigateFromAsync();
                                        }
                                        catch (Exception e)
                                        {
                                            await OnExceptionAsyncUI(e);
                                        }
                                    });

        #endregion

        #region Properties
        public IPlatformService PlatformService { get; }
        protected ILoggerService LoggerService { get; }
        protected string Tag { get; }
        #endregion

        #region public methods
        /// <summary>
        /// Sets IsBusy at once on the calling thread, then starts LoadDataAsync through
        /// Task.Factory.StartNew and returns without waiting. Because the lambda is async, the task
        /// StartNew returns wraps an inner task that nothing observes. Exceptions are therefore
        /// caught inside the lambda, logged under Tag and shown as a localized information message.
        /// The boolean result of LoadDataAsync is not used.
        /// </summary>
        public void LoadData(bool force = false)
        {
            IsBusy = true;
            Task.Factory.StartNew(async () =>
            {
                try
                {
                    await LoadDataAsync(force).ConfigureAwait(true);
                }
                catch (Exception e)
                {
                    LoggerService.Error(Tag, e);
                    PlatformService.ShowInformationMessageOnUI(TextProvider.GetValue("action_failed"), TextProvider.GetValue("error_occured_when_getting_data"));
                }
                finally
                {
                    // The finally may run off the UI thread, so IsBusy is cleared through the
                    // main-thread dispatcher. This happens after both success and failure.
                    PlatformService.BeginInvokeOnMainThread(() =>
                    {
                        IsBusy = false;
                    });
                }
            });
        }

        /// <summary>
        /// The default completes immediately with true. Subclasses override it to load their data,
        /// receiving force unchanged from LoadData.
        /// </summary>
        protected virtual Task<bool> LoadDataAsync(bool force = false)
        {
            return Task.FromResult(true);
        }

        protected void DisplayInfomationMessage(string message)
        {
            // The text is set before the flag, so a view reacting to ShowSnackBar already sees the
            // new message. The flag also sets IsMessageView.
            DialogMessage = message;
            ShowSnackBar = true;
        }

        protected Task DisplayAlert(string title, string message)
        {
            return PlatformService.DisplayAlert(title, message);
        }

        protected void DisplayYesNo(string title, string message, Action<bool> resultCallback, string yesText = null, string noText = null)
        {
            // ??= replaces only null, so an empty string is passed through unchanged as a blank
            // button label.
            yesText ??= TextProvider.GetValue("yes");
            noText ??= TextProvider.GetValue("no");
            PlatformService.DisplayYesNo(title, message, resultCallback, yesText, noText);
        }

        protected void Debug(string message)
        {
            LoggerService.Debug(Tag, message);
        }

        /// <summary>
        /// Writes the backing fields directly, bypassing the ErrorMessage setter. As a result,
        /// IsErrorMessageVisible is left unchanged and the colour is the success or normal text
        /// colour rather than the error colour. Both change notices are raised afterwards.
        /// </summary>
        protected void DisplayMessage(string message, bool isSucess = false)
        {
            _errorMessage = message;
            _messageColor = isSucess ? AppStyles.AppSuccessTextColor : AppStyles.AppTextColor;
            OnPropertyChanged(nameof(ErrorMessage));
            OnPropertyChanged(nameof(MessageColor));
        }

        protected Task OnExceptionAsyncUI(Exception e)
        {
            // The message and the stack trace are logged as two separate entries. The method then
            // returns the navigation task to ErrorViewModel, passing the exception and the fixed
            // title "Error".
            LoggerService.Error(Tag, e.Message);
            LoggerService.Error(Tag, e.StackTrace);
            return PlatformService.NavigateToAsync(typeof(ErrorViewModel), new ErrorModel
            {
                Exception = e,
                DetailMessage = e.Message,
                Title = "Error",
            }, false, false);
        }

        protected void ShowErrorMessage(string message)
        {
            ErrorMessage = message;
            // After the setter runs, this forces the message visible even for null or empty text,
            // where the setter has just hidden it.
            IsErrorMessageVisible = true;
        }
        #endregion
    }
}
