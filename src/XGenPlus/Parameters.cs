using System;
using System.Collections.Generic;

namespace XGenPlus
{
    /// <summary>
    /// Options of a generator run; serializable, since it crosses into the runner's AppDomain.
    /// </summary>
    [Serializable]
    public class Parameters
    {
        #region Properties
        public string AssemblyName;
        public string From;
        public string GetConfig;
        public string CopyTo;
        public bool SerializeAll;
        public bool NoCompile;
        public bool NoGenerate;
        public List<string> ReferenceList = new List<string>();
        public List<string> IncludeList = new List<string>();
        public List<string> ExcludeList = new List<string>();
        #endregion
    } // End class
} // End namespace
