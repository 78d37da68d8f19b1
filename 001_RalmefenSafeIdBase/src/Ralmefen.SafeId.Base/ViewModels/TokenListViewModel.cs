/*
 * Drives the token home screen. LoadDataAsync first runs a chain of gates: an expired PIN, missing
 * analytics settings, pending navigation data, or a required online account each navigate away
 * early and return true. Otherwise it reads the cached tokens and wraps each one in a
 * TokenDisplayItem that calls back into this class for selection, taps, icons, copying and counter
 * increments. Toolbar and edit commands dispatch on string parameters. Edits and deletes go
 * through the cache and sync services and then rerun LoadDataAsync. DoesPinRemoveRequired
 * recomputes the merged policy and decides whether the app PIN must be cleared.
 */
using Ralmefen.SafeId.Base.Database;
using Ralmefen.SafeId.Base.Helpers;
using Ralmefen.SafeId.Base.Interfaces;
using Ralmefen.SafeId.Base.ItemViewModels;
using Ralmefen.SafeId.Base.Models;
using Ralmefen.SafeId.Base.Services;
using Ralmefen.SafeId.Base.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Xml.Serialization;

namespace Ralmefen.SafeId.Base.ViewModels
{
  public class TokenListViewModel : BaseViewModel
  {
    private readonly ILocalDatabaseService _localDatabaseService;
    private readonly IEncryptionService _encryptionService;
    private readonly IFileReaderService _fileReaderService;
    private readonly IDeviceService _deviceService;
    private readonly ITokenSyncService _tokenSyncService;
    private readonly ICacheDataService _cacheDataService;
    private TokenDisplayItem _selectedItem;
    private TokenDisplayItem _zoomedItem;
    private bool _editVisible;
    private bool _zoomVisible;
    /// <summary>
    /// Last AppLockEnabled value seen by IsLockModeChanged. It starts false.
    /// </summary>
    private bool _lastStatusOfLockMode;
    /// <summary>
    /// Records whether a selection existed the last time the toolbar was notified, so
    /// SelectedItemModeChanged reacts only to transitions.
    /// </summary>
    private bool _wasSelectedItemNotEmpty;
    private Svg _copyIconSvg;
    private Svg _refreshIconSvg;
    /// <summary>
    /// Id of the navigation data already handled. The same payload is not acted on twice across
    /// reloads.
    /// </summary>
    private Guid _navigationStamp;
    /// <summary>
    /// Backs NoItemsInList. It is set by LoadDataAsync before the change notification is raised.
    /// </summary>
    private bool _noItemsList;

    /// <summary>
    /// Each command wraps a private handler. TokenList starts as an empty collection so bindings
    /// have something to read before the first load.
    /// </summary>
    public TokenListViewModel(ILoggerService loggerService, IPlatformService platformService, ILocalDatabaseService localDatabaseService, IEncryptionService encryptionService, IFileReaderService fileReaderService, 
      IDeviceService deviceService, ITokenSyncService tokenSyncService, ICacheDataService cacheDataService, PinVerifyViewModel pinVerifyViewModel) : base(loggerService, platformService, "TokenListVM")
    {
      _deviceService = deviceService;
      _localDatabaseService = localDatabaseService;
      _encryptionService = encryptionService;
      _fileReaderService = fileReaderService;
      _tokenSyncService = tokenSyncService;
      _cacheDataService = cacheDataService;
      ToolbarItemCommand = new ActionParamCommand(param =>
      {
        ToolbarItemClicked(param);
      });

      EditAccountCommand = new ActionParamCommand(param =>
      {
        HandleEditAccount(param);
      });

      // Clears both the flag and the item, so the zoom overlay has nothing bound once hidden.
      HideZoomCommand = new ActionParamCommand(param =>
      {
        ZoomVisible = false;
        ZoomedItem = null;
      });

      PinVerifyViewModel = pinVerifyViewModel;
      TokenList = new ObservableCollection<TokenDisplayItem>();
      EditVisible = false;
    }

    public Action PinUnlockViewShowCallback { get; set; }
    public bool IsGridMode { get; set; }
    public PinVerifyViewModel PinVerifyViewModel { get; set; }

