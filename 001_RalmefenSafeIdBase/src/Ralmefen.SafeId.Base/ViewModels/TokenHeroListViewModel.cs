/*
 * Token list view model that lets the host know each time a load has finished. It runs the shared
 * token-list load, then queues the callback on the main thread.
 */
using System.Threading.Tasks;
using Ralmefen.SafeId.Base.Interfaces;

namespace Ralmefen.SafeId.Base.ViewModels
{
  public class TokenHeroListViewModel : TokenListViewModel
  {
    public TokenHeroListViewModel(ILoggerService loggerService, IPlatformService platformService, ILocalDatabaseService localDatabaseService, IEncryptionService encryptionService, IFileReaderService fileReaderService, IDeviceService deviceService, ITokenSyncService tokenSyncService, ICacheDataService cacheDataService, PinVerifyViewModel pinVerifyViewModel) : base(loggerService, platformService, localDatabaseService, encryptionService, fileReaderService, deviceService, tokenSyncService, cacheDataService, pinVerifyViewModel)
    {
    }

    /// <summary>
    /// Invoked on the main thread after each load completes. A null value is skipped.
    /// </summary>
    public System.Action DataLoadedCallback { get; set; }

    protected override async Task<bool> LoadDataAsync(bool force = false)
    {
      // The callback is queued regardless of whether the base load navigated away or built the
      // list.
      bool loadDone = await base.LoadDataAsync();
      PlatformService.BeginInvokeOnMainThread(() =>
      {
        DataLoadedCallback?.Invoke();
      });
      return loadDone;
    }
  }
}
