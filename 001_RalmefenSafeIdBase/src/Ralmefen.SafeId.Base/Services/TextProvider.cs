using System.Threading.Tasks;
using Ralmefen.SafeId.Base.Interfaces;

namespace Ralmefen.SafeId.Base.Services
{
    public static class TextProvider
    {
        private static ITextService _textService;

        public static async Task Setup(ITextService textService, string language, bool isFull)
        {
            _textService = textService;
            await _textService.Setup(language, isFull).ConfigureAwait(false);
        }

        // The key itself until Setup has been called.
        public static string GetValue(string key)
        {
            if (_textService == null)
            {
                return key;
            }

            return _textService.GetText(key);
        }
    }
}
