/*
 * Models a block of setup settings that is read from or written to XML as a tree of nested wrapper
 * classes. The outer class groups the settings into install-location, control, media and report
 * sections, and each section holds one object per setting whose data sits in XML attributes such
 * as Value. Under XmlSerializer, every section and setting property becomes a child element named
 * after the property, and every XmlAttribute-marked property becomes an attribute. So a
 * WebSitePort element with a Value attribute inside ControlConfig ends up in
 * ControlConfig.WebSitePort.Value. Every value stays a string, and nothing here parses, checks or
 * fills in defaults; elements missing from the input leave their properties null.
 */
using System;
using System.Xml.Serialization;
using System.Management.Automation.Runspaces;

namespace UnattendedInstallation.Model
{
    /// <summary>
    /// Any of the four section properties may be null after deserialization when its element is
    /// absent, so nested reads need a null check at each level. For example,
    /// ControlConfig?.WebSitePort?.Value yields null rather than throwing when ControlConfig is
    /// missing.
    /// </summary>
    [Serializable()]
    public class ManagerSetupDataClass
    {
        /// <summary>
        /// NonSerialized affects only runtime formatters such as BinaryFormatter, which would skip
        /// these fields. XmlSerializer ignores the attribute and works through the public
        /// properties, so all four sections are still read and written as XML.
        /// </summary>
        [NonSerializedAttribute()]
        private SetupLocationClass setupLocation;
        [NonSerializedAttribute()]
        private ControlConfigClass controlConfig;
        [NonSerializedAttribute()]
        private MediaConfigClass mediaConfig;
        [NonSerializedAttribute()]
        private ReportConfigClass reportConfig;


        #region Properties
        /// <summary>
        /// XmlSerializer fills a property only when it has both a public getter and a public
        /// setter, so making this setter private or removing it would silently stop the
        /// SetupLocation element from being read.
        /// </summary>
        public SetupLocationClass SetupLocation
        {
            get { return setupLocation; }
            set { setupLocation = value; }
        }

        public ControlConfigClass ControlConfig
        {
            get { return controlConfig; }
            set { controlConfig = value; }
        }

        public MediaConfigClass MediaConfig
        {
            get { return mediaConfig; }
            set { mediaConfig = value; }
        }

        public ReportConfigClass ReportConfig
        {
            get { return reportConfig; }
            set { reportConfig = value; }
        }

        #endregion

        #region Internal Class

        /// <summary>
        /// Install-location section holding a single setting. It has the same shape as
        /// SetupDataClass.SetupLocationClass but is a separate nested type, so an instance of one
        /// cannot be assigned to the other's property and must be copied value by value.
        /// </summary>
        public class SetupLocationClass
        {

            private InstallFolderClass installFolder;

            #region Properties
            public InstallFolderClass InstallFolder
            {
                get { return installFolder; }
                set { installFolder = value; }
            }

            #endregion

            #region Internal Class
            /// <summary>
            /// All three attributes are optional. An absent attribute leaves its property null
            /// rather than empty, and XmlSerializer omits any that is null when writing, so a round
            /// trip keeps absent attributes absent.
            /// </summary>
            public class InstallFolderClass
            {
                /// <summary>
                /// Attribute names match case-sensitively, so an input attribute spelled value or
                /// VALUE is ignored and this property stays null.
                /// </summary>
                [System.Xml.Serialization.XmlAttribute("Value")]
                public String Value { get; set; }

                /// <summary>
                /// AllowDefault and CustomizedType are kept as raw text with no boolean or enum
                /// conversion, so "true" and "True" reach the caller as different strings.
                /// </summary>
                [System.Xml.Serialization.XmlAttribute("AllowDefault")]
                public String AllowDefault { get; set; }

                [System.Xml.Serialization.XmlAttribute("CustomizedType")]
                public String CustomizedType { get; set; }
            }
            #endregion
        }

