/*
 * Builds an XmlSerializers assembly for a chosen assembly. The static entry point runs Run inside
 * a fresh AppDomain. Run resolves the assembly file, gathers the files to search and reference,
 * and imports one XmlMapping per eligible exported type. It then generates C# source beside the
 * assembly, compiles that source into a .XmlSerializers.dll and can copy the dll elsewhere.
 * NoGenerate reuses the existing source file, and NoCompile stops once the source exists.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using Microsoft.CSharp;

namespace XGenPlus.Generator
{
    /// <summary>
    /// Generates, compiles and copies the typed serializers of an assembly; runs in its own
    /// AppDomain, so the assemblies it loads are unloaded with it.
    /// </summary>
    public class Runner : MarshalByRefObject
    {
        #region Methods
        /// <summary>
        /// Runs a Runner in a new AppDomain based in this assembly's folder, and unloads the
        /// domain whatever happens.
        /// </summary>
        public static bool InvokeRunnerInOwnAppDomain(Logger logger, Parameters p)
        {
            AppDomainSetup setup = new AppDomainSetup();
            // The new domain looks for Runner's own assembly and its dependencies in this folder.
            setup.ApplicationBase = Path.GetDirectoryName(typeof(Runner).Assembly.Location);
            AppDomain domain = AppDomain.CreateDomain("XGenPlus", null, setup);
            try
            {
                // Runner derives from MarshalByRefObject, so this is a proxy and Run executes
                // inside the new domain.
                Runner runner = (Runner)domain.CreateInstanceFromAndUnwrap(
                    typeof(Runner).Assembly.Location, typeof(Runner).FullName);
                return runner.Run(logger, p);
            }
            finally
            {
                // This runs in finally, so the domain is unloaded even when Run throws; the
                // exception still reaches the caller.
                AppDomain.Unload(domain);
            }
        }

        public bool Run(Logger logger, Parameters p)
        {
            // Relative paths resolve against the current directory. For example, From "bin" and
            // AssemblyName "Shop.dll" give the full path of bin/Shop.dll.
            string assemblyFile = Path.GetFullPath(String.IsNullOrEmpty(p.From) ?
                p.AssemblyName : Path.Combine(p.From, p.AssemblyName));
            string folder = Path.GetDirectoryName(assemblyFile);
            string name = Path.GetFileNameWithoutExtension(assemblyFile);
            // A missing file throws rather than returning false, so the caller receives the
            // message with the full path.
            if (!File.Exists(assemblyFile))
                throw new FileNotFoundException("Assembly file not found: " + assemblyFile);
            Assembly assembly = Assembly.LoadFrom(assemblyFile);
            logger.Write("Assembly: " + assemblyFile);

            // Searched: the assembly, its references in its folder and the include list
            List<string> search = new List<string>();
            search.Add(assemblyFile);
            // A reference is searched only if "<simple name>.dll" sits in the same folder, so
            // references living outside that folder are left out.
            foreach (AssemblyName reference in assembly.GetReferencedAssemblies())
            {
                string file = Path.Combine(folder, reference.Name + ".dll");
                if (File.Exists(file))
                    search.Add(file);
            }
            foreach (string include in p.IncludeList)
                search.Add(Locate(folder, include));
            // Exclusion matches on file name alone, so it can remove the main assembly as well.
            search.RemoveAll(delegate(string file) { return IsExcluded(p, file); });

            // Every searched file is also a compile reference. The reference list and the two
            // framework dlls are added after it, and the second RemoveAll can drop those too.
            List<string> references = new List<string>(search);
            foreach (string reference in p.ReferenceList)
                references.Add(Locate(folder, reference));
            references.Add("System.dll");
            references.Add("System.Xml.dll");
            references.RemoveAll(delegate(string file) { return IsExcluded(p, file); });

            List<Type> types = new List<Type>();
            List<XmlMapping> mappings = new List<XmlMapping>();
            XmlReflectionImporter importer = new XmlReflectionImporter();
            foreach (string file in search)
            {
                foreach (Type type in Assembly.LoadFrom(file).GetExportedTypes())
                {
                    // Without SerializeAll, a type needs XmlRoot declared on itself; with inherit
                    // false, the attribute on a base class does not count.
                    if (!p.SerializeAll && !type.IsDefined(typeof(XmlRootAttribute), false))
                        continue;
                    // A type the importer rejects is logged with its innermost exception message
                    // and skipped, without failing the run.
                    try
                    {
                        mappings.Add(importer.ImportTypeMapping(type));
                        types.Add(type);
                        logger.Write("Type: " + type.FullName);
                    }
                    catch (Exception ex)
                    {
                        logger.Write("Skipped " + type.FullName + ": " + ex.GetBaseException().Message);
                    }
                }
            }
            // This returns before any file is written, so no source is left behind.
            if (types.Count == 0)
            {
                logger.Write("No types to serialize in " + assemblyFile);
                return false;
            }

            // One path serves as both the generation output and the compile input, which is what
            // lets NoGenerate compile a source that was kept or edited.
            string source = Path.Combine(folder, name + ".XmlSerializers.cs");
            if (!p.NoGenerate)
            {
                // A random temp folder with keepFiles true keeps the generated .cs until it is
                // copied; the finally block then deletes the folder.
                string temp = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                Directory.CreateDirectory(temp);
                try
                {
                    CompilerParameters parameters = new CompilerParameters();
                    parameters.TempFiles = new TempFileCollection(temp, true);
                    // It takes the types of one assembly only; the mappings cover all of them
                    XmlSerializer.GenerateSerializer(types.FindAll(delegate(Type type)
                        { return type.Assembly == types[0].Assembly; }).ToArray(),
                        mappings.ToArray(), parameters);
                    // The first .cs file found overwrites any existing source beside the assembly.
                    File.Copy(Directory.GetFiles(temp, "*.cs")[0], source, true);
                }
                finally
                {
                    Directory.Delete(temp, true);
                }
                logger.Write("Generated: " + source);
            }
            // With both NoCompile and NoGenerate set, the run does nothing after the type scan and
            // still reports success.
            if (p.NoCompile)
                return true;

            string output = Path.Combine(folder, name + ".XmlSerializers.dll");
            CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromFile(
                new CompilerParameters(references.ToArray(), output), source);
            // Only errors are logged; warnings are dropped.
            foreach (CompilerError error in results.Errors)
            {
                if (!error.IsWarning)
                    logger.Write(error.ToString());
            }
            if (results.Errors.HasErrors)
                return false;
            logger.Write("Compiled: " + output);

            // A relative CopyTo resolves against the current directory; the folder is created if
            // needed and an existing dll is overwritten.
            if (!String.IsNullOrEmpty(p.CopyTo))
            {
                Directory.CreateDirectory(p.CopyTo);
                File.Copy(output, Path.Combine(p.CopyTo, Path.GetFileName(output)), true);
                logger.Write("Copied: " + output + " to " + p.CopyTo);
            }
            return true;
        }

        /// <summary>
        /// A list entry: the file of that name in the assembly's folder when there is one, else
        /// the entry as given.
        /// </summary>
        private static string Locate(string folder, string entry)
        {
            // Only the file-name part of the entry is looked up in the folder. For example,
            // "lib/Extra.dll" becomes folder/Extra.dll if that file exists; otherwise
            // "lib/Extra.dll" is passed on unchanged.
            string file = Path.Combine(folder, Path.GetFileName(entry));
            return File.Exists(file) ? file : entry;
        }

        private static bool IsExcluded(Parameters p, string file)
        {
            foreach (string exclude in p.ExcludeList)
            {
                // Directory parts on both sides are ignored and case does not matter, so "x/E.dll"
                // excludes "bin/e.DLL".
                if (String.Equals(Path.GetFileName(exclude), Path.GetFileName(file),
                    StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }
        #endregion
    } // End class
} // End namespace
