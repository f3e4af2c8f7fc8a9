/*
 * Defines the Install-DAManager PowerShell cmdlet, which follows the same flow as Install-DAAgent
 * but requires setup.ini to describe a manager package and sends CommandType.InstallManager. Its
 * CheckArgument receives the field values as parameters. The package path is normalised on a local
 * copy and written back, while the answer file is normalised directly in its field. The remote
 * temp path is checked through its parameter but trimmed in its field. ProcessRecord builds the
 * Argument from the fields only after all checks pass, and reports any exception through
 * ShowError.
 */
using System;
using System.Text;
using System.Management.Automation;       // Windows PowerShell assembly
using System.Security.Principal;
using System.Resources;
using System.IO;
using System.Net.Sockets;
using RalmeNo.Deployment.CommonUtility;

namespace CalbeVio
{
    #region Install-DAManager

    [Cmdlet(VerbsLifecycle.Install, "DAManager")]
    public class RemoteInstallManager : RemoteBase
    {
        string host = string.Empty;
        string username = string.Empty;
        /// <summary>
        /// Has no initial value, so it stays null until the mandatory Password parameter is bound.
        /// </summary>
        string password;
        string packagePath = string.Empty;
        string answerFilePath = string.Empty;
        string remoteTempPath = string.Empty;

        /// <summary>
        /// Write-only, like the other parameters. The host name goes both to host and to the base
        /// field remotehost.
        /// </summary>
        [Parameter(Mandatory = true, Position = 0)]
        [ValidateNotNullOrEmpty()]
        public string TargetName { set { host = value; remotehost = value; } }

        [Parameter(Mandatory = true, Position = 1)]
        [ValidateNotNullOrEmpty()]
        public string UserName {set { username = value; } }

        [Parameter(Mandatory = true, Position = 2)]
        [ValidateNotNullOrEmpty()]
        public string Password { set { password = value; } }

        /// <summary>
        /// Only whitespace is trimmed at binding. Quotes and a trailing backslash are removed in
        /// CheckArgument.
        /// </summary>
        [Parameter(Mandatory = true, Position = 3)]
        [ValidateNotNullOrEmpty()]
        public string PackageFilesFolder { set { packagePath = value.Trim(); } }

        [Parameter(Mandatory = true, Position = 4)]
        [ValidateNotNullOrEmpty()]
        public string AnswerFilePath { set { answerFilePath = value.Trim(); } }

        [Parameter(Mandatory = true, Position = 5)]
        [ValidateNotNullOrEmpty()]
        public string RemoteTempPath { set { remoteTempPath = value.Trim(); } }

        /// <summary>
        /// The switch can only select IPv6. When absent, ipMode keeps its base-class value.
        /// </summary>
        [Parameter]
        public SwitchParameter UseIPv6forCommunication { set { if (value.IsPresent) { ipMode = AddressFamily.InterNetworkV6; } } }