        /// <summary>
        /// Control section of fourteen settings, each in its own wrapper object. The XML element
        /// names come from the property names below, not from the nested class names, so renaming a
        /// property changes the expected input while renaming a nested class does not.
        /// </summary>
        public class ControlConfigClass
            {
                private ControlServiceClass controlService;
                private OptionalTypeClass optionalType;
                private WebSiteNameClass webSiteName;
                private WebSitePortClass webSitePort;
                private AppPoolNameClass appPoolName;
                private AppPoolUserNameClass appPoolUserName;
                private AppPoolPasswordClass appPoolPassword;
                private ControlDatabaseServerClass controlDatabaseServer;
                private ControlDatabaseNameClass controlDatabaseName;
                private ControlDatabaseIsIntegratedClass controlDatabaseIsIntegrated;
                private ControlDatabasePassphraseClass controlDatabasePassphrase;
                private ControlFailoverDBServerClass controlFailoverDBServer;
                private ControlDatabaseUsernameClass controlDatabaseUsername;
                private ControlDatabasePasswordClass controlDatabasePassword;

            #region Properties

                    /// <summary>
                    /// ControlService, OptionalType, WebSiteName and the other single-attribute
                    /// settings are read only from their Value attribute; XmlSerializer ignores any
                    /// other attribute or child on those elements.
                    /// </summary>
                    public ControlServiceClass ControlService
                    {
                        get { return controlService; }
                        set { controlService = value; }
                    }

                    public OptionalTypeClass  OptionalType
                    {
                        get { return optionalType; }
                        set { optionalType = value; }
                    }

                    public WebSiteNameClass WebSiteName
                    {
                        get { return webSiteName; }
                        set { webSiteName = value; }
                    }

                    /// <summary>
                    /// The wrapper keeps the port as text, e.g. "8080". Turning it into a number
                    /// and rejecting an empty, non-numeric or out-of-range value is left to the
                    /// caller.
                    /// </summary>
                    public WebSitePortClass WebSitePort
                    {
                        get { return webSitePort; }
                        set { webSitePort = value; }
                    }

                    public AppPoolNameClass AppPoolName
                    {
                        get { return appPoolName; }
                        set { appPoolName = value; }
                    }

                    /// <summary>
                    /// The app-pool account is split across two settings, AppPoolUserName and
                    /// AppPoolPassword, and each of them also carries an encrypted counterpart
                    /// attribute.
                    /// </summary>
                    public AppPoolUserNameClass AppPoolUserName
                    {
                        get { return appPoolUserName; }
                        set { appPoolUserName = value; }
                    }

                    public AppPoolPasswordClass AppPoolPassword
                    {
                        get { return appPoolPassword; }
                        set { appPoolPassword = value; }
                    }

                    public ControlDatabaseServerClass ControlDatabaseServer
                    {
                        get { return controlDatabaseServer; }
                        set { controlDatabaseServer = value; }
                    }

                    public ControlDatabaseNameClass ControlDatabaseName
                    {
                        get { return controlDatabaseName; }
                        set { controlDatabaseName = value; }
                    }

                    /// <summary>
                    /// IsIntegrated is held as the attribute text, not a bool. Any value, including
                    /// an empty string, is accepted here, and how it is read as integrated or not
                    /// is up to the consumer.
                    /// </summary>
                    public ControlDatabaseIsIntegratedClass ControlDatabaseIsIntegrated
                    {
                        get { return controlDatabaseIsIntegrated; }
                        set { controlDatabaseIsIntegrated = value; }
                    }

                    public ControlDatabasePassphraseClass ControlDatabasePassphrase
                    {
                        get { return controlDatabasePassphrase; }
                        set { controlDatabasePassphrase = value; }
                    }

                    /// <summary>
                    /// The failover server is a setting in its own right; nothing here ties it to
                    /// ControlDatabaseServer or requires either to be present.
                    /// </summary>
                    public ControlFailoverDBServerClass ControlFailoverDBServer
                    {
                        get { return controlFailoverDBServer; }
                        set { controlFailoverDBServer = value; }
                    }
                    /// <summary>
                    /// The spelling here is Username with a lowercase n, while ReportConfig uses
                    /// UserName. Element names match the property names case-sensitively, so input
                    /// for each section must use that section's spelling.
                    /// </summary>
                    public ControlDatabaseUsernameClass ControlDatabaseUsername
                    {
                        get { return controlDatabaseUsername; }
                        set { controlDatabaseUsername = value; }
                    }
                    public ControlDatabasePasswordClass ControlDatabasePassword
                    {
                        get { return controlDatabasePassword; }
                        set { controlDatabasePassword = value; }
                    }

