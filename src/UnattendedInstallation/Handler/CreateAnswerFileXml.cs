/*
 * Builds unattended-installation answer files as XML. One public method fills an agent answer
 * model from AgentConfigurations, and two others fill a manager answer model from
 * ManagerConfigurations. Each builds a fresh object graph with no shared state between calls, then
 * passes it with the output path to CreateAnswerFile. CreateAnswerFile picks an XmlSerializer by
 * the object's runtime type and writes the XML, replacing any existing file. Every flag is a
 * string such as "true" or "false" and goes into the XML exactly as written here.
 */
using System;
using System.IO;
using UnattendedInstallation.Model;
using UnattendedInstallation.Operation;

namespace UnattendedInstallation.Handler
{
    /// <summary>
    /// Holds no fields, so one instance can be reused for any number of saves and in any order.
    /// </summary>
    public class CreateAnswerFileXml
    {
        /// <summary>
        /// Writes an agent answer file to fileNamePath. Only the install path, manager host,
        /// manager port and agent port come from aConfig, and they are copied untrimmed. Every
        /// other value is either empty or a fixed literal.
        /// </summary>
        public void SaveAnswerFileInfo(string fileNamePath, AgentConfigurations aConfig)
        {
            // The root and its two top-level sections are created first, because every later
            // assignment reaches through SetupData or UserData and would throw if either were
            // null.
            Unattended unattended = new Unattended();
            unattended.SetupData = new SetupDataClass();
            unattended.UserData = new UserDataClass();
            // The version string is a fixed literal. It is not read from aConfig, so every agent
            // file carries the same value.
            unattended.Version = "NorreZo 6";

            #region [---UserData---]

            // Name and organization are always written empty. They are created anyway, so the
            // serialized file has the same structure on every run.
            unattended.UserData.Name = new UserDataClass.UserNameClass();
            unattended.UserData.Name.Value = string.Empty;

            unattended.UserData.Organization = new UserDataClass.OrganizationClass();
            unattended.UserData.Organization.Value = string.Empty;

            // Each nested holder in this chain is created immediately before its members are set.
            // Reordering these lines so a member is set first would throw a
            // NullReferenceException.
            unattended.SetupData.SetupLocation = new SetupDataClass.SetupLocationClass();
            unattended.SetupData.SetupLocation.InstallFolder = new SetupDataClass.SetupLocationClass.InstallFolderClass();
            unattended.SetupData.SetupLocation.InstallFolder.CustomizedType = "false";
            // Unlike the trimmed values in SaveManagerAnswerFileInfo, the path is passed through
            // as given. Surrounding spaces in agentConfigurationInstallPath end up in the file.
            unattended.SetupData.SetupLocation.InstallFolder.Value = aConfig.agentConfigurationInstallPath;
            unattended.SetupData.SetupLocation.InstallFolder.AllowDefault = "false";

            // Manager host and port are copied straight from aConfig. Whatever text or number
            // those members hold becomes the element content, with no validation.
            unattended.SetupData.CommunicationConfig = new SetupDataClass.CommunicationConfigClass();
            unattended.SetupData.CommunicationConfig.ControlAddress = new SetupDataClass.CommunicationConfigClass.ControlAddressClass();
            unattended.SetupData.CommunicationConfig.ControlAddress.Value = aConfig.managerHost;

            unattended.SetupData.CommunicationConfig.ControlPort = new SetupDataClass.CommunicationConfigClass.ControlPortClass();
            unattended.SetupData.CommunicationConfig.ControlPort.Value = aConfig.managerPort;

            unattended.SetupData.CommunicationConfig.AgentPort = new SetupDataClass.CommunicationConfigClass.AgentPortClass();
            unattended.SetupData.CommunicationConfig.AgentPort.Value = aConfig.agentPort;
            // Only the agent port is marked "true" for AllowDefault in this file. The install
            // folder above is marked "false".
            unattended.SetupData.CommunicationConfig.AgentPort.AllowDefault = "true";

            // The certificate value and type are both left empty.
            unattended.SetupData.SSLCertification = new SetupDataClass.SSLCertificationClass();
            unattended.SetupData.SSLCertification.Certification = new SetupDataClass.SSLCertificationClass.CertificationClass();
            unattended.SetupData.SSLCertification.Certification.Value = string.Empty;
            unattended.SetupData.SSLCertification.Certification.Type = string.Empty;

            // The manager passphrase, account user name and account password are all written
            // empty, and each of them is flagged as not encrypted ("false").
            unattended.SetupData.AgentConfiguration = new SetupDataClass.AgentConfigurationClass();
            unattended.SetupData.AgentConfiguration.AgentAuthentication = new SetupDataClass.AgentConfigurationClass.AgentAuthenticationClass();
            unattended.SetupData.AgentConfiguration.AgentAuthentication.ManagerPassphrase = new SetupDataClass.AgentConfigurationClass.AgentAuthenticationClass.ManagerPassphraseClass();
            unattended.SetupData.AgentConfiguration.AgentAuthentication.ManagerPassphrase.Value = "";
            unattended.SetupData.AgentConfiguration.AgentAuthentication.ManagerPassphrase.EncryptedPassphrase = "false";

            unattended.SetupData.AgentConfiguration.AgentAccount = new SetupDataClass.AgentConfigurationClass.AgentAccountClass();
            unattended.SetupData.AgentConfiguration.AgentAccount.Username = new SetupDataClass.AgentConfigurationClass.AgentAccountClass.UsernameClass();
            unattended.SetupData.AgentConfiguration.AgentAccount.Username.Value = string.Empty;
            unattended.SetupData.AgentConfiguration.AgentAccount.Username.EncryptedUsername = "false";

            unattended.SetupData.AgentConfiguration.AgentAccount.Password = new SetupDataClass.AgentConfigurationClass.AgentAccountClass.PasswordClass();
            unattended.SetupData.AgentConfiguration.AgentAccount.Password.Value = string.Empty;
            unattended.SetupData.AgentConfiguration.AgentAccount.Password.EncryptedPassword = "false";


            #endregion


            // Serialization happens only after the whole graph is built. If anything above throws,
            // for example a null aConfig, no file is created or truncated.
            CreateAnswerFile(unattended, fileNamePath);
        }

