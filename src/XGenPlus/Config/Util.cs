/*
 * Converts a Parameters object to and from an XML config file whose root holds GenerateFor
 * elements, each with a list of Add elements. PutConfig copies the assembly name, copy target and
 * the two flags into one GenerateFor. It turns every reference, include and exclude entry into an
 * Add tagged with its command, then serializes the result. GetConfig deserializes the file, reads
 * only the first GenerateFor, and sorts its Add entries back into the three lists by command.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Config;
using XGenPlus;

namespace XGenPlus.Config
{
    /// <summary>
    /// Provides static accessor methods to serialize the Parameters class
    /// into a file, and to create it from it.
    /// </summary>
    static class Util
    {
        public static void PutConfig(Parameters p, string file)
        {
            XGenPlusConfig config = new XGenPlusConfig();
            GenerateFor options = new GenerateFor();
            
            options.Assembly = p.AssemblyName;
            options.CopyTo = p.CopyTo;
            options.Nocompile = p.NoCompile;
            options.Nogenerate = p.NoGenerate;

            // Add References to the collection
            if (p.ReferenceList != null)
            {
                // A null list adds no Add elements, so the file then has no entries of that kind.
                for (int i = 0; i < p.ReferenceList.Count; i++)
                {
                    Add add = new Add();
                    add.Command = AddCommand.Reference;
                    add.Value = p.ReferenceList[i];
                    options.AddCollection.Add(add);
                }
            }

            // Add Include list to the collection
            if (p.IncludeList != null)
            {
                for (int i = 0; i < p.IncludeList.Count; i++)
                {
                    Add add = new Add();
                    add.Command = AddCommand.Include;
                    add.Value = p.IncludeList[i];
                    options.AddCollection.Add(add);
                }
            }

            // Add exclude list to the collection
            if (p.ExcludeList != null)
            {
                for (int i = 0; i < p.ExcludeList.Count; i++)
                {
                    Add add = new Add();
                    add.Command = AddCommand.Exclude;
                    add.Value = p.ExcludeList[i];
                    options.AddCollection.Add(add);
                }
            }

            // Finally add generator options to the main class
            config.Add(options);


            // Finally serializing to the file
            using (StreamWriter sw = new StreamWriter(file))
            {
                // Reference entries come first, then includes, then excludes; order within each
                // list is kept.
                XmlSerializer ser = new XmlSerializer(typeof(XGenPlusConfig));
                ser.Serialize(sw, config);
            }
        }

        public static Parameters GetConfig(string file)
        {
            Parameters configToReturn = new Parameters();
            XGenPlusConfig config;

            using(StreamReader sr = new StreamReader(file))
            {
                XmlSerializer ser = new XmlSerializer(typeof(XGenPlusConfig));
                XmlReaderSettings settings = new XmlReaderSettings();
                // A file that contains a DOCTYPE makes the reader throw instead of processing it.
                settings.DtdProcessing = DtdProcessing.Prohibit;
                // With no resolver, the reader fetches no external resources while parsing.
                settings.XmlResolver = null;
                using (XmlReader reader = XmlReader.Create(sr, settings))
                {
                    config = (XGenPlusConfig)ser.Deserialize(reader);
                }
            }

            // Any further GenerateFor elements are ignored, and a file with none makes this index
            // throw; the task's caller catches that as an unreadable config file.
            GenerateFor options = config.GenerateForCollection[0];

            // Populate the p with all the values from options
            configToReturn.AssemblyName = options.Assembly;
            configToReturn.CopyTo = options.CopyTo;
            configToReturn.NoCompile = options.Nocompile;
            configToReturn.NoGenerate = options.Nogenerate;

            if (options.AddCollection != null)
            {
                foreach (Add add in options.AddCollection)
                {
                    // Each Add goes to exactly one list by its command, keeping file order; for
                    // example Reference "a.dll" then Include "b.dll" yields ReferenceList
                    // ["a.dll"] and IncludeList ["b.dll"].
                    if (add.Command == AddCommand.Exclude)
                        configToReturn.ExcludeList.Add(add.Value);

                    if (add.Command == AddCommand.Include)
                        configToReturn.IncludeList.Add(add.Value);

                    if (add.Command == AddCommand.Reference)
                        configToReturn.ReferenceList.Add(add.Value);
                }
            }

            return configToReturn;
        }
    }
}