            #endregion

            #region Internal Class

                public class ControlServiceClass
                {
                    [System.Xml.Serialization.XmlAttribute("Value")]
                    public String Value { get; set; }
                }

                public class OptionalTypeClass
                {
                    [System.Xml.Serialization.XmlAttribute("Value")]
                    public String Value { get; set; }
                }

                public class WebSiteNameClass
                {
                    [System.Xml.Serialization.XmlAttribute("Value")]
                    public String Value { get; set; }    
                }

                public class AppPoolNameClass
                {
                    [System.Xml.Serialization.XmlAttribute("Value")]
                    public String Value { get; set; }                
                }

                /// <summary>
                /// Holds the user name both as Value and as EncryptedUsername. The two attributes
                /// are read and written independently and this class neither encrypts nor decrypts,
                /// so code that changes one must set the other itself.
                /// </summary>
                public class AppPoolUserNameClass
                {
                    [System.Xml.Serialization.XmlAttribute("Value")]
                    public String Value { get; set; } 
                    [System.Xml.Serialization.XmlAttribute("EncryptedUsername")]
                    public String EncryptedUsername { get; set; }                 
                }

                /// <summary>
                /// Value and EncryptedPassword follow the same rule: they are two unrelated
                /// strings, and either may be null if its attribute is absent.
                /// </summary>
                public class AppPoolPasswordClass
                {
                    [System.Xml.Serialization.XmlAttribute("Value")]
                    public String Value { get; set; }
                    [System.Xml.Serialization.XmlAttribute("EncryptedPassword")]
                    public String EncryptedPassword { get; set; }
                }

                /// <summary>
                /// This type is declared after the app-pool types, but nested type order has no
                /// bearing on the XML; only the WebSitePort property decides where this element is
                /// read from.
                /// </summary>
                public class WebSitePortClass
                {
                    [System.Xml.Serialization.XmlAttribute("Value")]
                    public String Value { get; set; }    
                }

                public class ControlDatabaseServerClass
                {
                    [System.Xml.Serialization.XmlAttribute("Value")]
                    public String Value { get; set; }
                }

                public class ControlDatabaseNameClass
                {
                    [System.Xml.Serialization.XmlAttribute("Value")]
                    public String Value { get; set; }
                }

                public class ControlDatabaseIsIntegratedClass
                {
                    [System.Xml.Serialization.XmlAttribute("Value")]
                    public String Value { get; set; }
                }

                /// <summary>
                /// Passphrase pair: Value and EncryptedPassphrase are separate attributes with no
                /// link enforced between them.
                /// </summary>
                public class ControlDatabasePassphraseClass
                {
                    [System.Xml.Serialization.XmlAttribute("Value")]
                    public String Value { get; set; }
                    [System.Xml.Serialization.XmlAttribute("EncryptedPassphrase")]
                    public String EncryptedPassphrase { get; set; }
                }

                public class ControlFailoverDBServerClass
                {
                    [System.Xml.Serialization.XmlAttribute("Value")]
                    public String Value { get; set; }
                }

                /// <summary>
                /// This has the same shape as AppPoolUserNameClass but is a distinct type, so one
                /// cannot stand in for the other even though the attributes match.
                /// </summary>
                public class ControlDatabaseUsernameClass
                {
                    [System.Xml.Serialization.XmlAttribute("Value")]
                    public String Value { get; set; }
                    [System.Xml.Serialization.XmlAttribute("EncryptedUsername")]
                    public String EncryptedUsername { get; set; }
                }

                /// <summary>
                /// Pairs with ControlDatabaseUsername. Both are plain strings whether or not
                /// ControlDatabaseIsIntegrated is set, since nothing here reads that flag.
                /// </summary>
                public class ControlDatabasePasswordClass
                {
                    [System.Xml.Serialization.XmlAttribute("Value")]
                    public String Value { get; set; }
                    [System.Xml.Serialization.XmlAttribute("EncryptedPassword")]
                    public String EncryptedPassword { get; set; }
                }
            #endregion
            }