        /// <summary>
        /// Writes a manager answer file with a different field mapping from
        /// SaveManagerAnswerFileInfo. No value is trimmed. The three install-service values and the
        /// AllowSpecified/AllowDefault markers are left empty. Credential user names are empty, and
        /// several of them are flagged as encrypted.
        /// </summary>
        public void SaveManagerAnswerFileInfo1(string fileNamePath, ManagerConfigurations managerConfig)
        {
            // As in the agent method, the root sections are created before anything is assigned
            // through them.
            ManagerUnattended mUnattended = new ManagerUnattended();
            mUnattended.SetupData = new ManagerSetupDataClass();
            mUnattended.UserData = new ManagerUserDataClass();
            // The manager version literal differs from the agent one. Both manager methods write
            // the same value.
            mUnattended.Version = "NorreZo 6 Manager";

            #region [---UserData---]

            mUnattended.UserData.Name = new ManagerUserDataClass.UserNameClass();
            mUnattended.UserData.Name.Value = string.Empty;

            mUnattended.UserData.Organization = new ManagerUserDataClass.OrganizationClass();
            mUnattended.UserData.Organization.Value = string.Empty;

            // The install folder is built the same way as in the agent file, with AllowDefault and
            // CustomizedType both "false".
            mUnattended.SetupData.SetupLocation = new ManagerSetupDataClass.SetupLocationClass();
            mUnattended.SetupData.SetupLocation.InstallFolder = new ManagerSetupDataClass.SetupLocationClass.InstallFolderClass();
            // The path is copied untrimmed, so a null ManagerConfigurationInstallPath passes
            // through here without an exception.
            mUnattended.SetupData.SetupLocation.InstallFolder.Value = managerConfig.ManagerConfigurationInstallPath;
            mUnattended.SetupData.SetupLocation.InstallFolder.AllowDefault = "false";
            mUnattended.SetupData.SetupLocation.InstallFolder.CustomizedType = "false";

            // OptionalType, AppPoolName, the database name and server, the web site port and the
            // web site name are taken from managerConfig. The remaining control entries are
            // literals or empty.
            mUnattended.SetupData.ControlConfig = new ManagerSetupDataClass.ControlConfigClass();
            mUnattended.SetupData.ControlConfig.OptionalType = new ManagerSetupDataClass.ControlConfigClass.OptionalTypeClass();
            mUnattended.SetupData.ControlConfig.OptionalType.Value = managerConfig.OptionalType;
            mUnattended.SetupData.ControlConfig.AppPoolName = new ManagerSetupDataClass.ControlConfigClass.AppPoolNameClass();
            mUnattended.SetupData.ControlConfig.AppPoolName.Value = managerConfig.AppPoolName;
            mUnattended.SetupData.ControlConfig.AppPoolPassword = new ManagerSetupDataClass.ControlConfigClass.AppPoolPasswordClass();
            mUnattended.SetupData.ControlConfig.AppPoolPassword.Value = string.Empty;
            mUnattended.SetupData.ControlConfig.AppPoolPassword.EncryptedPassword = "false";
            mUnattended.SetupData.ControlConfig.AppPoolUserName = new ManagerSetupDataClass.ControlConfigClass.AppPoolUserNameClass();
            mUnattended.SetupData.ControlConfig.AppPoolUserName.Value = string.Empty;
            mUnattended.SetupData.ControlConfig.AppPoolUserName.EncryptedUsername = "false";
            mUnattended.SetupData.ControlConfig.ControlDatabaseIsIntegrated = new ManagerSetupDataClass.ControlConfigClass.ControlDatabaseIsIntegratedClass();
            // Integrated database access is hard-coded to "true" for the control database, as it
            // is for the auditor and report databases further down.
            mUnattended.SetupData.ControlConfig.ControlDatabaseIsIntegrated.Value = "true";
            mUnattended.SetupData.ControlConfig.ControlDatabaseName = new ManagerSetupDataClass.ControlConfigClass.ControlDatabaseNameClass();
            mUnattended.SetupData.ControlConfig.ControlDatabaseName.Value = managerConfig.ControlServiceDatabaseName;
            mUnattended.SetupData.ControlConfig.ControlDatabasePassword = new ManagerSetupDataClass.ControlConfigClass.ControlDatabasePasswordClass();
            mUnattended.SetupData.ControlConfig.ControlDatabasePassword.Value = string.Empty;
            mUnattended.SetupData.ControlConfig.ControlDatabasePassword.EncryptedPassword = "false";
            mUnattended.SetupData.ControlConfig.ControlDatabasePassphrase = new ManagerSetupDataClass.ControlConfigClass.ControlDatabasePassphraseClass();
            mUnattended.SetupData.ControlConfig.ControlDatabasePassphrase.Value = string.Empty;
            // In this mapping the control database passphrase is flagged as encrypted, even though
            // its value is empty. The password just above is flagged "false".
            mUnattended.SetupData.ControlConfig.ControlDatabasePassphrase.EncryptedPassphrase = "true";
            mUnattended.SetupData.ControlConfig.ControlDatabaseServer = new ManagerSetupDataClass.ControlConfigClass.ControlDatabaseServerClass();
            mUnattended.SetupData.ControlConfig.ControlDatabaseServer.Value = managerConfig.ControlServiceDatabaseServer;
            mUnattended.SetupData.ControlConfig.ControlDatabaseUsername = new ManagerSetupDataClass.ControlConfigClass.ControlDatabaseUsernameClass();
            mUnattended.SetupData.ControlConfig.ControlDatabaseUsername.Value = string.Empty;
            // The control database user name is empty but flagged as encrypted.
            // SaveManagerAnswerFileInfo instead copies ControlServiceDatabaseUsername and flags it
            // "false".
            mUnattended.SetupData.ControlConfig.ControlDatabaseUsername.EncryptedUsername = "true";
            // This mapping copies ControlFailoverDatabaseServer, whereas SaveManagerAnswerFileInfo
            // always writes an empty control failover server.
            mUnattended.SetupData.ControlConfig.ControlFailoverDBServer = new ManagerSetupDataClass.ControlConfigClass.ControlFailoverDBServerClass();
            mUnattended.SetupData.ControlConfig.ControlFailoverDBServer.Value = managerConfig.ControlFailoverDatabaseServer;
            mUnattended.SetupData.ControlConfig.WebSitePort = new ManagerSetupDataClass.ControlConfigClass.WebSitePortClass();
            mUnattended.SetupData.ControlConfig.WebSitePort.Value = managerConfig.ControlServicePort;
            mUnattended.SetupData.ControlConfig.ControlService = new ManagerSetupDataClass.ControlConfigClass.ControlServiceClass();
            // The control service flag is left empty here rather than set to "true" or "false"
            // from InstallControlService.
            mUnattended.SetupData.ControlConfig.ControlService.Value = string.Empty;
            mUnattended.SetupData.ControlConfig.WebSiteName = new ManagerSetupDataClass.ControlConfigClass.WebSiteNameClass();
            mUnattended.SetupData.ControlConfig.WebSiteName.Value = managerConfig.WebSiteName;


            // The media host and ports are copied as given. AllowSpecified and both AllowDefault
            // markers are empty strings rather than "true".
            mUnattended.SetupData.MediaConfig = new ManagerSetupDataClass.MediaConfigClass();
            mUnattended.SetupData.MediaConfig.MediaControlAddress = new ManagerSetupDataClass.MediaConfigClass.MediaControlAddressClass();
            mUnattended.SetupData.MediaConfig.MediaControlAddress.Value = managerConfig.MediaControlServiceHost;
            // Here AllowSpecified is an empty string, which is different text from the "true"
            // written by SaveManagerAnswerFileInfo.
            mUnattended.SetupData.MediaConfig.MediaControlAddress.AllowSpecified = string.Empty;
            mUnattended.SetupData.MediaConfig.MediaControlPort = new ManagerSetupDataClass.MediaConfigClass.MediaControlPortClass();
            mUnattended.SetupData.MediaConfig.MediaControlPort.Value = managerConfig.MediaControlServicePort;
            mUnattended.SetupData.MediaConfig.MediaDataPort = new ManagerSetupDataClass.MediaConfigClass.MediaDataPortClass();
            mUnattended.SetupData.MediaConfig.MediaDataPort.Value = managerConfig.MediaServiceDataPort;
            mUnattended.SetupData.MediaConfig.MediaDataPort.AllowDefault = string.Empty;
            mUnattended.SetupData.MediaConfig.MediaService = new ManagerSetupDataClass.MediaConfigClass.MediaServiceClass();
            // The media service flag is left empty and is not derived from InstallMediaService.
            mUnattended.SetupData.MediaConfig.MediaService.Value = string.Empty;
            mUnattended.SetupData.MediaConfig.MediaServicePort = new ManagerSetupDataClass.MediaConfigClass.MediaServicePortClass();
            mUnattended.SetupData.MediaConfig.MediaServicePort.Value = managerConfig.MediaServicePort;
            mUnattended.SetupData.MediaConfig.MediaServicePort.AllowDefault = string.Empty;

            // The auditor and report databases are written with integrated access "true" and empty
            // passwords. Their servers, names, failover servers, control address and ports come
            // from managerConfig.
            mUnattended.SetupData.ReportConfig = new ManagerSetupDataClass.ReportConfigClass();
            mUnattended.SetupData.ReportConfig.AuditorDatabaseIsIntegrated = new ManagerSetupDataClass.ReportConfigClass.AuditorDatabaseIsIntegratedClass();
            mUnattended.SetupData.ReportConfig.AuditorDatabaseIsIntegrated.Value = "true";
            mUnattended.SetupData.ReportConfig.AuditorDatabaseName = new ManagerSetupDataClass.ReportConfigClass.AuditorDatabaseNameClass();
            mUnattended.SetupData.ReportConfig.AuditorDatabaseName.Value = managerConfig.AuditorDatabaseName;
            mUnattended.SetupData.ReportConfig.AuditorDatabasePassword = new ManagerSetupDataClass.ReportConfigClass.AuditorDatabasePasswordClass();
            // In this mapping the auditor password is flagged as encrypted while being empty. The
            // report database password below is flagged "false".
            mUnattended.SetupData.ReportConfig.AuditorDatabasePassword.EncryptedPassword = "true";
            mUnattended.SetupData.ReportConfig.AuditorDatabasePassword.Value = string.Empty;
            mUnattended.SetupData.ReportConfig.AuditorDatabaseServer = new ManagerSetupDataClass.ReportConfigClass.AuditorDatabaseServerClass();
            mUnattended.SetupData.ReportConfig.AuditorDatabaseServer.Value = managerConfig.AuditorDatabaseServer;
            mUnattended.SetupData.ReportConfig.AuditorDatabaseUserName = new ManagerSetupDataClass.ReportConfigClass.AuditorDatabaseUserNameClass();
            mUnattended.SetupData.ReportConfig.AuditorDatabaseUserName.Value = string.Empty;
            // Both report-section user names, auditor and report, are empty and flagged as
            // encrypted.
            mUnattended.SetupData.ReportConfig.AuditorDatabaseUserName.EncryptedUsername = "true";
            mUnattended.SetupData.ReportConfig.AuditorFailoverDBServer = new ManagerSetupDataClass.ReportConfigClass.AuditorFailoverDBServerClass();
            mUnattended.SetupData.ReportConfig.AuditorFailoverDBServer.Value = managerConfig.AuditorFailoverDatabaseServer;
            mUnattended.SetupData.ReportConfig.ReportControlAddress = new ManagerSetupDataClass.ReportConfigClass.ReportControlAddressClass();
            mUnattended.SetupData.ReportConfig.ReportControlAddress.Value = managerConfig.ReportControlServiceHost;
            mUnattended.SetupData.ReportConfig.ReportControlAddress.AllowSpecified = string.Empty;
            mUnattended.SetupData.ReportConfig.ReportControlPort = new ManagerSetupDataClass.ReportConfigClass.ReportControlPortClass();
            mUnattended.SetupData.ReportConfig.ReportControlPort.Value = managerConfig.ReportControlServicePort;
            mUnattended.SetupData.ReportConfig.ReportDatabaseIsIntegrated = new ManagerSetupDataClass.ReportConfigClass.ReportDatabaseIsIntegratedClass();
            mUnattended.SetupData.ReportConfig.ReportDatabaseIsIntegrated.Value = "true";
            mUnattended.SetupData.ReportConfig.ReportDatabaseName = new ManagerSetupDataClass.ReportConfigClass.ReportDatabaseNameClass();
            mUnattended.SetupData.ReportConfig.ReportDatabaseName.Value = managerConfig.ReportServiceDatabaseName;
            mUnattended.SetupData.ReportConfig.ReportDatabasePassword = new ManagerSetupDataClass.ReportConfigClass.ReportDatabasePasswordClass();
            mUnattended.SetupData.ReportConfig.ReportDatabasePassword.EncryptedPassword = "false";
            mUnattended.SetupData.ReportConfig.ReportDatabasePassword.Value = string.Empty;
            mUnattended.SetupData.ReportConfig.ReportDatabaseServer = new ManagerSetupDataClass.ReportConfigClass.ReportDatabaseServerClass();
            mUnattended.SetupData.ReportConfig.ReportDatabaseServer.Value = managerConfig.ReportServiceDatabaseServer;
            mUnattended.SetupData.ReportConfig.ReportDatabaseUserName = new ManagerSetupDataClass.ReportConfigClass.ReportDatabaseUserNameClass();
            mUnattended.SetupData.ReportConfig.ReportDatabaseUserName.Value = string.Empty;
            mUnattended.SetupData.ReportConfig.ReportDatabaseUserName.EncryptedUsername = "true";
            mUnattended.SetupData.ReportConfig.ReportFailoverDBServer = new ManagerSetupDataClass.ReportConfigClass.ReportFailoverDBServerClass();
            mUnattended.SetupData.ReportConfig.ReportFailoverDBServer.Value = managerConfig.ReportFailoverDatabaseServer;
            // The report service flag is left empty and is not derived from InstallReportService.
            mUnattended.SetupData.ReportConfig.ReportService = new ManagerSetupDataClass.ReportConfigClass.ReportServiceClass();
            mUnattended.SetupData.ReportConfig.ReportService.Value = string.Empty;
            mUnattended.SetupData.ReportConfig.ReportServicePort = new ManagerSetupDataClass.ReportConfigClass.ReportServicePortClass();
            // This mapping sets AllowDefault before Value. The order of the two assignments does
            // not affect the serialized result.
            mUnattended.SetupData.ReportConfig.ReportServicePort.AllowDefault = string.Empty;
            mUnattended.SetupData.ReportConfig.ReportServicePort.Value = managerConfig.ReportServicePort;
            #endregion


            // The same private writer is used for both root types. It recognizes a
            // ManagerUnattended by elimination, because the object is not an Unattended.
            CreateAnswerFile(mUnattended, fileNamePath);
        }