    public TokenDisplayItem SelectedItem
    {
      get { return _selectedItem; }
      set
      {
        _selectedItem = value;
        OnPropertyChanged("SelectedItem");
        // The EditToken* properties read through the selected item, so they must be re-raised
        // whenever the selection changes.
        OnPropertyChanged("EditTokenAccountName");
        OnPropertyChanged("EditTokenOrganisationName");
        OnPropertyChanged("EditTokenIssuer");
        SelectedItemModeChanged();
      }
    }

    public TokenDisplayItem ZoomedItem
    {
      get { return _zoomedItem; }
      set
      {
        _zoomedItem = value;
        OnPropertyChanged("ZoomedItem");
      }
    }

    public ObservableCollection<TokenDisplayItem> TokenList { get; set; }

    public bool NoItemsInList => _noItemsList;

    public bool IsLockEnabled => PlatformService.AppLockEnabled;

    public string EditTokenAccountName
    {
      // Reads and writes go straight to the selected token model. Edits therefore change the
      // in-memory token right away and are persisted only when "save" calls UpdateItem. With no
      // selection the setter does nothing.
      get => _selectedItem?.Token?.AccountName;
      set
      {
        if (_selectedItem?.Token != null)
        {
          _selectedItem.Token.AccountName = value;
        }
      }
    }

    public string EditTokenOrganisationName
    {
      get => _selectedItem?.Token?.OrganisationName;
      set
      {
        if (_selectedItem?.Token != null)
        {
          _selectedItem.Token.OrganisationName = value;
        }
      }
    }

    public string EditTokenIssuer
    {
      get => _selectedItem?.Token?.Issuer;
      set
      {
        if (_selectedItem?.Token != null)
        {
          _selectedItem.Token.Issuer = value;
        }
      }
    }

    public bool EditVisible
    {
      get => _editVisible;
      set
      {
        _editVisible = value;
        OnPropertyChanged("EditVisible");
      }
    }

    public bool ZoomVisible
    {
      get => _zoomVisible;
      set
      {
        _zoomVisible = value;
        OnPropertyChanged("ZoomVisible");
      }
    }

    public ICommand EditAccountCommand { get; set; }

    public ICommand ToolbarItemCommand { get; set; }

    public ICommand HideZoomCommand { get; set; }

    public Action UpdateToolbarCallback { get; set; }

    /// <summary>
    /// The argument is not used. The method only re-raises TokenList so bindings re-read the items.
    /// </summary>
    public void UpdateInvalidateValue(bool isActive)
    {
      OnPropertyChanged("TokenList");
    }

    /// <summary>
    /// Calls UpdateToolbarCallback only on a change between no selection and some selection. For
    /// example, A to B gives no call, while A to null gives one call. While the callback is null
    /// the flag is left unchanged.
    /// </summary>
    public void SelectedItemModeChanged()
    {
      if (UpdateToolbarCallback == null)
      {
        return;
      }
      if (!_wasSelectedItemNotEmpty && SelectedItem != null)
      {
        _wasSelectedItemNotEmpty = true;
        UpdateToolbarCallback();
      }
      else if (_wasSelectedItemNotEmpty && SelectedItem == null)
      {
        _wasSelectedItemNotEmpty = false;
        UpdateToolbarCallback();
      }
    }

    /// <summary>
    /// Returns true once per change of AppLockEnabled and stores the new value. Because the field
    /// starts false, the first call returns true if the lock is already enabled.
    /// </summary>
    public bool IsLockModeChanged()
    {
      if (_lastStatusOfLockMode != PlatformService.AppLockEnabled)
      {
        _lastStatusOfLockMode = PlatformService.AppLockEnabled;
        return true;
      }
      return false;
    }

