/*
 * Implements the Check-AgentEnvironment cmdlet, which checks local inputs and then launches an
 * agent installer on a remote host in environment-check mode. PowerShell binds each parameter into
 * a private field through a write-only setter. ProcessRecord then calls CheckArgument, which stops
 * at the first failed check and cleans the answer-file and remote temp path fields. Only when
 * every check passes are the fields copied into an Argument, a local message address and port
 * chosen, and the username and password encrypted. A quoted parameter string then goes, with the
 * remote executable path, to CommonStartProcess.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Management.Automation;
using RalmeNo.Deployment.CommonUtility;
using CalbeVio;
using Microsoft.Win32;
using Ionic.Zip;
using RalmeNo.GCommon.Utility.Cryptography;

namespace UnattendedInstallation.Operation
{
    /// <summary>
    /// Setters only store their values, with at most a trim; all checking waits until CheckArgument
    /// runs from ProcessRecord.
    /// </summary>
    [Cmdlet("Check", "AgentEnvironment")]
    public class CheckInfoBeforeInstallAgent : RemoteBase
    {
        private string host = string.Empty;
        private string username = string.Empty;
        /// <summary>
        /// Starts as null and is never trimmed, so leading or trailing spaces stay part of the
        /// password.
        /// </summary>
        private string password;
        private string checkEnvironmentFile = string.Empty;
        private string answerFilePath = string.Empty;
        private string remoteTempPath = string.Empty;

        [Parameter(Mandatory = true, Position = 0), ValidateNotNullOrEmpty()]
        public string TargetName
        {
            // Also writes the inherited remotehost, so both hold the same target name.
            set { this.host = value; remotehost = value; }
        }

        [Parameter(Mandatory = true, Position = 1), ValidateNotNullOrEmpty()]
        public string Username
        {
            set { this.username = value.Trim(); }
        }

        [Parameter(Mandatory = true, Position = 2), ValidateNotNullOrEmpty()]
        public string Password
        {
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
                // Sets ipMode only when the switch is given; otherwise ipMode keeps the value it
                // already holds.
                if (value.IsPresent)                
                    this.ipMode = System.Net.Sockets.AddressFamily.InterNetworkV6;   
            }
        }

        /// <summary>
        /// Reports the first failure through ShowError and returns false, checking in this order:
        /// product name, username form, check-environment file, setup.ini beside it with its type
        /// and product, answer file, connection to Host, and remote temp path shape. The connection
        /// is tried only once every local file check has passed.
        /// </summary>
        private bool CheckArgument(string Host, string UserName, string PassWord, string CheckEnvironmentFile
            , string RemoteTempPath)
        {
            if (!this.product.Equals("DocAve", StringComparison.OrdinalIgnoreCase)
               && !this.product.Equals("GaldaLor", StringComparison.OrdinalIgnoreCase)
               && !this.product.Equals("IBM", StringComparison.OrdinalIgnoreCase))
            {
                ShowError(LogResource.GetString("ProductType_Wrong"));
                return false;
            }

            if (!UserName.Contains(@"\"))
            {
                ShowError(LogResource.GetString("Username_Format_Error"));
                return false;
            }

            // Quotes are trimmed from both ends only when the path starts with one, e.g.
            // "D:\Setup\file" in quotes becomes D:\Setup\file. A single trailing backslash is then
            // removed.
            if (CheckEnvironmentFile.StartsWith("\"", StringComparison.OrdinalIgnoreCase))
                CheckEnvironmentFile = CheckEnvironmentFile.Trim('"');

            if (CheckEnvironmentFile.EndsWith(@"\", StringComparison.OrdinalIgnoreCase))
                CheckEnvironmentFile = CheckEnvironmentFile.Substring(0, CheckEnvironmentFile.Length - 1);

            if (!File.Exists(CheckEnvironmentFile))
            {
                ShowError(string.Format(LogResource.GetString("CheckEnvironmentFile_Not_Found"), CheckEnvironmentFile));
                return false;
            }

            // setup.ini must sit in the folder that holds the check-environment file, e.g.
            // D:\Setup\file gives D:\Setup.
            FileInfo info = new FileInfo(CheckEnvironmentFile);
            string installationPath = info.Directory.FullName;

            if (!File.Exists(installationPath + @"\setup.ini"))
            {
                ShowError(string.Format(LogResource.GetString("SetupIni_Not_Found"), installationPath));
                return false;
            }

            ProductAndType productAndType = ReadSetupIni(installationPath + @"\setup.ini");
            // The type read from setup.ini must be Agent, and its product's enum name must equal
            // this.product, ignoring case. Either mismatch stops here.
            if (productAndType.Type != EnumeratedTypes.AgentOrManager.Agent)
            {
                ShowError(string.Format(LogResource.GetString("Type_Wrong_Agent"), installationPath));
                return false;
            }
            if (!this.product.Equals(productAndType.Product.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                ShowError(string.Format(LogResource.GetString("Product_Wrong"), installationPath));
                return false;
            }
            // These quote and backslash edits are written back to the answerFilePath field, so
            // ProcessRecord later copies the cleaned path.
            if (this.answerFilePath.StartsWith("\"", StringComparison.OrdinalIgnoreCase))
                this.answerFilePath = this.answerFilePath.Trim('"');

            if (this.answerFilePath.EndsWith(@"\", StringComparison.OrdinalIgnoreCase))
                this.answerFilePath = this.answerFilePath.Substring(0, this.answerFilePath.Length - 1);

            if (!File.Exists(this.answerFilePath))
            {
                ShowError(string.Format(LogResource.GetString("AnswerFile_Not_Found"), this.answerFilePath));
                return false;
            }

            if (!TestConnection(Host))
            {
                ShowError(string.Format(LogResource.GetString("Can_Not_Connect"), Host));
                return false;
            }

            // Rejects more than one colon (C:\a:b splits into three parts), fewer than three
            // characters (C:), or any of * ? " < > |, since any one of those makes the split
            // return more than one part.
            if (RemoteTempPath.Split(new char[] { ':' }).Length > 2
               || RemoteTempPath.Length < 3
               || RemoteTempPath.Split("*?\"<>|".ToCharArray()).Length > 1)
            {
                ShowError(string.Format(LogResource.GetString("Path_Format_Correct"), RemoteTempPath));
                return false;
            }

            // Runs only after every check has passed, and changes the remoteTempPath field that
            // ProcessRecord reads next.
            CheckAndChangeRemoteTempPath();

            return true;
        }

        /// <summary>
        /// Removes trailing backslashes but never below three characters, so a drive root survives:
        /// C:\Temp\\ becomes C:\Temp, C:\\ becomes C:\, and C:\ stays as is.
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
            // Set before EncryptBuiltInDBPassword is called below, so the encryption uses the mode
            // read from the registry.
            CryptographyManagement.CryptoMode = FipsModeUtil.GetCryptoModeFromRegistry();

            Argument a = new Argument();
            try
            {
                a.startType = CommandType.CheckAgentEnvironment;
                // CheckArgument reports its own error, so a false result just ends this record.
                // Because it also rewrites answerFilePath and remoteTempPath, those fields must be
                // read only after this call.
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
                // Keeps only the file name, e.g. D:\Ans\agent.xml gives agent.xml. The remote side
                // is pointed at that name inside the fixed subfolder under the remote temp path.
                string answerFileName = Path.GetFileName(this.answerFilePath);

                List<string> localIPs = GetLocalIPs();
                // Uses the first local address; an empty list throws, and the catch below reports
                // it. The port returned for that address becomes the message port.
                a.messageIP = localIPs[0];
                a.messagePort = SeizePort(a.messageIP);
                string remoteExecutePath = this.remoteTempPath + "\\DocAve6TempFolder\\AgentInstallation.exe";
                    
                string encryptUserName = string.Empty;
                string encryptPassword = string.Empty;
                EncryptPassword encry = new EncryptPassword();
                encryptUserName = encry.EncryptBuiltInDBPassword(a.userName);
                encryptPassword = encry.EncryptBuiltInDBPassword(a.password);
                // Each value is wrapped in double quotes and preceded by a space. With remote temp
                // C:\Temp and answer file agent.xml, the fourth value is C:\Temp, the fixed
                // subfolder, and agent.xml; the encrypted username and password follow, and the
                // installation type is appended last.
                string parameter = " \"-CheckAgentEnvironment\" \"" + a.messageIP + "\" \"" + a.messagePort + "\" \""
                    + this.remoteTempPath + "\\DocAve6TempFolder\\" + answerFileName + "\" \"" + encryptUserName + "\" \"" + encryptPassword + "\"";

                string installationType = CheckInstallationProductTypeAgent(this.product);
                parameter = parameter + " \"" + installationType + "\"";

                CommonStartProcess(a, remoteExecutePath, parameter);
            }
            catch (Exception e)
            {
                // Any exception, including one from the remote launch, is shown as text with its
                // stack trace and is not passed on to PowerShell.
                ShowError(e.ToString());
            }
        }
    }
}
