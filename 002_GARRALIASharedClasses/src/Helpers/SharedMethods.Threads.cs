/*
 * Starts named threads and can record them in a list the caller owns, so the caller can track them
 * later. The list-taking parameterized overload delegates to the named overload and adds the
 * thread only after it has started.
 */
using System.Collections.Generic;
using System.Threading;

namespace GARRALIA.SharedClasses.Helpers
{
    public static partial class SharedMethods
    {
        /// <summary>
        /// Starts a named thread and adds it to the caller's list of running threads.
        /// </summary>
        public static Thread StartThread(ThreadStart start, bool isBackground, ref List<Thread> threads, string threadName)
        {
            Thread thread = new Thread(start) { IsBackground = isBackground, Name = threadName };
            // The thread is added before Start, so the list already holds it when it begins
            // running; a null list throws before any thread starts.
            threads.Add(thread);
            thread.Start();
            return thread;
        }

        public static Thread StartParameterizedThread(ParameterizedThreadStart start, object parameter, ref List<Thread> threads)
        {
            Thread thread = StartParameterizedThread(start, parameter, null);
            threads.Add(thread);
            return thread;
        }

        public static Thread StartParameterizedThread(ParameterizedThreadStart start, object parameter, string threadName)
        {
            // This is always a background thread, so it does not keep the process alive at exit.
            Thread thread = new Thread(start) { IsBackground = true, Name = threadName };
            thread.Start(parameter);
            return thread;
        }
    }
}
