/*
 * Builds an e-Factura UBL Invoice tree and writes it to a file named after the invoice's series
 * and number. eFactura covers a VAT-registered seller with per-rate tax subtotals and allowances,
 * and eFacturaNoVat covers a seller outside VAT with one category-O subtotal. Both build the same
 * sequence of parts: the header, the two parties, payment means, allowances, the tax total, the
 * monetary total and then the lines. Helpers return null for parts that have no data, and XElement
 * drops null children, so those elements are left out of the output.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace ObriMex.eFactura {
   /// <summary>
   /// Writes an invoice as e-Factura: one UBL 2.1 Invoice in the Romanian CIUS-RO, UTF-8, named after
   /// the series and number. Amounts come from Factura and FacturaDetails, in RON with two decimals.
   /// </summary>
   public static class Invoice {
      private static readonly XNamespace Ubl = "urn:oasis:names:specification:ubl:schema:xsd:Invoice-2";
      private static readonly XNamespace Cac = "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2";
      private static readonly XNamespace Cbc = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";
      private const string CustomizationId = "urn:cen.eu:en16931:2017#compliant#urn:efactura.mfinante.ro:CIUS-RO:1.0.1";
      private const string Currency = "RON";

      /// <summary>
      /// For a VAT-registered seller: one line per detail, one tax subtotal per rate and, with a
      /// discount, one allowance per rate. Returns the written file's path.
      /// </summary>
      public static string eFactura(Factura factura, string folder) {
         List<Tax> taxes = factura.GetTaxes();
         // Discount entries carry negative amounts; they are negated for the allowance and the
         // allowance total below.
         List<Tax> discounts = factura.Discount > 0 ? factura.GetDiscounts() : new List<Tax>();
         foreach (Tax tax in taxes) {
            Tax discount = discounts.FirstOrDefault(d => d.Vat == tax.Vat);
            if (discount != null) {
               // Folds each discount into the tax entry with the same rate, so the subtotal covers
               // the discounted base. For example, taxable 100 and tax 19 at 19%, with a discount
               // of -10 and -1.9, become 90 and 17.1.
               tax.TaxableAmount += discount.TaxableAmount;
               tax.TaxAmount += discount.TaxAmount;
            }
         }
         decimal lineTotal = factura.GetTaxableTotal();
         // Negating the negative discount sum gives a positive total. Discounts of -10 and -5 give
         // 15.
         decimal allowanceTotal = -discounts.Sum(d => d.TaxableAmount);
         decimal taxTotal = taxes.Sum(t => t.TaxAmount);
         // If lineTotal is 100 and allowanceTotal is 10, taxExclusive is 90, and taxInclusive is
         // 90 plus the folded tax total.
         decimal taxExclusive = lineTotal - allowanceTotal;

         Firma f = factura.Furnizor;
         Cumparator c = factura.Cumparator;
         XElement root = Header(factura);
         root.Add(new XElement(Cac + "AccountingSupplierParty",
            Party(f.Nume, VatId(f.Cui), f.NrRegCom, f.Adresa, f.Localitate, f.Judet, f.Tara, f.Telefon, f.Email)));
         root.Add(new XElement(Cac + "AccountingCustomerParty",
            Party(c.Nume, c.IsTva ? VatId(c.Cui) : null, c.IsTva ? c.RegCom : c.Cui, c.Adresa, c.Localitate, c.Judet, c.Tara, null, null)));
         root.Add(PaymentMeans(f));
         foreach (Tax discount in discounts) {
            root.Add(Allowance(-discount.TaxableAmount, discount.Vat));
         }
         root.Add(new XElement(Cac + "TaxTotal", Amount("TaxAmount", taxTotal),
            taxes.Select(t => Subtotal(t.TaxableAmount, t.TaxAmount, t.Vat))));
         root.Add(MonetaryTotal(lineTotal, allowanceTotal, taxExclusive, taxExclusive + taxTotal));
         int id = 1;
         foreach (FacturaDetails fd in factura.FacturaDetaliiList) {
            // Lines number from 1 in list order. The amount and price come from the detail's
            // taxable values, and each line carries its own rate.
            root.Add(Line(id++, fd, fd.GetTotalTaxable(), fd.GetTaxable(), fd.CotaTva));
         }
         return Save(factura, folder, root);
      }

      /// <summary>
      /// For a seller not registered for VAT: no VAT ids, every line and the one subtotal in
      /// category O (not subject to VAT), the discount as one allowance. Returns the written
      /// file's path.
      /// </summary>
      public static string eFacturaNoVat(Factura factura, string folder) {
         // With no discount, allowanceTotal stays 0, so MonetaryTotal leaves out
         // AllowanceTotalAmount.
         decimal allowanceTotal = factura.Discount > 0 ? factura.GetTotalDiscount() : 0m;
         decimal payable = factura.GetTotalMinusDiscount();

         Firma f = factura.Furnizor;
         Cumparator c = factura.Cumparator;
         XElement root = Header(factura);
         root.Add(new XElement(Cac + "AccountingSupplierParty",
            Party(f.Nume, null, f.Cui, f.Adresa, f.Localitate, f.Judet, f.Tara, f.Telefon, f.Email)));
         root.Add(new XElement(Cac + "AccountingCustomerParty",
            Party(c.Nume, null, c.Cui, c.Adresa, c.Localitate, c.Judet, c.Tara, null, null)));
         root.Add(PaymentMeans(f));
         if (factura.Discount > 0) {
            root.Add(Allowance(allowanceTotal, null));
         }
         // Tax is zero, and the single subtotal covers the whole payable amount in category O.
         root.Add(new XElement(Cac + "TaxTotal", Amount("TaxAmount", 0m), Subtotal(payable, 0m, null)));
         // Without VAT, the tax-exclusive, tax-inclusive and payable amounts are all the
         // discounted total.
         root.Add(MonetaryTotal(factura.GetTotal(), allowanceTotal, payable, payable));
         int id = 1;
         foreach (FacturaDetails fd in factura.FacturaDetaliiList) {
            root.Add(Line(id++, fd, fd.GetTotal(), fd.PretUnitar, null));
         }
         return Save(factura, folder, root);
      }

      private static XElement Header(Factura factura) {
         // Children stay in the order UBL expects. DueDate is left out when DataTermen is
         // DateTime.MinValue, and Note is left out when Remarks is blank. The ID joins series and
         // number with no separator, so "AB" and 123 give "AB123".
         return new XElement(Ubl + "Invoice",
            new XAttribute(XNamespace.Xmlns + "cac", Cac),
            new XAttribute(XNamespace.Xmlns + "cbc", Cbc),
            new XElement(Cbc + "CustomizationID", CustomizationId),
            new XElement(Cbc + "ID", factura.SerieFactura + factura.NumarFactura),
            new XElement(Cbc + "IssueDate", Date(factura.Data)),
            factura.DataTermen > DateTime.MinValue ? new XElement(Cbc + "DueDate", Date(factura.DataTermen)) : null,
            new XElement(Cbc + "InvoiceTypeCode", "380"),
            Optional("Note", factura.Remarks),
            new XElement(Cbc + "DocumentCurrencyCode", Currency));
      }

      /// <summary>
      /// A party with its VAT id when it has one, and its legal id (the trade register number, or
      /// the CUI when there is no VAT id).
      /// </summary>
      private static XElement Party(string name, string vatId, string legalId, string adresa, string localitate,
                                    string judet, string tara, string telefon, string email) {
         // A blank country gives "RO". Otherwise the text is matched to a Country entry by name or
         // prefix and that entry's prefix is used. With no match, the text is kept as given.
         string countryCode = String.IsNullOrEmpty(tara) ? "RO" :
            Country.CountryList.Where(ct => Matches(tara, ct.Name, ct.Prefix)).Select(ct => ct.Prefix).FirstOrDefault() ?? tara;
         // A county matched by name or prefix gives "RO-" plus its prefix. With no match, county
         // is null and CountrySubentity is left out.
         string county = String.IsNullOrEmpty(judet) ? null :
            County.CountyList.Where(ct => Matches(judet, ct.Name, ct.Prefix)).Select(ct => "RO-" + ct.Prefix).FirstOrDefault();
         return new XElement(Cac + "Party",
            new XElement(Cac + "PostalAddress",
               Optional("StreetName", adresa),
               Optional("CityName", localitate),
               Optional("CountrySubentity", county),
               new XElement(Cac + "Country", new XElement(Cbc + "IdentificationCode", countryCode))),
            vatId == null ? null : new XElement(Cac + "PartyTaxScheme",
               new XElement(Cbc + "CompanyID", vatId),
               new XElement(Cac + "TaxScheme", new XElement(Cbc + "ID", "VAT"))),
            new XElement(Cac + "PartyLegalEntity",
               new XElement(Cbc + "RegistrationName", name),
               Optional("CompanyID", legalId)),
            String.IsNullOrEmpty(telefon) && String.IsNullOrEmpty(email) ? null : new XElement(Cac + "Contact",
               Optional("Telephone", telefon),
               Optional("ElectronicMail", email)));
      }

      private static bool Matches(string value, string name, string prefix) {
         // Only the value is trimmed, and case is ignored. Callers pass only non-empty values.
         return String.Equals(value.Trim(), name, StringComparison.OrdinalIgnoreCase)
             || String.Equals(value.Trim(), prefix, StringComparison.OrdinalIgnoreCase);
      }

      private static string VatId(string cui) {
         string code = (cui ?? "").Trim();
         // " ro 123 " and "123" both give "RO123"; a null CUI gives just "RO".
         return code.StartsWith("RO", StringComparison.OrdinalIgnoreCase) ? "RO" + code.Substring(2).Trim() : "RO" + code;
      }

      /// <summary>
      /// Credit transfer (42) to the seller's account; left out when the seller has no account.
      /// </summary>
      private static XElement PaymentMeans(Firma furnizor) {
         // Returning null makes root.Add add nothing.
         if (String.IsNullOrEmpty(furnizor.Cont)) return null;
         return new XElement(Cac + "PaymentMeans",
            new XElement(Cbc + "PaymentMeansCode", "42"),
            new XElement(Cac + "PayeeFinancialAccount",
               new XElement(Cbc + "ID", furnizor.Cont),
               Optional("Name", furnizor.Banca)));
      }

      private static XElement Allowance(decimal amount, decimal? vat) {
         // ChargeIndicator false marks an allowance, not a charge. Its tax category never carries
         // an exemption code.
         return new XElement(Cac + "AllowanceCharge",
            new XElement(Cbc + "ChargeIndicator", "false"),
            new XElement(Cbc + "AllowanceChargeReason", "Discount"),
            Amount("Amount", amount),
            Category("TaxCategory", vat, false));
      }

      private static XElement Subtotal(decimal taxable, decimal tax, decimal? vat) {
         return new XElement(Cac + "TaxSubtotal",
            Amount("TaxableAmount", taxable),
            Amount("TaxAmount", tax),
            Category("TaxCategory", vat, true));
      }

      /// <summary>
      /// PayableAmount always repeats taxInclusive; AllowanceTotalAmount is written only when
      /// nonzero.
      /// </summary>
      private static XElement MonetaryTotal(decimal lineTotal, decimal allowanceTotal, decimal taxExclusive, decimal taxInclusive) {
         return new XElement(Cac + "LegalMonetaryTotal",
            Amount("LineExtensionAmount", lineTotal),
            Amount("TaxExclusiveAmount", taxExclusive),
            Amount("TaxInclusiveAmount", taxInclusive),
            allowanceTotal != 0 ? Amount("AllowanceTotalAmount", allowanceTotal) : null,
            Amount("PayableAmount", taxInclusive));
      }

      private static XElement Line(int id, FacturaDetails fd, decimal amount, decimal price, decimal? vat) {
         return new XElement(Cac + "InvoiceLine",
            new XElement(Cbc + "ID", id),
            new XElement(Cbc + "InvoicedQuantity", new XAttribute("unitCode", UnitCode(fd.Produs.UnitateMasura)),
               fd.Cantitate.ToString(CultureInfo.InvariantCulture)),
            Amount("LineExtensionAmount", amount),
            new XElement(Cac + "Item",
               new XElement(Cbc + "Name", fd.Produs.Denumire),
               Category("ClassifiedTaxCategory", vat, false)),
            new XElement(Cac + "Price", Amount("PriceAmount", price)));
      }

      /// <summary>
      /// A VAT rate gives category S, or Z at 0%; no rate gives O, which carries no percent and,
      /// in the tax subtotal, its exemption code.
      /// </summary>
      private static XElement Category(string name, decimal? vat, bool withExemption) {
         return new XElement(Cac + name,
            new XElement(Cbc + "ID", vat == null ? "O" : vat == 0 ? "Z" : "S"),
            vat == null ? null : new XElement(Cbc + "Percent", Format(vat.Value)),
            vat == null && withExemption ? new XElement(Cbc + "TaxExemptionReasonCode", "VATEX-EU-O") : null,
            new XElement(Cac + "TaxScheme", new XElement(Cbc + "ID", "VAT")));
      }

      /// <summary>
      /// UN/ECE recommendation 20 codes for the common units; anything else counts as pieces.
      /// </summary>
      private static string UnitCode(string unitateMasura) {
         // The unit is trimmed and lowercased first, so " KG " gives "KGM"; null or unknown units
         // give "H87".
         switch ((unitateMasura ?? "").Trim().ToLowerInvariant()) {
            case "kg": return "KGM";
            case "g": return "GRM";
            case "l": return "LTR";
            case "m": return "MTR";
            case "ora": return "HUR";
            default: return "H87";
         }
      }

      private static XElement Amount(string name, decimal value) {
         return new XElement(Cbc + name, new XAttribute("currencyID", Currency), Format(value));
      }

      private static XElement Optional(string name, string value) {
         // Blank or whitespace values are left out, and kept values are trimmed.
         return String.IsNullOrWhiteSpace(value) ? null : new XElement(Cbc + name, value.Trim());
      }

      private static string Format(decimal value) {
         // The invariant culture with a two-decimal pattern gives, for example, "10.50" for 10.5.
         return value.ToString("0.00", CultureInfo.InvariantCulture);
      }

      /// <summary>
      /// Dates read from JSON are UTC; the invoice carries the local calendar date.
      /// </summary>
      private static string Date(DateTime date) {
         // The date is converted to local time before it is formatted, so an evening UTC time can
         // fall on the next calendar day in a zone east of UTC.
         return date.ToLocalTime().ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
      }

      private static string Save(Factura factura, string folder, XElement root) {
         // The folder is joined by plain concatenation, so it must already end with a path
         // separator.
         string path = folder + factura.SerieFactura + factura.NumarFactura + ".xml";
         // UTF8Encoding(false) writes UTF-8 without a byte-order mark.
         XmlWriterSettings settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true };
         using (XmlWriter writer = XmlWriter.Create(path, settings)) {
            // The declaration is written with the writer's UTF-8 encoding, and an existing file of
            // the same name is replaced.
            new XDocument(root).Save(writer);
         }
         return path;
      }
   }
}
