using Ralmefen.SafeId.Base.Interfaces;
using Ralmefen.SafeId.Base.Models;
using Ralmefen.SafeId.Base.ViewModels;
using Ralmefen.SafeID.Common.Models;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Ralmefen.SafeId.Base.Services
{
    public abstract class BasePlatformService : IPlatformService
    {
        private const string Tag = "PlatformService";
        private static readonly TimeSpan AppIdleCheckInterval = TimeSpan.FromSeconds(1);

        private readonly object _navigationLock = new object();
        private readonly object _appIdleTimerLock = new object();
        private Guid _navigationStamp;
        private string _navigationUrl;
        private Timer _appIdleTimer;
        private DateTime _lastInteractionTime = DateTime.UtcNow;

        protected BasePlatformService(ILocalDatabaseService localDatabaseService, ILoggerService loggerService)
        {
            LocalDatabaseService = localDatabaseService;
            LoggerService = loggerService;
        }

        protected ILocalDatabaseService LocalDatabaseService { get; }
        protected ILoggerService LoggerService { get; }

        public abstract int Theme { get; }
        public bool OnlineLoginCheckForHomeDone { get; set; }
        public Func<int> LastEventTimeCallback { get; set; }
        public bool TokenAdded { get; set; }
        public bool IsMobile => IsAndroid() || IsIOS();
        public int EncryptionKeySize => 256;
        public int EncryptionByteLength => 16;
        public bool IsPinExpired { get; set; }
        public bool IsPinSetuped { get; set; }
        public Action<string, int> KeyDownCallback { get; set; }
        public Action<string, int> KeyUpCallback { get; set; }
        public Policy ActivePolicy { get; set; }
        public Policy CandidateMergePolicy { get; set; }
        public int AppWidth { get; set; }
        public bool AppLockEnabled { get; set; }
        public string CurrentLanguage { get; set; }
        public string DeepLinkingError { get; set; }
        public TokenModel TokenWaitingForPinUpdate { get; set; }
        public List<TokenSyncModel> RemoteTokenListWaitingForPinUpdate { get; set; }
        public List<TokenSyncModel> LocalTokenListWaitingForPin { get; set; }
        public bool DeletedTokensManualDownloadRequired { get; set; }
        public bool RemoteDownloadAccepted { get; set; }
        public Type CurrentType { get; set; }
        public bool AppInitialized { get; set; }
        public AppUiSettings AppUiSettings { get; set; }

        public abstract void BeginInvokeOnMainThread(Action action);
        public abstract Task DisplayAlert(string title, string message);
        public abstract void DisplayAlertOnUI(string title, string message);
        public abstract void DisplayYesNo(string title, string message, Action<bool> resultCallback, string yesText = "Yes", string noText = "No");
        public abstract void DisplayYesNoOnUI(string title, string message, Action<bool> resultCallback, string yesText = "Yes", string noText = "No");
        public abstract bool IsAndroid();
        public abstract bool IsIOS();
        public abstract bool IsMac();
        public abstract bool IsGTK();
        public abstract bool IsTablet();
        public abstract bool IsVirtual();
        public abstract bool IsWPF();
        public abstract bool IsUWP();
        public abstract Task NavigateFromAsync();
        public abstract Task NavigateFromModalAsync();
        public abstract Task NavigateToAsync(Type type, object obj = null, bool force = false, bool nostack = false);
        public abstract void NavigateToOnUI(Type type, object obj = null, bool force = false, bool nostack = false);
        public abstract Task OpenInBrowser(string url);
        public abstract void RemoveNotificatoin();
        public abstract void ShowInformationMessage(string title, string message);
        public abstract void ShowInformationMessageOnUI(string title, string message);
        public abstract void ShowInformationMessagePressit(string title, string message, string okText = "Ok");
        public abstract void ShowInformationMessagePressitOnUI(string title, string message, string okText = "Ok");

        public virtual void UpdateMenuForLockItem()
        {
        }

        public Task NavigateToHomeAsync()
        {
            return NavigateToAsync(typeof(TokenListViewModel));
        }

        public string GetDeviceType()
        {
            if (IsMac())
            {
                return nameof(DeviceType.Mac);
            }
            if (IsIOS())
            {
                return nameof(DeviceType.iOS);
            }
            if (IsAndroid())
            {
                return nameof(DeviceType.Android);
            }
            return nameof(DeviceType.UWP);
        }

        public void NavigateToUrl(string url)
        {
            lock (_navigationLock)
            {
                _navigationStamp = Guid.NewGuid();
                _navigationUrl = url;
            }
        }

        public (Guid stamp, string url) GetNavigationData()
        {
            lock (_navigationLock)
            {
                return (_navigationStamp, _navigationUrl);
            }
        }

        public bool CheckDeepLinkData()
        {
            lock (_navigationLock)
            {
                return !string.IsNullOrEmpty(_navigationUrl);
            }
        }

        public async Task UpdatePushTokens()
        {
            try
            {
                await BaseAppNavigation.Resolve<ITokenSyncService>().CheckAndUpdatePushToken();
            }
            catch (Exception e)
            {
                LoggerService.Error(Tag, e);
            }
        }

        public bool LockApp(IEncryptionService encryptionService)
        {
            if (!AppLockEnabled)
            {
                return false;
            }

            StopAppIdleTimer();
            encryptionService.ClearKey();
            NavigateToOnUI(typeof(LoginAppViewModel));
            return true;
        }

        public string GetDecryptDataForPlatform(string value, bool isKey2)
        {
            return BaseAppNavigation.Resolve<IEncryptionService>().DecryptString(value, isKey2);
        }

        public string GetEncryptDataForPlatform(string value, bool isKey2)
        {
            return BaseAppNavigation.Resolve<IEncryptionService>().EncryptString(value, isKey2);
        }

        public void SetAppInteractionEventAndTimer()
        {
            SetAppInteractionEvent();

            lock (_appIdleTimerLock)
            {
                _appIdleTimer?.Dispose();
                _appIdleTimer = null;

                if ((ActivePolicy?.AppIdleLockTimeSeconds ?? 0) > 0)
                {
                    _appIdleTimer = new Timer(AppIdleTimerTick, null, AppIdleCheckInterval, AppIdleCheckInterval);
                }
            }
        }

        public void SetAppInteractionEvent()
        {
            _lastInteractionTime = DateTime.UtcNow;
        }

        private void StopAppIdleTimer()
        {
            lock (_appIdleTimerLock)
            {
                _appIdleTimer?.Dispose();
                _appIdleTimer = null;
            }
        }

        private void AppIdleTimerTick(object state)
        {
            try
            {
                var idleLockTime = ActivePolicy?.AppIdleLockTimeSeconds ?? 0;
                if (idleLockTime <= 0)
                {
                    return;
                }

                // Seconds with no input: the platform's count since the last user input, at most the time since the last SetAppInteractionEvent.
                var idleSeconds = (int)(DateTime.UtcNow - _lastInteractionTime).TotalSeconds;
                if (LastEventTimeCallback != null)
                {
                    idleSeconds = Math.Min(idleSeconds, LastEventTimeCallback());
                }

                if (idleSeconds < idleLockTime)
                {
                    return;
                }

                LockApp(BaseAppNavigation.Resolve<IEncryptionService>());
            }
            catch (Exception e)
            {
                LoggerService.Error(Tag, e);
            }
        }
    }
}
