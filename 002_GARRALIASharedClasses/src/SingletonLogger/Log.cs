using System.Collections.Generic;

namespace SingletonLogger.Logger
{
    /// <summary>
    /// Receives every message logged through Log.Instance.
    /// </summary>
    public interface ILogObserver
    {
        void LogMsg(string msg, Log.Level level);
        void Terminate();
    }

    /// <summary>
    /// Process-wide logger: hands each message to the registered observers in turn.
    /// </summary>
    public sealed class Log
    {
        /// <summary>
        /// Severity. Each spelling the callers use is its own value, so the log shows it as written.
        /// </summary>
        public enum Level
        {
            DEBUG, FLOW,
            INFO, info, Info, Information,
            WARN, Warn, warning, Warning,
            ERR, ERROR, error, Error
        }

        private static readonly Log m_instance = new Log();
        private readonly List<ILogObserver> m_observers = new List<ILogObserver>();

        private Log()
        {
        }

        public static Log Instance
        {
            get { return m_instance; }
        }

        public void RegisterObserver(ILogObserver observer)
        {
            lock (m_observers)
                m_observers.Add(observer);
        }

        public void LogMsg(string msg, Level level)
        {
            ILogObserver[] observers;
            lock (m_observers)
                observers = m_observers.ToArray();
            foreach (ILogObserver observer in observers)
                observer.LogMsg(msg, level);
        }

        /// <summary>
        /// Ends every observer and removes them; later messages go nowhere.
        /// </summary>
        public void Terminate()
        {
            ILogObserver[] observers;
            lock (m_observers)
            {
                observers = m_observers.ToArray();
                m_observers.Clear();
            }
            foreach (ILogObserver observer in observers)
                observer.Terminate();
        }
    }
}
