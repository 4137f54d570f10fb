using System.Text.Json;
using System.Xml.Linq;
using Automator.Models;

namespace Automator.Services;

/// <summary>
/// Writes a bank statement as XML: header, balances and every transaction, each element named
/// after the DTO's JSON name. File names and folders follow XmlConverterService.
/// </summary>
public static class BankStatementXmlConverterService
{
    public static string Convert(BankStatementDto statement, string pdfPath, string outputFolder, string outputMode) =>
        XmlConverterService.Convert(BuildXml(statement), pdfPath, outputFolder, outputMode);

    public static string ConvertToReview(BankStatementDto statement, string pdfPath, string outputFolder,
                                         IReadOnlyList<string> warnings) =>
        XmlConverterService.ConvertToReview(BuildXml(statement), pdfPath, outputFolder, warnings);

    private static string BuildXml(BankStatementDto statement) =>
        "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + Environment.NewLine +
        ToXml("statement", JsonSerializer.SerializeToElement(statement));

    /// <summary>
    /// Null values are left out; a list's items are named after the list ("transactions" holds
    /// "transaction" elements).
    /// </summary>
    private static XElement ToXml(string name, JsonElement value) => value.ValueKind switch
    {
        JsonValueKind.Object => new XElement(name, value.EnumerateObject()
            .Where(p => p.Value.ValueKind != JsonValueKind.Null)
            .Select(p => ToXml(p.Name, p.Value))),
        JsonValueKind.Array  => new XElement(name, value.EnumerateArray().Select(v => ToXml(name.TrimEnd('s'), v))),
        JsonValueKind.String => new XElement(name, value.GetString()),
        _                    => new XElement(name, value.GetRawText())
    };
}