        /// <summary>
        /// Writes a manager answer file with trimmed text values, real credential user names and
        /// explicit "true"/"false" service flags. Every member that is trimmed or parsed here must
        /// be non-null, because Trim, ToString and bool.Parse throw on null, and any such throw
        /// happens before the file is opened.
        /// </summary>
        public void SaveManagerAnswerFileInfo(string fileNamePath, ManagerConfigurations managerConfig)
        {
            ManagerUnattended mUnattended = new ManagerUnattended();
            mUnattended.SetupData = new ManagerSetupDataClass();
            mUnattended.UserData = new ManagerUserDataClass();
            mUnattended.Version = "NorreZo 6 Manager";

            #region [---UserData---]

            mUnattended.UserData.Name = new ManagerUserDataClass.UserNameClass();
            mUnattended.UserData.Name.Value = string.Empty;

            mUnattended.UserData.Organization = new ManagerUserDataClass.OrganizationClass();
            mUnattended.UserData.Organization.Value = string.Empty;

            mUnattended.SetupData.SetupLocation = new ManagerSetupDataClass.SetupLocationClass();
            mUnattended.SetupData.SetupLocation.InstallFolder = new ManagerSetupDataClass.SetupLocationClass.InstallFolderClass();
            // Trim removes leading and trailing white space. For example, "  C:\\Apps  " is
            // written as "C:\\Apps". A null path throws a NullReferenceException here.
            mUnattended.SetupData.SetupLocation.InstallFolder.Value = managerConfig.ManagerConfigurationInstallPath.Trim();
            mUnattended.SetupData.SetupLocation.InstallFolder.AllowDefault = "false";
            mUnattended.SetupData.SetupLocation.InstallFolder.CustomizedType = "false";

            mUnattended.SetupData.ControlConfig = new ManagerSetupDataClass.ControlConfigClass();
            mUnattended.SetupData.ControlConfig.OptionalType = new ManagerSetupDataClass.ControlConfigClass.OptionalTypeClass();
            mUnattended.SetupData.ControlConfig.OptionalType.Value = managerConfig.OptionalType;
            mUnattended.SetupData.ControlConfig.AppPoolName = new ManagerSetupDataClass.ControlConfigClass.AppPoolNameClass();
            // The app pool name is trimmed, but the app pool user name two assignments below is
            // copied as given, so spaces around it are kept.
            mUnattended.SetupData.ControlConfig.AppPoolName.Value = managerConfig.AppPoolName.Trim();
            mUnattended.SetupData.ControlConfig.AppPoolPassword = new ManagerSetupDataClass.ControlConfigClass.AppPoolPasswordClass();
            mUnattended.SetupData.ControlConfig.AppPoolPassword.Value = string.Empty;
            mUnattended.SetupData.ControlConfig.AppPoolPassword.EncryptedPassword = "false";
            mUnattended.SetupData.ControlConfig.AppPoolUserName = new ManagerSetupDataClass.ControlConfigClass.AppPoolUserNameClass();
            // The user name is copied from managerConfig and flagged "false" (not encrypted). The
            // app pool password stays empty.
            mUnattended.SetupData.ControlConfig.AppPoolUserName.Value = managerConfig.AppPoolUserName;
            mUnattended.SetupData.ControlConfig.AppPoolUserName.EncryptedUsername = "false";
            mUnattended.SetupData.ControlConfig.ControlDatabaseIsIntegrated = new ManagerSetupDataClass.ControlConfigClass.ControlDatabaseIsIntegratedClass();
            mUnattended.SetupData.ControlConfig.ControlDatabaseIsIntegrated.Value = "true";
            mUnattended.SetupData.ControlConfig.ControlDatabaseName = new ManagerSetupDataClass.ControlConfigClass.ControlDatabaseNameClass();
            mUnattended.SetupData.ControlConfig.ControlDatabaseName.Value = managerConfig.ControlServiceDatabaseName.Trim();
            mUnattended.SetupData.ControlConfig.ControlDatabasePassword = new ManagerSetupDataClass.ControlConfigClass.ControlDatabasePasswordClass();
            mUnattended.SetupData.ControlConfig.ControlDatabasePassword.Value = string.Empty;
            mUnattended.SetupData.ControlConfig.ControlDatabasePassword.EncryptedPassword = "false";
            mUnattended.SetupData.ControlConfig.ControlDatabasePassphrase = new ManagerSetupDataClass.ControlConfigClass.ControlDatabasePassphraseClass();
            mUnattended.SetupData.ControlConfig.ControlDatabasePassphrase.Value = string.Empty;
            // In this mapping every control credential flag is "false", including the passphrase
            // that SaveManagerAnswerFileInfo1 marks "true".
            mUnattended.SetupData.ControlConfig.ControlDatabasePassphrase.EncryptedPassphrase = "false";
            mUnattended.SetupData.ControlConfig.ControlDatabaseServer = new ManagerSetupDataClass.ControlConfigClass.ControlDatabaseServerClass();
            // The database server and port are not trimmed, unlike the database name above them.
            mUnattended.SetupData.ControlConfig.ControlDatabaseServer.Value = managerConfig.ControlServiceDatabaseServer;
            mUnattended.SetupData.ControlConfig.ControlDatabaseUsername = new ManagerSetupDataClass.ControlConfigClass.ControlDatabaseUsernameClass();
            // The control database user name comes from ControlServiceDatabaseUsername untrimmed,
            // so null or padded text passes through unchanged.
            mUnattended.SetupData.ControlConfig.ControlDatabaseUsername.Value = managerConfig.ControlServiceDatabaseUsername;
            mUnattended.SetupData.ControlConfig.ControlDatabaseUsername.EncryptedUsername = "false";
            mUnattended.SetupData.ControlConfig.ControlFailoverDBServer = new ManagerSetupDataClass.ControlConfigClass.ControlFailoverDBServerClass();
            // The control failover server is always empty in this mapping, whatever
            // ControlFailoverDatabaseServer holds.
            mUnattended.SetupData.ControlConfig.ControlFailoverDBServer.Value = string.Empty;
            mUnattended.SetupData.ControlConfig.WebSitePort = new ManagerSetupDataClass.ControlConfigClass.WebSitePortClass();
            mUnattended.SetupData.ControlConfig.WebSitePort.Value = managerConfig.ControlServicePort;
            mUnattended.SetupData.ControlConfig.ControlService = new ManagerSetupDataClass.ControlConfigClass.ControlServiceClass();
            // bool.Parse accepts "true" or "false" in any letter case, with surrounding white
            // space. It throws FormatException for other text such as "yes" or "1", and
            // ArgumentNullException for null. The flag is then re-emitted in lowercase, so an
            // input of " True " is written as "true".
            if (bool.Parse(managerConfig.InstallControlService))
            {
                mUnattended.SetupData.ControlConfig.ControlService.Value = "true";
            }
            else
            {
                mUnattended.SetupData.ControlConfig.ControlService.Value = "false";
            }
            mUnattended.SetupData.ControlConfig.WebSiteName = new ManagerSetupDataClass.ControlConfigClass.WebSiteNameClass();
            // The web site name is trimmed. A null WebSiteName throws here, before any file is
            // written.
            mUnattended.SetupData.ControlConfig.WebSiteName.Value = managerConfig.WebSiteName.Trim();


            mUnattended.SetupData.MediaConfig = new ManagerSetupDataClass.MediaConfigClass();
            // In this mapping the media host, control port and service port are trimmed, and
            // AllowSpecified and AllowDefault are set to "true".
            mUnattended.SetupData.MediaConfig.MediaControlAddress = new ManagerSetupDataClass.MediaConfigClass.MediaControlAddressClass();
            mUnattended.SetupData.MediaConfig.MediaControlAddress.Value = managerConfig.MediaControlServiceHost.Trim();
            mUnattended.SetupData.MediaConfig.MediaControlAddress.AllowSpecified = "true";
            mUnattended.SetupData.MediaConfig.MediaControlPort = new ManagerSetupDataClass.MediaConfigClass.MediaControlPortClass();
            mUnattended.SetupData.MediaConfig.MediaControlPort.Value = managerConfig.MediaControlServicePort.Trim();
            mUnattended.SetupData.MediaConfig.MediaDataPort = new ManagerSetupDataClass.MediaConfigClass.MediaDataPortClass();
            // MediaServiceDataPort is first converted with ToString, so any member type works as
            // long as it is not null. Its text form is then trimmed, so a value whose text is
            // "8080" is written as "8080".
            mUnattended.SetupData.MediaConfig.MediaDataPort.Value = managerConfig.MediaServiceDataPort.ToString().Trim();
            mUnattended.SetupData.MediaConfig.MediaDataPort.AllowDefault = "true";
            mUnattended.SetupData.MediaConfig.MediaService = new ManagerSetupDataClass.MediaConfigClass.MediaServiceClass();
            // This uses the same parse-and-normalize rule as the control service flag, applied to
            // InstallMediaService.
            if (bool.Parse(managerConfig.InstallMediaService))
            {
                mUnattended.SetupData.MediaConfig.MediaService.Value = "true";
            }
            else
            {
                mUnattended.SetupData.MediaConfig.MediaService.Value = "false";
            }
            mUnattended.SetupData.MediaConfig.MediaServicePort = new ManagerSetupDataClass.MediaConfigClass.MediaServicePortClass();
            mUnattended.SetupData.MediaConfig.MediaServicePort.Value = managerConfig.MediaServicePort.Trim();
            // This AllowDefault is "true", as is the data port's. SaveManagerAnswerFileInfo1
            // leaves both empty.
            mUnattended.SetupData.MediaConfig.MediaServicePort.AllowDefault = "true";

            // Every text value in the report section is trimmed except the two user names, and
            // every credential flag is "false".
            mUnattended.SetupData.ReportConfig = new ManagerSetupDataClass.ReportConfigClass();
            mUnattended.SetupData.ReportConfig.AuditorDatabaseIsIntegrated = new ManagerSetupDataClass.ReportConfigClass.AuditorDatabaseIsIntegratedClass();
            mUnattended.SetupData.ReportConfig.AuditorDatabaseIsIntegrated.Value = "true";
            mUnattended.SetupData.ReportConfig.AuditorDatabaseName = new ManagerSetupDataClass.ReportConfigClass.AuditorDatabaseNameClass();
            mUnattended.SetupData.ReportConfig.AuditorDatabaseName.Value = managerConfig.AuditorDatabaseName.Trim();
            mUnattended.SetupData.ReportConfig.AuditorDatabasePassword = new ManagerSetupDataClass.ReportConfigClass.AuditorDatabasePasswordClass();
            // The auditor password is written empty and flagged "false" (not encrypted).
            mUnattended.SetupData.ReportConfig.AuditorDatabasePassword.EncryptedPassword = "false";
            mUnattended.SetupData.ReportConfig.AuditorDatabasePassword.Value = string.Empty;
            mUnattended.SetupData.ReportConfig.AuditorDatabaseServer = new ManagerSetupDataClass.ReportConfigClass.AuditorDatabaseServerClass();
            mUnattended.SetupData.ReportConfig.AuditorDatabaseServer.Value = managerConfig.AuditorDatabaseServer.Trim();
            mUnattended.SetupData.ReportConfig.AuditorDatabaseUserName = new ManagerSetupDataClass.ReportConfigClass.AuditorDatabaseUserNameClass();
            // The auditor user name is read from AuditorDatabaseServerUsername and written
            // untrimmed.
            mUnattended.SetupData.ReportConfig.AuditorDatabaseUserName.Value = managerConfig.AuditorDatabaseServerUsername;
            mUnattended.SetupData.ReportConfig.AuditorDatabaseUserName.EncryptedUsername = "false";
            mUnattended.SetupData.ReportConfig.AuditorFailoverDBServer = new ManagerSetupDataClass.ReportConfigClass.AuditorFailoverDBServerClass();
            // A null auditor failover server throws here, because the value is trimmed. The
            // control failover server above is written empty and never read.
            mUnattended.SetupData.ReportConfig.AuditorFailoverDBServer.Value = managerConfig.AuditorFailoverDatabaseServer.Trim();
            mUnattended.SetupData.ReportConfig.ReportControlAddress = new ManagerSetupDataClass.ReportConfigClass.ReportControlAddressClass();
            // The report control host and port are trimmed, and AllowSpecified is "true", matching
            // the media control address.
            mUnattended.SetupData.ReportConfig.ReportControlAddress.Value = managerConfig.ReportControlServiceHost.Trim();
            mUnattended.SetupData.ReportConfig.ReportControlAddress.AllowSpecified = "true";
            mUnattended.SetupData.ReportConfig.ReportControlPort = new ManagerSetupDataClass.ReportConfigClass.ReportControlPortClass();
            mUnattended.SetupData.ReportConfig.ReportControlPort.Value = managerConfig.ReportControlServicePort.Trim();
            mUnattended.SetupData.ReportConfig.ReportDatabaseIsIntegrated = new ManagerSetupDataClass.ReportConfigClass.ReportDatabaseIsIntegratedClass();
            mUnattended.SetupData.ReportConfig.ReportDatabaseIsIntegrated.Value = "true";
            mUnattended.SetupData.ReportConfig.ReportDatabaseName = new ManagerSetupDataClass.ReportConfigClass.ReportDatabaseNameClass();
            mUnattended.SetupData.ReportConfig.ReportDatabaseName.Value = managerConfig.ReportServiceDatabaseName.Trim();
            mUnattended.SetupData.ReportConfig.ReportDatabasePassword = new ManagerSetupDataClass.ReportConfigClass.ReportDatabasePasswordClass();
            mUnattended.SetupData.ReportConfig.ReportDatabasePassword.EncryptedPassword = "false";
            mUnattended.SetupData.ReportConfig.ReportDatabasePassword.Value = string.Empty;
            mUnattended.SetupData.ReportConfig.ReportDatabaseServer = new ManagerSetupDataClass.ReportConfigClass.ReportDatabaseServerClass();
            mUnattended.SetupData.ReportConfig.ReportDatabaseServer.Value = managerConfig.ReportServiceDatabaseServer.Trim();
            mUnattended.SetupData.ReportConfig.ReportDatabaseUserName = new ManagerSetupDataClass.ReportConfigClass.ReportDatabaseUserNameClass();
            // Like the auditor user name, the report user name is copied without trimming and
            // flagged "false".
            mUnattended.SetupData.ReportConfig.ReportDatabaseUserName.Value = managerConfig.ReportServiceDatabaseServerUsername;
            mUnattended.SetupData.ReportConfig.ReportDatabaseUserName.EncryptedUsername = "false";
            mUnattended.SetupData.ReportConfig.ReportFailoverDBServer = new ManagerSetupDataClass.ReportConfigClass.ReportFailoverDBServerClass();
            mUnattended.SetupData.ReportConfig.ReportFailoverDBServer.Value = managerConfig.ReportFailoverDatabaseServer.Trim();
            mUnattended.SetupData.ReportConfig.ReportService = new ManagerSetupDataClass.ReportConfigClass.ReportServiceClass();
            // InstallReportService follows the same bool.Parse rule. An unparsable value stops the
            // save before CreateAnswerFile runs.
            if (bool.Parse(managerConfig.InstallReportService))
            {
                mUnattended.SetupData.ReportConfig.ReportService.Value = "true";
            }
            else
            {
                mUnattended.SetupData.ReportConfig.ReportService.Value = "false";
            }
            mUnattended.SetupData.ReportConfig.ReportServicePort = new ManagerSetupDataClass.ReportConfigClass.ReportServicePortClass();
            mUnattended.SetupData.ReportConfig.ReportServicePort.AllowDefault = "true";
            // ReportServicePort is turned into text and trimmed, in the same way as the media data
            // port.
            mUnattended.SetupData.ReportConfig.ReportServicePort.Value = managerConfig.ReportServicePort.ToString().Trim();
            #endregion


            // As in the other two save methods, the file is opened only after the full graph has
            // been built.
            CreateAnswerFile(mUnattended, fileNamePath);
        }

