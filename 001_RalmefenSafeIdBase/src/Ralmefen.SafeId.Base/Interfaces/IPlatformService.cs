/*
 * Declares the UI platform layer that the shared code depends on. App-wide state is exposed as
 * settable properties, such as the active policy, PIN flags, pending token lists and navigation
 * flags. It also covers navigation, dialogs, platform checks, deep link data and platform
 * encryption. Several dialog and navigation calls come in pairs, where the OnUI variant takes the
 * same arguments as its counterpart.
 */
using Ralmefen.SafeId.Base.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Ralmefen.SafeId.Base.Interfaces
{
    public interface IPlatformService
    {
        int Theme { get; }
        bool OnlineLoginCheckForHomeDone { get; set; }
        /// <summary>
        /// A settable delegate returning an int, so other code can supply the value on demand
        /// instead of storing it in a property.
        /// </summary>
        Func<int> LastEventTimeCallback { get; set; }
        bool TokenAdded { get; set; }
        bool IsMobile { get; }
        int EncryptionKeySize { get; }
        int EncryptionByteLength { get; }

        bool IsPinExpired { get; set; }

        bool IsPinSetuped { get; set; } 
        /// <summary>
        /// Settable delegates taking a string and an int, so key events go to whichever handlers
        /// are currently assigned.
        /// </summary>
        Action<string, int> KeyDownCallback { get; set; }
        Action<string, int> KeyUpCallback { get; set; }
        Policy ActivePolicy { get; set; }

        Policy CandidateMergePolicy { get; set; }
        int AppWidth { get; set; }
        bool AppLockEnabled { get; set; }
        string CurrentLanguage { get; set; }
        string DeepLinkingError { get; set; }
        /// <summary>
        /// One token and two TokenSyncModel lists, one remote and one local, are kept here as
        /// shared settable state rather than being passed between callers.
        /// </summary>
        TokenModel TokenWaitingForPinUpdate { get; set; }
        List<TokenSyncModel> RemoteTokenListWaitingForPinUpdate { get; set; }
        List<TokenSyncModel> LocalTokenListWaitingForPin { get; set; }
        bool DeletedTokensManualDownloadRequired { get; set; }
        bool RemoteDownloadAccepted { get; set; }
        Type CurrentType { get; set; }

        bool AppInitialized { get; set; }
        AppUiSettings AppUiSettings { get; set; }
        void UpdateMenuForLockItem();
        void BeginInvokeOnMainThread(Action action);
        Task DisplayAlert(string title, string message);
        /// <summary>
        /// The method returns void, so the answer arrives only through resultCallback; the button
        /// texts default to "Yes" and "No".
        /// </summary>
        void DisplayYesNo(string title, string message, Action<bool> resultCallback, string yesText = "Yes", string noText = "No");
        bool IsAndroid();
        bool IsIOS();
        bool IsMac();
        bool IsWPF();
        bool IsUWP();
        bool IsGTK();       
        Task NavigateFromAsync();
        /// <summary>
        /// Takes a target Type, an optional parameter object, and two flags, force and nostack,
        /// which both default to false.
        /// </summary>
        Task NavigateToAsync(Type type, object obj = null, bool force = false, bool nostack = false);
        void NavigateToOnUI(Type type, object obj = null, bool force = false, bool nostack = false);
        Task NavigateToHomeAsync();
        Task NavigateFromModalAsync();
        void RemoveNotificatoin();
        void ShowInformationMessage(string title, string message);
        void ShowInformationMessagePressit(string title, string message, string okText = "Ok");
        void DisplayAlertOnUI(string title, string message);
        void DisplayYesNoOnUI(string title, string message, Action<bool> resultCallback, string yesText = "Yes", string noText = "No");
        void ShowInformationMessageOnUI(string title, string message);
        void ShowInformationMessagePressitOnUI(string title, string message, string okText = "Ok");
        bool IsVirtual();
        bool IsTablet();
        string GetDeviceType();
        /// <summary>
        /// Returns a bool, while GetNavigationData returns a Guid stamp and a url together as a
        /// tuple.
        /// </summary>
        bool CheckDeepLinkData();
        (Guid stamp, string url) GetNavigationData();
        void NavigateToUrl(string url);
        Task OpenInBrowser(string url);
        Task UpdatePushTokens();
        /// <summary>
        /// LockApp receives the IEncryptionService instance to act on as an argument rather than
        /// holding its own.
        /// </summary>
        bool LockApp(IEncryptionService encryptionService);
        /// <summary>
        /// These two platform hooks take the same isKey2 flag as IEncryptionService.EncryptString
        /// and DecryptString, but here the flag is required.
        /// </summary>
        string GetDecryptDataForPlatform(string value, bool isKey2);
        string GetEncryptDataForPlatform(string value, bool isKey2);


        void SetAppInteractionEventAndTimer();
        void SetAppInteractionEvent();
    }
}