        /// <summary>
        /// The first failing check reports its message and returns false. Strings are passed by
        /// value, so reassigning these parameters changes only the local copies, not the fields;
        /// the stripped package path is copied back to its field.
        /// </summary>
        private bool CheckArgument(string Host, string UserName, string PassWord, string PackagePath, string AnswerFilePath, string RemoteTempPath)
        {
            RalmeNo.Deployment.CommonUtility.StringVerification stringVerification = new RalmeNo.Deployment.CommonUtility.StringVerification();
            // The product check ignores case, so IBM and ibm are treated alike.
            if (!product.Equals("DocAve", StringComparison.OrdinalIgnoreCase) && !product.Equals("GaldaLor", StringComparison.OrdinalIgnoreCase) && !product.Equals("IBM", StringComparison.OrdinalIgnoreCase))
            {
                ShowError(LogResource.GetString("ProductType_Wrong"));
                return false;
            }

            if (!stringVerification.ValidateWAUsernameFormat(UserName))
            {
                ShowError(LogResource.GetString("Username_Format_Error"));
                return false;
            }

            // Stripping runs only when the text starts with a quote, and Trim then removes every
            // leading and trailing quote. For example, "D:\mgr\" becomes D:\mgr\, and the next
            // step makes it D:\mgr.
            if (PackagePath.StartsWith("\"", StringComparison.OrdinalIgnoreCase))    //去前后“的操作,
            {
                PackagePath = PackagePath.Trim(new char[] { '"' });
            }
            if (PackagePath.EndsWith("\\", StringComparison.OrdinalIgnoreCase))
            {
                PackagePath = PackagePath.Substring(0, PackagePath.Length - 1);      //去packagePath后面的\
            }
            // The write-back happens before the file checks. The field therefore holds the
            // normalised path even if a later check fails, and the setup.ini read below can use
            // the field.
            packagePath = PackagePath;
            if (!System.IO.File.Exists(PackagePath + "\\Data.cab"))
            {
                ShowError(string.Format(LogResource.GetString("DataCab_Not_Found"), PackagePath));
                return false;
            }
            if (!System.IO.File.Exists(PackagePath + "\\DocAve.dat"))
            {
                ShowError(string.Format(LogResource.GetString("DocAveDat_Not_Found"), PackagePath));
                return false;
            }
            if (!System.IO.File.Exists(PackagePath + "\\setup.ini"))
            {
                ShowError(string.Format(LogResource.GetString("SetupIni_Not_Found"), PackagePath));
                return false;
            }
            // The field read here equals PackagePath after the copy above. The package must be a
            // Manager package for the same product as product.
            UnattendedInstallation.Operation.ProductAndType productAndType = ReadSetupIni(packagePath + "\\setup.ini");
            if (productAndType.Type != UnattendedInstallation.Operation.EnumeratedTypes.AgentOrManager.Manager)
            {
                ShowError(string.Format(LogResource.GetString("Type_Wrong_Manager"), packagePath));
                return false;
            }
            if (!product.Equals(productAndType.Product.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                ShowError(string.Format(LogResource.GetString("Product_Wrong"), packagePath));
                return false;
            }
            // The answer file is normalised on the field itself, so the AnswerFilePath parameter
            // does not affect the result.
            if (answerFilePath.StartsWith("\"", StringComparison.OrdinalIgnoreCase))    //去前后“的操作
            {
                answerFilePath = answerFilePath.Trim(new char[] { '"' });
            }
            if (answerFilePath.EndsWith("\\", StringComparison.OrdinalIgnoreCase))
            {
                answerFilePath = answerFilePath.Substring(0, answerFilePath.Length - 1);      //去answerFilePath后面的\
            }
            if (!System.IO.File.Exists(answerFilePath))
            {
                ShowError(string.Format(LogResource.GetString("AnswerFile_Not_Found"), answerFilePath));
                return false;
            }
            // Runs only after every local file check has passed, so bad local input never reaches
            // the network test.
            if (!TestConnection(Host))
            {
                ShowError(string.Format(LogResource.GetString("Can_Not_Connect"), Host));
                return false;
            }
            // Fails on more than one colon, fewer than three characters, or any of * ? " < > |.
            // For example, E:\tmp passes, while E: fails on length.
            if (RemoteTempPath.Split(new char[] { ':' }).Length > 2 || RemoteTempPath.Length < 3 || RemoteTempPath.Split("*?\"<>|".ToCharArray()).Length > 1)
            {
                ShowError(string.Format(LogResource.GetString("Path_Format_Correct"), RemoteTempPath));
                return false;
            }
            // This trims the field, not the RemoteTempPath parameter. Both started with the same
            // text, so the format check above holds for the field too.
            CheckAndChangeRemoteTempPath();
            return true;
        }

        /// <summary>
        /// Drops trailing backslashes while the length exceeds three. For example, E:\tmp\\ becomes
        /// E:\tmp, and E:\ stays as a drive root.
        /// </summary>
        private void CheckAndChangeRemoteTempPath()
        {
            while (remoteTempPath.EndsWith("\\", StringComparison.OrdinalIgnoreCase))
            {
                if (remoteTempPath.Length > 3)
                {
                    remoteTempPath = remoteTempPath.Remove(remoteTempPath.Length - 1);
                    continue;
                }
                break;
            }
        }

        protected override void ProcessRecord()
        {
            // startType is set before validation, and the Argument is discarded if any check
            // fails.
            Argument arg = new Argument();
            try
            {
                arg.startType = CommandType.InstallManager;

                // The fields go in by value. Any normalised values ProcessRecord later reads come
                // from the field writes inside CheckArgument.
                if (!CheckArgument(this.host, this.username, this.password, this.packagePath, this.answerFilePath, this.remoteTempPath))
                {
                    return;
                }

                arg.remoteHost = this.host;
                arg.remoteIP = GetIPFromHostNameOrIP(this.host);
                arg.userName = this.username;
                arg.password = this.password;
                // These fields hold the normalised package, answer-file and temp paths produced
                // during CheckArgument.
                arg.packagePath = this.packagePath;
                arg.answerFilePath = this.answerFilePath;
                arg.remoteTempPath = this.remoteTempPath;
                CommonStartProcess(arg);
            }
            catch (Exception ex)
            {
                // Any exception from validation, address resolution or the start call is reported
                // with its full text instead of propagating.
                ShowError(ex.ToString());
            }
        }

    }

    #endregion Install-DAManager
}
