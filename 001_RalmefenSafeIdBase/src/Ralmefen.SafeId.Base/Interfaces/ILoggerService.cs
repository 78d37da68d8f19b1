/*
 * Declares a logger with one method per severity, each taking a key and a message. Info adds an
 * integer level, Error also accepts an exception, and DirectoryPath exposes a directory location.
 */
namespace Ralmefen.SafeId.Base.Interfaces
{
    public interface ILoggerService
    {
        void Debug(string key, string message);
        void Error(string key, string message);
        void Error(string key, System.Exception exception); 
        void Failure(string key, string message);
        void Info(int level, string key, string message);
        void Success(string key, string message);
        void Warn(string key, string message);
        string DirectoryPath { get; }
    }
}
