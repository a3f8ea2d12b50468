/*
 * Integration tests for the XGenPlus task. Each test compiles small assemblies with CodeDOM into a
 * per-instance temp folder's bin directory. It then writes an MSBuild project that calls
 * XGenPlusTask, runs xbuild there, and checks the exit code, the log and the files produced. Two
 * tests skip xbuild: one round-trips Parameters through the config helpers, and one checks the
 * Logger outputs. Dispose removes the temp folder.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using Microsoft.CSharp;
using XGenPlus;
using XGenPlus.Config;
using Xunit;

public class TaskTests : IDisposable
{
    /// <summary>
    /// Only Order carries XmlRoot. Line is reachable through Order.Lines, so a LineSerializer is
    /// expected only with SerializeAll.
    /// </summary>
    const string Shop = "using System.Xml.Serialization; namespace Shop { "
        + "[XmlRoot] public class Order { public string Customer; public Line[] Lines; } "
        + "public class Line { public int Quantity; } }";

    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets its own random folder.
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

    public void Dispose()
    {
        // The folder may never have been created, for example when a test fails before compiling.
        if (Directory.Exists(dir))
            Directory.Delete(dir, true);
    }

    string Bin(string file) { return Path.Combine(dir, "bin", file); }

    void Compile(string name, string code, params string[] references)
    {
        Directory.CreateDirectory(Path.Combine(dir, "bin"));
        // System.Xml.dll is always added on top of the given references, and output always goes to
        // bin.
        CompilerParameters parameters = new CompilerParameters(references, Bin(name + ".dll"));
        parameters.ReferencedAssemblies.Add("System.Xml.dll");
        CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(parameters, code);
        Assert.False(results.Errors.HasErrors);
    }

    /// <summary>Runs the task inside xbuild; returns whether the build passed, and its log.</summary>
    bool Build(string attributes, out string log)
    {
        // The attributes string is spliced into the task element as given, and relative values
        // such as From='bin' resolve against dir, the working directory.
        File.WriteAllText(Path.Combine(dir, "test.proj"),
            "<Project xmlns='http://schemas.microsoft.com/developer/msbuild/2003'><UsingTask TaskName='XGenPlusTask' AssemblyFile='"
            + typeof(Parameters).Assembly.Location + "'/><Target Name='Build'><XGenPlusTask " + attributes + "/></Target></Project>");
        ProcessStartInfo start = new ProcessStartInfo("xbuild", "test.proj");
        start.WorkingDirectory = dir;
        start.UseShellExecute = false;
        start.RedirectStandardOutput = true;
        // The keys are copied first because removing entries while enumerating would break the
        // enumeration. MSBUILD* variables from the parent process are stripped so they do not
        // reach the child build.
        foreach (string name in new System.Collections.ArrayList(start.EnvironmentVariables.Keys))
        {
            if (name.StartsWith("MSBUILD", StringComparison.OrdinalIgnoreCase))
                start.EnvironmentVariables.Remove(name);
        }
        using (Process process = Process.Start(start))
        {
            // Output is read to the end before waiting, so a full pipe cannot stall the child
            // process.
            log = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return process.ExitCode == 0;
        }
    }

    [Fact]
    public void GeneratesCompilesAndSerializes()
    {
        Compile("Shop", Shop);
        string log;
        Assert.True(Build("AssemblyName='Shop.dll' From='bin'", out log), log);
        // This matches the "Type: " line that Runner logs for each imported type.
        Assert.Contains("Type: Shop.Order", log);
        Assert.DoesNotContain("class LineSerializer", File.ReadAllText(Bin("Shop.XmlSerializers.cs")));

        Type orderType = Assembly.LoadFrom(Bin("Shop.dll")).GetType("Shop.Order");
        // The generated class is an XmlSerializer subclass, and a serialize/deserialize round trip
        // must keep Customer.
        XmlSerializer serializer = (XmlSerializer)Assembly.LoadFrom(Bin("Shop.XmlSerializers.dll"))
            .CreateInstance("Microsoft.Xml.Serialization.GeneratedAssembly.OrderSerializer");
        object order = Activator.CreateInstance(orderType);
        orderType.GetField("Customer").SetValue(order, "Ann");
        StringWriter xml = new StringWriter();
        serializer.Serialize(xml, order);
        object read = serializer.Deserialize(new StringReader(xml.ToString()));
        Assert.Equal("Ann", orderType.GetField("Customer").GetValue(read));

        // Rebuilding with SerializeAll regenerates and overwrites the source.
        Assert.True(Build("AssemblyName='Shop.dll' From='bin' SerializeAll='true'", out log), log);
        Assert.Contains("class LineSerializer", File.ReadAllText(Bin("Shop.XmlSerializers.cs")));
    }

    [Fact]
    public void NoCompileNoGenerateAndCopyTo()
    {
        Compile("Shop", Shop);
        string log;
        Assert.True(Build("AssemblyName='Shop.dll' From='bin' NoCompile='true'", out log), log);
        Assert.True(File.Exists(Bin("Shop.XmlSerializers.cs")));
        Assert.False(File.Exists(Bin("Shop.XmlSerializers.dll")));

        // The appended marker proves that NoGenerate compiles the existing source instead of
        // regenerating it; CopyTo 'out' resolves under dir.
        File.AppendAllText(Bin("Shop.XmlSerializers.cs"), "// kept");
        Assert.True(Build("AssemblyName='Shop.dll' From='bin' NoGenerate='true' CopyTo='out'", out log), log);
        Assert.EndsWith("// kept", File.ReadAllText(Bin("Shop.XmlSerializers.cs")));
        Assert.True(File.Exists(Path.Combine(dir, "out", "Shop.XmlSerializers.dll")));
    }

    [Fact]
    public void ListsChangeSearchAndReferences()
    {
        Compile("Second", "namespace Second { [System.Xml.Serialization.XmlRoot] public class Item { public string Name; } }");
        // Second.dll is found as a reference in the same folder. System.Drawing is not in bin, so
        // it comes from ReferenceList. Extra is not referenced at all and is searched only through
        // IncludeList.
        Compile("Shop", "namespace Shop { [System.Xml.Serialization.XmlRoot] public class Order { "
            + "public Second.Item[] Items; public System.Drawing.Point At; } }",
            Bin("Second.dll"), "System.Drawing.dll");
        Compile("Extra", "namespace Extra { [System.Xml.Serialization.XmlRoot] public class Note { } }");
        string log;
        Assert.True(Build("AssemblyName='Shop.dll' From='bin' ReferenceList='System.Drawing.dll' IncludeList='Extra.dll'", out log), log);
        Assert.Contains("class ItemSerializer", File.ReadAllText(Bin("Shop.XmlSerializers.cs")));
        Assert.Contains("class NoteSerializer", File.ReadAllText(Bin("Shop.XmlSerializers.cs")));

        // Excluding Second.dll removes it from the search, so ItemSerializer disappears; NoCompile
        // stops the run after generation.
        Assert.True(Build("AssemblyName='Shop.dll' From='bin' ExcludeList='Second.dll' NoCompile='true'", out log), log);
        Assert.DoesNotContain("class ItemSerializer", File.ReadAllText(Bin("Shop.XmlSerializers.cs")));
    }

    [Fact]
    public void ConfigFileDrivesTheTask()
    {
        Compile("Shop", Shop);
        // The config's AssemblyName "bin/Shop.dll" wins over the attribute 'Other.dll', as the
        // copied dll in out shows.
        Parameters p = new Parameters();
        p.AssemblyName = "bin/Shop.dll";
        p.CopyTo = "out";
        Util.PutConfig(p, Path.Combine(dir, "xgen.config"));
        Util.PutConfig(new Parameters(), Path.Combine(dir, "empty.config"));
        string log;
        Assert.True(Build("AssemblyName='Other.dll' GetConfig='xgen.config'", out log), log);
        Assert.True(File.Exists(Path.Combine(dir, "out", "Shop.XmlSerializers.dll")));

        Assert.False(Build("AssemblyName='Shop.dll' GetConfig='missing.config'", out log));
        Assert.Contains("Unable to read from configuration file missing.config", log);
        // The attribute names Shop.dll, yet an empty config still fails for lack of an assembly
        // name.
        Assert.False(Build("AssemblyName='Shop.dll' GetConfig='empty.config'", out log));
        Assert.Contains("Please specify assembly name", log);
    }

    [Fact]
    public void ConfigKeepsAssemblyCopyToFlagsAndLists()
    {
        Directory.CreateDirectory(dir);
        Parameters p = new Parameters();
        p.AssemblyName = "Shop.dll";
        p.From = "bin";
        p.CopyTo = "out";
        p.SerializeAll = p.NoCompile = p.NoGenerate = true;
        p.ReferenceList.AddRange(new[] { "R1.dll", "R2.dll" });
        p.IncludeList.Add("I.dll");
        p.ExcludeList.AddRange(new[] { "E2.dll", "E1.dll" });
        Util.PutConfig(p, Path.Combine(dir, "xgen.config"));

        // AssemblyName, CopyTo, both No flags and the three lists survive in order, while From and
        // SerializeAll come back unset.
        Parameters read = Util.GetConfig(Path.Combine(dir, "xgen.config"));
        Assert.Equal("Shop.dll", read.AssemblyName);
        Assert.Equal("out", read.CopyTo);
        Assert.True(read.NoCompile && read.NoGenerate);
        Assert.Equal(p.ReferenceList, read.ReferenceList);
        Assert.Equal(p.IncludeList, read.IncludeList);
        Assert.Equal(p.ExcludeList, read.ExcludeList);
        Assert.Null(read.From);
        Assert.False(read.SerializeAll);
    }

    [Fact]
    public void FailsOnMissingAssemblyOrNoTypes()
    {
        Compile("Plain", "namespace Plain { public class Thing { } }");
        string log;
        // Runner's FileNotFoundException is reported under the task's general error line, together
        // with the full path.
        Assert.False(Build("AssemblyName='Missing.dll' From='bin'", out log));
        Assert.Contains("Error while generating typed serializers", log);
        Assert.Contains("Assembly file not found: " + Bin("Missing.dll"), log);

        // Plain has no XmlRoot type, so Run returns false and no source file is written.
        Assert.False(Build("AssemblyName='Plain.dll' From='bin'", out log));
        Assert.Contains("No types to serialize", log);
        Assert.False(File.Exists(Bin("Plain.XmlSerializers.cs")));
    }

    [Fact]
    public void LoggerWritesToListenerAndStream()
    {
        Logger logger = new Logger();
        string heard = null;
        logger.MessageListener += delegate(string message) { heard = message; };
        MemoryStream stream = new MemoryStream();
        // Disposing the writer flushes it; ToArray still works after the MemoryStream is closed.
        using (StreamWriter writer = new StreamWriter(stream))
        {
            logger.Write("hello", writer);
        }
        Assert.Equal("hello", heard);
        // StreamWriter(Stream) writes UTF-8 without a byte-order mark, so the bytes decode exactly
        // to the line.
        Assert.Equal("hello" + Environment.NewLine, System.Text.Encoding.UTF8.GetString(stream.ToArray()));
    }
}
