// Stand-in for the maker's DentalConfig library (not available): replaces DentalConfig.Utils,
// small helpers for colours, files and exceptions.
namespace DentalConfig.Utils;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Media;

public static class ColorUtil
{
    /// <summary>
    /// True where the perceived luminance is above one half.
    /// </summary>
    public static bool IsHighLuminanceColor(Color color)
    {
        return (0.299 * color.R + 0.587 * color.G + 0.114 * color.B) / 255 > 0.5;
    }
}

public static class FileUtil
{
    /// <summary>
    /// Opens Explorer with the file selected.
    /// </summary>
    public static void OpenInExplorer(string path)
    {
        Process.Start("explorer.exe", "/select,\"" + path.Trim('"') + "\"");
    }
}

public static class ExceptionHelper
{
    /// <summary>
    /// The message of the exception and of each inner one, a line each.
    /// </summary>
    public static string GetExceptionMessageIncludingInnerExceptions(Exception exception)
    {
        var messages = new List<string>();
        for (Exception current = exception; current != null; current = current.InnerException)
            messages.Add(current.Message);

        return string.Join(Environment.NewLine, messages);
    }
}
