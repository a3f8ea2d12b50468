using System;

namespace Config
{
    /// <summary>
    /// Enumerated type for add command ina  config file
    /// </summary>
    [Serializable]
    public enum AddCommand
    {
        /// <summary>
        /// The XML names match the member names, so these values appear in the file exactly as
        /// written here.
        /// </summary>
        [System.Xml.Serialization.XmlEnumAttribute("Reference")]
        Reference,
        [System.Xml.Serialization.XmlEnumAttribute("Include")]
        Include,
        [System.Xml.Serialization.XmlEnumAttribute("Exclude")]
        Exclude,
    }

    public struct Declarations
    {
        /// <summary>
        /// Namespace string for the config schema; changing it can stop existing files from
        /// matching.
        /// </summary>
        public const string SchemaVersion = "http://tempuri.org/Config.xsd";
    }
}
