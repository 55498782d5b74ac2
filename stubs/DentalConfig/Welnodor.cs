// Stand-in for the maker's welnodor libraries (not available): replaces BuildInfo and the usage
// statistics, whose service is not rebuilt; usage goes to Trace.
namespace welnodor
{
    using System;
    using System.IO;

    public static class BuildInfo
    {
        /// <summary>
        /// The day of this build: days since 2000-01-01 of the entry program's file time.
        /// </summary>
        public static int BuildNumberDay => (int)(File.GetLastWriteTime(Environment.ProcessPath) - new DateTime(2000, 1, 1)).TotalDays;
    }
}

namespace welnodor.Maintenance
{
    using System.Diagnostics;

    public static class SolverenAppInfo
    {
        public static void StatisticsLogUsage(string usage)
        {
            Trace.WriteLine("Usage: " + usage);
        }
    }
}
