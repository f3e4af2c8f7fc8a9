/*
 * Holds the settings for one run as a mutable bag of properties: a start type, a list of files to
 * copy, local paths, a remote host with credentials, a message endpoint, a command line and a
 * remote temp path. Each public property reads and writes its own private field with no checks, so
 * callers can fill and read it in any order. Most string fields start as string.Empty, while the
 * passphrase starts as null and the port as 0.
 */
using System.Collections.Generic;

namespace CalbeVio
{
    public class Argument
    {
        #region 字段

        private CommandType _startType; //指输入命令的类型
        private int _messagePort;

        /// <summary>
        /// Unlike the other string fields, which are set to string.Empty further down, this one
        /// starts as null, so a caller testing for an unset passphrase has to allow for null.
        /// </summary>
        private string _passphrase;

        #endregion
        #region 属性

        #region 公有属性

        public CommandType startType
        {
            get { return _startType; }
            set { _startType = value; }
        }

        /// <summary>
        /// The backing list starts empty, so callers can Add to it without creating one first; the
        /// setter accepts any list, including null, which replaces that default.
        /// </summary>
        public List<CopiedFile> copyedFiles
        {
            get { return _copyedFiles; }
            set { _copyedFiles = value; }
        }

        public string checkEnvironmentFile
        {
            get { return _checkEnvironmentFile; }
            set { _checkEnvironmentFile = value; }
        }

        public string packagePath
        {
            get { return _packagePath; }
            set { _packagePath = value; }
        }

        public string answerFilePath
        {
            get { return _answerFilePath; }
            set { _answerFilePath = value; }
        }

        public string remoteHost
        {
            get { return _remoteHost; }
            set { _remoteHost = value; }
        }

        public string remoteIP
        {
            get { return _remoteIP; }
            set { _remoteIP = value; }
        }

        public string userName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        public string password
        {
            get { return _password; }
            set { _password = value; }
        }

        public string messageIP
        {
            get { return _messageIP; }
            set { _messageIP = value; }
        }

        /// <summary>
        /// Defaults to 0 and is stored without any range check.
        /// </summary>
        public int messagePort
        {
            get { return _messagePort; }
            set { _messagePort = value; }
        }

        public string passphrase
        {
            get { return _passphrase; }
            set { _passphrase = value; }
        }

        public string commandLine
        {
            get { return _commandLine; }
            set { _commandLine = value; }
        }

        public string remoteTempPath
        {
            get { return _remoteTempPath; }
            set { _remoteTempPath = value; }
        }

        #endregion
        #region 非公有属性

        /// <summary>
        /// These fields are declared after the properties that use them, but field initializers run
        /// before any constructor body, so a getter returns null only after a setter has assigned
        /// null.
        /// </summary>
        private List<CopiedFile> _copyedFiles = new List<CopiedFile>();
        private string _checkEnvironmentFile = string.Empty;
        private string _packagePath = string.Empty;
        private string _answerFilePath = string.Empty;
        private string _remoteHost = string.Empty;
        private string _remoteIP = string.Empty;
        private string _userName = string.Empty;
        private string _password = string.Empty;
        private string _messageIP = string.Empty;
        private string _commandLine = string.Empty;
        private string _remoteTempPath = string.Empty;

        #endregion

        #endregion
    }


}