        /// <summary>
        /// Media section of five settings. It holds no credentials, and two of its settings carry a
        /// flag attribute beside Value that this model stores but never applies.
        /// </summary>
        public class MediaConfigClass
        {
            private MediaServiceClass mediaService;
            private MediaControlAddressClass mediaControlAddress;
            private MediaControlPortClass mediaControlPort;
            private MediaServicePortClass mediaServicePort;
            private MediaDataPortClass mediaDataPort;
            
            #region Properties

                public MediaServiceClass MediaService
                {
                    get { return mediaService; }
                    set { mediaService = value; }
                }

                public MediaControlAddressClass MediaControlAddress
                {
                    get { return mediaControlAddress; }
                    set { mediaControlAddress = value; }
                }

                public MediaControlPortClass MediaControlPort
                {
                    get { return mediaControlPort; }
                    set { mediaControlPort = value; }
                }

                public MediaServicePortClass MediaServicePort
                {
                    get { return mediaServicePort; }
                    set { mediaServicePort = value; }
                }
                public MediaDataPortClass MediaDataPort
                {
                    get { return mediaDataPort; }
                    set { mediaDataPort = value; }
                }
                

            #endregion

            #region Internal Class
                public class MediaServiceClass
                {
                    [System.Xml.Serialization.XmlAttribute("Value")]
                    public String Value { get; set; }
                }

                /// <summary>
                /// AllowSpecified travels with the address as raw text. Value is filled whatever
                /// the flag says, so deciding whether a given address is used is left to code that
                /// reads both.
                /// </summary>
                public class MediaControlAddressClass
                {
                    [System.Xml.Serialization.XmlAttribute("Value")]
                    public String Value { get; set; }
                    [System.Xml.Serialization.XmlAttribute("AllowSpecified")]
                    public String AllowSpecified { get; set; }
                }

                /// <summary>
                /// Only a Value attribute: a port such as "9000" stays a string, and a missing
                /// attribute gives null.
                /// </summary>
                public class MediaControlPortClass
                {
                    [System.Xml.Serialization.XmlAttribute("Value")]
                    public String Value { get; set; }
                }

                /// <summary>
                /// AllowDefault sits beside Value, but no default port is stored or substituted
                /// here, so an absent Value stays null even when AllowDefault is set.
                /// </summary>
                public class MediaServicePortClass
                {
                    [System.Xml.Serialization.XmlAttribute("Value")]
                    public String Value { get; set; }
                    [System.Xml.Serialization.XmlAttribute("AllowDefault")]
                    public String AllowDefault { get; set; }
                }
                /// <summary>
                /// This has the same shape as MediaServicePortClass yet is a separate type, so an
                /// instance of one cannot be assigned to the other's property.
                /// </summary>
                public class MediaDataPortClass
                {
                    [System.Xml.Serialization.XmlAttribute("Value")]
                    public String Value { get; set; }
                    [System.Xml.Serialization.XmlAttribute("AllowDefault")]
                    public String AllowDefault { get; set; }
                }
            #endregion
        }

        /// <summary>
        /// Report section of sixteen settings in two groups. Ten Report* settings cover the
        /// service, its control address and ports, and a database with server, name, integrated
        /// flag, failover server, user name and password. Six Auditor* settings then repeat that
        /// database shape. Unlike ControlConfig, this section has no passphrase setting.
        /// </summary>
        public class ReportConfigClass
        {
            private ReportServiceClass reportService;
            private ReportControlAddressClass reportControlAddress;
            private ReportControlPortClass reportControlPort;
            private ReportServicePortClass reportServicePort;
            private ReportDatabaseServerClass reportDatabaseServer;
            private ReportDatabaseNameClass reportDatabaseName;
            private ReportDatabaseIsIntegratedClass reportDatabaseIsIntegrated;
            private ReportFailoverDBServerClass reportFailoverDBServer;
            private ReportDatabaseUserNameClass reportDatabaseUserName;
            private ReportDatabasePasswordClass reportDatabasePassword;
            private AuditorDatabaseServerClass auditorDatabaseServer;
            private AuditorDatabaseNameClass auditorDatabaseName;
            private AuditorDatabaseIsIntegratedClass auditorDatabaseIsIntegrated;
            private AuditorFailoverDBServerClass auditorFailoverDBServer;
            private AuditorDatabaseUserNameClass auditorDatabaseUserName;
            private AuditorDatabasePasswordClass auditorDatabasePassword;

