using Ralmefen.SafeId.Base.Interfaces;
using Ralmefen.SafeId.Base.Models;
using System;
using System.IO;

namespace Ralmefen.SafeId.Authenticator.Mc.Services
{
    public class MacLoggerService : ILoggerService
    {
        private const string LogFileName = "safeid.log";
        private readonly object _fileLock = new object();

        public MacLoggerService()
        {
            DirectoryPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "SafeID", "Logs");
        }

        public string DirectoryPath { get; }

        public void Debug(string key, string message)
        {
            Write(LogType.Debug, key, message);
        }

        public void Error(string key, string message)
        {
            Write(LogType.Error, key, message);
        }

        public void Error(string key, Exception exception)
        {
            Write(LogType.Error, key, exception?.ToString());
        }

        public void Failure(string key, string message)
        {
            Write(LogType.Failure, key, message);
        }

        public void Info(int level, string key, string message)
        {
            Write(LogType.Information, key, $"({level}) {message}");
        }

        public void Success(string key, string message)
        {
            Write(LogType.Success, key, message);
        }

        public void Warn(string key, string message)
        {
            Write(LogType.Warning, key, message);
        }

        private void Write(LogType logType, string key, string message)
        {
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{logType}] {key}: {message}";
            Console.WriteLine(line);
            try
            {
                lock (_fileLock)
                {
                    Directory.CreateDirectory(DirectoryPath);
                    File.AppendAllText(Path.Combine(DirectoryPath, LogFileName), line + Environment.NewLine);
                }
            }
            catch (Exception)
            {
                // the console line above is all we can give when the log folder cannot be written
            }
        }
    }
}
