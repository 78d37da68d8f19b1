/*
 * Declares asynchronous text reading from a path and a getter for the base file path.
 */
using System.Threading.Tasks;

namespace Ralmefen.SafeId.Base.Interfaces
{
    public interface IFileReaderService
    {
        Task<string> GetTextFromFile(string path);
        string GetBaseFilePath();
    }
}
