/*
 * Appends timestamped lines to a file in the program's settings folder; the shared Memory instance
 * writes to memory.log.
 */
using System;
using System.IO;

namespace belreren.Classes
{
    public class LogClass
    {
        public static readonly LogClass Memory = new LogClass("memory.log");
        private readonly string _path;

        public LogClass(string fileName)
        {
            Directory.CreateDirectory(ConfigManager.Folder);
            _path = Path.Combine(ConfigManager.Folder, fileName);
        }

        /// <summary>Appends a timestamped line to the log file and returns it.</summary>
        public string Write(string text)
        {
            var line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + text;
            // Locking the instance serializes appends made through it from several threads.
            lock (this)
            {
                File.AppendAllText(_path, line + Environment.NewLine);
            }

            return line;
        }
    }
}
