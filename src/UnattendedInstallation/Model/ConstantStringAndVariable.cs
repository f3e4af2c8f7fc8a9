/*
 * Groups two sets of public string fields: values such as host, credentials, ports, failover
 * databases and Windows-authentication flags, and a set of upper-case fields holding key names.
 * All of them are mutable instance fields, including the key names, so any code holding an
 * instance can change them. Each value field starts as string.Empty, except password, which starts
 * as null.
 */
namespace UnattendedInstallation.Model
{
    public class ConstantStringAndVariable
    {

        public string host = string.Empty;
        public string username = string.Empty;
        /// <summary>
        /// This is the only value field without an initializer, so it stays null until assigned,
        /// and a comparison with string.Empty does not match an unset password.
        /// </summary>
        public string password;
        public string passphrase = string.Empty;
        public string websiteport = string.Empty;
        /// <summary>
        /// The Use... flags and the ...UseWindows settings are kept as strings rather than bools,
        /// so the text they accept is set by whatever code reads and writes them.
        /// </summary>
        public string useControlServiceFailDB = string.Empty;
        public string controlServiceFailDB = string.Empty;
        public string controlServiceDBConfigUseWindows = string.Empty;
        public string controlDBUsername = string.Empty;
        public string controlDBPassword = string.Empty;
        public string mediaServicePort = string.Empty;
        public string mediaServiceDataPort = string.Empty;
        public string mediaControlServicePort = string.Empty;
        public string reportServicePort = string.Empty;
        public string reportControlServicePort = string.Empty;
        public string useReportFailOverDB = string.Empty;
        public string reportFailOverDB = string.Empty;
        public string reportServiceDBConfigUseWindows = string.Empty;
        public string reportDBUsername = string.Empty;
        public string reportDBPassword = string.Empty;
        public string useAuditorFailOverDB = string.Empty;
        public string auditorFailOverDB = string.Empty;
        public string auditorDBConfigUseWindows = string.Empty;
        public string auditorDBUsername = string.Empty;
        public string auditorDBPassword = string.Empty;


        /// <summary>
        /// Each key name echoes a value field above; for example, WEBSITEPORT holds "WebSitePort"
        /// next to websiteport. The five ...HOST keys share the single host field, and username,
        /// password and passphrase have no key.
        /// </summary>
        public string CONTROLSERVICEHOST = "ControlServiceAddress";
        public string WEBSITEPORT = "WebSitePort";
        public string USECONTROLSERVICEFAILDB = "UseControlServiceFailDB";
        public string CONTROLSERVICEFAILDB = "ControlServiceFailDB";
        public string CONTROLUSEWINDOWS = "ControlServiceDBConfigUseWindows";
        public string CONTROLDBUSERNAME = "ControlDBUsername";
        public string CONTROLDBPASSWORD = "ControlDBPassword";
        public string MEDIASERVICEHOST = "MediaServiceAddress";
        public string MEDIASERVICEPORT = "MediaServicePort";
        public string MEDIASERVICEDATAPORT = "MediaServiceDataPort";
        public string MEDIACONTROLSERVICEHOST = "MediaControlServiceAddress";
        public string MEDIACONTROLSERVICEPORT = "MediaControlServicePort";
        public string REPORTSERVICEHOST = "ReportServiceAddress";
        public string REPORTSERVICEPORT = "ReportServicePort";
        public string REPORTCONTROLHOST = "ReportControlServiceAddress";
        public string REPORTCONTROLPORT = "ReportControlServicePort";
        public string USEREPORTFAILOVERDB = "UseReportFailOverDB";
        public string REPORTFAILOVERDB = "ReportFailOverDB";
        public string REPORTUSEWINDOWS = "ReportServiceDBConfigUseWindows";
        public string REPORTDBUSERNAME = "ReportDBUsername";
        public string REPORTDBPASSWORD = "ReportDBPassword";
        /// <summary>
        /// The auditor pair is declared failover database first, then its Use flag, the reverse of
        /// the report group; code that reads these by field name is not affected by that order.
        /// </summary>
        public string AUDITORFAILOVERDB = "AuditorFailOverDB";
        public string USEAUDITORFAILOVERDB = "UseAuditorFailOverDB";
        public string AUDITORUSEWINDOWS = "AuditorDBConfigUseWindows";
        public string AUDITORDBUSERNAME = "AuditorDBUsername";
        public string AUDITORDBPASSWORD = "AuditorDBPassword";

    }
}
