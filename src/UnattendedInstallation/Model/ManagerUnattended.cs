/*
 * Describes a manager answer document for XmlSerializer: a root element with two attributes, plus
 * user-data and setup-data child objects reached through public properties. Version is written as
 * the "product" attribute and ProductVersion as "version", so rename either side with care.
 */
using System;
using System.Xml.Serialization;

namespace UnattendedInstallation.Model
{
    [Serializable]
    public class ManagerUnattended
    {
        [XmlAttribute("product")]
        public string Version { get; set; }

        [XmlAttribute("version")]
        public string ProductVersion { get; set; }

        private ManagerUserDataClass userData;

        public ManagerUserDataClass UserData
        {
            get { return userData; }
            set { userData = value; }
        }


        private ManagerSetupDataClass setupData;

        public ManagerSetupDataClass SetupData
        {
            get { return setupData; }
            set { setupData = value; }
        }

    }

    [Serializable]
    public class ManagerUserDataClass
    {
        public class UserNameClass
        {
            [XmlAttribute("Value")]
            public string Value { get; set; }
        }

        public class OrganizationClass
        {
            [XmlAttribute("Value")]
            public string Value { get; set; }
        }

        /// <summary>
        /// XmlSerializer ignores [NonSerialized] and works from the public Name property, so this
        /// value is still written to and read from XML; the attribute affects only binary
        /// serialization.
        /// </summary>
        [NonSerialized]
        private UserNameClass name;

        public UserNameClass Name
        {
            get { return name; }
            set { name = value; }
        }

        [NonSerialized]
        private OrganizationClass organization;

        public OrganizationClass Organization
        {
            get { return organization; }
            set { organization = value; }
        }
    }


}
