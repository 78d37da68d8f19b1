/*
 * Declares key-based text lookup that follows an asynchronous Setup for a language.
 */
using System.Threading.Tasks;

namespace Ralmefen.SafeId.Base.Interfaces
{
    public interface ITextService
    {
       Task Setup(string language, bool isFull = false);
			string GetText(string key);
    }
}
