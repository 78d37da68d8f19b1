using System.Collections.Generic;
using System.Windows.Input;
using Ralmefen.SafeId.Base.Database;
using Ralmefen.SafeId.Base.Helpers;
using Ralmefen.SafeId.Base.Interfaces;
using Ralmefen.SafeId.Base.Models;
using Ralmefen.SafeId.Base.Utils;
using Newtonsoft.Json;

namespace Ralmefen.SafeId.Base.ViewModels
{
    public class HelpSafeIdViewModel : HomeNavBaseViewModel
    {
        private readonly IFileReaderService _fileReaderService;
        private List<TutorialItem> _tutorialItems;
        private int _currentIndex;
        public HelpSafeIdViewModel(ILoggerService loggerService,ILocalDatabaseService localDatabaseService, IEncryptionService encryptionService,
            IFileReaderService fileReaderService, IPlatformService platformService)
            : base(loggerService, platformService, "HelpSafeIdVM")
        {
            _fileReaderService = fileReaderService;
            ShowStartPage = string.IsNullOrEmpty(encryptionService.GetKey());

            OpenLoginPageCommand = new ActionCommand(async () =>
            {
                // Set completed firsttime flag
                await localDatabaseService.AddKeyValuePair(DbConstants.TutorialsCompleted, "true");
                platformService.NavigateToOnUI(typeof(LoginAppViewModel));
            });
            NextCommand = new ActionCommand(() =>
            {
                _currentIndex++;
                if (_currentIndex >= _tutorialItems.Count)
                {
                    _currentIndex = _tutorialItems.Count - 1;
                    return;
                }

                UpdateDisplayItems();
            });

            PreviousCommand = new ActionCommand(() =>
            {
                _currentIndex--;
                if (_currentIndex < 0)
                {
                    _currentIndex = 0;
                    return;
                }

                UpdateDisplayItems();
            });
        }

        public List<TutorialItem> TutorialItems => _tutorialItems;

        public bool ShowStartPage { get; private set; }

        public ICommand OpenLoginPageCommand { get; private set; }
        public ICommand NextCommand { get; private set; }
        public ICommand PreviousCommand { get; private set; }

        public string CurrentTitle { get; set; }

        public string CurrentMessage { get; set; }

        public string CurrentImage { get; set; }

        public bool IsNotEndItem { get; set; }

        public bool StartSafeIdButtonVisible { get; set; }

        public bool IsNotFirstItem => _currentIndex != 0;

        public int CurrentStep => _currentIndex + 1;

        public int TotalSteps => _tutorialItems?.Count ?? 0;

        public void UpdateDisplayItems()
        {
            CurrentTitle = _tutorialItems[_currentIndex].Title;
            CurrentMessage = _tutorialItems[_currentIndex].Description;
            CurrentImage = _tutorialItems[_currentIndex].Image;
            IsNotEndItem = _currentIndex < _tutorialItems.Count - 1;
            StartSafeIdButtonVisible = _tutorialItems[_currentIndex].IsEndItem;
            OnPropertyChanged("CurrentTitle");
            OnPropertyChanged("CurrentMessage");
            OnPropertyChanged("CurrentImage");
            OnPropertyChanged("IsNotEndItem");
            OnPropertyChanged("IsNotFirstItem");
            OnPropertyChanged("CurrentStep");
            OnPropertyChanged("StartSafeIdButtonVisible");
        }

        public async void ItemSelected(TutorialItem tutorialItem)
        {
            await PlatformService.NavigateToAsync(typeof(HelpDetailViewModel), tutorialItem);
        }

        protected override async System.Threading.Tasks.Task<bool> LoadDataAsync(bool force = false)
        {
            var jsonText = await _fileReaderService.GetTextFromFile("help_items." + PlatformService.CurrentLanguage + ".json").ConfigureAwait(false);
            if(string.IsNullOrEmpty(jsonText))
            {
                jsonText = await _fileReaderService.GetTextFromFile("help_items.en.json").ConfigureAwait(false);
            }
            if (string.IsNullOrEmpty(jsonText))
            {
                return true;
            }

            try
            {
                var tutorialItems = JsonConvert.DeserializeObject<List<TutorialItem>>(jsonText);

                if (tutorialItems.Count == 0)
                {
                    return true;
                }

                for (var i = 0; i < tutorialItems.Count; i++)
                {
                    tutorialItems[i].Index = i;
                    tutorialItems[i].Image = BaseImageHelper.GetPlatformImage(PlatformService, tutorialItems[i].Image);
                }

                _tutorialItems = tutorialItems;
            }
            catch (System.Exception)
            {
                return true;
            }
            
            PlatformService.BeginInvokeOnMainThread(() =>
            {
                OnPropertyChanged("TutorialItems");
            });
            return true;
        }
    }
}