    protected override async Task<bool> LoadDataAsync(bool force = false)
    {
      // The gates run in order and each returns true after navigating. An expired PIN takes
      // priority over everything else.
      if (PlatformService.IsPinExpired)
      {
        PlatformService.NavigateToOnUI(typeof(SettingsHomeViewModel), null, false);
        return true;
      }

      // Skipped on Mac. Null settings mean analytics has not been chosen yet, so the options page
      // is shown instead of the list.
      if (!PlatformService.IsMac())
      {
        var analyticsSettings = await _cacheDataService.GetAnalyticsSettings().ConfigureAwait(false);
        if (analyticsSettings == null)
        {
          PlatformService.NavigateToOnUI(typeof(AnalyticsOptionsViewModel), null, false);
          return true;
        }
      }

      // The stamp check acts on each navigation payload once. "QR_ERROR" only shows an alert and
      // the load continues, while any other non-empty data goes to the add-token page.
      var (id, data) = PlatformService.GetNavigationData();
      if (!string.IsNullOrEmpty(data) && id != _navigationStamp)
      {
        _navigationStamp = id;
        if (data == "QR_ERROR")
        {
          PlatformService.DisplayAlertOnUI(TextProvider.GetValue("qr_read_error"), TextProvider.GetValue("qr_read_error_message"));
        }
        else
        {
          PlatformService.NavigateToOnUI(typeof(AddTokenViewModel), null, false);
          return true;
        }
      }

      // The online account check is needed only when it has not yet run and either the server
      // backup key is set or backing up the key has not been cancelled.
      bool onlineLoginCheckRequired = !PlatformService.OnlineLoginCheckForHomeDone;
      if (onlineLoginCheckRequired)
      {
        bool encrptionKeySetup = _encryptionService.IsServerBackupKeySetup();
        if (!encrptionKeySetup)
        {
          encrptionKeySetup = !await _cacheDataService.IsBackupKeyCancelled();
        }
        onlineLoginCheckRequired = encrptionKeySetup;
      }

      if (onlineLoginCheckRequired)
      {
        // The flag is set before the user lookup, so later loads skip this block while it stays
        // set, even if the user then skips registration.
        PlatformService.OnlineLoginCheckForHomeDone = true;
        var user = await _cacheDataService.GetUser();
        if (user == null)
        {
          bool skip = await _cacheDataService.GetOnlineAccountSkip();
          if (!skip)
          {
            PlatformService.NavigateToOnUI(typeof(RegisterOnlineAccountViewModel), null, false);
            return true;
          }
        }
      }

      await PinVerifyViewModel.Setup();
      // ConfigureAwait(false) lets the rest run off the UI thread, which is why the property
      // notifications below are posted through BeginInvokeOnMainThread.
      var tokenList = await _cacheDataService.GetTokenList().ConfigureAwait(false);

      // An empty or null list publishes an empty collection and returns before icon loading, grid
      // padding and the merge check.
      if (tokenList == null || tokenList.Count == 0)
      {
        TokenList = new ObservableCollection<TokenDisplayItem>();
        _noItemsList = true;
        PlatformService.BeginInvokeOnMainThread(() =>
        {
          OnPropertyChanged("TokenList");
          OnPropertyChanged("NoItemsInList");
        });
        return true;
      }

      try
      {
        // Each icon is parsed from its SVG file once per instance and cached in its field. Any
        // read or parse exception is ignored and leaves the field null, so GetSvg can return null.
        if (_copyIconSvg == null)
        {
          string textFromFile = await _fileReaderService.GetTextFromFile("copy_icon.svg");
          if (!string.IsNullOrEmpty(textFromFile))
          {
            XmlSerializer serializer = new XmlSerializer(typeof(Svg));
            StringReader reader = new StringReader(textFromFile);
            if (serializer.Deserialize(reader) is Svg svg)
            {
              _copyIconSvg = svg;
            }
          }
        }

        if (_refreshIconSvg == null)
        {
          string textFromFile = await _fileReaderService.GetTextFromFile("update_black.svg");
          if (!string.IsNullOrEmpty(textFromFile))
          {
            XmlSerializer serializer = new XmlSerializer(typeof(Svg));
            StringReader reader = new StringReader(textFromFile);
            if (serializer.Deserialize(reader) is Svg svg)
            {
              _refreshIconSvg = svg;
            }
          }
        }
      }
      catch (Exception)
      {
        //Ignore 
      }

      // Each token is wrapped with this instance's callbacks. These are how taps, selection,
      // copying and counter increments reach the view model.
      TokenList = new ObservableCollection<TokenDisplayItem>(tokenList.Select(i => new TokenDisplayItem(i,
        ItemSelectedCallback, ItemTappedCallback, GetSvg, OtpCopy, IncrementTokenCounter)));
      _noItemsList = TokenList.Count == 0;

      // In grid mode, blank dummy items pad the first row up to AppWidth / 115 cells, capped at 5.
      // For example, a width of 460 gives 4 cells, so with 3 tokens one dummy is appended.
      if (IsGridMode)
      {
        if (PlatformService.AppWidth > 0 && TokenList.Count > 0)
        {
          var maxItems = PlatformService.AppWidth / 115;
          if (maxItems > 5)
          {
            maxItems = 5;
          }

          if (TokenList.Count < maxItems)
          {
            var differenceCount = maxItems - TokenList.Count;
            for (int i = 0; i < differenceCount; i++)
            {
              TokenList.Add(new TokenDisplayItem(null, null, null, null, null, null)
              {
                IsDummy = true
              });
            }
          }
        }
      }

      PlatformService.BeginInvokeOnMainThread(() =>
      {
        OnPropertyChanged("TokenList");
        OnPropertyChanged("NoItemsInList");

        // Dummies are only appended after real items, so TokenList[0] is a real token. After an
        // add, the last real token is selected instead, and the TokenAdded flag is cleared.
        if (TokenList.Where(i => !i.IsDummy).Count() > 0)
        {
          SelectedItem = PlatformService.TokenAdded ? TokenList.Last(i => !i.IsDummy) : TokenList[0];
          PlatformService.TokenAdded = false;
        }
      });

      // When the cache reports a merge check is due, the policy is recomputed over the whole list,
      // passing null to exclude nothing, and the check time is recorded.
      if (_cacheDataService.DoesTokenMergeCheckRequired())
      {
        await DoesPinRemoveRequired(null);
        _cacheDataService.TokenMergeTimeUpdate(true);
      }
      
      return true;
    }

