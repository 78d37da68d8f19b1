using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Ralmefen.SafeId.Base.Interfaces;

namespace Ralmefen.SafeId.Base.Services
{
    public class TextService : ITextService
    {
        private const string DefaultLanguage = "en";

        private readonly IFileReaderService _fileReaderService;
        private Dictionary<string, string> _texts = new Dictionary<string, string>();

        public TextService(IFileReaderService fileReaderService)
        {
            _fileReaderService = fileReaderService;
        }

        // Loads strings.<language>.json (a flat JSON object key -> text), English when there is none for the language.
        // With isFull the English texts also stand in for the keys the language table lacks.
        public async Task Setup(string language, bool isFull = false)
        {
            var texts = await LoadTexts(language).ConfigureAwait(false);

            if (texts == null)
            {
                texts = await LoadTexts(DefaultLanguage).ConfigureAwait(false) ?? new Dictionary<string, string>();
            }
            else if (isFull && language != DefaultLanguage)
            {
                var defaultTexts = await LoadTexts(DefaultLanguage).ConfigureAwait(false);
                if (defaultTexts != null)
                {
                    foreach (var text in defaultTexts)
                    {
                        if (!texts.ContainsKey(text.Key))
                        {
                            texts[text.Key] = text.Value;
                        }
                    }
                }
            }

            _texts = texts;
        }

        // The key itself when the table has no text for it.
        public string GetText(string key)
        {
            if (key != null && _texts.TryGetValue(key, out var text))
            {
                return text;
            }

            return key;
        }

        private async Task<Dictionary<string, string>> LoadTexts(string language)
        {
            var jsonText = await _fileReaderService.GetTextFromFile("strings." + language + ".json").ConfigureAwait(false);
            if (string.IsNullOrEmpty(jsonText))
            {
                return null;
            }

            return JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonText);
        }
    }
}
