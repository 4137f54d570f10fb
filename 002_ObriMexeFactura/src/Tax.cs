/*
 * Groups a VAT rate with its taxable base and tax amount.
 */
namespace ObriMex.eFactura
{
  public class Tax
  {
    public decimal Vat { get; set; }

    public decimal TaxableAmount { get; set; }

    public decimal TaxAmount { get; set; }
  }
}
