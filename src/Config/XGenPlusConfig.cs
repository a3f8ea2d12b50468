using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Config
{
    /// <summary>
    /// Enumerated type for add command in a config file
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

    /// <summary>
    /// Root of a config file: one GenerateFor element per assembly.
    /// </summary>
    [XmlRoot(Namespace = Declarations.SchemaVersion)]
    public class XGenPlusConfig
    {
        [XmlElement("GenerateFor")]
        public List<GenerateFor> GenerateForCollection = new List<GenerateFor>();

        public void Add(GenerateFor options)
        {
            GenerateForCollection.Add(options);
        }
    }

    /// <summary>
    /// Options for one assembly, with its Add elements in file order.
    /// </summary>
    public class GenerateFor
    {
        [XmlAttribute]
        public string Assembly;
        [XmlAttribute]
        public string CopyTo;
        [XmlAttribute]
        public bool Nocompile;
        [XmlAttribute]
        public bool Nogenerate;
        [XmlElement("Add")]
        public List<Add> AddCollection = new List<Add>();
    }

    /// <summary>
    /// One assembly added to the reference, include or exclude list.
    /// </summary>
    public class Add
    {
        [XmlAttribute]
        public AddCommand Command;
        [XmlAttribute]
        public string Value;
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
