/*
 * Turns an InvoiceDto into a UBL 2 Invoice XML string that carries the customization identifier
 * below. Build lays out the header, both parties, delivery, payment, the tax total and the
 * monetary total, then adds one InvoiceLine per input line, handing each block to a helper.
 * Amounts arrive as strings and pass through Amount, which stamps the document currency and
 * normalizes the number. Opt drops blank optional fields entirely.
 */
using System.Globalization;
using System.Xml.Linq;
using Automator.Models;

namespace Automator.Services;

public static class EsefUblXmlBuilder
{
    private static readonly XNamespace Ubl  = "urn:oasis:names:specification:ubl:schema:xsd:Invoice-2";
    private static readonly XNamespace Cbc  = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";
    private static readonly XNamespace Cac  = "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2";
    private static readonly XNamespace Cec  = "urn:oasis:names:specification:ubl:schema:xsd:CommonExtensionComponents-2";
    private static readonly XNamespace Sbt  = "http://mfin.gov.rs/srbdt/srbdtext";
    private static readonly XNamespace Xsi  = "http://www.w3.org/2001/XMLSchema-instance";
    private static readonly XNamespace Xsd  = "http://www.w3.org/2001/XMLSchema";

    private const string Customization =
        "urn:cen.eu:en16931:2017#compliant#urn:mfin.gov.rs:srbdt:2022";

    public static string Build(InvoiceDto inv)
    {
        // The xmlns attributes on the root make every descendant serialize with the cec, cac, cbc,
        // xsi, xsd and sbt prefixes instead of repeating inline declarations. Children are emitted
        // in exactly the order written here, so a new element must go at its place in the UBL
        // sequence rather than being appended.
        var invoice = new XElement(Ubl + "Invoice",
            new XAttribute(XNamespace.Xmlns + "cec", Cec),
            new XAttribute(XNamespace.Xmlns + "cac", Cac),
            new XAttribute(XNamespace.Xmlns + "cbc", Cbc),
            new XAttribute(XNamespace.Xmlns + "xsi", Xsi),
            new XAttribute(XNamespace.Xmlns + "xsd", Xsd),
            new XAttribute(XNamespace.Xmlns + "sbt", Sbt),

            new XElement(Cbc + "CustomizationID", Customization),
            new XElement(Cbc + "ID",               inv.InvId),
            new XElement(Cbc + "IssueDate",         inv.IssueDate),
            new XElement(Cbc + "DueDate",           inv.DueDate),
            new XElement(Cbc + "InvoiceTypeCode",   inv.InvType),
            Opt(Cbc + "Note", inv.Note),
            new XElement(Cbc + "DocumentCurrencyCode", inv.Currency),

            new XElement(Cac + "InvoicePeriod",
                new XElement(Cbc + "DescriptionCode", "35")),

            new XElement(Cac + "AccountingSupplierParty",
                BuildParty(inv.Supplier.Pib, inv.Supplier.Name, inv.Supplier.Street, inv.Supplier.City, inv.Supplier.Zip, inv.Supplier.Country, inv.Supplier.Mb)),

            new XElement(Cac + "AccountingCustomerParty",
                BuildParty(inv.Customer.Pib, inv.Customer.Name, inv.Customer.Street, inv.Customer.City, inv.Customer.Zip, inv.Customer.Country, inv.Customer.Mb)),

            new XElement(Cac + "Delivery",
                new XElement(Cbc + "ActualDeliveryDate", inv.DeliveryDate)),

            new XElement(Cac + "PaymentMeans",
                new XElement(Cbc + "PaymentMeansCode", "30"),
                new XElement(Cac + "PayeeFinancialAccount",
                    new XElement(Cbc + "ID", inv.Supplier.BankAccount))),

            BuildTaxTotal(inv),
            BuildMonetaryTotal(inv)
        );

        // Lines come after the totals, at the end of the Invoice. An empty Lines collection yields
        // an invoice with no InvoiceLine elements.
        foreach (var line in inv.Lines)
            invoice.Add(BuildLine(line, inv));

        // XElement.ToString omits the XML declaration, so it is prepended by hand. The returned
        // string carries no encoding; the caller decides how the bytes are written.
        return "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + System.Environment.NewLine + invoice.ToString();
    }

    private static XElement BuildTaxTotal(InvoiceDto inv)
    {
        var currency = inv.Currency;
        var taxTotal = new XElement(Cac + "TaxTotal",
            Amount(Cbc + "TaxAmount", inv.Totals.Tax, currency));

        // With a per-rate breakdown, each entry becomes its own TaxSubtotal without exemption
        // fields. Otherwise a single subtotal is built from the invoice totals and the
        // invoice-level tax data, and only that path can carry an exemption code or reason. The
        // TaxAmount above is Totals.Tax in both cases.
        if (inv.Taxes is { Count: > 0 })
        {
            foreach (var t in inv.Taxes)
                taxTotal.Add(TaxSubtotal(t.Base, t.TaxAmount, t.Category, t.Rate, currency));
        }
        else
        {
            taxTotal.Add(TaxSubtotal(inv.Totals.Base, inv.Totals.Tax, inv.Tax.Category, inv.Tax.Rate, currency,
                inv.Tax.ExemptionCode, inv.Tax.ExemptionReason));
        }

        return taxTotal;
    }

