using System;
using System.IO;
using System.Security;
using System.Diagnostics.CodeAnalysis;
using System.Management.Automation;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Globalization;
using System.Resources;
using UnattendedInstallation.Operation;

using CalbeVio.Log;
using CalbeVio.Operation;

namespace CalbeVio
{
    /// <summary>
    /// The parent class of Cmdlet.
    /// </summary>
    [SuppressMessage("FxCopCustomRules", "C100007:SpellCheckStringValues", Justification = "时间格式，暂无权限向GCommon中提交代码")]
    public class RemoteCmdletBase : PSCmdlet
    {
        private bool _isServerCore = false;
        private Logger mLogger = Logger.GetInstance(MethodBase.GetCurrentMethod().DeclaringType);
        private TxtFileLoger txtLogger = new TxtFileLoger(null, null);
        private string _remotehost = string.Empty;
        public string remotehost
        {
            get { return _remotehost; }
            set { _remotehost = value; }
        }
        private string _product = string.Empty;
        public string product
        {
            get { return _product; }
            set { _product = value; }
        }
        
        public bool isServerCore 
        {
            get
            {
                return _isServerCore;
            }
            set 
            {
                _isServerCore =value;
            }
        }

        /// <summary>
        /// Add '-Log' parameter for the Cmdlet cmdlet.
        /// </summary>
        [ValidateNotNullOrEmptyAttribute]
        [Parameter]
        public string Log
        {
            set
            {
                string logpath = value;
                try
                {
                    // A path that is not an existing folder is treated as a file path, so its
                    // parent folder is created first (a bare file name's is the current folder);
                    // after that CreateLogFile's folder check only fails if creation did not take
                    // effect.
                    if (!Directory.Exists(logpath))
                    {
                        string dirPath = System.IO.Path.GetDirectoryName(Path.GetFullPath(logpath));
                        Directory.CreateDirectory(dirPath);
                    }

                    // Order matters: an existing folder gets a generated file name, a missing file
                    // is created as given, and an existing file is renamed so earlier logs are
                    // kept.
                    if (Directory.Exists(logpath))
                    {
                        logpath = LogPathISFolder(logpath);
                    }
                    else if (!File.Exists(logpath))
                    {
                        logpath = CreateLogFile(logpath);
                    }
                    else if(File.Exists(logpath))
                    {
                        // remotehost is read at the moment -Log is bound, so it only affects the
                        // name if it was set before this parameter.
                        logpath = RenameLogFile(logpath,remotehost);
                    } 
                }
                catch (Exception e)
                {
                    // Every failure while preparing the log file surfaces as this one exception,
                    // with the cause kept as the inner exception.
                    throw new Exception("Created log file failed.", e);
                }

                Host.UI.WriteLine("The log file is : " + logpath);
                // The logger is replaced only after a path was chosen; until then messages go to
                // the TxtFileLoger built with null arguments.
                txtLogger = new TxtFileLoger(this.MyInvocation.InvocationName, logpath);
            }
        }

        /// <summary>
        /// Add '-ProductType' parameter for the Cmdlet cmdlet.
        /// </summary>
        [Parameter(Mandatory = true, Position = 3)]
        [ValidateNotNullOrEmptyAttribute]
        public string ProductType
        {
            set
            {
                this.product = value;
                // The edition name is compared without regard to case; any value other than GaldaLor
                // or IBM selects the default message set.
                if (product.Equals("GaldaLor", StringComparison.OrdinalIgnoreCase))
                {
                    // LogResource is static, so the last -ProductType bound decides the message
                    // set for all instances.
                    LogResource = new ResourceManager("UnattendedInstallation.Log.GaldaLor.UnattendedInstallation", Assembly.GetExecutingAssembly());
                }
                else if (product.Equals("IBM", StringComparison.OrdinalIgnoreCase))
                {
                    LogResource = new ResourceManager("UnattendedInstallation.Log.IBM.UnattendedInstallation", Assembly.GetExecutingAssembly());
                }
                else
                {
                    LogResource = new ResourceManager("UnattendedInstallation.Log.UnattendedInstallation", Assembly.GetExecutingAssembly());
                }
            }
        }

        /// <summary>
        /// ValidateSet allows only "true", so the switch can only turn Server Core on; isServerCore
        /// starts as false.
        /// </summary>
        [ValidateSet("true")]
        [Parameter]
        public string ServerCore
        {
            set
            {
                isServerCore = Convert.ToBoolean(value);
            }
        }

        [Parameter]
        [ValidateNotNullOrEmptyAttribute]
        public int Timeout
        {
            set
            {
                // Minutes are converted to milliseconds, so 5 becomes 300000; this value is static
                // and therefore shared by every command in the process.
                TcpConnection.connectWaitTime = value * 60 * 1000;
            }
        }

