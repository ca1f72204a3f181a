using System;
using System.IO;

namespace si.renvilio.next.common.build
{
    /// <summary>
    /// Paths of the running program: its own folder (bin/&lt;AssemblyName&gt;) and the folder that holds all programs.
    /// </summary>
    public static class Build
    {
        public static string ProjectPath => AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);

        public static string SolutionPath => Path.GetDirectoryName(ProjectPath);
    }
}
