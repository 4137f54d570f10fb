/*
 * Writes the sample invoice through Invoice.eFactura and eFacturaNoVat, then checks the UBL XML
 * they produce. Sample builds a supplier, a buyer and two gross-priced lines with a given
 * discount. Folder makes a fresh temporary directory, and Values reads one child per parent in
 * document order. Each test loads the written file and compares parties, lines, allowances,
 * subtotals and totals.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ObriMex.eFactura;
using Xunit;

namespace ObriMexeFactura.Tests {
   public class InvoiceTests {
      private static readonly XNamespace Cac = "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2";
      private static readonly XNamespace Cbc = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";

      /// <summary>
      /// Two lines, gross 119.00 at 19% (2 hours at 59.50) and 32.70 at 9% (3 pieces at 10.90).
      /// </summary>
      internal static Factura Sample(decimal discount) {
         var factura = new Factura(
            new Firma { Nume = "Furnizor SRL", Cui = "12345674", NrRegCom = "J22/1/2020", Judet = "iasi", Cont = "RO49AAAA1B31007593840000", Banca = "Banca" },
            null,
            new Cumparator { Nume = "Client SRL", Cui = "18547290", RegCom = "J12/2/2019", Judet = "CJ", Tara = "Romania" }) {
            // Data carries a time of day, but IssueDate is written as the date only.
            SerieFactura = "OBX", NumarFactura = "7", Data = new DateTime(2026, 12, 10, 12, 0, 0), Discount = discount
         };
         // PretUnitar is gross. 59.50 at 19% is 50.00 net, so 2 hours give 100.00 taxable. 10.90
         // at 9% is 10.00 net, so 3 pieces give 30.00.
         factura.FacturaDetaliiList.Add(new FacturaDetails { Produs = new Produs { Denumire = "Consultanta", UnitateMasura = "ora" }, CotaTva = 19, Cantitate = 2, PretUnitar = 59.50m });
         factura.FacturaDetaliiList.Add(new FacturaDetails { Produs = new Produs { Denumire = "Carte", UnitateMasura = "buc" }, CotaTva = 9, Cantitate = 3, PretUnitar = 10.90m });
         return factura;
      }

      private static string Folder() {
         // The trailing separator lets the test compare the returned path with the folder followed
         // by the file name.
         string dir = Path.Combine(Path.GetTempPath(), "efactura-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
         Directory.CreateDirectory(dir);
         return dir;
      }

      private static string[] Values(XElement root, XName parent, XName child) {
         return root.Descendants(parent).Select(p => (string)p.Element(child)).ToArray();
      }

      [Fact]
      public void VatInvoiceCarriesLinesSubtotalsAllowancesAndTotals() {
         string folder = Folder();
         string path = Invoice.eFactura(Sample(10), folder);

         // The file name is the series and the number joined, OBX and 7.
         Assert.Equal(folder + "OBX7.xml", path);
         XElement root = XDocument.Load(path).Root;
         Assert.Equal("OBX7", (string)root.Element(Cbc + "ID"));
         Assert.Equal("2026-12-10", (string)root.Element(Cbc + "IssueDate"));
         Assert.Null(root.Element(Cbc + "DueDate"));
         // Only the supplier has a VAT id, its Cui with an RO prefix, because the buyer is not
         // marked as a VAT payer here.
         Assert.Equal(new[] { "RO12345674" }, root.Descendants(Cac + "PartyTaxScheme").Select(p => (string)p.Element(Cbc + "CompanyID")));
         // The county, given as a lowercase name or as a code, becomes an RO- code.
         Assert.Equal(new[] { "RO-IS", "RO-CJ" }, root.Descendants(Cbc + "CountrySubentity").Select(e => e.Value));
         // The supplier's legal CompanyID is its NrRegCom, while the non-VAT buyer's is its Cui.
         Assert.Equal(new[] { "J22/1/2020", "18547290" }, Values(root, Cac + "PartyLegalEntity", Cbc + "CompanyID"));

         Assert.Equal(new[] { "100.00", "30.00" }, Values(root, Cac + "InvoiceLine", Cbc + "LineExtensionAmount"));
         Assert.Equal(new[] { "50.00", "10.00" }, Values(root, Cac + "Price", Cbc + "PriceAmount"));
         Assert.Equal(new[] { "HUR", "H87" }, root.Descendants(Cbc + "InvoicedQuantity").Select(q => (string)q.Attribute("unitCode")));
         // Each rate gets an allowance of 10% of its taxable: 3.00 from 30.00 and 10.00 from
         // 100.00.
         Assert.Equal(new[] { "3.00", "10.00" }, Values(root, Cac + "AllowanceCharge", Cbc + "Amount"));
         // Subtotals are taken after the discount, in ascending rate: 27.00 at 9% with 2.43 tax
         // and 90.00 at 19% with 17.10, 19.53 tax in all.
         Assert.Equal(new[] { "27.00", "90.00" }, Values(root, Cac + "TaxSubtotal", Cbc + "TaxableAmount"));
         Assert.Equal(new[] { "2.43", "17.10" }, Values(root, Cac + "TaxSubtotal", Cbc + "TaxAmount"));
         // Skip(2) passes over the two TaxCategory elements that come before the subtotals in
         // document order.
         Assert.Equal(new[] { "9.00", "19.00" }, Values(root, Cac + "TaxCategory", Cbc + "Percent").Skip(2));
         Assert.Equal("19.53", (string)root.Element(Cac + "TaxTotal").Element(Cbc + "TaxAmount"));

         XElement totals = root.Element(Cac + "LegalMonetaryTotal");
         // The totals are 130.00 for the lines, 117.00 after the 13.00 allowance and 136.53 with
         // the 19.53 tax, then the 13.00 allowance and 136.53 payable.
         Assert.Equal(new[] { "130.00", "117.00", "136.53", "13.00", "136.53" }, totals.Elements().Select(e => e.Value));
      }

      [Fact]
      public void VatInvoiceWithoutDiscountHasNoAllowanceAndGivesTheBuyerItsVatId() {
         Factura factura = Sample(0);
         // A VAT-paying buyer gets its own RO VAT id, and its RegCom becomes its legal CompanyID.
         factura.Cumparator.IsTva = true;
         factura.DataTermen = new DateTime(2026, 12, 25, 12, 0, 0);
         XElement root = XDocument.Load(Invoice.eFactura(factura, Folder())).Root;

         Assert.Empty(root.Elements(Cac + "AllowanceCharge"));
         Assert.Equal("2026-12-25", (string)root.Element(Cbc + "DueDate"));
         Assert.Equal(new[] { "RO12345674", "RO18547290" }, root.Descendants(Cac + "PartyTaxScheme").Select(p => (string)p.Element(Cbc + "CompanyID")));
         Assert.Equal(new[] { "J22/1/2020", "J12/2/2019" }, Values(root, Cac + "PartyLegalEntity", Cbc + "CompanyID"));
         // With no discount there is no allowance total, which leaves four values: 130.00 twice
         // and 151.70 twice.
         Assert.Equal(new[] { "130.00", "130.00", "151.70", "151.70" }, root.Element(Cac + "LegalMonetaryTotal").Elements().Select(e => e.Value));
      }

      [Fact]
      public void NoVatInvoiceIsCategoryOWithoutVatIds() {
         // Without VAT, amounts stay gross and the whole discount becomes a single allowance.
         XElement root = XDocument.Load(Invoice.eFacturaNoVat(Sample(10), Folder())).Root;

         Assert.Empty(root.Descendants(Cac + "PartyTaxScheme"));
         Assert.Equal(new[] { "12345674", "18547290" }, Values(root, Cac + "PartyLegalEntity", Cbc + "CompanyID"));
         Assert.All(root.Descendants(Cac + "TaxCategory").Concat(root.Descendants(Cac + "ClassifiedTaxCategory")), c => {
            Assert.Equal("O", (string)c.Element(Cbc + "ID"));
            Assert.Null(c.Element(Cbc + "Percent"));
         });
         Assert.Equal("VATEX-EU-O", (string)root.Descendants(Cbc + "TaxExemptionReasonCode").Single());
         Assert.Equal(new[] { "119.00", "32.70" }, Values(root, Cac + "InvoiceLine", Cbc + "LineExtensionAmount"));
         Assert.Equal(new[] { "59.50", "10.90" }, Values(root, Cac + "Price", Cbc + "PriceAmount"));
         // The single allowance is 10% of the 151.70 gross, 15.17.
         Assert.Equal("15.17", (string)root.Element(Cac + "AllowanceCharge").Element(Cbc + "Amount"));
         // The single subtotal holds 136.53 taxable and 0.00 tax.
         Assert.Equal(new[] { "136.53", "0.00" }, root.Descendants(Cac + "TaxSubtotal").Elements().Take(2).Select(e => e.Value));
         // The totals are 151.70 for the gross lines, 136.53 after the allowance, the same again
         // with no tax, then the 15.17 allowance and 136.53 payable.
         Assert.Equal(new[] { "151.70", "136.53", "136.53", "15.17", "136.53" }, root.Element(Cac + "LegalMonetaryTotal").Elements().Select(e => e.Value));
      }
   }
}