    /// <summary>
    /// Runs as async void from the command, so exceptions are not observed by the caller. Unknown
    /// actions are ignored.
    /// </summary>
    protected async void ToolbarItemClicked(object param)
    {
      if (param is string action)
      {
        switch (action)
        {
          case "gridmode":
            // Switching layout saves the style, then navigates to this view model type again so
            // the page is rebuilt with the new mode.
            PlatformService.AppUiSettings.TokenUIStyle = TokensUIMode.Hero;
            await SaveUIStyle().ConfigureAwait(true);
            await PlatformService.NavigateToAsync(typeof(TokenListViewModel), null, false);
            break;

          case "listmode":
            PlatformService.AppUiSettings.TokenUIStyle = TokensUIMode.List;
            await SaveUIStyle().ConfigureAwait(true);
            await PlatformService.NavigateToAsync(typeof(TokenListViewModel), null, false);
            break;

          case "settings":
            await PlatformService.NavigateToAsync(typeof(SettingsHomeViewModel), null, false);
            break;

          case "addtoken":
            await PlatformService.NavigateToAsync(typeof(AddTokenViewModel), null, false);
            break;

          case "lock":
            PlatformService.LockApp(_encryptionService);
            break;

          case "edit":
            // Edit, view and delete do nothing without a selection.
            if (SelectedItem == null)
            {
              break;
            }
            EditVisible = true;
            break;

          case "view":
            if (SelectedItem?.Token == null)
            {
              break;
            }
            await PlatformService.NavigateToAsync(typeof(ViewTokenViewModel), SelectedItem.Token, false);
            break;

          case "delete":
            if (SelectedItem == null)
            {
              break;
            }
            AskDeleteToken();
            break;
        }
      }
    }

