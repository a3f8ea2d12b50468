using System;
using Microsoft.Build.Utilities;
using Microsoft.Build.Framework;
using XGenPlus;
using XGenPlus.Config;


public class XGenPlusTask:Task
{
    private XGenPlus.Parameters p = new XGenPlus.Parameters();

    #region Properties
    /// <summary>
    /// Mandatory
    /// 
    /// Specifies what assembly we are creating the serializer for.
    /// </summary>
    [Required]
    public string AssemblyName
    {
        get { return p.AssemblyName; }
        set { p.AssemblyName = value; }
    }


    /// <summary>
    /// Optional
    /// 
    /// Specifies which folder/mirror set to search for the AssemblyName.
    /// </summary>
    public string From
    {
        get { return p.From; }
        set { p.From = value; }
    }


    /// <summary>
    /// Optional
    /// 
    /// Specifies the config file path to read from
    /// </summary>
    public string GetConfig
    {
        get { return p.GetConfig; }
        set { p.GetConfig = value; }
    }
    

    /// <summary>
    /// Optional
    /// 
    /// Specifies the path to store the serializer assembly after successful
    /// generation
    /// </summary>
    public string CopyTo
    {
        get { return p.CopyTo; }
        set { p.CopyTo = value; }
    }
      

    /// <summary>
    /// Optional
    /// </summary>
    public bool SerializeAll
    {
        get { return p.SerializeAll; }
        set { p.SerializeAll = value; }
    }    


    /// <summary>
    /// Optional
    /// </summary>
    public bool NoCompile
    {
        get { return p.NoCompile; }
        set { p.NoCompile = value; }
    }


    /// <summary>
    /// Optional
    /// 
    /// Skips generation, used for debugging only
    /// </summary>
    public bool NoGenerate
    {
        get { return p.NoGenerate; }
        set { p.NoGenerate = value; }
    }


    /// <summary>
    /// Optional 
    /// 
    /// A list of assemblies to add as references only
    /// </summary>
    public string[] ReferenceList
    {
        // Returns a copy, so changing the returned array does not change the parameters.
        get { return p.ReferenceList.ToArray(); }
        set
        {
            p.ReferenceList.Clear();
            // A null array throws here; an empty array just clears the list.
            foreach (string reference in value)
                p.ReferenceList.Add(reference);
        }
    }


    /// <summary>
    /// Optional
    /// 
    /// A list of assemblies to include as reference and search for serializers
    /// </summary>
    public string[] IncludeList
    {
        get { return p.IncludeList.ToArray(); }
        set
        {
            p.IncludeList.Clear();
            foreach (string include in value)
                p.IncludeList.Add(include);
        }
    }


    /// <summary>
    /// Optional
    /// 
    /// A list of assemblies to exclude as reference and search for serializers
    /// </summary>
    public string[] ExcludeList
    {
        get { return p.ExcludeList.ToArray(); }
        set
        {
            p.ExcludeList.Clear();
            foreach (string exclude in value)
                p.ExcludeList.Add(exclude);
        }
    }

    #endregion
    
    #region Methods
    private void WriteToLog(string s)
    {
            Log.LogMessage(s);
    }

    public override bool Execute()
    {
        try
        {
            //Initialize runner for generating serializers
            WriteToLog("Invoking XGenPlus Task..");

            // Check if the person figured out how to use the Config class
            // and wants to get his file
            if (p.GetConfig != null && p.GetConfig != "")
            {
                try
                {
                    // The file replaces the whole parameter object, so values set through task
                    // properties, including From and SerializeAll, are dropped unless the file
                    // supplies them.
                    p = Util.GetConfig(p.GetConfig);
                }
                catch (Exception)
                {
                    // The file path is read after p was replaced; since the assignment only
                    // happens on success, this still names the file that failed.
                    Log.LogError("Unable to read from configuration file " +
                                    p.GetConfig);
                    return false;
                }
            }

            //Checks for null or empty
            if (p.AssemblyName == null || p.AssemblyName == "")
            {
                Log.LogError("Please specify assembly name");
                return false;
            }

            //Initializes the console output stuff
            XGenPlus.Logger logger = new XGenPlus.Logger();
            // Routes runner output into the MSBuild log through this task's WriteToLog.
            logger.MessageListener +=
                    new XGenPlus.Logger.MessageListenerDelegate(this.WriteToLog);

            // Runner output reaches the log through the logger subscribed above, and its result
            // becomes the task result.
            bool returnValue = XGenPlus.Generator.Runner.
                                InvokeRunnerInOwnAppDomain(logger,p); 
            WriteToLog("XGenPlus Task Completed.");
            return returnValue;
        }
        catch (Exception ex)
        {
            WriteToLog("XGenPlus Task Failed.");
            Log.LogError("Error while generating typed serializers. \n" 
                +ex.Message);
            return false;
        }
    }
    #endregion
}
