/*
 * A PowerShell cmdlet that takes a target host, credentials and an optional answer file path, and
 * checks them locally before testing that the host can be reached. It then starts a process
 * through CommonStartProcess with a command line that carries only a switch and the local message
 * endpoint. The answer file path travels on the Argument object rather than on the command line.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;
using System.Net.Sockets;
using RalmeNo.Deployment.CommonUtility;
using CalbeVio;

namespace UnattendedInstallation.Operation
{
    [Cmdlet(VerbsCommon.Get, "DAManagerConfigInfo")]
    // ReSharper disable once InconsistentNaming
    public class RemoteGetManagerConfig : RemoteBase
    {
        private string host = string.Empty;
        private string username = string.Empty;
        private string password;
        /// <summary>
        /// Stays empty unless AnswerFilePath is bound, and that is what makes the whole answer-file
        /// block in CheckArgument optional.
        /// </summary>
        private string answerFilePath = string.Empty;

        #region Parameters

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

        [Parameter, ValidateNotNullOrEmpty]
        public string AnswerFilePath
        {
            set
            {
                answerFilePath = value;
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

        /// <summary>
        /// Returns false at the first failed check after showing one localized message. The cheap
        /// local checks come first and TestConnection comes last.
        /// </summary>
        private bool CheckArgument(string Host, string UserName, string PassWord)
        {
            StringVerification sv = new StringVerification();
            // product is inherited from RemoteBase. The comparison ignores case, so any casing of
            // the three accepted names passes.
            if (!(product.Equals("DocAve", StringComparison.OrdinalIgnoreCase) || product.Equals("GaldaLor", StringComparison.OrdinalIgnoreCase) || product.Equals("IBM", StringComparison.OrdinalIgnoreCase)))
            {
                ShowError(RemoteCmdletBase.LogResource.GetString("ProductType_Wrong"));
                return false;
            }

            if (!UserName.Contains("\\"))
            {
                ShowError(RemoteCmdletBase.LogResource.GetString("Username_Format_Error"));
                return false;
            }

            if (!string.IsNullOrEmpty(answerFilePath))
            {
                if (answerFilePath.Contains("."))
                {
                    // Checks the text after the last dot of the trimmed, lower-cased path.
                    // C:\conf\setup.XML yields xml and passes, while setup.xml.bak yields bak and
                    // fails. A path with no dot has already gone to the else branch.
                    if (!answerFilePath.ToLower().Trim().Split('.')[answerFilePath.ToLower().Trim().Split('.').Length - 1].Equals("xml", StringComparison.OrdinalIgnoreCase))
                    {
                        ShowError(RemoteCmdletBase.LogResource.GetString("Path_Format_Error"));
                        return false;
                    }
                }
                else
                {
                    ShowError(RemoteCmdletBase.LogResource.GetString("Path_Format_Error"));
                    return false;
                }

                // Beyond the extension, the path must pass sv.VerifyDirectory, and it must not yet
                // name an existing file; an existing file stops the cmdlet.
                if (!sv.VerifyDirectory(answerFilePath))
                {
                    ShowError(RemoteCmdletBase.LogResource.GetString("Path_Format_Error"));
                    return false;
                }
                else
                {
                    if (System.IO.File.Exists(answerFilePath))
                    {
                        ShowError(RemoteCmdletBase.LogResource.GetString("AnswerFile_Has_Been_Used"));
                        return false;
                    }
                }
            }

            // The target is contacted only after every local check has passed, so malformed input
            // fails without calling TestConnection.
            if (!TestConnection(Host))
            {
                ShowError(string.Format(RemoteCmdletBase.LogResource.GetString("Can_Not_Connect"), Host));
                return false;
            }

            return true;
        }

        protected override void ProcessRecord()
        {
            Argument argument = new Argument();
            try
            {
                argument.startType = CommandType.GetManagerConfig;

                bool result = CheckArgument(host, username, password);
                if (!result)
                {
                    return;
                }
                argument.remoteHost = host;
                argument.remoteIP = GetIPFromHostNameOrIP(host);
                argument.userName = username;
                argument.password = password;
                // The answer file path reaches CommonStartProcess only through the Argument
                // object; the command line built below does not include it.
                argument.answerFilePath = answerFilePath;

                List<string> ips = GetLocalIPs();
                // The first local IP and the port SeizePort returns for it form the message
                // endpoint. An empty IP list throws and ends up in the catch.
                argument.messageIP = ips[0];
                argument.messagePort = SeizePort(argument.messageIP);
                string arguments = " \"-RemoteGetManagerConfig\" \""+ argument.messageIP
                        + "\" \"" + argument.messagePort+"\"";
                CommonStartProcess(argument, arguments);
            }
            catch (Exception exception)
            {
                ShowError(exception.ToString());
            }
        }
    }
}