    /// <summary>
    /// Marks the token for sync and stamps the runtime-data change time in UTC ticks before saving.
    /// It returns the long value from EditTokenRuntimeData.
    /// </summary>
    private async Task<long> IncrementTokenCounter(TokenModel tokenModel)
    {
      tokenModel.WaitingForSync = true;
      tokenModel.LastRuntimeDataUpdatedTime = DateTimeOffset.UtcNow.Ticks;
      return await _cacheDataService.EditTokenRuntimeData(tokenModel, true);
    }

    private void OtpCopy(string otp)
    {
      if(string.IsNullOrEmpty(otp))
      {
        return;
      }
      // Spaces used for display grouping are removed before copying, so "123 456" is copied as
      // "123456".
      var otpWithoutSpace = otp.Replace(" ", string.Empty);
      _deviceService.CopyToClipboard(otpWithoutSpace);
      DisplayInfomationMessage(TextProvider.GetValue("otp_copied"));
    }

    /// <summary>
    /// Any unlisted item falls back to the copy icon. The result is null if that icon failed to
    /// load.
    /// </summary>
    private Svg GetSvg(SvgItem svgItem)
    {
      switch (svgItem)
      {
        case SvgItem.Copy:
          return _copyIconSvg;
        case SvgItem.Refresh:
          return _refreshIconSvg;
        default:
          return _copyIconSvg;
      }
    }

    private void HandleEditAccount(object param)
    {
      if (param is string action)
      {
        switch (action)
        {
          case "close":
            EditVisible = false;
            break;

          case "save":
            // Saves SelectedItem, whose token already holds the values typed through the
            // EditToken* setters.
            UpdateItem(SelectedItem);
            break;

          case "delete":
            AskDeleteToken();
            break;
        }
      }
    }

    /// <summary>
    /// Asks for confirmation first. SelectedItem is read again when the answer arrives, and that
    /// item is the one deleted.
    /// </summary>
    private void AskDeleteToken()
    {
      if (SelectedItem == null)
      {
        return;
      }
      DisplayYesNo(string.Format(TextProvider.GetValue("delete_token_title"), SelectedItem.Token.AccountName), TextProvider.GetValue("sure_to_delete_token"), result =>
      {
        if (result)
        {
          DeleteItem(SelectedItem);
        }
      });
    }

    /// <summary>
    /// Decides whether a tapped token's OTP can be shown directly or needs PIN verification. The
    /// timer starts enabled when TkAuth &gt; 0. When GetKey2 returns a value, the timer is turned
    /// off and Secret and Hostsecret are decrypted once, guarded by Decrypted, and cached. With no
    /// timer, a token that has no host secret or is already server-verified goes straight to the
    /// callback. For example, a present key and an empty Hostsecret return immediately, while a
    /// missing key and TkAuth 1 open the PIN prompt with a timer.
    /// </summary>
    private void ItemTappedCallback(TokenModel token, Action<TokenModel, bool> callback)
    {
      bool displayTimer = token.TkAuth > 0;

      if (!string.IsNullOrEmpty(_encryptionService.GetKey2()))
      {
        displayTimer = false;
        if (!token.Decrypted)
        {
          token.Secret = _encryptionService.DecryptString(token.Secret, true);
          if (!string.IsNullOrEmpty(token.Hostsecret))
          {
            token.Hostsecret = _encryptionService.DecryptString(token.Hostsecret, true);
          }
          token.Decrypted = true;
          _cacheDataService.SetDecryptedData(token, true);
        }
      }

      if (!displayTimer)
      {
        if (string.IsNullOrEmpty(token.Hostsecret) || token.ServerOTPVerified)
        {
          callback(token, false);
          return;
        }
      }

      PinUnlockViewShowCallback?.Invoke();
      PinVerifyViewModel.DisplayAndVerifyPin(displayTimer, !string.IsNullOrEmpty(token.Hostsecret) && !token.ServerOTPVerified, token,
        callback);
    }

