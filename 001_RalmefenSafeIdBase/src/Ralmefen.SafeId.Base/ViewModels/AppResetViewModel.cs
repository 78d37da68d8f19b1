/*
 * Drives a confirm-and-reset dialog. The user must tick an acceptance check before the reset
 * button is enabled. The reset command deletes the local SQLite database, re-applies the active
 * policy, clears cached data and sends the user to the login view model. Showing or hiding the
 * dialog clears the check, so each opening starts with the button disabled.
 */
using Ralmefen.SafeId.Base.Interfaces;
using Ralmefen.SafeId.Base.Services;
using Ralmefen.SafeId.Base.Utils;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Ralmefen.SafeId.Base.ViewModels
{
    public class AppResetViewModel : BaseViewModel
    {
        #region Private Variables

        #region Services
        private ILocalDatabaseService _localDatabaseService;
        private readonly ICacheDataService _cacheDataService;
        #endregion
        private bool _dialogVisible;
        private bool _resetButtonEnabled;
        private bool _acceptCheck;
        #endregion

        #region Constructor
        public AppResetViewModel(ILoggerService loggerService,
                                 ILocalDatabaseService localDatabaseService,
                                 IPlatformService platformService,
                                 ICacheDataService cacheDataService) : base(loggerService,
                                                                            platformService,
                                                                            "AppResetVM")
        {
            _localDatabaseService = localDatabaseService;
            _cacheDataService = cacheDataService;

            // ResetAppData is async void, so the command starts the reset and returns without
            // waiting for it to finish.
            ResetAppCommand = new ActionCommand(ResetAppData);

            // Cancel only hides the dialog. Through the DialogVisible setter, this also clears
            // AcceptCheck and disables the button.
            CancelResetCommand = new ActionCommand(() =>
                {
                    DialogVisible = false;
                });
        }
        #endregion

        #region public Properties

        public ICommand ResetAppCommand { get; private set; }

        public ICommand CancelResetCommand { get; private set; }

        /// <summary>
        /// Set by the owner of the view. It is invoked only after a successful reset, just before
        /// navigation, and may be left null.
        /// </summary>
        public Action HideViewCallback { get; set; }

        public bool DialogVisible
        {
            get
            {
                return _dialogVisible;
            }
            set
            {
                _dialogVisible = value;
                OnPropertyChanged(nameof(DialogVisible));
                // Every assignment, true or false, runs OnLoadView, which sets AcceptCheck to
                // false and through it ResetButtonEnabled to false.
                OnLoadView();
            }
        }

        public bool ResetButtonEnabled
        {
            get
            {
                return _resetButtonEnabled;
            }
            set
            {
                _resetButtonEnabled = value;
                OnPropertyChanged(nameof(ResetButtonEnabled));
            }
        }

        public bool AcceptCheck
        {
            get
            {
                return _acceptCheck;
            }
            set
            {
                _acceptCheck = value;
                OnPropertyChanged(nameof(AcceptCheck));
                // Keeps the button tied to the check: ticking enables it and unticking disables
                // it.
                ResetButtonEnabled = _acceptCheck;
            }
        }

        /// <summary>
        /// Updates the field and the button state but raises no AcceptCheck change notice, so a
        /// bound checkbox is not refreshed by this call.
        /// </summary>
        public void SetAcceptCheck(bool value)
        {
            _acceptCheck = value;
            ResetButtonEnabled = _acceptCheck;
        }
        #endregion

        #region public methods
        public void OnLoadView()
        {
            AcceptCheck = false;
        }
        #endregion

        #region private methods

        private async void ResetAppData()
        {
            // Delete the local database as user wants to rest the PIN
            var sqllitedelRes = await _localDatabaseService.DeleteSQLiteDatabase().ConfigureAwait(true);
            // On failure the cache is still cleared and an alert is shown. Policy setup, the login
            // flag, the callback and navigation are all skipped, so the user stays on this view.
            if (!sqllitedelRes)
            {
                _cacheDataService.ClearCacheData();
                // ConfigureAwait(true) resumes on the captured context, so the property changes
                // that follow run there.
                await DisplayAlert(TextProvider.GetValue("reset_pin_failed_title"), TextProvider.GetValue("reset_pin_failed_msg")).ConfigureAwait(true);
                return;
            }

            await Helpers.PolicyHelper.SetupActivePolicy(PlatformService, _localDatabaseService).ConfigureAwait(true);

            PlatformService.OnlineLoginCheckForHomeDone = false;
            _cacheDataService.ClearCacheData();
            // Through the ErrorMessage setter, this non-empty text turns IsErrorMessageVisible on
            // and applies the error text colour, although it reports success.
            ErrorMessage = TextProvider.GetValue("reset_pin_success_msg");
            HideViewCallback?.Invoke();
            await PlatformService.NavigateToAsync(typeof(LoginAppViewModel), null, false, false);
        }
        #endregion
    }
}