    private static XElement TaxSubtotal(string taxable, string taxAmount, string category, string rate, string currency, string? exemptionCode = null, string? exemptionReason = null)
    {
        var taxCategory = new XElement(Cac + "TaxCategory",
            new XElement(Cbc + "ID", category),
            new XElement(Cbc + "Percent", FormatRate(rate)));

        // Exemption elements are added only when non-blank, and they go before TaxScheme, which is
        // appended last.
        if (!string.IsNullOrWhiteSpace(exemptionCode))
            taxCategory.Add(new XElement(Cbc + "TaxExemptionReasonCode", exemptionCode));
        if (!string.IsNullOrWhiteSpace(exemptionReason))
            taxCategory.Add(new XElement(Cbc + "TaxExemptionReason", exemptionReason));

        taxCategory.Add(
            new XElement(Cac + "TaxScheme",
                new XElement(Cbc + "ID", "VAT")));

        return new XElement(Cac + "TaxSubtotal",
            Amount(Cbc + "TaxableAmount", taxable, currency),
            Amount(Cbc + "TaxAmount",    taxAmount, currency),
            taxCategory);
    }

    private static XElement BuildMonetaryTotal(InvoiceDto inv)
    {
        var currency = inv.Currency;
        // Totals.Base fills both the line-extension and tax-exclusive amounts, and Totals.Payable
        // fills both the tax-inclusive and payable amounts.
        return new XElement(Cac + "LegalMonetaryTotal",
            Amount(Cbc + "LineExtensionAmount",  inv.Totals.Base,    currency),
            Amount(Cbc + "TaxExclusiveAmount",   inv.Totals.Base,    currency),
            Amount(Cbc + "TaxInclusiveAmount",   inv.Totals.Payable, currency),
            Amount(Cbc + "PayableAmount",        inv.Totals.Payable, currency));
    }

    private static XElement BuildLine(InvoiceLineDto line, InvoiceDto inv)
    {
        var currency = inv.Currency;
        // A line without its own rate inherits the invoice rate. For example, null with an invoice
        // rate of "20" gives Percent 20.0. The category always comes from the invoice level.
        var taxRate = line.TaxRate ?? inv.Tax.Rate;
        return new XElement(Cac + "InvoiceLine",
            new XElement(Cbc + "ID", line.Id.ToString()),
            new XElement(Cbc + "InvoicedQuantity",
                new XAttribute("unitCode", line.UnitCode),
                FormatQuantity(line.Qty)),
            Amount(Cbc + "LineExtensionAmount", line.LineTotal, currency),
            new XElement(Cac + "Item",
                new XElement(Cbc + "Name", line.Description),
                new XElement(Cac + "ClassifiedTaxCategory",
                    new XElement(Cbc + "ID",      inv.Tax.Category),
                    new XElement(Cbc + "Percent", FormatRate(taxRate)),
                    new XElement(Cac + "TaxScheme",
                        new XElement(Cbc + "ID", "VAT")))),
            new XElement(Cac + "Price",
                Amount(Cbc + "PriceAmount", line.UnitPrice, currency)));
    }

    private static XElement Amount(XName name, string value, string currency) =>
        new XElement(name, new XAttribute("currencyID", currency), FormatAmount(value));

    /// <summary>
    /// Parsing uses the invariant culture with NumberStyles.Any, so "1,234.5" reads as 1234.5 and
    /// prints as "1234.50". Null, empty or unparsable text becomes "0.00" instead of throwing.
    /// </summary>
    private static string FormatAmount(string value) =>
        decimal.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out var d)
            ? d.ToString("F2", CultureInfo.InvariantCulture)
            : "0.00";

    /// <summary>
    /// Quantities use the same two-decimal format, so "3" becomes "3.00".
    /// </summary>
    private static string FormatQuantity(string value) =>
        decimal.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out var d)
            ? d.ToString("F2", CultureInfo.InvariantCulture)
            : "0.00";

    /// <summary>
    /// Rates keep one decimal: "20" becomes "20.0", and unparsable text becomes "0.0".
    /// </summary>
    private static string FormatRate(string value) =>
        decimal.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out var d)
            ? d.ToString("F1", CultureInfo.InvariantCulture)
            : "0.0";

    private static XElement BuildParty(
        string? pib, string? name,
        string? street, string? city, string? zip, string? country, string? mb)
    {
        // The pib value is written twice, as EndpointID and as the tax-scheme CompanyID, and the
        // name is written twice, as PartyName and as RegistrationName. A null pib or name leaves
        // those elements empty rather than dropping them. Street, city, postal zone and mb are
        // omitted when blank, but Country is always present.
        return new XElement(Cac + "Party",
            new XElement(Cbc + "EndpointID",
                new XAttribute("schemeID", "9948"), pib),
            new XElement(Cac + "PartyName",
                new XElement(Cbc + "Name", name)),
            new XElement(Cac + "PostalAddress",
                Opt(Cbc + "StreetName",  street),
                Opt(Cbc + "CityName",    city),
                Opt(Cbc + "PostalZone",  zip),
                new XElement(Cac + "Country",
                    new XElement(Cbc + "IdentificationCode", country))),
            new XElement(Cac + "PartyTaxScheme",
                new XElement(Cbc + "CompanyID", pib),
                new XElement(Cac + "TaxScheme",
                    new XElement(Cbc + "ID", "VAT"))),
            new XElement(Cac + "PartyLegalEntity",
                new XElement(Cbc + "RegistrationName", name),
                Opt(Cbc + "CompanyID", mb)));
    }

    /// <summary>
    /// Returning null works because LINQ to XML ignores null content, so the element simply does
    /// not appear.
    /// </summary>
    private static XElement? Opt(XName name, string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : new XElement(name, value);
}
