/*
 * Implements the Get-DAAgentConfigInfo cmdlet, which starts a remote process to read an agent's
 * configuration. CheckArgument checks the product, the username form, and the optional answer-file
 * path, then the connection. ProcessRecord copies the values into an Argument, picks a local
 * message address and port, and starts the process. The parameter string holds only the switch,
 * the IP and the port; the answer-file path travels only in the Argument.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Management.Automation;
using RalmeNo.Deployment.CommonUtility;
using CalbeVio;
using System.Collections.Generic;
using Microsoft.Win32;
using Ionic.Zip;

namespace UnattendedInstallation.Operation
{
    [Cmdlet(VerbsCommon.Get, "DAAgentConfigInfo")]
    public class RemoteGetAgentConfig : RemoteBase
    {
        private string host = string.Empty;
        private string username = string.Empty;
        private string password;
        private string answerFilePath = string.Empty;

        [Parameter(Mandatory = true, Position = 0), ValidateNotNullOrEmpty()]
        public string TargetName
        { set { this.host = value; remotehost = value; } }

        [Parameter(Mandatory = true, Position = 1), ValidateNotNullOrEmpty()]
        public string Username
        {
            // Not trimmed here, unlike the environment-check cmdlets.
            set { this.username = value; }
        }

        [Parameter(Mandatory = true, Position = 2), ValidateNotNullOrEmpty()]
        public string Password
        {
            set { this.password = value; }
        }

        /// <summary>
        /// Optional and not trimmed; when omitted, the path checks in CheckArgument are skipped.
        /// </summary>
        [Parameter(), ValidateNotNullOrEmpty()]
        public string AnswerFilePath
        {
            set
            {
                answerFilePath = value;
            }
        }

        [Parameter()]
        public SwitchParameter UseIPv6forCommunication
        {
            set
            {
                if (value.IsPresent)
                    this.ipMode = System.Net.Sockets.AddressFamily.InterNetworkV6;
            }
        }

        /// <summary>
        /// Reports the first failed check and returns false, in order: product name, username
        /// backslash, answer-file path rules, then the connection.
        /// </summary>
        private bool CheckArgument(string Host, string UserName, string PassWord)
        {
            StringVerification SV = new StringVerification();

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

            // Every answer-file check lies inside this block, so an empty or missing path skips
            // them all.
            if (!string.IsNullOrEmpty(this.answerFilePath))
            {
                if (this.answerFilePath.Contains("."))
                {
                    // The text after the last dot must be xml, ignoring case. For example,
                    // D:\out\cfg.XML passes, while D:\out.d\cfg fails because its last part is
                    // "d\cfg". A path with no dot at all fails in the else branch.
                    if (!this.answerFilePath.ToLower().Trim().Split('.')[this.answerFilePath.ToLower().Trim().Split('.').Length - 1].Equals("xml", StringComparison.OrdinalIgnoreCase))
                    {
                        ShowError(LogResource.GetString("Path_Format_Error"));
                        return false;
                    }
                }
                else
                {
                    ShowError(LogResource.GetString("Path_Format_Error"));
                    return false;
                }

                // A false result from the StringVerification directory check gives the same
                // path-format error.
                if (!SV.VerifyDirectory(this.answerFilePath))
                {
                    ShowError(LogResource.GetString("Path_Format_Error"));
                    return false;
                }

                // The path must not already name an existing file; an existing one is rejected.
                if (File.Exists(this.answerFilePath))
                    {
                        ShowError(LogResource.GetString("AnswerFile_Has_Been_Used"));
                        return false;
                    }  
            }
          
            // The connection is tried only after the path rules pass.
            if (!TestConnection(Host))
            {
                ShowError(string.Format(LogResource.GetString("Can_Not_Connect"), Host));
                return false;
            }

            return true;
        }

        protected override void ProcessRecord()
        {
            Argument a = new Argument();
            try
            {
                a.startType = CommandType.GetAgentConfig;
                if (!CheckArgument(this.host, this.username, this.password))
                    return;

                a.remoteHost = this.host;
                a.remoteIP = GetIPFromHostNameOrIP(this.host);
                a.userName = this.username;
                a.password = this.password;
                // The answer-file path goes only into the Argument and is not placed in the
                // parameter string below.
                a.answerFilePath = this.answerFilePath;
                List<string> localIPs = GetLocalIPs();
                a.messageIP = localIPs[0];
                a.messagePort = SeizePort(a.messageIP);
                // Only three values are sent, each quoted with a leading space: the switch, the
                // message IP, and the port.
                string parameter = " \"-RemoteGetAgentConfig\" \"" + a.messageIP + "\" \"" + a.messagePort 
                    + "\"";

                CommonStartProcess(a, parameter);
            }
            catch (Exception e)
            {
                // Any failure, including an empty local address list, is shown with its stack
                // trace.
                ShowError(e.ToString());
            }
        }
    }  
}