        /// <summary>
        /// The log file already exists: append the remote host and, if needed,
        /// a timestamp to the file name, then create the new file.
        /// </summary>
        /// <param name="logpath"></param>
        /// <param name="remotehost"></param>
        /// <returns></returns>
        [SuppressMessage("FxCopCustomRules", "C100007:SpellCheckStringValues", Justification = "data format")]
        private string RenameLogFile(string logpath,string remotehost)
        {
            // Colons are not allowed in Windows file names, so they become dashes; for example
            // "fe80::1" turns into "fe80--1".
            if (!string.IsNullOrEmpty(remotehost))
            {
                if (remotehost.Contains(":"))
                {
                    remotehost = remotehost.Replace(':', '-');
                }
                logpath = ChangeSameFilename(logpath, remotehost);
            }

            if (File.Exists(logpath))
            {
                logpath = ChangeSameFilename(logpath, DateTime.Now.ToString("yyyyMMdd_HHmmss",CultureInfo.InvariantCulture));
            }
            // The new file is created empty and its handle closed at once so the logger can open
            // it later.
            File.Create(logpath).Close();
                                
            return logpath;
        }

        private string CreateLogFile(string logpath)
        {
            string parentPath = Path.GetDirectoryName(Path.GetFullPath(logpath));
            if (!Directory.Exists(parentPath))
            {
                throw new Exception("Created log file failed. Please make sure the folder for the log file exists.");
            }
            File.Create(logpath).Close();
            return logpath;

        }
        [SuppressMessage("FxCopCustomRules", "C100007:SpellCheckStringValues", Justification = "data format")]
        private string LogPathISFolder(string logpath)
        {
            // A separator is added only when missing, so both "C:\logs" and "C:\logs\" give one
            // separator before the file name.
            if (!logpath.EndsWith(@"\", StringComparison.OrdinalIgnoreCase)
                && !logpath.EndsWith(@"/", StringComparison.OrdinalIgnoreCase))
            {
                logpath += "\\";
            }

            // The generated name is the invoked command name, an underscore, the time and ".log";
            // the file itself is created later by the logger, not here.
            logpath += this.MyInvocation.InvocationName;
            logpath += "_";
            logpath += DateTime.Now.ToString("yyyyMMdd_HHmmss",CultureInfo.InvariantCulture);
            logpath += ".log";
            return logpath;
        }
        protected string ChangeSameFilename(string filename, string addstring)
        {
            FileInfo fi = new FileInfo(filename);
            // The text is added before the file name's extension, so "C:\a\run.log" with "x"
            // becomes "C:\a\run_x.log", and "C:\a.b\run" becomes "C:\a.b\run_x".
            string pathWithoutExtension = fi.FullName.Substring(0, fi.FullName.Length - fi.Extension.Length);
            filename = pathWithoutExtension + "_" + addstring + fi.Extension;
            return filename;
        }

        /// <summary>
        /// Supply values for the Required parameters.
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        protected string GetPassword(string message)
        {
            Host.UI.Write(message);
            string buff;
            SecureString mypwd = Host.UI.ReadLineAsSecureString();
            buff = Convert2String(mypwd);

            Host.UI.WriteLine();
            return buff;
        }

        protected string GetPassPhrase()
        {
            // Like GetPassword, the pass phrase is read without echo.
            Host.UI.Write("Supply values for the following parameters:\nPassPhrase: ");
            string buff = Convert2String(Host.UI.ReadLineAsSecureString());

            Host.UI.WriteLine();
            return buff;
        }

        /// <summary>
        /// The plain-text copy is returned as an ordinary string; the unmanaged BSTR is always
        /// freed, even when conversion throws.
        /// </summary>
        private string Convert2String(SecureString secureString)
        {
            IntPtr valuePtr = IntPtr.Zero;
            try
            {
                valuePtr = Marshal.SecureStringToBSTR(secureString);
                return Marshal.PtrToStringBSTR(valuePtr);
            }
            finally
            {
                Marshal.FreeBSTR(valuePtr);
            }
        }

        public void ShowMessage(string ip, string message)
        {
            // While this flag is set, the Show methods do not add remotehost in front, because the
            // caller's ip already stands in front of the message.
            isRemoteMessage = true;
            if (message.StartsWith("WARNING: ", StringComparison.OrdinalIgnoreCase))
            {
                ShowWarning(string.Format("{0}: {1}", ip, message.Substring("WARNING: ".Length)));
            }
            else if (message.StartsWith("ERROR: ", StringComparison.OrdinalIgnoreCase))
            {
                ShowError(string.Format("{0}: {1}", ip, message.Substring("ERROR: ".Length)));
            }
            else if (message.StartsWith("INFO: ", StringComparison.OrdinalIgnoreCase))
            {
                ShowInfo(string.Format("{0}: {1}", ip, message.Substring("INFO: ".Length)));
            }
            else
            {
                // A message without a known prefix is shown as information without the ip in
                // front.
                ShowInfo(message);
            }
            isRemoteMessage = false;
        }

        /// <summary>
        /// Show error messages.
        /// </summary>
        /// <param name="message"></param>
        public void ShowError(string message)
        {
            try
            {
                if (!isRemoteMessage)
                {
                    message = remotehost + ": " + message;
                }
                this.mLogger.Error(message);
                this.txtLogger.Log("ERROR: " + message);
                WriteError(new ErrorRecord(new Exception(message), null, ErrorCategory.NotSpecified, null));
            }
            catch (Exception e)
            {
                // A failure while logging or writing the error is shown once as an error of its
                // own; a failure while showing that one goes to the caller.
                if (isShowingError)
                {
                    throw;
                }
                isShowingError = true;
                try
                {
                    ShowError(e.ToString());
                }
                finally
                {
                    isShowingError = false;
                }
            }
        }
        private bool isShowingError = false;

        public void ShowError(string message, Exception ex)
        {
            // The exception is added to the text here; the call below adds the host prefix where
            // the message needs it.
            message += " " + ex;
            ShowError(message);
        }
        private bool isRemoteMessage = false;

        /// <summary>
        /// Show warnning messages.
        /// </summary>
        /// <param name="message"></param>
        public void ShowWarning(string message)
        {
            if (!isRemoteMessage)
            {
                message = remotehost + ": " + message;
            }
            this.mLogger.Warn(message);
            this.txtLogger.Log("WARNING: " + message);
            WriteWarning(message);
        }

        /// <summary>
        /// Show Info messages.
        /// </summary>
        /// <param name="message"></param>
        public void ShowInfo(string message)
        {
            if (!isRemoteMessage)
            {
                message = remotehost + ": " + message;
            }
            this.mLogger.Info(message);
            this.txtLogger.Log("INFO: " + message);
            Host.UI.WriteLine("INFO: " + message);
        }
        public void ShowConfigInfo(string message)
        {
            if (!isRemoteMessage)
            {
                message = remotehost + ": " + message;
            }
            // Configuration messages go only to the text log and the console, not to mLogger.
            this.txtLogger.Log("INFO: " + message);
            Host.UI.WriteLine("CONFIGINFO: " + message);
        }

        public static ResourceManager LogResource;
        public ProductAndType ReadSetupIni(string setupIniPath)
        {
            ProductAndType productAndType = new ProductAndType(EnumeratedTypes.AgentOrManager.Agent, EnumeratedTypes.Products.DocAve);

            string line = string.Empty;
            using (StreamReader sr = new StreamReader(setupIniPath))
            {
                // The loop stops at the first "flag" line or at end of file, where line is null.
                while (line != null)
                {
                    line = sr.ReadLine();
                    if (!string.IsNullOrEmpty(line) && line.StartsWith("flag", StringComparison.OrdinalIgnoreCase))
                    {
                        break;
                    }
                }
            }
            // The last two characters of the first line starting with "flag" choose edition and
            // role; for example "flag=21" gives GaldaLor Manager. Any other pair, or no flag line,
            // keeps the Agent default of the first product, set at the top.
            string flagString = line == null ? string.Empty : line.Substring(line.Length - 2, 2);
            switch(flagString)
            {
                case "10":
                    productAndType.Product = EnumeratedTypes.Products.DocAve; productAndType.Type = EnumeratedTypes.AgentOrManager.Agent;
                    break;
                case "11":
                    productAndType.Product = EnumeratedTypes.Products.DocAve; productAndType.Type = EnumeratedTypes.AgentOrManager.Manager;
                    break;
                case "20":
                    productAndType.Product = EnumeratedTypes.Products.GaldaLor; productAndType.Type = EnumeratedTypes.AgentOrManager.Agent;
                    break;
                case "21":
                    productAndType.Product = EnumeratedTypes.Products.GaldaLor; productAndType.Type = EnumeratedTypes.AgentOrManager.Manager;
                    break;
                case "40":
                    productAndType.Product = EnumeratedTypes.Products.IBM; productAndType.Type = EnumeratedTypes.AgentOrManager.Agent;
                    break;
                case "41":
                    productAndType.Product = EnumeratedTypes.Products.IBM; productAndType.Type = EnumeratedTypes.AgentOrManager.Manager;
                    break;
                default:
                    break;
            }
            return productAndType;
        }
    }
}
