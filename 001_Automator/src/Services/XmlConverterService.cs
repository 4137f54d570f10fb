/*
 * Writes ESEF XML strings to disk under names built from the source PDF and the current local
 * time. Convert puts the file beside the PDF or in the output folder, depending on outputMode.
 * ConvertToReview always uses the provera subfolder of the output folder and writes a text note
 * listing the warnings next to the XML.
 */
using System.IO;
using System.Text;

namespace Automator.Services;

public static class XmlConverterService
{
    /// <summary>
    /// XML files are written as UTF-8 without a byte-order mark. The review note uses
    /// Encoding.UTF8, which does write one.
    /// </summary>
    private static readonly UTF8Encoding Utf8NoBom = new(false);

    /// <summary>
    /// Writes the ESEF XML to disk.
    /// </summary>
    public static string Convert(string esefXml,
                                 string originalPdfPath, string outputFolder, string outputMode,
                                 string? suffix = null)
    {
        var outputPath = BuildOutputPath(originalPdfPath, outputFolder, outputMode, suffix);

        Directory.CreateDirectory(Path.GetDirectoryName(outputPath)!);
        File.WriteAllText(outputPath, esefXml, Utf8NoBom);

        Serilog.Log.Information("XML written: {Path}", outputPath);
        return outputPath;
    }

    /// <summary>Writes the ESEF XML to the provera/ subfolder with a warning note.</summary>
    public static string ConvertToReview(
        string esefXml, string originalPdfPath,
        string outputFolder, IReadOnlyList<string> warnings, string? suffix = null)
    {
        var reviewDir = Path.Combine(outputFolder, "provera");
        Directory.CreateDirectory(reviewDir);

        var baseName   = Path.GetFileNameWithoutExtension(originalPdfPath);
        var timestamp  = DateTime.Now.ToString("yyyyMMddHHmmss");
        // Names follow base_timestamp, plus _suffix when one is given. For example, scan.pdf with
        // suffix "p2" gives scan_<14 digits>_p2.xml and scan_<14 digits>_p2_provera.txt. The
        // timestamp has one-second resolution, so two writes for the same PDF and suffix within
        // one second overwrite each other.
        var fileBase   = suffix is null ? $"{baseName}_{timestamp}" : $"{baseName}_{timestamp}_{suffix}";
        var xmlPath    = Path.Combine(reviewDir, $"{fileBase}.xml");
        var notePath   = Path.Combine(reviewDir, $"{fileBase}_provera.txt");

        File.WriteAllText(xmlPath, esefXml, Utf8NoBom);

        var note = "Automator — rezultat nije siguran, proveri sa originalnim PDF-om.\r\n\r\n" +
                   string.Join("\r\n", warnings ?? []);
        File.WriteAllText(notePath, note, System.Text.Encoding.UTF8);

        Serilog.Log.Warning("Invoice (provera) XML written: {Path}", xmlPath);
        return xmlPath;
    }

    private static string BuildOutputPath(string pdfPath, string outputFolder,
                                          string outputMode, string? suffix)
    {
        var baseName  = Path.GetFileNameWithoutExtension(pdfPath);
        var timestamp = DateTime.Now.ToString("yyyyMMddHHmmss");
        var fileName  = suffix is null ? $"{baseName}_{timestamp}.xml" : $"{baseName}_{timestamp}_{suffix}.xml";
        // Only the exact, case-sensitive value "alongside" uses the PDF's folder. Any other mode
        // writes to outputFolder.
        return outputMode == "alongside"
            ? Path.Combine(Path.GetDirectoryName(pdfPath)!, fileName)
            : Path.Combine(outputFolder, fileName);
    }
}