            #region Properties

                    /// <summary>
                    /// These first four settings mirror the media section one for one: the address
                    /// wrapper carries AllowSpecified and the service-port wrapper carries
                    /// AllowDefault, as MediaControlAddressClass and MediaServicePortClass do.
                    /// </summary>
                    public ReportServiceClass  ReportService
                    {
                        get { return reportService; }
                        set { reportService = value; }
                    }

                    public ReportControlAddressClass ReportControlAddress
                    {
                        get { return reportControlAddress; }
                        set { reportControlAddress = value; }
                    }

                    public ReportControlPortClass ReportControlPort
                    {
                        get { return reportControlPort; }
                        set { reportControlPort = value; }
                    }

                    public ReportServicePortClass ReportServicePort
                    {
                        get { return reportServicePort; }
                        set { reportServicePort = value; }
                    }
                                       
                    public ReportDatabaseServerClass ReportDatabaseServer
                    {
                        get { return reportDatabaseServer; }
                        set { reportDatabaseServer = value; }
                    }

                    public ReportDatabaseNameClass ReportDatabaseName
                    {
                        get { return reportDatabaseName; }
                        set { reportDatabaseName = value; }
                    }

                    public ReportDatabaseIsIntegratedClass ReportDatabaseIsIntegrated
                    {
                        get { return reportDatabaseIsIntegrated; }
                        set { reportDatabaseIsIntegrated = value; }
                    }

                    public ReportFailoverDBServerClass ReportFailoverDBServer
                    {
                        get { return reportFailoverDBServer; }
                        set { reportFailoverDBServer = value; }
                    }

                    /// <summary>
                    /// UserName here uses a capital N, so the element must be spelled
                    /// ReportDatabaseUserName exactly to be read.
                    /// </summary>
                    public ReportDatabaseUserNameClass ReportDatabaseUserName
                    {
                        get { return reportDatabaseUserName; }
                        set { reportDatabaseUserName = value; }
                    }

                    public ReportDatabasePasswordClass ReportDatabasePassword
                    {
                        get { return reportDatabasePassword; }
                        set { reportDatabasePassword = value; }
                    }

                    /// <summary>
                    /// The Auditor settings form a second, independent database group. None of them
                    /// falls back to the matching Report* value, so an absent auditor element stays
                    /// null even when the report one is set.
                    /// </summary>
                    public AuditorDatabaseServerClass AuditorDatabaseServer
                    {
                        get { return auditorDatabaseServer; }
                        set { auditorDatabaseServer = value; }
                    }

                    public AuditorDatabaseNameClass AuditorDatabaseName
                    {
                        get { return auditorDatabaseName; }
                        set { auditorDatabaseName = value; }
                    }

                    public AuditorDatabaseIsIntegratedClass AuditorDatabaseIsIntegrated
                    {
                        get { return auditorDatabaseIsIntegrated; }
                        set { auditorDatabaseIsIntegrated = value; }
                    }

                    public AuditorFailoverDBServerClass AuditorFailoverDBServer
                    {
                        get { return auditorFailoverDBServer; }
                        set { auditorFailoverDBServer = value; }
                    }
                    public AuditorDatabaseUserNameClass AuditorDatabaseUserName
                    {
                        get { return auditorDatabaseUserName; }
                        set { auditorDatabaseUserName = value; }
                    }
                    public AuditorDatabasePasswordClass AuditorDatabasePassword
                    {
                        get { return auditorDatabasePassword; }
                        set { auditorDatabasePassword = value; }
                    }

            #endregion

