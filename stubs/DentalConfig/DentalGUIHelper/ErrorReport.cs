// Stand-in for the maker's DentalGUIHelper library (not available): replaces the error report's
// metadata, its QR code (made with QRCoder) and the submit-online view. Sending a report to the
// maker's server is not rebuilt.
namespace DentalGUIHelper;

using System;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using QRCoder;

/// <summary>
/// What identifies one report.
/// </summary>
public class ErrorReportTraceabilityMetaData
{
    public Guid ReportId { get; } = Guid.NewGuid();
    public DateTime Time { get; } = DateTime.Now;
    public string MachineName { get; } = Environment.MachineName;
    public string OSVersion { get; } = Environment.OSVersion.VersionString;
    public string ProgramVersion { get; } = Assembly.GetEntryAssembly()?.GetName().Version?.ToString();

    public override string ToString()
    {
        return "ReportId: " + ReportId + Environment.NewLine + "Time: " + Time.ToString("o") + Environment.NewLine + "Machine: " + MachineName + Environment.NewLine + "OS: " + OSVersion + Environment.NewLine + "ProgramVersion: " + ProgramVersion;
    }
}

public static class ErrorReportBox
{
    /// <summary>
    /// The metadata's text and its QR code. The flag is not explained by its callers and stays
    /// unused.
    /// </summary>
    public static (Bitmap qrImage, string qrContent) GetQRCode(ErrorReportTraceabilityMetaData meta, bool flag)
    {
        string content = meta.ToString();
        using var generator = new QRCodeGenerator();
        using QRCodeData data = generator.CreateQrCode(content, QRCodeGenerator.ECCLevel.Q);
        using var png = new MemoryStream(new PngByteQRCode(data).GetGraphic(4));
        using var decoded = new Bitmap(png);
        return (new Bitmap(decoded), content);
    }
}

public static class ImageHelper
{
    /// <summary>
    /// A frozen BitmapSource of the bitmap, through a PNG in memory.
    /// </summary>
    public static BitmapSource ToBitmapSource(Bitmap bitmap)
    {
        using var png = new MemoryStream();
        bitmap.Save(png, ImageFormat.Png);
        png.Position = 0;
        BitmapSource source = BitmapFrame.Create(png, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
        source.Freeze();
        return source;
    }
}

/// <summary>
/// Shows the report's data, its QR code and the QR code's text.
/// </summary>
public class SubmitOnlineControl : UserControl
{
    private readonly TextBlock dataText = new TextBlock();
    private readonly System.Windows.Controls.Image qrImage = new System.Windows.Controls.Image { Stretch = Stretch.None };
    private readonly TextBlock qrText = new TextBlock();
    private NameValueCollection submitOnlineErrorData;

    public SubmitOnlineControl()
    {
        var panel = new StackPanel();
        panel.Children.Add(dataText);
        panel.Children.Add(qrImage);
        panel.Children.Add(qrText);
        Content = panel;
    }

    public NameValueCollection SubmitOnlineErrorData
    {
        get => submitOnlineErrorData;
        set
        {
            submitOnlineErrorData = value;
            dataText.Text = value == null ? null : string.Join(Environment.NewLine, value.AllKeys.Select(key => key + ": " + value[key]));
        }
    }

    public ImageSource QRImage
    {
        get => qrImage.Source;
        set => qrImage.Source = value;
    }

    public string QRImageContent
    {
        get => qrText.Text;
        set => qrText.Text = value;
    }
}
