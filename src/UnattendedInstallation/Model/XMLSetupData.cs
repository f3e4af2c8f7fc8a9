/*
 * Defines the top-level document type and the user-data section. With XmlSerializer, the document
 * maps to an Unattended root element holding product and version attributes plus UserData and
 * SetupData child elements, and the user-data name and organization are read from Value
 * attributes.
 */
using System;
using System.Xml.Serialization;

namespace UnattendedInstallation.Model
{
    [Serializable()]
    public class Unattended
    {
        private UserDataClass userData;
        private SetupDataClass setupData;

        #region Properties

        /// <summary>
        /// The product attribute is read into Version and the version attribute into
        /// ProductVersion; the XmlAttribute names, not the property names, decide where each text
        /// lands.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("product")]
        public String Version { get; set; }

        [System.Xml.Serialization.XmlAttribute("version")]
        public String ProductVersion { get; set; }

        public UserDataClass UserData
        {
            get { return userData; }
            set { userData = value; }
        }
        public SetupDataClass SetupData
        {
            get { return setupData; }
            set { setupData = value; }
        }


        #endregion
    }

    [Serializable()]
    public class UserDataClass
    {
        /// <summary>
        /// XmlSerializer ignores NonSerialized, so Name and Organization are still mapped through
        /// their properties.
        /// </summary>
        [NonSerializedAttribute()]
        private UserNameClass name;
        [NonSerializedAttribute()]
        private OrganizationClass organization;

        #region Properties

        public UserNameClass Name
        {
            get { return name; }
            set { name = value; }
        }

        public OrganizationClass Organization
        {
            get { return organization; }
            set { organization = value; }
        }

        #endregion

        #region Internal Classes
        public class UserNameClass
        {
            [System.Xml.Serialization.XmlAttribute("Value")]
            public string Value { get; set; }

        }

        public class OrganizationClass
        {
            [System.Xml.Serialization.XmlAttribute("Value")]
            public string Value { get; set; }
        }
        #endregion
    }
}
