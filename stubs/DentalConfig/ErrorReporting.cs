// Stand-in for the maker's DentalConfig library (not available): replaces ErrorReporting. The
// maker's error-report service is not rebuilt; exceptions go to Trace.
namespace DentalConfig;

using System;
using System.Collections.Specialized;
using System.Diagnostics;
using DentalGUIHelper;

public static class ErrorReporting
{
    /// <summary>
    /// Writes the exception to Trace. The flag is not explained by its callers and stays unused.
    /// </summary>
    public static void HandleException(Exception exception, bool flag = false)
    {
        Trace.TraceError(exception.ToString());
    }

    /// <summary>
    /// The message and the fields of the report's metadata.
    /// </summary>
    public static NameValueCollection GenerateReportErrorInfo(string message, ErrorReportTraceabilityMetaData meta)
    {
        return new NameValueCollection
        {
            { "Message", message },
            { "ReportId", meta.ReportId.ToString() },
            { "Time", meta.Time.ToString("o") },
            { "Machine", meta.MachineName },
            { "OS", meta.OSVersion },
            { "ProgramVersion", meta.ProgramVersion },
        };
    }
}
