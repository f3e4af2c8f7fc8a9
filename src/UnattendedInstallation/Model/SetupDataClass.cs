/*
 * Models the setup settings that Unattended.SetupData carries as four sections of nested wrappers:
 * install location, communication (control address, control port and agent port), a certificate
 * reference, and agent authentication and account details. XmlSerializer maps each section and
 * setting property to a child element of the same name, and each XmlAttribute property to an
 * attribute. So a ControlPort element with a Value attribute inside CommunicationConfig fills
 * CommunicationConfig.ControlPort.Value. Values stay strings, and an absent element leaves its
 * property null.
 */
using System;
using System.Xml.Serialization;

namespace UnattendedInstallation.Model
{
    /// <summary>
    /// As in ManagerSetupDataClass, the NonSerialized marks on these fields matter only to runtime
    /// formatters. XmlSerializer ignores them and still maps all four sections through the public
    /// properties.
    /// </summary>
    [Serializable()]
    public class SetupDataClass
    {
        [NonSerializedAttribute()]
        private SetupLocationClass setupLocation;
        [NonSerializedAttribute()]
        private CommunicationConfigClass communicationConfig;
        [NonSerializedAttribute()]
        private SSLCertificationClass sslCertification;
        [NonSerializedAttribute()]
        private AgentConfigurationClass agentConfiguration;

        #region Properties
        public SetupLocationClass SetupLocation
        {
            get { return setupLocation; }
            set { setupLocation = value; }
        }

        public CommunicationConfigClass CommunicationConfig
        {
            get { return communicationConfig; }
            set { communicationConfig = value; }
        }

        public SSLCertificationClass SSLCertification
        {
            get { return sslCertification; }
            set { sslCertification = value; }
        }

        public AgentConfigurationClass AgentConfiguration
        {
            get { return agentConfiguration; }
            set { agentConfiguration = value; }
        }

        #endregion


        #region Internal Classes

        /// <summary>
        /// This has the same shape as ManagerSetupDataClass.SetupLocationClass but is its own
        /// nested type, so instances cannot be passed between the two models without copying each
        /// value.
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
            public class InstallFolderClass
            {
                [System.Xml.Serialization.XmlAttribute("Value")]
                public string Value { get; set; }

                /// <summary>
                /// AllowDefault and CustomizedType stay raw text and may be null; no default folder
                /// is chosen here when Value is absent.
                /// </summary>
                [System.Xml.Serialization.XmlAttribute("AllowDefault")]
                public string AllowDefault { get; set; }

                [System.Xml.Serialization.XmlAttribute("CustomizedType")]
                public string CustomizedType { get; set; }
            }
            #endregion
        }

        /// <summary>
        /// Communication section: three single-attribute settings, with AgentPort also carrying
        /// AllowDefault.
        /// </summary>
        public class CommunicationConfigClass
        {
            private ControlAddressClass controlAddress;
            private ControlPortClass controlPort;
            private AgentPortClass agentPort;

            #region Properties

            public ControlAddressClass ControlAddress
            {
                get { return controlAddress; }
                set { controlAddress = value; }
            }

            public ControlPortClass ControlPort
            {
                get { return controlPort; }
                set { controlPort = value; }
            }

            public AgentPortClass AgentPort
            {
                get { return agentPort; }
                set { agentPort = value; }
            }
            #endregion

            #region Internal Class

            /// <summary>
            /// The address and ports are all text; for example, ControlPort Value="8080" gives the
            /// string "8080". Format and range checks belong to the caller.
            /// </summary>
            public class ControlAddressClass
            {
                [System.Xml.Serialization.XmlAttribute("Value")]
                public String Value { get; set; }                
            }

            public class ControlPortClass
            {
                [System.Xml.Serialization.XmlAttribute("Value")]
                public String Value { get; set; }
            }

            /// <summary>
            /// AllowDefault is stored beside Value but not acted on, so a missing Value stays null
            /// whatever the flag holds.
            /// </summary>
            public class AgentPortClass
            {
                [System.Xml.Serialization.XmlAttribute("Value")]
                public String Value { get; set; }
                [System.Xml.Serialization.XmlAttribute("AllowDefault")]
                public string AllowDefault { get; set; }
            }
            #endregion
        }

         /// <summary>
         /// Certificate section with one setting. Value and Type are only text here, and nothing in
         /// this model checks or uses either.
         /// </summary>
         public class SSLCertificationClass
        {
            private CertificationClass certification;

            #region Properties

            public CertificationClass Certification
            {
                get { return certification; }
                set { certification = value; }
            }

            #endregion

            #region Internal Class

            
            public class CertificationClass
            {
                [System.Xml.Serialization.XmlAttribute("Value")]
                public String Value { get; set; }
                /// <summary>
                /// Type maps to an attribute named Type; like Value, it is free text and may be
                /// null when absent.
                /// </summary>
                [System.Xml.Serialization.XmlAttribute("Type")]
                public string Type { get; set; }
            }
           
            #endregion
        }

        /// <summary>
        /// The agent settings sit two levels deep: the passphrase lives at
        /// AgentConfiguration.AgentAuthentication.ManagerPassphrase.Value. A missing
        /// AgentConfiguration or AgentAuthentication element therefore leaves every step after it
        /// null.
        /// </summary>
        public class AgentConfigurationClass
        {
            private AgentAuthenticationClass agentAuthentication;
            private AgentAccountClass agentAccount;

            #region Properties

            public AgentAuthenticationClass AgentAuthentication
            {
                get { return agentAuthentication; }
                set { agentAuthentication = value; }
            }

            public AgentAccountClass AgentAccount
            {
                get { return agentAccount; }
                set { agentAccount = value; }
            }

            #endregion

            #region Internal Class

            public class AgentAuthenticationClass
            {
                private ManagerPassphraseClass managerPassphrase;

                #region Properties

                public ManagerPassphraseClass ManagerPassphrase
                {
                    get { return managerPassphrase; }
                    set { managerPassphrase = value; }
                }

                #endregion

                #region Internal Class

                /// <summary>
                /// Value and EncryptedPassphrase are read and written independently; this model
                /// neither derives one from the other nor requires both.
                /// </summary>
                public class ManagerPassphraseClass
                {
                    [System.Xml.Serialization.XmlAttribute("Value")]
                    public String Value { get; set; }
                    [System.Xml.Serialization.XmlAttribute("EncryptedPassphrase")]
                    public String EncryptedPassphrase { get; set; }
                }

                #endregion
            }

            /// <summary>
            /// Account pair: the element names here are Username and Password, matched
            /// case-sensitively, and each carries a plain and an encrypted attribute.
            /// </summary>
            public class AgentAccountClass
            {
                private UsernameClass username;
                private PasswordClass password;

                #region Properties

                public UsernameClass Username
                {
                    get { return username; }
                    set { username = value; }
                }

                public PasswordClass Password
                {
                    get { return password; }
                    set { password = value; }
                }

                #endregion

                #region Internal Classes
                public class UsernameClass
                {
                    [System.Xml.Serialization.XmlAttribute("Value")]
                    public String Value { get; set; }
                    [System.Xml.Serialization.XmlAttribute("EncryptedUsername")]
                    public String EncryptedUsername { get; set; }

                }

                /// <summary>
                /// As with UsernameClass, the plain and encrypted forms are separate strings that
                /// nothing keeps in step.
                /// </summary>
                public class PasswordClass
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

        #endregion
    }
}