            #region Internal Class

                public class ReportServiceClass
                {
                    [System.Xml.Serialization.XmlAttribute("Value")]
                    public String Value { get; set; }
                }

                /// <summary>
                /// AllowSpecified is declared with the string keyword rather than String. Both name
                /// System.String, so the XML mapping is the same as for the media address.
                /// </summary>
                public class ReportControlAddressClass
                {
                    [System.Xml.Serialization.XmlAttribute("Value")]
                    public String Value { get; set; }
                    [System.Xml.Serialization.XmlAttribute("AllowSpecified")]
                    public string AllowSpecified { get; set; }
                }

                public class ReportControlPortClass
                {
                    [System.Xml.Serialization.XmlAttribute("Value")]
                    public String Value { get; set; }
                }

                public class ReportServicePortClass
                {
                    [System.Xml.Serialization.XmlAttribute("Value")]
                    public String Value { get; set; }
                    [System.Xml.Serialization.XmlAttribute("AllowDefault")]
                    public String AllowDefault { get; set; }
                }


                public class ReportDatabaseServerClass
                {
                    [System.Xml.Serialization.XmlAttribute("Value")]
                    public String Value { get; set; }
                }

                public class ReportDatabaseNameClass
                {
                    [System.Xml.Serialization.XmlAttribute("Value")]
                    public String Value { get; set; }
                }

                /// <summary>
                /// The integrated flag is text, as in the control section; no parsing or validation
                /// happens here.
                /// </summary>
                public class ReportDatabaseIsIntegratedClass
                {
                    [System.Xml.Serialization.XmlAttribute("Value")]
                    public String Value { get; set; }
                }

                public class ReportFailoverDBServerClass
                {
                    [System.Xml.Serialization.XmlAttribute("Value")]
                    public String Value { get; set; }
                }

                /// <summary>
                /// The user name again appears twice, plain and encrypted, with no rule here that
                /// both or either be present.
                /// </summary>
                public class ReportDatabaseUserNameClass
                {
                    [System.Xml.Serialization.XmlAttribute("Value")]
                    public String Value { get; set; }
                    [System.Xml.Serialization.XmlAttribute("EncryptedUsername")]
                    public String EncryptedUsername { get; set; }
                }

                public class ReportDatabasePasswordClass
                {
                    [System.Xml.Serialization.XmlAttribute("Value")]
                    public String Value { get; set; }
                    [System.Xml.Serialization.XmlAttribute("EncryptedPassword")]
                    public String EncryptedPassword { get; set; }
                }

                /// <summary>
                /// The Auditor* wrappers repeat the Report* database shapes with their own types,
                /// so copying settings between the two groups has to go value by value.
                /// </summary>
                public class AuditorDatabaseServerClass
                {
                    [System.Xml.Serialization.XmlAttribute("Value")]
                    public String Value { get; set; }
                }

                public class AuditorDatabaseNameClass
                {
                    [System.Xml.Serialization.XmlAttribute("Value")]
                    public String Value { get; set; }
                }

                public class AuditorDatabaseIsIntegratedClass
                {
                    [System.Xml.Serialization.XmlAttribute("Value")]
                    public String Value { get; set; }
                }

                public class AuditorFailoverDBServerClass
                {
                    [System.Xml.Serialization.XmlAttribute("Value")]
                    public String Value { get; set; }
                }

                public class AuditorDatabaseUserNameClass
                {
                    [System.Xml.Serialization.XmlAttribute("Value")]
                    public String Value { get; set; }
                    [System.Xml.Serialization.XmlAttribute("EncryptedUsername")]
                    public String EncryptedUsername { get; set; }
                }
                /// <summary>
                /// These are the same two independent strings as the other password wrappers, and
                /// either may be null after reading.
                /// </summary>
                public class AuditorDatabasePasswordClass
                {
                    [System.Xml.Serialization.XmlAttribute("Value")]
                    public String Value { get; set; }
                    [System.Xml.Serialization.XmlAttribute("EncryptedPassword")]
                    public String EncryptedPassword { get; set; }
                }

            #endregion
            }
        #endregion
    }
}
