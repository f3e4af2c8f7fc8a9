/*
 * Defines the Install-DAAgent PowerShell cmdlet. It collects a target host, credentials, a local
 * package folder, an answer file and a remote temp path. Parameter setters only store values in
 * private fields; TargetName also sets the base field remotehost, and the IPv6 switch sets ipMode.
 * ProcessRecord runs CheckArgument first, which normalises packagePath, answerFilePath and
 * remoteTempPath in place. Only if every check passes does it copy the fields into an Argument and
 * call CommonStartProcess, and any exception is reported through ShowError instead of propagating.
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
    #region Install-DAAgent

    [Cmdlet(VerbsLifecycle.Install, "DAAgent")]
    public class RemoteInstallAgent : RemoteBase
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
        /// Parameters are write-only and are read back only through the fields. TargetName is
        /// stored twice: in host for the checks and the Argument, and in the base field remotehost.
        /// </summary>
        [Parameter(Mandatory = true, Position = 0)]
        [ValidateNotNullOrEmpty()]
        public string TargetName { set { host = value; remotehost = value; } }

        [Parameter(Mandatory = true, Position = 1)]
        [ValidateNotNullOrEmpty()]
        public string Username { set { username = value; } }

        [Parameter(Mandatory = true, Position = 2)]
        [ValidateNotNullOrEmpty()]
        public string Password { set { password = value; } }

        /// <summary>
        /// Only surrounding whitespace is removed here. Quotes and a trailing backslash are
        /// stripped later in CheckArgument.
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
        /// The switch can only select IPv6. Leaving it off keeps whatever ipMode the base class
        /// already holds.
        /// </summary>
        [Parameter]
        public SwitchParameter UseIPv6forCommunication { set { if (value.IsPresent) { ipMode = AddressFamily.InterNetworkV6; } } }

        /// <summary>
        /// Stops at the first failing check, reports it via ShowError and returns false. Local file
        /// checks run before the network test. It rewrites fields in place, so ProcessRecord must
        /// read them only after this returns true.
        /// </summary>
        private bool CheckArgument()
        {
            RalmeNo.Deployment.CommonUtility.StringVerification stringVerification = new RalmeNo.Deployment.CommonUtility.StringVerification();
            // product is a base-class value. The comparison ignores case, so docave is accepted.
            if (!product.Equals("DocAve", StringComparison.OrdinalIgnoreCase) && !product.Equals("GaldaLor", StringComparison.OrdinalIgnoreCase) && !product.Equals("IBM", StringComparison.OrdinalIgnoreCase))
            {
                ShowError(LogResource.GetString("ProductType_Wrong"));
                return false;
            }

            if (!stringVerification.ValidateWAUsernameFormat(username))
            {
                ShowError(LogResource.GetString("Username_Format_Error"));
                return false;
            }

            // Stripping happens only when the value starts with a quote, and Trim then drops every
            // leading and trailing quote. For example, "C:\pkg\" becomes C:\pkg\, and the next
            // step makes it C:\pkg.
            if (packagePath.StartsWith("\"", StringComparison.OrdinalIgnoreCase))    //去前后“的操作,
            {
                packagePath = packagePath.Trim(new char[] { '"' });
            }
            // Only one trailing backslash is removed, so appending \Data.cab yields
            // C:\pkg\Data.cab without a doubled separator.
            if (packagePath.EndsWith("\\", StringComparison.OrdinalIgnoreCase))
            {
                packagePath = packagePath.Substring(0, packagePath.Length - 1);      //去packagePath后面的\
            }
            if (!System.IO.File.Exists(packagePath + "\\Data.cab"))
            {
                ShowError(string.Format(LogResource.GetString("DataCab_Not_Found"), packagePath));
                return false;
            }

            if (!System.IO.File.Exists(packagePath + "\\DocAve.dat"))
            {
                ShowError(string.Format(LogResource.GetString("DocAveDat_Not_Found"), packagePath));
                return false;
            }
            if (!System.IO.File.Exists(packagePath + "\\setup.ini"))
            {
                ShowError(string.Format(LogResource.GetString("SetupIni_Not_Found"), packagePath));
                return false;
            }
            // setup.ini decides whether the package is an agent or a manager package and which
            // product it belongs to. Both must match: the type must be Agent, and the product must
            // equal product.
            UnattendedInstallation.Operation.ProductAndType productAndType = ReadSetupIni(packagePath + "\\setup.ini");
            if (productAndType.Type != UnattendedInstallation.Operation.EnumeratedTypes.AgentOrManager.Agent)
            {
                ShowError(string.Format(LogResource.GetString("Type_Wrong_Agent"), packagePath));
                return false;
            }
            if (!product.Equals(productAndType.Product.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                ShowError(string.Format(LogResource.GetString("Product_Wrong"), packagePath));
                return false;
            }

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
            // Placed after all local checks, so bad local input fails before any network attempt.
            if (!TestConnection(host))
            {
                ShowError(string.Format(LogResource.GetString("Can_Not_Connect"), host));
                return false;
            }
            // Rejects values with more than one colon, fewer than three characters, or any of * ?
            // " < > |. For example, C:\ passes, C: fails on length, and C:\a:b splits into three
            // parts and fails.
            if (remoteTempPath.Split(new char[] { ':' }).Length > 2 || remoteTempPath.Length < 3 || remoteTempPath.Split("*?\"<>|".ToCharArray()).Length > 1)
            {
                ShowError(string.Format(LogResource.GetString("Path_Format_Correct"), remoteTempPath));
                return false;
            }
            CheckAndChangeRemoteTempPath();
            return true;
        }

        /// <summary>
        /// Removes trailing backslashes but stops once the length is three or less, so a drive root
        /// keeps its separator. For example, D:\Temp\\ becomes D:\Temp, C:\\ becomes C:\, and C:\
        /// is left unchanged.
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
            // startType is set before validation, but the Argument is simply dropped if
            // CheckArgument fails.
            Argument arg = new Argument();
            try
            {
                arg.startType = CommandType.InstallAgent;

                if (!CheckArgument())
                {
                    return;
                }

                arg.remoteHost = this.host;
                // The IP is resolved only after the connection test in CheckArgument has passed.
                arg.remoteIP = GetIPFromHostNameOrIP(this.host);
                arg.userName = this.username;
                arg.password = this.password;
                arg.packagePath = this.packagePath;
                arg.answerFilePath = this.answerFilePath;
                arg.remoteTempPath = this.remoteTempPath;
                CommonStartProcess(arg);
            }
            catch (Exception ex)
            {
                // Exceptions from validation, address resolution or the start call are reported
                // with their full text rather than leaving ProcessRecord.
                ShowError(ex.ToString());
            }
        }

    }

    #endregion Install-DAAgent
}
