// Stand-in for the BepInEx loader: log sources, written to the console and BepInEx/LogOutput.log.
using System.Collections.Generic;
using System.IO;

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName { get; }

        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public void LogError(object data) { Write("Error", data); }
        public void LogWarning(object data) { Write("Warning", data); }
        public void LogMessage(object data) { Write("Message", data); }
        public void LogInfo(object data) { Write("Info", data); }
        public void LogDebug(object data) { Write("Debug", data); }

        /// <summary>
        /// Goes straight to the shared Logger at every level, Debug included. BepInEx instead hands
        /// log events to its listeners, which filter them by their configured levels.
        /// </summary>
        private void Write(string level, object data)
        {
            Logger.Write($"[{level,-7}:{SourceName}] {data}");
        }
    }

    // The stand-in's log: every line written since the start (or the last ClearLines), and the log file.
    public static class Logger
    {
        private static readonly List<string> _lines = new List<string>();
        private static StreamWriter _file;

        public static IReadOnlyList<string> Lines
        {
            get { lock (_lines) { return _lines.ToArray(); } }
        }

        public static void ClearLines()
        {
            lock (_lines)
            {
                _lines.Clear();
            }
        }

        internal static void Start(string path)
        {
            lock (_lines)
            {
                _file?.Dispose();
                _file = new StreamWriter(new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.ReadWrite)) { AutoFlush = true };
            }
        }

        internal static void Write(string line)
        {
            lock (_lines)
            {
                _lines.Add(line);
                System.Console.WriteLine(line);
                _file?.WriteLine(line);
            }
        }
    }
}