        /// <summary>
        /// Serializes answerfile to fileNamePath with XmlSerializer. It creates the file, or
        /// truncates an existing one, before the XML is written.
        /// </summary>
        private void CreateAnswerFile(object answerfile, string fileNamePath)
        {
            System.Xml.Serialization.XmlSerializer serializer;
            // The serializer must match the runtime root type. Any object that is not an
            // Unattended goes to the ManagerUnattended branch, and XmlSerializer.Serialize throws
            // InvalidOperationException if the object is not of that type either.
            if (answerfile is Unattended)
            {
                serializer = new System.Xml.Serialization.XmlSerializer(typeof(Unattended));
            }
            else
            {
                // A new serializer is constructed on every call. Nothing is cached between saves.
                serializer = new System.Xml.Serialization.XmlSerializer(typeof(ManagerUnattended));
            }
            // FileMode.Create replaces an existing file's contents, and FileShare.Read lets other
            // readers open the file while it is being written. The directory in fileNamePath must
            // already exist.
            Stream st = new FileStream(fileNamePath, FileMode.Create, FileAccess.Write, FileShare.Read);
            // XmlSerializer writes the public members of the object graph. The string flags set by
            // the callers appear as their literal text.
            serializer.Serialize(st, answerfile);
            // Closing the stream flushes the buffered XML to disk, so the file is complete only
            // after this call returns.
            st.Close();
        }
    }
}
