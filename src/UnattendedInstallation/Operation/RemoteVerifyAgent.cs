/*
 * A PowerShell cmdlet that takes a target host, credentials, a mandatory passphrase and optional
 * control service and agent settings, validates them with CheckArgument, and starts a process
 * through CommonStartProcess. Setters store the settings in tblParameters under the local key
 * constants, and most also store them in private fields used for validation. Unlike the manager
 * cmdlets, its command line also carries the account name and password, each first passed through
 * EncryptBuiltInDBPassword.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Management.Automation;
using System.Net.Sockets;
using CalbeVio;

namespace UnattendedInstallation.Operation
{
    [Cmdlet("Verify", "DAAgentConfigInfo")]
    // ReSharper disable once InconsistentNaming
    public class RemoteVerifyAgent : RemoteBase
    {
        private string host = string.Empty;
        private string username = string.Empty;
        private string password;
        private string passphrase = string.Empty;
        private string controlserviceaddress = string.Empty;
        private string controlserviceport = string.Empty;
        private string agentport = string.Empty;
        private Hashtable tblParameters = new Hashtable();
        /// <summary>
        /// These strings are the tblParameters keys handed to AssembleCommandParameters. Changing
        /// one changes what the started process is given for that setting.
        /// </summary>
        private const string CONTROLSERVICEADDRESS = "ControlServiceAddress";
        private const string CONTROLSERVICEPORT = "ControlServicePort";
        private const string AGENTADDRESS = "AgentAddress";
        private const string AGENTPORT = "AgentPort";
        private const string PASSPHRASE = "DocAvePassphrase";
        #region parameter

        [Parameter(Mandatory = true, Position = 0), ValidateNotNullOrEmpty]
        public string TargetName
        {
            set
            {
                host = value;
                remotehost = value;
            }
        }


        [Parameter(Mandatory = true, Position = 1), ValidateNotNullOrEmpty]
        public string Username
        {
            set
            {
                username = value;
            }
        }

        [Parameter(Mandatory = true, Position = 2), ValidateNotNullOrEmpty]
        public string Password
        {
            set
            {
                password = value;
            }
        }

        [Parameter(Mandatory = true, Position = 3), ValidateNotNullOrEmpty]
        public string Passphrase
        {
            set
            {
                // The parameter is mandatory, so this setter always runs during binding and the
                // passphrase entry is always in tblParameters when ProcessRecord starts.
                tblParameters[PASSPHRASE] = value;
                passphrase = value;
            }
        }

        [Parameter, ValidateNotNullOrEmpty]
        public string ControlServiceHost
        {
            set
            {
                tblParameters[CONTROLSERVICEADDRESS] = value;
                controlserviceaddress = value;
            }
        }

        [Parameter, ValidateNotNullOrEmpty]
        public string ControlServicePort
        {
            set
            {
                tblParameters[CONTROLSERVICEPORT] = value;
                controlserviceport = value;
            }
        }
        [Parameter, ValidateNotNullOrEmpty]
        public string AgentHost
        {
            set
            {
                // The agent host goes only into tblParameters. It reaches the command line but is
                // not one of the values passed to CheckArgument.
                tblParameters[AGENTADDRESS] = value;
            }
        }

        [Parameter, ValidateNotNullOrEmpty]
        public string AgentPort
        {
            set
            {
                tblParameters[AGENTPORT] = value;
                agentport = value;
            }
        }

        [Parameter]
        public SwitchParameter UseIPv6forCommunication
        {
            set
            {
                if (value.IsPresent)
                {
                    ipMode = AddressFamily.InterNetworkV6;
                }
            }
        }
        #endregion

        private void GetPassphrase()
        {
            if (!string.IsNullOrEmpty(controlserviceaddress) && string.IsNullOrEmpty(passphrase))
            {
                passphrase = GetPassPhrase();
                tblParameters[PASSPHRASE] = passphrase;
            }
        }

        protected override void ProcessRecord()
        {
            // The crypto mode is read from the registry before the try block. An exception here
            // therefore leaves ProcessRecord instead of going through ShowError.
            RalmeNo.GCommon.Utility.Cryptography.CryptographyManagement.CryptoMode = RalmeNo.GCommon.Utility.Cryptography.FipsModeUtil.GetCryptoModeFromRegistry();
            Argument argument = new Argument();
            try
            {
                argument.startType = CommandType.VerifyAgentConfig;
                // Validation receives the private fields, not the table. A false result returns
                // before the host is resolved or anything is launched.
                bool result = CheckArgument(host, username, password,
                    controlserviceaddress, controlserviceport, agentport, passphrase);
                if (!result)
                {
                    return;
                }
                argument.remoteHost = host;
                argument.remoteIP = GetIPFromHostNameOrIP(host);
                argument.userName = username;
                argument.password = password;
                List<string> ips = GetLocalIPs();
                // The first local IP and a port seized on it form the message endpoint. An empty
                // IP list makes the index throw into the catch.
                argument.messageIP = ips[0];
                argument.messagePort = SeizePort(argument.messageIP);
                string userCode = string.Empty;
                string passCode = string.Empty;

                RalmeNo.Deployment.CommonUtility.EncryptPassword ep = new RalmeNo.Deployment.CommonUtility.EncryptPassword();
                // The command line receives only the outputs of EncryptBuiltInDBPassword for the
                // account name and password; the plain values stay on the Argument object.
                userCode = ep.EncryptBuiltInDBPassword(argument.userName);
                passCode = ep.EncryptBuiltInDBPassword(argument.password);

                // The quoted tokens run in this order: switch, message IP, port, encoded user,
                // encoded password, then the table-derived parameters appended by
                // AssembleCommandParameters.
                string arguments = " \"-DocAve6VerifyAgent\" \"" + argument.messageIP
                   + "\" \"" + argument.messagePort + "\" \"" + userCode + "\" \"" + passCode + "\""
                    + AssembleCommandParameters(tblParameters);
                CommonStartProcess(argument, arguments);
            }
            catch (Exception exception)
            {
                ShowError(exception.ToString());
            }
        }
    }
}
