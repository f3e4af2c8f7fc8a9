/*
 * Implements the Check-ManagerEnvironment cmdlet, which checks local inputs and then launches a
 * manager installer on a remote host in environment-check mode. PowerShell stores each parameter
 * in a private field through a write-only setter. ProcessRecord runs CheckArgument, which stops at
 * the first failure and cleans the answer-file and remote temp path fields. It then copies the
 * fields into an Argument, picks a local message address and port, and passes a quoted parameter
 * string with the remote executable path to CommonStartProcess. The username and password go only
 * into the Argument and are not placed in that string.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Management.Automation;
using CalbeVio;
using Microsoft.Win32;

namespace UnattendedInstallation.Operation
{
    /// <summary>
    /// Setters store values with at most a trim; every check waits for CheckArgument.
    /// </summary>
    [Cmdlet("Check", "ManagerEnvironment")]
    public class CheckInfoBeforeInstallManager : RemoteBase
    {
        private string host = string.Empty;
        private string username = string.Empty;
        private string password;
        private string checkEnvironmentFile = string.Empty;
        private string answerFilePath = string.Empty;
        private string remoteTempPath = string.Empty;

        [Parameter(Mandatory = true, Position = 0), ValidateNotNullOrEmpty()]
        public string TargetName
        {
            // Also writes the inherited remotehost so both hold the same target.
            set { this.host = value; remotehost = value; }
        }

        [Parameter(Mandatory = true, Position = 1), ValidateNotNullOrEmpty()]
        public string Username
        {
            // Trimmed so surrounding spaces do not affect the backslash check.
            set { this.username = value.Trim(); }
        }

        [Parameter(Mandatory = true, Position = 2), ValidateNotNullOrEmpty()]
        public string Password
        { 
            // Kept exactly as given, spaces included.
            set { this.password = value; }
        }

        [Parameter(Mandatory = true, Position = 3), ValidateNotNullOrEmpty()]
        public string CheckEnvironmentFilePath
        { set { this.checkEnvironmentFile = value.Trim(); } }

        [Parameter(Mandatory = true, Position = 4), ValidateNotNullOrEmpty()]
        public string AnswerFilePath
        { set { this.answerFilePath = value.Trim(); } }

        [Parameter(Mandatory = true, Position = 5), ValidateNotNullOrEmpty()]
        public string RemoteTempPath
        { set { this.remoteTempPath = value.Trim(); } }

        [Parameter()]
        public SwitchParameter UseIPv6forCommunication
        {
            set
            {
                // Changes ipMode only when the switch is present; otherwise ipMode keeps its
                // current value.
                if (value.IsPresent)
                    this.ipMode = System.Net.Sockets.AddressFamily.InterNetworkV6;           
            }
        }

        /// <summary>
        /// Returns false after reporting the first failed check, in order: product, username,
        /// check-environment file, setup.ini with its type and product, answer file, connection,
        /// and remote temp path. No connection is tried until the local files are found.
        /// </summary>
        private bool CheckArgument(string Host, string UserName, string PassWord, string CheckEnvironmentFile
            , string RemoteTempPath)
        {
            // The product must be DocAve, GaldaLor or IBM, case-insensitively. It must also match
            // setup.ini below.
            if (!this.product.Equals("DocAve", StringComparison.OrdinalIgnoreCase)
                && !this.product.Equals("GaldaLor", StringComparison.OrdinalIgnoreCase)
                && !this.product.Equals("IBM", StringComparison.OrdinalIgnoreCase))
            {
                ShowError(LogResource.GetString("ProductType_Wrong"));
                return false;
            }
   
            // Any backslash satisfies this, e.g. "DOMAIN\admin" passes and "admin" fails.
            if (!UserName.Contains(@"\"))
            {
                ShowError(LogResource.GetString("Username_Format_Error"));
                return false;
            }

            // Outer quotes are trimmed only when the path begins with one, and then one trailing
            // backslash is dropped.
            if (CheckEnvironmentFile.StartsWith("\"", StringComparison.OrdinalIgnoreCase))
                CheckEnvironmentFile = CheckEnvironmentFile.Trim('"');

            if (CheckEnvironmentFile.EndsWith(@"\", StringComparison.OrdinalIgnoreCase))
                CheckEnvironmentFile = CheckEnvironmentFile.Substring(0, CheckEnvironmentFile.Length - 1);

            if (!File.Exists(CheckEnvironmentFile))
            {
                ShowError(string.Format(LogResource.GetString("CheckEnvironmentFile_Not_Found"), CheckEnvironmentFile));
                return false;
            }

            // setup.ini is looked up in the directory of the check-environment file, e.g.
            // D:\Setup\file gives D:\Setup\setup.ini.
            FileInfo info = new FileInfo(CheckEnvironmentFile);
            string installationPath = info.Directory.FullName;

            if (!File.Exists(installationPath + @"\setup.ini"))
            {
                ShowError(string.Format(LogResource.GetString("SetupIni_Not_Found"), installationPath));
                return false;
            }

            ProductAndType productAndType = ReadSetupIni(installationPath + @"\setup.ini");
            // Here setup.ini must declare the Manager type, unlike the agent check, which requires
            // Agent.
            if (productAndType.Type != EnumeratedTypes.AgentOrManager.Manager)
            {
                ShowError(string.Format(LogResource.GetString("Type_Wrong_Manager"), installationPath));
                return false;
            }

            if (!this.product.Equals(productAndType.Product.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                ShowError(string.Format(LogResource.GetString("Product_Wrong"), installationPath));
                return false;
            }

            // The cleaned answer path is written back to the field, which ProcessRecord copies
            // into the Argument.
            if (this.answerFilePath.StartsWith("\"", StringComparison.OrdinalIgnoreCase))
                this.answerFilePath = this.answerFilePath.Trim('"');

            if (this.answerFilePath.EndsWith(@"\", StringComparison.OrdinalIgnoreCase))
                this.answerFilePath = this.answerFilePath.Substring(0, this.answerFilePath.Length - 1);

            if (!File.Exists(this.answerFilePath))
            {
                ShowError(string.Format(LogResource.GetString("AnswerFile_Not_Found"), this.answerFilePath));
                return false;
            }

            // Reached only after all local file checks succeed.
            if (!TestConnection(Host))
            {
                ShowError(string.Format(LogResource.GetString("Can_Not_Connect"), Host));
                return false;
            }

            // Allows at most one colon, at least three characters, and none of * ? " < > |. For
            // example, C:\Temp passes and C:\a:b fails.
            if (RemoteTempPath.Split(new char[] { ':' }).Length > 2
                || RemoteTempPath.Length < 3
                || RemoteTempPath.Split("*?\"<>|".ToCharArray()).Length > 1)
            {
                ShowError(string.Format(LogResource.GetString("Path_Format_Correct"), RemoteTempPath));
                return false;
            }

            CheckAndChangeRemoteTempPath();

            return true;
        }

        /// <summary>
        /// Strips trailing backslashes down to a three-character root: D:\Work\\ becomes D:\Work,
        /// while D:\ is kept.
        /// </summary>
        private void CheckAndChangeRemoteTempPath()
        {
            while (remoteTempPath.EndsWith("\\", StringComparison.OrdinalIgnoreCase))
            {
                if (remoteTempPath.Length <= 3)
                    break;

                remoteTempPath = remoteTempPath.Remove(remoteTempPath.Length - 1);
            }
        }      

        protected override void ProcessRecord()
        {
            // Unlike the agent check, no crypto mode is set here, because nothing in this method
            // encrypts.
            Argument a = new Argument();
            try
            {
                a.startType = CommandType.CheckManagerEnvironment;
                // A false result has already been reported, so the record simply ends. The path
                // fields read below are the ones this call has cleaned.
                if (!CheckArgument(this.host, this.username, this.password, this.checkEnvironmentFile
                    , this.remoteTempPath))
                    return;

                a.remoteHost = this.host;
                a.remoteIP = GetIPFromHostNameOrIP(this.host);
                a.userName = this.username;
                a.password = this.password;
                a.checkEnvironmentFile = this.checkEnvironmentFile;
                a.answerFilePath = this.answerFilePath;
                a.remoteTempPath = this.remoteTempPath;
                // Only the file name is sent; the remote side looks for it in the fixed subfolder
                // under the remote temp path.
                string answerFileName = Path.GetFileName(this.answerFilePath);

                List<string> localIPs = GetLocalIPs();
                // An empty address list throws here, and the catch reports it through ShowError.
                a.messageIP = localIPs[0];
                a.messagePort = SeizePort(a.messageIP);
                string remoteExecutePath = this.remoteTempPath + "\\DocAve6TempFolder\\ManagerInstallation.exe";
                
                // The values are the switch, the message IP, the port, and the remote answer-file
                // path, each quoted and preceded by a space. The installation type is appended
                // next as a fifth quoted value.
                string parameter = " \"-CheckManagerEnvironment\" \"" + a.messageIP + "\" \"" + a.messagePort + "\" \""
                    + this.remoteTempPath + "\\DocAve6TempFolder\\" + answerFileName + "\"";

                string installationType = CheckInstallationProductTypeManager(this.product);
                parameter = parameter + " \"" + installationType + "\"";

                CommonStartProcess(a, remoteExecutePath, parameter);
            }
            catch (Exception e)
            {
                // Exceptions are reported with their stack trace and do not reach PowerShell.
                ShowError(e.ToString());
            }
        }
    }
}
