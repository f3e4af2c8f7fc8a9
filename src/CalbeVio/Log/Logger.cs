/*
 * Formats log messages for four severities and hands each one, with an EventLogEntryType, to
 * WriteEntry. GetInstance builds a Logger per type, and each carries a prefix made of the type's
 * full name, its VersionAttribute revision and its assembly file version. The enable flags, the
 * job id and the id-to-entity cache are static, so every instance shares them. Each level method
 * checks its flag, formats its arguments and any exception, then passes the text to a per-level
 * Internal method that puts the prefix in front. Log looks a message id up in the cache and routes
 * the result to one of those Internal methods.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Security.Permissions;
using System.Security.Policy;

using System.Diagnostics.CodeAnalysis;

namespace CalbeVio.Log
{
    /// <summary>
    /// Value type of the message cache read by LogInternal: Message is a composite format string
    /// filled with the Log arguments, and Level is the severity used when Log is called without
    /// one.
    /// </summary>
    internal class LogEntity
    {
        public LogSeverity Level = LogSeverity.Info;
        public String Message = String.Empty;
        public int ParameterCount;
    }

    /// <summary>
    ///     提供Log输出。
    /// </summary>
    public class Logger
    {
        /// <summary>
        /// Chunk size that WriteEntry steps through when a message is longer than this.
        /// </summary>
        private const int MAX_MSG_LENGTH = 32766;
        private static  string mEventType;


        /// <summary>
        /// The four level flags are static, so SetLogLevel on any instance changes them for all
        /// loggers, and every constructor calls it.
        /// </summary>
        private static bool mIsDebug;

        private static bool mIsInfo;

        private static bool mIsWarn;

        private static bool mIsError;

        private static string mLogDir;

        /// <summary>
        /// Keyed by message id; LogInternal looks ids up here with TryGetValue and turns a missing
        /// id into a Warn message.
        /// </summary>
        private static Dictionary<string, LogEntity> mLogEntityCache;

        /// <summary>
        /// Shared job id; when it is not empty, WriteEntry puts it in brackets followed by a tab in
        /// front of every message from any instance.
        /// </summary>
        private static string mJobid;

        [SuppressMessage("FxCopCustomRules", "C100013:DoNotMissExceptionHandlingInCatchBlocks",
             Justification = "all exceptions in this method will be caught.")]
        static Logger()
        {
            mEventType = string.Empty;
            mLogDir = string.Empty;
            mJobid = string.Empty;
            mLogEntityCache = new Dictionary<string, LogEntity>();
        }

        public static void AppendStringOnEventLogSourceName(string appendString)
        {}

        /// <summary>
        /// Maps an integer to the LogSeverity with the same numeric value for Error, Warn and Info;
        /// any other value, out-of-range ones included, becomes Debug, so the result is one of the
        /// four levels.
        /// </summary>
        public static LogSeverity Int2Severity(int level)
        {
            LogSeverity severity;
            switch (level)
            {
                case (int) LogSeverity.Error:
                    severity = LogSeverity.Error;
                    break;
                case (int) LogSeverity.Warn:
                    severity = LogSeverity.Warn;
                    break;
                case (int) LogSeverity.Info:
                    severity = LogSeverity.Info;
                    break;
                default:
                    severity = LogSeverity.Debug;
                    break;
            }
            return severity;
        }


        /// <summary>
        ///     命名空间+版本号+dll版本号
        /// </summary>
        private readonly string mPrefix = "";

        /// <summary>
        /// GetPrefix sets this to the VersionAttribute text and leaves 0.0 when the type has none;
        /// field initializers run before the constructor body, so the default is already in place
        /// when GetPrefix runs.
        /// </summary>
        private string mVersion = "0.0";

        [SuppressMessage("FxCopCustomRules", "C100013:DoNotMissExceptionHandlingInCatchBlocks",
             Justification = "all exceptions in this method will be caught.")]
        private Logger(Type type)
        {
            // Turns all shared flags back on, which overrides any earlier setting for every
            // instance.
            SetLogLevel();
            // A failure while building the prefix, such as a null type, is swallowed and leaves
            // mPrefix empty, so construction does not fail on it.
            try
            {
                mPrefix = GetPrefix(type);
            }
            catch
            {}
        }

        /// <summary>
        /// Returns a new Logger on every call; nothing is cached per type, so each call repeats the
        /// reflection in GetPrefix.
        /// </summary>
        public static Logger GetInstance(Type type)
        {
            return new Logger(type);
        }

        [SuppressMessage("FxCopCustomRules", "C100013:DoNotMissExceptionHandlingInCatchBlocks",
             Justification = "all exceptions in this method will be caught.")]
        private string GetPrefix(Type type)
        {
            // 取得类型版本号
            object[] o = type.GetCustomAttributes(false);
            // GetCustomAttributes(false) ignores attributes inherited from base types, and the
            // loop keeps the first VersionAttribute it finds.
            foreach (object item in o)
            {
                if (item is VersionAttribute) // eg.: $Revision: 15184 $
                {
                    mVersion = item.ToString();
                    break;
                }
            }

            // 取得文件版本号
            string fileVersion = "";
            try
            {
                // Any failure while reading the file version leaves it empty instead of failing
                // the whole prefix.
                Assembly ass = Assembly.GetAssembly(type);
                fileVersion = FileVersionInfo.GetVersionInfo(ass.Location).FileVersion;
            }
            catch
            {
                fileVersion = "";
            }
            // Gives "FullName,revision,fileVersion", e.g. "CalbeVio.UnzippingD6AgentDataCab,0.0,"
            // when the type has no VersionAttribute and the file version can't be read.
            return string.Format("{0},{1},{2}", type.FullName, mVersion, fileVersion);
        }

        /// <summary>
        ///     设置LOG输出级别
        /// </summary>
        public void SetLogLevel()
        {
            // No parameter or setting is read, so all four flags are true once a Logger has been
            // built.
            mIsDebug = true;
            mIsInfo = true;
            mIsWarn = true;
            mIsError = true;
        }

        #region Write

        /// <summary>
        ///     写入一条Log
        /// </summary>
        /// <param name="msg">Log内容</param>
        /// <param name="type">Log类型(与调试相同)</param>
        [SuppressMessage("FxCopCustomRules", "C100013:DoNotMissExceptionHandlingInCatchBlocks",
             Justification = "all exceptions in this method will be caught.")]
        private void WriteEntry(string msg, EventLogEntryType type)
        {
            // Every exception in here is caught and dropped, but formatting that callers do before
            // this call is outside that guard.
            try
            {
                // Compared by value: an empty id adds nothing, while a null id set through
                // SetCurrentJobid is not equal to String.Empty and concatenates as "[]\t" in front
                // of the message.
                if (mJobid != String.Empty)
                {
                    msg = "[" + mJobid + "]\t" + msg;
                }

                // ( Length - 1 ) / MAX_MSG_LENGTH + 1 => 写入次数
                if (msg.Length > MAX_MSG_LENGTH)
                {
                    // Moves offset forward one MAX_MSG_LENGTH chunk at a time; temp is the size of
                    // the next chunk, capped at MAX_MSG_LENGTH, and the loop stops when nothing is
                    // left. For 70000 characters: offset 32766 gives temp 37234, capped to 32766;
                    // offset 65532 gives 4468; offset 98298 gives a negative temp and stops, which
                    // makes three chunks.
                    int temp = MAX_MSG_LENGTH;
                    int offset = 0;
                    while ((temp) > 0)
                    {
                        offset += MAX_MSG_LENGTH;
                        temp = msg.Length - offset;
                        if (temp > MAX_MSG_LENGTH)
                        {
                            temp = MAX_MSG_LENGTH;
                        }
                    }
                }
            }
            catch (Exception)
            {}
        }
        #endregion

        #region Debug

        /// <summary>
        /// Lets callers skip building costly arguments when the level is off; the flag is shared by
        /// all instances.
        /// </summary>
        public bool IsDebugEnabled
        {
            get { return mIsDebug; }
        }

        /// <summary>
        /// string.Format runs before WriteEntry's try block, so a format string whose placeholders
        /// don't match the parameters throws FormatException to the caller.
        /// </summary>
        public void Debug(string format, params object[] paramters)
        {
            if (mIsDebug)
            {
                DebugInternal(string.Format(format, paramters));
            }
        }

        public void Debug(string msg)
        {
            if (mIsDebug)
            {
                DebugInternal(msg);
            }
        }

        public void Debug(Exception e, string format, params object[] parameters)
        {
            if (mIsDebug)
            {
                // The exception goes in through its ToString, which holds its type, message and
                // stack trace, on the line after the text.
                DebugInternal(string.Format("{0}\r\n{1}", string.Format(format, parameters), e));
            }
        }

        public void Debug(Exception e, string msg)
        {
            if (mIsDebug)
            {
                DebugInternal(string.Format("{0}\r\n{1}", msg, e));
            }
        }

        private void DebugInternal(string msg)
        {
            // Unlike the other levels, Debug joins prefix and text with a bare \n and marks the
            // text with DEBUG:, and it uses the Information entry type, so that marker is what
            // sets it apart from Info.
            WriteEntry(string.Format("{0}\nDEBUG:{1}", mPrefix, msg), EventLogEntryType.Information);
        }

        #endregion

        #region Info

        public bool IsInfoEnabled
        {
            get { return mIsInfo; }
        }

        public void Info(string format, params object[] parameters)
        {
            if (mIsInfo)
            {
                InfoInternal(string.Format(format, parameters));
            }
        }

        public void Info(string msg)
        {
            if (mIsInfo)
            {
                InfoInternal(msg);
            }
        }

        public void Info(Exception e, string format, params object[] parameters)
        {
            if (mIsInfo)
            {
                InfoInternal(string.Format("{0}\r\n{1}", string.Format(format, parameters), e));
            }
        }

        public void Info(Exception e, string msg)
        {
            if (mIsInfo)
            {
                InfoInternal(string.Format("{0}\r\n{1}", msg, e));
            }
        }

        private void InfoInternal(string msg)
        {
            WriteEntry(string.Format("{0}\r\n{1}", mPrefix, msg), EventLogEntryType.Information);
        }

        #endregion

        #region Warn

        public bool IsWarnEnabled
        {
            get { return mIsWarn; }
        }

        public void Warn(string format, params object[] parameters)
        {
            if (mIsWarn)
            {
                WarnInternal(string.Format(format, parameters));
            }
        }

        public void Warn(string msg)
        {
            if (mIsWarn)
            {
                WarnInternal(msg);
            }
        }

        public void Warn(Exception e, string format, params object[] parameters)
        {
            if (mIsWarn)
            {
                WarnInternal(string.Format("{0}\r\n{1}", string.Format(format, parameters), e));
            }
        }

        public void Warn(Exception e, string msg)
        {
            if (mIsWarn)
            {
                WarnInternal(string.Format("{0}\r\n{1}", msg, e));
            }
        }

        private void WarnInternal(string msg)
        {
            WriteEntry(string.Format("{0}\r\n{1}", mPrefix, msg), EventLogEntryType.Warning);
        }

        #endregion

        #region Error

        public bool IsErrorEnabled
        {
            get { return mIsError; }
        }

        public void Error(string format, params object[] parameters)
        {
            if (mIsError)
            {
                ErrorInternal(string.Format(format, parameters));
            }
        }

        public void Error(string msg)
        {
            if (mIsError)
            {
                ErrorInternal(msg);
            }
        }

        public void Error(Exception e, string format, params object[] parameters)
        {
            if (mIsError)
            {
                ErrorInternal(string.Format("{0}\r\n{1}", string.Format(format, parameters), e));
            }
        }

        public void Error(Exception e, string msg)
        {
            if (mIsError)
            {
                ErrorInternal(string.Format("{0}\r\n{1}", msg, e));
            }
        }

        private void ErrorInternal(string msg)
        {
            WriteEntry(string.Format("{0}\r\n{1}", mPrefix, msg), EventLogEntryType.Error);
        }

        #endregion

        /// <summary>
        /// Logs the cached message for formatStrId at the severity given here and ignores the
        /// cached Level.
        /// </summary>
        public void Log(LogSeverity severity, string formatStrId, params object[] args)
        {
            LogInternal(false, severity, formatStrId, args);
        }

        public void Log(string formatStrId, params object[] args)
        {
            // The Info passed here is always replaced: a found entry supplies its own Level, and a
            // missing one is turned into Warn.
            LogInternal(true, LogSeverity.Info, formatStrId, args);
        }

        private void LogInternal(bool useLogFileLevel, LogSeverity severity, string formatStrId, params object[] args)
        {
            LogEntity item = null;
            string msg;
            try
            {
                // TryGetValue throws ArgumentNullException for a null id, and string.Format throws
                // when the cached format and args don't match; both end in the catch below as an
                // Illegal log id warning. Example: a cached Message "Copied {0}" with id E01 and
                // argument x gives "[E01]\r\nCopied x".
                if (mLogEntityCache.TryGetValue(formatStrId, out item))
                {
                    msg = string.Format("[{0}]\r\n{1}", formatStrId, string.Format(item.Message, args));
                }
                else
                {
                    // An unknown id is still logged, as a Warn that names the id, and clearing
                    // useLogFileLevel keeps that forced Warn.
                    msg = string.Format("Cannot find log id '{0}'", formatStrId);
                    severity = LogSeverity.Warn;
                    useLogFileLevel = false;
                }
            }
            catch (Exception e)
            {
                msg = string.Format("Illegal log id '{0}'\r\n{1}", formatStrId, e);
                severity = LogSeverity.Warn;
                useLogFileLevel = false;
            }

            // Uses the entry's own Level only when the caller gave no severity and the lookup
            // worked.
            if (useLogFileLevel)
            {
                if (item != null)
                {
                    severity = item.Level;
                }
                else
                {
                    severity = LogSeverity.Info;
                }
            }

            // A severity outside the four named values matches no case, and nothing is written.
            switch (severity)
            {
                case LogSeverity.Error:
                    ErrorInternal(msg);
                    break;
                case LogSeverity.Warn:
                    WarnInternal(msg);
                    break;
                case LogSeverity.Info:
                    InfoInternal(msg);
                    break;
                case LogSeverity.Debug:
                    DebugInternal(msg);
                    break;
            }
        }

        /// <summary>
        /// The field is static, so the id tags later messages from every Logger instance until it
        /// is changed; an empty string turns the tag off.
        /// </summary>
        public void SetCurrentJobid(string jobid)
        {
            mJobid = jobid;
        }
    }
}