    private async void ItemSelectedCallback(TokenDisplayItem obj, TokenSelectMode selectMode)
    {
      // The selection is set first so Edit, Delete and View act on the item that raised the
      // callback.
      SelectedItem = obj;

      switch (selectMode)
      {
        case TokenSelectMode.Edit:
          EditVisible = true;
          break;

        case TokenSelectMode.Delete:
          AskDeleteToken();
          break;

        case TokenSelectMode.View:
          if (SelectedItem?.Token != null)
          {
            await PlatformService.NavigateToAsync(typeof(ViewTokenViewModel), SelectedItem.Token, false);
          }
          break;

        case TokenSelectMode.Zoom:
          ZoomedItem = obj;
          ZoomVisible = true;
          break;
      }
    }

    private async void DeleteItem(TokenDisplayItem obj)
    {
      IsBusy = true;
      try
      {
        // This must run before the delete, while TokenList still holds the item, so the policy and
        // PIN decision are computed over the remaining tokens.
        var removePin = await DoesPinRemoveRequired(obj).ConfigureAwait(false);
        var result = await _tokenSyncService.DeleteToken(obj.Token).ConfigureAwait(false);
        if (result)
        {
          if (removePin)
          {
            // When no remaining token needs the PIN, the stored hashed PIN and the key2 entries
            // are cleared, and the encryption service keeps its current key with key2 set to null.
            await _cacheDataService.SaveKeyValue(DbConstants.DnAppHashedPinKey, null, true).ConfigureAwait(false);
            await _cacheDataService.SaveKeyValue(DbConstants.DnAppMasterKey2, null, true).ConfigureAwait(false);
            await _cacheDataService.SaveKeyValue(DbConstants.DnAppBackupMasterKey2, null, true).ConfigureAwait(false);
            await _cacheDataService.SaveKeyValue(DbConstants.DnAppLoginEncryptCheckKey2, null, true).ConfigureAwait(false);
            _encryptionService.SetKey(_encryptionService.GetKey(), null);
          }
          await LoadDataAsync(false);
          PlatformService.BeginInvokeOnMainThread(() =>
          {
            EditVisible = false;
          });
        }
        else
        {
          ErrorMessage = TextProvider.GetValue("token_delete_failed");
        }
      }
      catch (Exception e)
      {
        LoggerService.Error("DeleteItem", e);
        ErrorMessage = TextProvider.GetValue("token_delete_failed");
      }
      finally
      {
        // IsBusy is reset on the main thread on every path, including failure and exceptions.
        PlatformService.BeginInvokeOnMainThread(() =>
        {
          IsBusy = false;
        });
      }
    }

    /// <summary>
    /// Builds the token list, excluding itemToDelete by Id when given, and merges its policies
    /// through PinHelper. It stores the result as JSON under ActivePolicyKey, applies it to
    /// PlatformService and restarts the interaction timer. It returns true only when no remaining
    /// token has TkAuth &gt; 0, the login type is LoginTypeNone and a hashed PIN is stored. For
    /// example, two remaining tokens with TkAuth 0 plus a stored PIN give true.
    /// </summary>
    private async Task<bool> DoesPinRemoveRequired(TokenDisplayItem itemToDelete)
    {
      var mergedPolicy = PinHelper.DnGetMergePolicy(itemToDelete == null ? TokenList.Where(i => i.Token != null).Select(i => i.Token).ToList() : TokenList.Where(i => i.Token != null && i.Token.Id != itemToDelete.Token.Id).Select(i => i.Token).ToList());
      await _localDatabaseService.AddKeyValuePair(DbConstants.ActivePolicyKey, JsonConvert.SerializeObject(mergedPolicy), 0, false).ConfigureAwait(false);
      PlatformService.ActivePolicy = mergedPolicy;
      PlatformService.SetAppInteractionEventAndTimer();
      bool removePin = false;
      if (!((itemToDelete == null && TokenList.Any(i => i.Token != null && i.Token.TkAuth > 0)) ||
        (itemToDelete != null && TokenList.Any(i => i.Token != null && i.Token.Id != itemToDelete.Token.Id && i.Token.TkAuth > 0))))
      {
        var pinValue = await _cacheDataService.GetAppHashedPin().ConfigureAwait(false);
        if (await _cacheDataService.GetAppLoginType().ConfigureAwait(false) == DbConstants.LoginTypeNone && !string.IsNullOrEmpty(pinValue))
        {
          removePin = true;
        }
      }
      return removePin;
    }

