/*
 * Checks Factura's tax, discount and total methods on the two-line sample with a 10% discount,
 * plus the equality of lines and products. Rows turns each Tax into rate, taxable and tax, so
 * whole groups compare at once. The discount is changed between calls to see how zero and negative
 * values are handled.
 */
using System.Linq;
using ObriMex.eFactura;
using Xunit;

namespace ObriMexeFactura.Tests {
   /// <summary>
   /// The sample's lines: 2 × 59.50 at 19% (taxable 100.00, tax 19.00) and 3 × 10.90 at 9%
   /// (taxable 30.00, tax 2.70), 151.70 gross.
   /// </summary>
   public class FacturaTests {
      private static decimal[][] Rows(System.Collections.Generic.List<Tax> taxes) {
         return taxes.Select(t => new[] { t.Vat, t.TaxableAmount, t.TaxAmount }).ToArray();
      }

      [Fact]
      public void GetTaxesGroupsByAscendingRateAndAppliesTheDiscountOnlyWhenAsked() {
         Factura factura = InvoiceTests.Sample(10);

         Assert.Equal(new[] { new[] { 9m, 30.00m, 2.70m }, new[] { 19m, 100.00m, 19.00m } }, Rows(factura.GetTaxes()));
         // With the discount applied, each group's taxable and tax drop by 10%: 30.00 to 27.00 and
         // 2.70 to 2.43 at 9%, 100.00 to 90.00 and 19.00 to 17.10 at 19%.
         Assert.Equal(new[] { new[] { 9m, 27.00m, 2.43m }, new[] { 19m, 90.00m, 17.10m } }, Rows(factura.GetTaxes(true)));
         factura.Discount = -5;
         // A negative discount is not applied, so both forms give the same rows.
         Assert.Equal(Rows(factura.GetTaxes()), Rows(factura.GetTaxes(true)));
         Assert.Empty(new Factura().GetTaxes());
      }

      [Fact]
      public void GetDiscountsSplitsTheGrossDiscountPerRate() {
         Factura factura = InvoiceTests.Sample(10);

         // These are 10% of each group's taxable and tax, as negatives: −3.00 and −0.27 at 9%,
         // −10.00 and −1.90 at 19%.
         Assert.Equal(new[] { new[] { 9m, -3.00m, -0.27m }, new[] { 19m, -10.00m, -1.90m } }, Rows(factura.GetDiscounts()));
         factura.Discount = 0;
         Assert.Empty(factura.GetDiscounts());
         factura.Discount = -5;
         // A negative discount still lists both rates with zero amounts, whereas a zero discount
         // lists none.
         Assert.Equal(new[] { new[] { 9m, 0m, 0m }, new[] { 19m, 0m, 0m } }, Rows(factura.GetDiscounts()));
      }

      [Fact]
      public void GetTotalDiscountIsTakenOnGrossOrOnEachLinesTaxable() {
         Factura factura = InvoiceTests.Sample(10);

         // 10% of the 151.70 gross is 15.17, and 10% of the 130.00 taxable is 13.00. 151.70 −
         // 15.17 = 136.53.
         Assert.Equal(15.17m, factura.GetTotalDiscount());
         Assert.Equal(13.00m, factura.GetTotalDiscount(true));
         Assert.Equal(136.53m, factura.GetTotalMinusDiscount());
         factura.Discount = -5;
         Assert.Equal(0m, factura.GetTotalDiscount());
         Assert.Equal(151.70m, factura.GetTotalMinusDiscount());
      }

      [Fact]
      public void GetTotalEqualsTaxablePlusTaxEvenWhereUnitRoundingDiffers() {
         Factura factura = new Factura();
         factura.FacturaDetaliiList.Add(new FacturaDetails { CotaTva = 19, Cantitate = 3, PretUnitar = 10.00m });
         FacturaDetails line = factura.FacturaDetaliiList[0];

         // The unit price includes VAT, so 10.00 / 1.19 rounds to 8.40. The line's taxable is
         // taken from 30.00 / 1.19 = 25.21, not 3 × 8.40 = 25.20, and the tax is 30.00 − 25.21 =
         // 4.79.
         Assert.Equal(8.40m, line.GetTaxable());
         Assert.Equal(25.21m, line.GetTotalTaxable());
         Assert.Equal(4.79m, line.GetTotalTax());
         Assert.Equal(30.00m, factura.GetTotal());
         Assert.Equal(factura.GetTotal(), factura.GetTaxableTotal() + factura.GetTaxTotal());
      }

      [Fact]
      public void LinesAndProductsEqualByIdAreOneKeyInAHashSet() {
         // Equal ids make one set entry even when the other fields differ.
         Assert.Single(new System.Collections.Generic.HashSet<FacturaDetails> { new FacturaDetails(1), new FacturaDetails(1) });
         Assert.Single(new System.Collections.Generic.HashSet<Produs> { new Produs(1, "Carte"), new Produs(1, "Caiet") });
      }
   }
}
