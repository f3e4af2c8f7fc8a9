/*
 * Implements the Config-DAAgentConfigInfo cmdlet, which starts a remote process to apply agent
 * configuration settings. Each setting PowerShell binds is written into a hashtable under a fixed
 * key, so the table holds only the settings the caller supplied. Several are also kept in fields
 * for validation. ProcessRecord sets the crypto mode, validates, and encrypts the username and
 * password. It then starts the remote process with a quoted parameter string followed by whatever
 * AssembleCommandParameters builds from the table.
 */
using System;
using System.Net.Sockets;
using System.Management.Automation;
using RalmeNo.Deployment.CommonUtility;
using RalmeNo.GCommon.Utility.Cryptography;
using CalbeVio;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Win32;

namespace UnattendedInstallation.Operation
{
    [Cmdlet("Config", "DAAgentConfigInfo")]
    public class RemoteConfigAgent : RemoteBase
    {
        /// <summary>
        /// These key strings are what AssembleCommandParameters receives from the table, so
        /// changing one changes its input.
        /// </summary>
        private const string CONTROLSERVICEADDRESS = "ControlServiceAddress";
        private const string CONTROLSERVICEPORT = "ControlServicePort";
        private const string AGENTADDRESS = "AgentAddress";
        private const string AGENTPORT = "AgentPort";
        private const string PASSPHRASE = "DocAvePassphrase";

        private string host = string.Empty;
        private string username = string.Empty;
        private string password;
        private string passphrase = string.Empty;
        private string controlserviceaddress = string.Empty;
        private string controlserviceport = string.Empty;

        private string agentport = string.Empty;

        /// <summary>
        /// Setters write here only for parameters actually given. Writing the same key twice
        /// through the indexer replaces the earlier value.
        /// </summary>
        Hashtable tblParameters = new Hashtable();

        [Parameter(Mandatory = true, Position = 0), ValidateNotNullOrEmpty()]
        public string TargetName
        { set { this.host = value; remotehost = value; } }

        [Parameter(Mandatory = true, Position = 1), ValidateNotNullOrEmpty()]
        public string Username
        {
            set { this.username = value; }
        }

        [Parameter(Mandatory = true, Position = 2), ValidateNotNullOrEmpty()]
        public string Password
        {
            set { this.password = value; }
        }

        [Parameter(Mandatory = true, Position = 3), ValidateNotNullOrEmpty()]
        public string Passphrase
        {
            set
            {
                // Stored both in the table and in the field passed to CheckArgument.
                tblParameters[PASSPHRASE] = value;
                passphrase = value;
            }
        }

        [Parameter(Mandatory = false), ValidateNotNullOrEmpty()]
        public string ControlServiceHost
        {
            set
            {
                tblParameters[CONTROLSERVICEADDRESS] = value;
                controlserviceaddress = value;
            }
        }

        [Parameter(Mandatory = false), ValidateNotNullOrEmpty()]
        public string ControlServicePort
        {
            set
            {
                tblParameters[CONTROLSERVICEPORT] = value;
                controlserviceport = value;
            }
        }

        [Parameter(Mandatory = false), ValidateNotNullOrEmpty()]
        public string AgentHost
        {
            set
            {
                // Kept only in the table, so the agent host is not among the values checked by
                // CheckArgument.
                tblParameters[AGENTADDRESS] = value;
            }
        }

        [Parameter(Mandatory = false), ValidateNotNullOrEmpty()]
        public string AgentPort
        {
            set
            {
                tblParameters[AGENTPORT] = value;
                // The field copy is checked during validation, and the table copy is sent.
                agentport = value;
            }
        }
        [Parameter()]
        public SwitchParameter UseIPv6forCommunication
        {
            set
            {
                // Only a present switch changes ipMode; otherwise the current value is kept.
                if (value.IsPresent)
                    this.ipMode = System.Net.Sockets.AddressFamily.InterNetworkV6;
            }
        }

        void GetPassphrase()
        {
            if (!string.IsNullOrEmpty(this.controlserviceaddress) && string.IsNullOrEmpty(this.passphrase))
            {
                this.passphrase = GetPassPhrase();
                tblParameters[PASSPHRASE] = this.passphrase;
            }
        }

        protected override void ProcessRecord()
        {
            // Must run before EncryptBuiltInDBPassword below so that encryption uses the
            // registry's crypto mode.
            CryptographyManagement.CryptoMode = FipsModeUtil.GetCryptoModeFromRegistry();

            Argument a = new Argument();
            try
            {
                a.startType = CommandType.ConfigAgentConfig;
                // Validation receives host, credentials, control-service address and port, agent
                // port, and passphrase. A false result ends the record without starting anything.
                if(!CheckArgument(this.host,this.username,this.password,this.controlserviceaddress,this.controlserviceport
                    ,this.agentport,this.passphrase))                    
                    return;

                a.remoteHost = this.host;
                a.remoteIP = GetIPFromHostNameOrIP(this.host);
                a.userName = this.username;
                a.password = this.password;               
                List<string> localIPs = GetLocalIPs();
                // Uses the first local address; an empty list throws and is reported by the catch.
                a.messageIP = localIPs[0];
                a.messagePort = SeizePort(a.messageIP);
                string encryptUserName = string.Empty;
                string encryptPassword = string.Empty;
                EncryptPassword encry = new EncryptPassword();
                encryptUserName = encry.EncryptBuiltInDBPassword(a.userName);
                encryptPassword = encry.EncryptBuiltInDBPassword(a.password);
                string parameter = " \"-DocAve6ConfigAgent\" \"" + a.messageIP + "\" \"" + a.messagePort + "\" \""
                     + encryptUserName + "\" \"" + encryptPassword + "\"" + AssembleCommandParameters(this.tblParameters);

                // Calls the overload without a remote executable path, unlike the
                // environment-check cmdlets.
                CommonStartProcess(a, parameter);
            }
            catch (Exception e)
            {
                // Errors are shown with their stack trace and do not propagate.
                ShowError(e.ToString());
            }
        }
    }
}
