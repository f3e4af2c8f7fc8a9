/*
 * A PowerShell cmdlet that collects a target host, credentials and optional manager service, port
 * and database settings, checks them with CheckManagerArgument, and then starts a process through
 * CommonStartProcess. The command line it passes carries a local message endpoint and the supplied
 * settings. Each parameter setter writes into fields on csav, which feed validation, into
 * tblParameters, which feeds the command line, or into both. PowerShell binds parameters before it
 * calls ProcessRecord, so both stores are filled by the time validation runs. Settings the caller
 * leaves out never enter tblParameters and so never reach the command line.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Management.Automation;
using System.Net.Sockets;
using RalmeNo.Deployment.CommonUtility;
using CalbeVio;
using UnattendedInstallation.Model;

namespace UnattendedInstallation.Operation
{
    [Cmdlet("Config", "DAManagerConfigInfo")]
    // ReSharper disable once InconsistentNaming
    public class RemoteConfigManager : RemoteBase
    {
        /// <summary>
        /// csav does two jobs: it holds the values handed to CheckManagerArgument and the launch
        /// Argument, and it supplies the key constants used for tblParameters.
        /// </summary>
        private ConstantStringAndVariable csav = new ConstantStringAndVariable();
        /// <summary>
        /// Maps csav key constants to caller-supplied strings. Only setters that were actually
        /// bound add entries, and AssembleCommandParameters turns the entries present into the tail
        /// of the command line.
        /// </summary>
        private Hashtable tblParameters = new Hashtable();

        #region parameters

        /// <summary>
        /// The parameters are write-only. Each setter only routes the bound value into csav,
        /// tblParameters or both, and nothing reads the value back through the property.
        /// </summary>
        [Parameter(Mandatory = true, Position = 0), ValidateNotNullOrEmpty]
        public string TargetName
        {
            set
            {
                // The host is stored twice: in csav.host for validation and the launch Argument,
                // and in the inherited remotehost field for RemoteBase.
                csav.host = value;
                remotehost = value;
            }
        }

        [Parameter(Mandatory = true, Position = 1), ValidateNotNullOrEmpty]
        public string Username
        {
            set
            {
                csav.username = value;
            }
        }

        [Parameter(Mandatory = true, Position = 2), ValidateNotNullOrEmpty]
        public string Password
        {
            set
            {
                csav.password = value;
            }
        }

        [Parameter, ValidateNotNullOrEmpty]
        public string ControlServiceHost
        {
            set
            {
                // Host settings like this one go only into tblParameters and have no csav field,
                // so CheckManagerArgument never receives them.
                tblParameters[csav.CONTROLSERVICEHOST] = value;
            }
        }

        [Parameter, ValidateNotNullOrEmpty]
        public string WebsitePort
        {
            set
            {
                // Port and database settings are written to both stores, so the same string is
                // validated through csav and forwarded through tblParameters.
                tblParameters[csav.WEBSITEPORT] = value;
                csav.websiteport = value;
            }
        }

        /// <summary>
        /// ValidateSet lets only "true" through, matched without regard to case by default. The
        /// failover flag can therefore be switched on but not set to false explicitly. Omitting it
        /// keeps it off the command line and leaves the csav field unchanged.
        /// </summary>
        [Parameter, ValidateSet("true")]
        public string UseControlServiceFailoverDatabase
        {
            set
            {
                tblParameters[csav.USECONTROLSERVICEFAILDB] = value;
                csav.useControlServiceFailDB = value;
            }
        }

        [Parameter, ValidateNotNullOrEmpty]
        public string ControlServiceFailoverDatabase
        {
            set
            {
                tblParameters[csav.CONTROLSERVICEFAILDB] = value;
                csav.controlServiceFailDB = value;
            }
        }

        [Parameter, ValidateSet("true", "false")]
        public string UseWindowsAuthenticationForControlServiceDatabase
        {
            set
            {
                tblParameters[csav.CONTROLUSEWINDOWS] = value;
                csav.controlServiceDBConfigUseWindows = value;

            }
        }

        [Parameter, ValidateNotNullOrEmpty]
        public string ControlDatabaseUsername
        {
            set
            {
                tblParameters[csav.CONTROLDBUSERNAME] = value;
                csav.controlDBUsername = value;
            }
        }

        [Parameter, ValidateNotNullOrEmpty]
        public string ControlDatabasePassword
        {
            set
            {

                tblParameters[csav.CONTROLDBPASSWORD] = value;
                csav.controlDBPassword = value;
            }
        }

        [Parameter, ValidateNotNullOrEmpty]
        public string MediaServiceHost
        {
            set
            {
                tblParameters[csav.MEDIASERVICEHOST] = value;
            }
        }

        [Parameter, ValidateNotNullOrEmpty]
        public string MediaServicePort
        {
            set
            {
                tblParameters[csav.MEDIASERVICEPORT] = value;
                csav.mediaServicePort = value;
            }
        }

        [Parameter, ValidateNotNullOrEmpty]
        public string MediaControlServiceHost
        {
            set
            {
                tblParameters[csav.MEDIACONTROLSERVICEHOST] = value;
            }
        }

        [Parameter, ValidateNotNullOrEmpty]
        public string MediaControlServicePort
        {
            set
            {
                tblParameters[csav.MEDIACONTROLSERVICEPORT] = value;
                csav.mediaControlServicePort = value;
            }
        }

        [Parameter, ValidateNotNullOrEmpty]
        public string MediaServiceDataPort
        {
            set
            {
                tblParameters[csav.MEDIASERVICEDATAPORT] = value;
                csav.mediaServiceDataPort = value;
            }
        }

        [Parameter, ValidateNotNullOrEmpty]
        public string ReportServiceHost
        {
            set
            {
                tblParameters[csav.REPORTSERVICEHOST] = value;
            }
        }

        [Parameter, ValidateNotNullOrEmpty]
        public string ReportServicePort
        {
            set
            {
                tblParameters[csav.REPORTSERVICEPORT] = value;
                csav.reportServicePort = value;
            }
        }
        [Parameter, ValidateNotNullOrEmpty]
        public string ReportControlServiceHost
        {
            set
            {
                tblParameters[csav.REPORTCONTROLHOST] = value;
            }
        }

        [Parameter, ValidateNotNullOrEmpty]
        public string ReportControlServicePort
        {
            set
            {
                tblParameters[csav.REPORTCONTROLPORT] = value;
                csav.reportControlServicePort = value;
            }
        }

        [Parameter, ValidateSet("true")]
        public string UseReportFailoverDatabase
        {
            set
            {
                tblParameters[csav.USEREPORTFAILOVERDB] = value;
                csav.useReportFailOverDB = value;
            }
        }

        [Parameter, ValidateNotNullOrEmpty]
        public string ReportFailoverDatabase
        {
            set
            {
                tblParameters[csav.REPORTFAILOVERDB] = value;
                csav.reportFailOverDB = value;
            }
        }

        [Parameter, ValidateSet("true", "false")]
        public string UseWindowsAuthenticationForReportServiceDatabase
        {
            set
            {

                tblParameters[csav.REPORTUSEWINDOWS] = value;
                csav.reportServiceDBConfigUseWindows = value;
            }
        }

        [Parameter, ValidateNotNullOrEmpty]
        public string ReportDatabaseUsername
        {
            set
            {
                tblParameters[csav.REPORTDBUSERNAME] = value;
                csav.reportDBUsername = value;
            }
        }

        [Parameter, ValidateNotNullOrEmpty]
        public string ReportDatabasePassword
        {
            set
            {
                tblParameters[csav.REPORTDBPASSWORD] = value;
                csav.reportDBPassword = value;
            }
        }

        [Parameter, ValidateSet("true")]
        public string UseAuditorFailoverDatabase
        {
            set
            {
                tblParameters[csav.USEAUDITORFAILOVERDB] = value;
                csav.useAuditorFailOverDB = value;
            }
        }

        [Parameter, ValidateNotNullOrEmpty]
        public string AuditorFailoverDatabase
        {
            set
            {
                tblParameters[csav.AUDITORFAILOVERDB] = value;
                csav.auditorFailOverDB = value;
            }
        }

        [Parameter, ValidateSet("true", "false")]
        public string UseWindowsAuthenticationForAuditorDatabase
        {
            set
            {
                tblParameters[csav.AUDITORUSEWINDOWS] = value;
                csav.auditorDBConfigUseWindows = value;
            }
        }

        [Parameter, ValidateNotNullOrEmpty]
        public string AuditorDatabaseUsername
        {
            set
            {
                tblParameters[csav.AUDITORDBUSERNAME] = value;
                csav.auditorDBUsername = value;
            }
        }

        [Parameter, ValidateNotNullOrEmpty]
        public string AuditorDatabasePassword
        {
            set
            {
                tblParameters[csav.AUDITORDBPASSWORD] = value;
                csav.auditorDBPassword = value;
            }
        }

        [Parameter]
        public SwitchParameter UseIPv6forCommunication
        {
            set
            {
                // Only the presence of the switch changes ipMode; when it is absent or passed as
                // false, ipMode keeps the value it already has.
                if (value.IsPresent)
                {
                    ipMode = AddressFamily.InterNetworkV6;
                }
            }
        }

        #endregion

        /// <summary>
        /// Runs after binding, in this order: validate, resolve the target, pick a local message
        /// endpoint, build the command line, then launch. Any exception along the way is caught and
        /// passed to ShowError.
        /// </summary>
        protected override void ProcessRecord()
        {
            Argument argument = new Argument();
            try
            {
                // startType tells CommonStartProcess which operation this launch performs; the
                // verify cmdlet follows the same flow with a different value.
                argument.startType = CommandType.ConfigManagerConfig;
                // The values are passed by position, so their order must match
                // CheckManagerArgument's parameter list. A false result returns before the host is
                // resolved or any process is started.
                bool result = CheckManagerArgument(csav.host, csav.username, csav.password,
                    csav.websiteport, csav.controlServiceDBConfigUseWindows,
                    csav.controlDBUsername, csav.controlDBPassword, csav.mediaServicePort,
                    csav.mediaServiceDataPort, csav.mediaControlServicePort, csav.reportServicePort,
                    csav.reportControlServicePort, csav.reportServiceDBConfigUseWindows,
                    csav.reportDBUsername, csav.reportDBPassword, csav.auditorDBConfigUseWindows,
                    csav.auditorDBUsername, csav.auditorDBPassword, csav.useAuditorFailOverDB,
                    csav.auditorFailOverDB, csav.useControlServiceFailDB, csav.controlServiceFailDB,
                    csav.useReportFailOverDB, csav.reportFailOverDB);
                if (!result)
                {
                    return;
                }
                argument.remoteHost = csav.host;
                // TargetName may be a name or an IP. It is resolved here and kept alongside the
                // original text, so the Argument carries both forms.
                argument.remoteIP = GetIPFromHostNameOrIP(csav.host);
                argument.userName = csav.username;
                argument.password = csav.password;
                List<string> ips = GetLocalIPs();
                // The first entry from GetLocalIPs becomes the message IP. If the list is empty,
                // the index throws and the catch block reports it.
                argument.messageIP = ips[0];
                // SeizePort is asked about that same address, so messageIP and messagePort form
                // one endpoint.
                argument.messagePort = SeizePort(argument.messageIP);
                // Each value is wrapped in double quotes. With message IP A and port 5000, the
                // string begins with a space, then the quoted switch, "A" and "5000", followed by
                // the output of AssembleCommandParameters.
                string arguments = " \"-DocAve6ConfigManager\" \"" + argument.messageIP
                   + "\" \"" + argument.messagePort + "\""
                    + AssembleCommandParameters(tblParameters);
                // CommonStartProcess receives the Argument with host, IP and credentials, plus the
                // string carrying the endpoint and settings.
                CommonStartProcess(argument, arguments);
            }
            catch (Exception exception)
            {
                ShowError(exception.ToString());
            }
        }
    }
}
