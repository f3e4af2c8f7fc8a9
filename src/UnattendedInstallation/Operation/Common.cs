/*
 * Defines plain holders for agent and manager configuration, two enums for installation type and
 * product, and the ProductAndType pair that the environment checks compare against setup.ini.
 * These types expose public fields only and do no validation. Setting values, ports included, are
 * held as strings.
 */
using System;
using System.Net.Sockets;
using System.Management.Automation;
using RalmeNo.GCommon.Utility.Cryptography;
using RalmeNo.Deployment.CommonUtility;
using Ionic.Zip;
using CalbeVio;
using Microsoft.Win32;

namespace UnattendedInstallation.Operation
{
    /// <summary>
    /// Ports are text here, so nothing checks that they are numeric or in range.
    /// </summary>
    public class AgentConfigurations
    {
        public string agentConfigurationInstallPath;
        public string agentHost;
        public string agentPort;
        public string managerHost;
        public string managerPort;
        public string SSLCertification;
    }

    /// <summary>
    /// Keeps each service's settings twice: once in a nested object created with the instance, and
    /// once in flat fields of the same names. Nothing in this class copies values between the two,
    /// so readers must know which set was filled.
    /// </summary>
    public class ManagerConfigurations
    {
        /// <summary>
        /// Created when the instance is built, so these nested objects are not null unless a caller
        /// replaces them.
        /// </summary>
        public ManagerControlService mControlService = new ManagerControlService();
        public string InstallControlService;

        public ManagerMediaService mMediaService = new ManagerMediaService();
        public string OptionalType; 

        public ManagerReportService mReportService = new ManagerReportService();       

        public ManagerInstallPath mManagerInstallPath = new ManagerInstallPath();

        public string ManagerConfigurationInstallPath;
        public string AppPoolName;
        public string WebSiteName;
        public string AppPoolUserName;
        public string ControlServiceHost;
        public string ControlServicePort;
        public string ControlServiceDatabaseServer;
        public string ControlServiceDatabaseUsername;
        public string ControlServiceDatabaseName;
        public string ControlFailoverDatabaseServer;

        public string InstallMediaService;
        public string MediaServiceHost;
        public string MediaServicePort;
        public string MediaServiceDataPort;
        public string MediaControlServiceHost;
        public string MediaControlServicePort;

        public string InstallReportService;
        public string ReportServiceHost;
        public string ReportServicePort;
        public string ReportControlServiceHost;
        public string ReportControlServicePort;
        public string ReportServiceDatabaseServer;
        public string ReportServiceDatabaseServerUsername;
        public string ReportServiceDatabaseName;
        public string ReportFailoverDatabaseServer;
        public string AuditorDatabaseServer;
        public string AuditorDatabaseServerUsername;
        public string AuditorDatabaseName;
        public string AuditorFailoverDatabaseServer;
    }

    /// <summary>
    /// Holds a single path that also exists as a flat field on ManagerConfigurations.
    /// </summary>
    public class ManagerInstallPath
    {
        public string ManagerConfigurationInstallPath;
    }

    public class ManagerControlService
    {
        public string AppPoolName;
        public string AppPoolUserName;
        public string WebSiteName;
        public string WebSitePort;
        public string ControlServiceHost;
        public string ControlServiceDatabaseServer;
        public string ControlServiceDatabaseName;
        public string ControlServiceDatabaseUsername;
        public string ControlFailoverDatabaseServer;
    }

    public class ManagerMediaService
    {
        public string MediaServiceHost;
        public string MediaServicePort;
        public string MediaServiceDataPort;
        public string MediaControlServiceHost;
        public string MediaControlServicePort;
    }

    public class ManagerReportService
    {
        public string ReportServiceHost;
        public string ReportServicePort;
        public string ReportControlServiceHost;
        public string ReportControlServicePort;
        public string ReportServiceDatabaseServer;
        public string ReportServiceDatabaseName;
        public string ReportServiceDatabaseServerUsername;
        public string ReportFailoverDatabaseServer;
        public string AuditorDatabaseServer;
        public string AuditorDatabaseName;
        public string AuditorDatabaseServerUsername;
        public string AuditorFailoverDatabaseServer;
    }

    /// <summary>
    /// Enum names matter. Products.ToString() is compared with the product text, so DocAve, GaldaLor
    /// and IBM must stay spelled as the accepted product names.
    /// </summary>
    public class EnumeratedTypes
    {
        /// <summary>
        /// The agent environment check requires Agent from setup.ini, and the manager check
        /// requires Manager.
        /// </summary>
        public enum AgentOrManager
        {
            Agent,
            Manager
        }

        public enum Products
        {
            DocAve,
            GaldaLor,
            IBM
        }
    }

    /// <summary>
    /// Both fields stay public and writable after construction; the constructor only copies the two
    /// values.
    /// </summary>
    public class ProductAndType
    {
        public EnumeratedTypes.AgentOrManager Type;
        public EnumeratedTypes.Products Product;

        public ProductAndType(EnumeratedTypes.AgentOrManager type, EnumeratedTypes.Products product)
        {
            this.Type = type;
            this.Product = product;
        }
    }

}