    private async void UpdateItem(TokenDisplayItem obj)
    {
      IsBusy = true;
      try
      {
        // The sync flag and name-change timestamp are set on the token before saving, so the edit
        // is queued for sync.
        obj.Token.WaitingForSync = true;
        obj.Token.LastNameDataUpdatedTime = DateTimeOffset.UtcNow.Ticks;
        var result = await _cacheDataService.EditTokenNameData(obj.Token).ConfigureAwait(true);
        // On success the list is reloaded and the edit panel closed. On failure the panel stays
        // open and an error message is shown.
        if (result)
        {
          await LoadDataAsync(false);
          PlatformService.BeginInvokeOnMainThread(() =>
          {
            EditVisible = false;
          });
        }
        else
        {
          ErrorMessage = TextProvider.GetValue("token_update_failed");
        }
      }
      catch (Exception e)
      {
        LoggerService.Error("UpdateItem", e);
        ErrorMessage = TextProvider.GetValue("token_update_failed");
      }
      finally
      {
        PlatformService.BeginInvokeOnMainThread(() =>
        {
          IsBusy = false;
        });
      }
    }

    /// <summary>
    /// Stores the current AppUiSettings as JSON under UIStyleKey. Errors are swallowed, so the
    /// toolbar still navigates even if saving fails.
    /// </summary>
    private async Task SaveUIStyle()
    {
      try
      {
        await _localDatabaseService.AddKeyValuePair(DbConstants.UIStyleKey, JsonConvert.SerializeObject(PlatformService.AppUiSettings), 0, false).ConfigureAwait(true);
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Refreshes the push token, then loads remote tokens using PinVerify as the PIN prompt. When
    /// the completion reports no network call is allowed, the online check is marked done and both
    /// waiting token lists are cleared. On success and on exceptions alike, LoadData runs on the
    /// main thread. On an exception the pending timely sync is also cleared first.
    /// </summary>
    private async void LoadRemoteTokenAsync()
    {
      try
      {
        await _tokenSyncService.CheckAndUpdatePushToken().ConfigureAwait(true);
        await _tokenSyncService.LoadTokens(PinVerify, (vm, arg) =>
        {
        }, (items, time, okForNetworkCall) =>
        {
          if (!okForNetworkCall)
          {
            PlatformService.OnlineLoginCheckForHomeDone = true;
            PlatformService.RemoteTokenListWaitingForPinUpdate = null;
            PlatformService.LocalTokenListWaitingForPin = null;
          }
          PlatformService.BeginInvokeOnMainThread(() =>
          {
            LoadData();
          });
        }, true).ConfigureAwait(true);
      }
      catch (Exception e)
      {
        LoggerService.Error("SyncTokensLoad", e);
        _cacheDataService.SetIsPendingTimelySync(false);
        PlatformService.RemoteTokenListWaitingForPinUpdate = null;
        PlatformService.LocalTokenListWaitingForPin = null;
        PlatformService.BeginInvokeOnMainThread(() =>
        {
          LoadData();
        });
      }
    }

    /// <summary>
    /// Shows the PIN unlock view when a callback is set, then opens a timed PIN prompt with no
    /// token. Cancelling marks the online check done and clears both waiting token lists. Either
    /// outcome reloads through LoadData on the main thread.
    /// </summary>
    private void PinVerify()
    {
      if (PinUnlockViewShowCallback != null)
      {
        PlatformService.BeginInvokeOnMainThread(() =>
        {
          PinUnlockViewShowCallback();
        });
      }
      PlatformService.BeginInvokeOnMainThread(() =>
      {
        PinVerifyViewModel.DisplayAndVerifyPin(true, false, null, (model, cancel) =>
        {
          if (cancel)
          {
            PlatformService.OnlineLoginCheckForHomeDone = true;
            PlatformService.RemoteTokenListWaitingForPinUpdate = null;
            PlatformService.LocalTokenListWaitingForPin = null;
          }
          PlatformService.BeginInvokeOnMainThread(() =>
          {
            LoadData();
          });
        });
      });
    }
  }
}
