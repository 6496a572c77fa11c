// Stand-in for the maker's Sellaza.Log library: a logger per type that appends plain lines to one
// log file.
using System;
using System.IO;

namespace Sellaza.Log
{
    public interface ILog
    {
        void Trace(string format, params object[] args);
        void Debug(string format, params object[] args);
        void Info(string format, params object[] args);
        void Error(string format, params object[] args);
    }

    public static class LogManager
    {
        private static readonly object Lock = new object();

        /// <summary>
        /// The file every logger appends to; its folder is created on the first line.
        /// </summary>
        public static string LogFilePath { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Sellaza", "logs", "PB_Menu.log");

        public static ILog GetLog(Type type)
        {
            return new Logger(type.Name);
        }

        internal static void Write(string level, string logger, string format, object[] args)
        {
            var message = args == null || args.Length == 0 ? format : string.Format(format, args);
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level,-5} {logger}: {message}";
            lock (Lock)
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(LogFilePath));
                    File.AppendAllText(LogFilePath, line + Environment.NewLine);
                }
                catch (IOException)
                {
                    Console.Error.WriteLine(line);
                }
            }
        }

        private class Logger : ILog
        {
            private readonly string _name;

            public Logger(string name)
            {
                _name = name;
            }

            public void Trace(string format, params object[] args) => Write("TRACE", _name, format, args);
            public void Debug(string format, params object[] args) => Write("DEBUG", _name, format, args);
            public void Info(string format, params object[] args) => Write("INFO", _name, format, args);
            public void Error(string format, params object[] args) => Write("ERROR", _name, format, args);
        }
    }
}
