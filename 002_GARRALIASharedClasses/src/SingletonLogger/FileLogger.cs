using System;
using System.Diagnostics;
using System.IO;

namespace SingletonLogger.Logger
{
    /// <summary>
    /// Appends each message to one file a day in the given folder, which it creates.
    /// </summary>
    public class FileLogger : ILogObserver
    {
        private readonly string m_folder;
        private readonly object m_lock = new object();

        public FileLogger(string folder)
        {
            m_folder = folder;
            Directory.CreateDirectory(m_folder);
        }

        public string p_FileName
        {
            get { return Path.Combine(m_folder, "Log_" + DateTime.Now.ToString("yyyyMMdd") + ".txt"); }
        }

        public void LogMsg(string msg, Log.Level level)
        {
            lock (m_lock)
                File.AppendAllText(p_FileName, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + level + " " + msg + System.Environment.NewLine);
        }

        public void Terminate()
        {
        }
    }

    /// <summary>
    /// Writes each message to the debug output.
    /// </summary>
    public class DebugLogger : ILogObserver
    {
        public void LogMsg(string msg, Log.Level level)
        {
            Debug.WriteLine(level + " " + msg);
        }

        public void Terminate()
        {
        }
    }
}
