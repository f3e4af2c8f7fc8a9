/*
 * Appends timestamped lines, tagged with the logger's name, to a text file, and does nothing when
 * the path is null. Every overload formats its input and ends in Log(string), which holds a named
 * system mutex while it opens, writes and closes the file, so processes that use the same mutex
 * name do not interleave lines.
 */
using System;
using System.IO;
using System.Threading;

namespace CalbeVio.Log{
    class TxtFileLoger
    {
        readonly string name;
        readonly string logpath;

        public TxtFileLoger(string name, string logpath)
        {
            this.name = name;
            this.logpath = logpath;
        }

        /// <summary>
        /// The mutex is named, so it is shared across processes on the machine; it is also static,
        /// so every logger in this process waits on the same one.
        /// </summary>
        static readonly Mutex mutex = new Mutex(false, "Mutex for NorreZo cmdlet logger");

        public void Log(string msg)
        {
            if (logpath == null)
            {
                return;
            }
            try
            {
                mutex.WaitOne();

                using (StreamWriter writer = File.AppendText(logpath))
                {
                    try
                    {
                        // A line reads date, space, time, " [", name, "] - ", message; for
                        // example, the name Setup gives "<date> <time> [Setup] - <message>".
                        writer.Write(DateTime.Now.ToShortDateString());
                        writer.Write(' ');
                        writer.Write(DateTime.Now.ToLongTimeString());
                        writer.Write(" [");
                        writer.Write(name);
                        writer.Write("] - ");
                        writer.WriteLine(msg);
                        writer.Flush();
                    }
                    finally
                    {
                        writer.Close();
                    }
                }
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }

        public void Log(string format, params object[] parameters)
        {
            string msg = string.Format(format, parameters);
            Log(msg);
        }

        /// <summary>
        /// Writes the message first, then the full exception text as a second entry, and each entry
        /// gets its own timestamp and its own turn on the mutex.
        /// </summary>
        public void Log(Exception e, string message)
        {
            Log(message);
            Log(e.ToString());
        }

        public void Log(Exception e, string format, params object[] parameters)
        {
            string message = string.Format(format, parameters);
            Log(e, message);
        }
    }
}
