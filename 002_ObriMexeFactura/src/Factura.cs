/*
 * Holds one invoice's parties, numbering, dates, discount percentage and list of FacturaDetails
 * lines, and derives totals and per-VAT-rate breakdowns from those lines. Every aggregate walks
 * FacturaDetaliiList on each call instead of caching, so results follow any change to the lines or
 * to Discount at once. Most sums take net and VAT amounts from each line's GetTotalTaxable and
 * GetTotalTax, while GetDiscounts, FacturaRestransaDetalii and the TotalFactura pair work from
 * Cantitate, PretUnitar or Pret. Discount is applied either per line (GetTaxes, GetTaxableTotal,
 * GetTaxTotal, net GetTotalDiscount) or once to the rounded gross total (gross GetTotalDiscount,
 * GetTotalMinusDiscount).
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObriMex.eFactura {
   /// <summary>
   /// Serializable applies to the whole object graph, so the party objects and each FacturaDetails
   /// line are serialized along with the invoice.
   /// </summary>
   [Serializable]
   public class Factura : ICloneable {
      #region constructors
      public Factura() {
      }

      /// <summary>
      /// Sets only the id; every other field keeps its default, and the detail list still starts
      /// empty from its initializer.
      /// </summary>
      public Factura(int pId) {
         _id = pId;
      }

      /// <summary>
      /// Links the three parties by reference; numbering, dates, discount and lines stay unset.
      /// </summary>
      public Factura(Firma pFurnizor, Delegat pDelegat, Cumparator pCumparator) {
         _furnizor = pFurnizor;
         _delegat = pDelegat;
         _cumparator = pCumparator;
      }
      #endregion

      #region varibiables
      protected Int32 _id;
      protected Firma _furnizor;
      protected Cumparator _cumparator;
      protected Delegat _delegat;
      protected String _numarFactura;
      protected String _serieFactura;
      protected String _nrbon;
      protected String _cnpUserValue;
      protected DateTime _data;
      protected DateTime _datatermen;
      protected DateTime _databon;
      protected decimal _valoareFactura;
      /// <summary>
      /// Holds a percentage: the methods below divide it by 100, so 10 means ten percent.
      /// </summary>
      protected decimal _discount;
      protected Int16 _tvaIncasare;

      /// <summary>
      /// Starts as an empty list so a new invoice has no lines; the FacturaDetaliiList setter can
      /// still replace it with null, which is why the aggregate methods test for null.
      /// </summary>
      protected List<FacturaDetails> _facturaDetaliiList = new List<FacturaDetails>();

      #endregion

      #region PROPERTIES
      public Int32 Id {
      get { return _id; }
      set { _id = value; }
      }

      public Firma Furnizor {
         get { return _furnizor; }
         set { _furnizor = value; }
      }

      /// <summary>
      /// Returns the supplier's Nume rather than a numeric key, and an empty string when no
      /// supplier is set; DelegatId and CumparatorId follow the same pattern.
      /// </summary>
      public String FurnizorId {
         get {
            if (_furnizor != null) {
               return _furnizor.Nume;
            } else {
               return "";
            }
         }
      }

      public String DelegatId {
         get {
            if (_delegat != null) {
               return _delegat.Nume;
            } else {
               return "";
            }
         }
      }

      public String CumparatorId {
         get {
            if (_cumparator != null) {
               return _cumparator.Nume;
            } else {
               return "";
            }
         }
      }

      public Cumparator Cumparator {
         get { return _cumparator; }
         set { _cumparator = value; }
      }
      
      public List<FacturaDetails> FacturaDetaliiList {
         get { return _facturaDetaliiList; }
         set { _facturaDetaliiList = value; }
      }

      public Delegat Delegat {
         get { return _delegat; }
         set { _delegat = value; }
      }

      public string NumarFactura {
         get { return _numarFactura; }
         set { _numarFactura = value; }
      }

      public string SerieFactura {
         get { return _serieFactura; }
         set { _serieFactura = value; }
      }

      public DateTime Data {
         get { return _data; }
         set { _data = value; }
      }

      public DateTime DataBon {
         get { return _databon; }
         set { _databon = value; }
      }

      public string NrBon {
         get { return _nrbon; }
         set { _nrbon = value; }
      }

      public string CnpUserValue {
         get { return _cnpUserValue; }
         set { _cnpUserValue = value; }
      }

      public DateTime DataTermen {
         get { return _datatermen; }
         set { _datatermen = value; }
      }

      public decimal ValoareFactura {
         get { return _valoareFactura; }
         set { _valoareFactura = value; }
      }

      public string Remarks { get; set; }
      public string ShortInvoiceText { get; set; }

      /// <summary>
      /// Plain sum of each line's Pret with no rounding and no discount; lines priced 50 and 69.50
      /// give 119.50.
      /// </summary>
      public decimal TotalFactura {
         get {
            decimal total = 0;
            foreach (FacturaDetails fd in _facturaDetaliiList)
               total = total + fd.Pret;
            return total;
         }
      }

      public decimal TotalFacturaDiscount {
         get
         {
            return ComputeTotalFactura();
         }
      }

      /// <summary>
      /// Subtracts Discount percent from the summed Pret without rounding: lines totalling 200 with
      /// Discount 10 give 200 - 200 * 0.10 = 180.
      /// </summary>
      private decimal ComputeTotalFactura() {
         decimal total = 0;
         foreach (FacturaDetails fd in _facturaDetaliiList)
            total = total + fd.Pret;
         total = total - (total * (_discount/100));
         return total;
      }

      public short TvaIncasare {
         get { return _tvaIncasare; }
         set { _tvaIncasare = value; }
      }

      public decimal Discount {
         get { return _discount; }
         set { _discount = value; }
      }
      #endregion

      /// <summary>
      /// Compares id, parties, detail list, numbering, both dates, value, discount and
      /// _tvaIncasare; NrBon, DataBon, CnpUserValue, Remarks, ShortInvoiceText and eFactura are not
      /// compared. The detail list goes through object.Equals, which for List&lt;T&gt; is reference
      /// identity, so two invoices match only when they share the same list instance.
      /// </summary>
      protected bool Equals(Factura other) {
         return _id == other._id && Equals(_furnizor, other._furnizor) && Equals(_cumparator, other._cumparator) && Equals(_facturaDetaliiList, other._facturaDetaliiList) && Equals(_delegat, other._delegat) && string.Equals(_numarFactura, other._numarFactura) && string.Equals(_serieFactura, other._serieFactura) && _data.Equals(other._data) && _datatermen.Equals(other._datatermen) && _valoareFactura == other._valoareFactura && _discount == other._discount && _tvaIncasare == other._tvaIncasare;
      }

      /// <summary>
      /// MemberwiseClone is shallow: the copy shares the same party objects and the same detail
      /// list, so adding a line to either invoice shows in both.
      /// </summary>
      public object Clone() {
         return this.MemberwiseClone();
      }

      /// <summary>
      /// Shallow copy that keeps the header fields and party references but gets its own empty
      /// detail list, so lines added to the copy do not reach the source.
      /// </summary>
      public Factura CloneFactura() {
         Factura factClone = (Factura)this.MemberwiseClone();
         factClone.FacturaDetaliiList = new List<FacturaDetails>();
         return factClone;
      }

      public override bool Equals(object obj) {
         if (ReferenceEquals(null, obj)) return false;
         if (ReferenceEquals(this, obj)) return true;
         if (obj.GetType() != this.GetType()) return false;
         return Equals((Factura) obj);
      }

      /// <summary>
      /// Mixes exactly the fields compared in Equals, multiplying by 397 between steps; unchecked
      /// lets the product wrap instead of throwing on overflow. Any field added to or removed from
      /// Equals must change here as well so equal invoices keep equal hashes.
      /// </summary>
      public override int GetHashCode() {
         unchecked {
            var hashCode = _id;
            hashCode = (hashCode*397) ^ (_furnizor != null ? _furnizor.GetHashCode() : 0);
            hashCode = (hashCode*397) ^ (_cumparator != null ? _cumparator.GetHashCode() : 0);
            hashCode = (hashCode*397) ^ (_facturaDetaliiList != null ? _facturaDetaliiList.GetHashCode() : 0);
            hashCode = (hashCode*397) ^ (_delegat != null ? _delegat.GetHashCode() : 0);
            hashCode = (hashCode*397) ^ (_numarFactura != null ? _numarFactura.GetHashCode() : 0);
            hashCode = (hashCode*397) ^ (_serieFactura != null ? _serieFactura.GetHashCode() : 0);
            hashCode = (hashCode*397) ^ _data.GetHashCode();
            hashCode = (hashCode*397) ^ _datatermen.GetHashCode();
            hashCode = (hashCode*397) ^ _valoareFactura.GetHashCode();
            hashCode = (hashCode*397) ^ _discount.GetHashCode();
            hashCode = (hashCode*397) ^ _tvaIncasare.GetHashCode();
            return hashCode;
         }
      }

      /// <summary>
      /// Builds one Tax entry per distinct CotaTva, in ascending rate order, summing each line's
      /// net and VAT amounts. With useDiscount and a positive Discount each line amount is scaled
      /// by (1 - Discount/100) and rounded to two decimals away from zero before being added: a
      /// line with 100 net and 19 VAT at Discount 10 adds 90.00 and 17.10. No lines yields an empty
      /// list.
      /// </summary>
      public List<Tax> GetTaxes(bool useDiscount = false) {
         List<Tax> result = new List<Tax>();
         if (this.FacturaDetaliiList == null || this.FacturaDetaliiList.Count == 0) return result;
         List<decimal> vatList = new List<decimal>();
         foreach (var fDetails in this.FacturaDetaliiList) {
            // Distinct rates are gathered in first-seen order; the sort that follows fixes the
            // output order.
            if (!vatList.Contains(fDetails.CotaTva)) {
               vatList.Add(fDetails.CotaTva);
            }
         }
         vatList = vatList.OrderBy(vt => vt).ToList();
         decimal discountInPercentage = 0;
         if (useDiscount && this.Discount > 0) {
            discountInPercentage = Discount;
         }
         foreach (var vat in vatList) {
            var fdList = this.FacturaDetaliiList.Where(fd => fd.CotaTva == vat).ToList();
            Tax tax = new Tax();
            tax.Vat = vat;
            foreach (var fdet in fdList) {
               tax.TaxableAmount += Math.Round((fdet.GetTotalTaxable() * (1 - discountInPercentage / 100)), 2, MidpointRounding.AwayFromZero);
               tax.TaxAmount += Math.Round((fdet.GetTotalTax() * (1 - discountInPercentage / 100)), 2, MidpointRounding.AwayFromZero);
            }
            result.Add(tax);
         }
         return result;
      }

      /// <summary>
      /// Produces negative per-rate amounts for the invoice discount, treating PretUnitar as
      /// VAT-inclusive. No lines or a zero Discount yields an empty list; a negative Discount keeps
      /// the percentage at 0 and yields zero-valued entries for every rate.
      /// </summary>
      public List<Tax> GetDiscounts() {
         List<Tax> result = new List<Tax>();
         if (this.FacturaDetaliiList == null || this.FacturaDetaliiList.Count == 0 || this.Discount == 0) return result;
         List<decimal> vatList = new List<decimal>();
         foreach (var fDetails in this.FacturaDetaliiList) {
            if (!vatList.Contains(fDetails.CotaTva)) {
               vatList.Add(fDetails.CotaTva);
            }
         }
         vatList = vatList.OrderBy(vt => vt).ToList();
         decimal discountInPercentage = 0;
         if (this.Discount > 0) {
            discountInPercentage = Discount;
         }
         foreach (var vat in vatList) {
            var fdList = this.FacturaDetaliiList.Where(fd => fd.CotaTva == vat).ToList();
            Tax tax = new Tax();
            tax.Vat = vat;
            decimal valDisc = 0;
            foreach (var fdet in fdList) {
               // Worked case: Cantitate 2, PretUnitar 59.50, Discount 10, vat 19 give valDisc
               // 11.90; its net part is 100/119 * 11.90 = 10.00, stored as -10.00.
               valDisc = fdet.Cantitate*fdet.PretUnitar*discountInPercentage/100;
               decimal lineTaxable = (-1)*Math.Round((100/(100+vat))*valDisc, 2, MidpointRounding.AwayFromZero);
               tax.TaxableAmount += lineTaxable;
               // Adding the already negative lineTaxable to valDisc leaves the VAT share of the
               // discount, here 11.90 - 10.00 = 1.90, which is then stored negated.
               tax.TaxAmount += (-1)*Math.Round(valDisc+lineTaxable, 2, MidpointRounding.AwayFromZero);
            }
            result.Add(tax);
         }
         return result;
      }

      /// <summary>
      /// Splits each line's VAT-inclusive PretUnitar into net and VAT at its CotaTva, multiplies
      /// both by Cantitate, rounds each to two decimals and accumulates them per rate. Entries
      /// appear in the order rates are first met, not sorted as in GetTaxes. Example: PretUnitar
      /// 11.90, CotaTva 19, Cantitate 3 give 10.00 net and 1.90 VAT per unit, so 30.00 and 5.70 are
      /// added.
      /// </summary>
      public List<Tax> FacturaRestransaDetalii() {
         List<Tax> result = new List<Tax>();
         if (this.FacturaDetaliiList == null || this.FacturaDetaliiList.Count == 0) return result;
         foreach (var detalii in this.FacturaDetaliiList) {
            // Looks for an entry already made for this rate; the first line of each rate creates
            // it in the else branch with the same arithmetic.
            Tax t = result.Where(d => d.Vat == detalii.CotaTva).FirstOrDefault();
            if (t != null) {
               decimal tInclTva = detalii.PretUnitar;
               decimal tva = tInclTva - (tInclTva/(1 + detalii.CotaTva/100));
               decimal tInclTvaMinTva = tInclTva - tva;
               decimal total = tInclTvaMinTva * detalii.Cantitate;
               tva *= detalii.Cantitate;
               tInclTvaMinTva = total;
               t.TaxableAmount += Math.Round(tInclTvaMinTva, 2, MidpointRounding.AwayFromZero);
               t.TaxAmount += Math.Round(tva, 2, MidpointRounding.AwayFromZero);
            } else {
               Tax tax = new Tax();
               tax.Vat = detalii.CotaTva;
               decimal tInclTva = detalii.PretUnitar;
               decimal tva = tInclTva - (tInclTva/(1 + detalii.CotaTva/100));
               decimal tInclTvaMinTva = tInclTva - tva;
               decimal total = tInclTvaMinTva * detalii.Cantitate;
               tva *= detalii.Cantitate;
               tInclTvaMinTva = total;
               tax.TaxableAmount = Math.Round(tInclTvaMinTva, 2, MidpointRounding.AwayFromZero);
               tax.TaxAmount = Math.Round(tva, 2, MidpointRounding.AwayFromZero);
               result.Add(tax);
            }
         }
         return result;
      }

      public bool eFactura { get; set; }

      /// <summary>
      /// Sums the VAT of every line, each scaled by the optional discount and rounded to two
      /// decimals, then rounds the sum again. Because rounding happens per line, the result can
      /// differ by cents from rounding an unrounded total.
      /// </summary>
      public decimal GetTaxTotal(bool useDiscount = false) {
         if (this.FacturaDetaliiList == null || this.FacturaDetaliiList.Count == 0) return 0m;
         decimal result = 0;
         decimal discountInPercentage = 0;
         if (useDiscount && this.Discount > 0) {
            discountInPercentage = Discount;
         }
         foreach (var fd in this.FacturaDetaliiList) {
            result += Math.Round((fd.GetTotalTax() * (1 - discountInPercentage / 100)), 2, MidpointRounding.AwayFromZero);
         }
         return Math.Round(result, 2, MidpointRounding.AwayFromZero);
      }

      /// <summary>
      /// Same procedure as GetTaxTotal, applied to the lines' net amounts.
      /// </summary>
      public decimal GetTaxableTotal(bool useDiscount = false) {
         if (this.FacturaDetaliiList == null || this.FacturaDetaliiList.Count == 0) return 0m;
         decimal result = 0;
         decimal discountInPercentage = 0;
         if (useDiscount && this.Discount > 0) {
            discountInPercentage = Discount;
         }
         foreach (var fd in this.FacturaDetaliiList) {
            result += Math.Round((fd.GetTotalTaxable() * (1 - discountInPercentage / 100)), 2, MidpointRounding.AwayFromZero);
         }
         return Math.Round(result, 2, MidpointRounding.AwayFromZero);
      }

      /// <summary>
      /// With net set, sums each line's net amount times Discount percent, rounded per line.
      /// Otherwise takes Discount percent of the rounded gross GetTotal in one step: 119.00 at
      /// Discount 10 gives 11.90. A Discount of zero or below yields 0.
      /// </summary>
      public decimal GetTotalDiscount(bool net = false) {
         if (this.FacturaDetaliiList == null || this.FacturaDetaliiList.Count == 0) return 0m;
         decimal discountInPercentage = 0;
         if (this.Discount > 0) {
            discountInPercentage = Discount;
         }
         if (net) {
            decimal result = 0;
            foreach (var fd in this.FacturaDetaliiList) {
               result += Math.Round((fd.GetTotalTaxable() * discountInPercentage / 100), 2, MidpointRounding.AwayFromZero);
            }
            return Math.Round(result, 2, MidpointRounding.AwayFromZero);
         } else {
            return Math.Round((this.GetTotal() * discountInPercentage / 100), 2, MidpointRounding.AwayFromZero);
         }
      }

      /// <summary>
      /// Adds net plus VAT of every line without intermediate rounding and rounds only the final
      /// sum; it can differ from TotalFactura, which sums Pret instead.
      /// </summary>
      public decimal GetTotal() {
         if (this.FacturaDetaliiList == null || this.FacturaDetaliiList.Count == 0) return 0m;
         decimal result = 0;
         foreach (var fd in this.FacturaDetaliiList) {
            result += fd.GetTotalTaxable() + fd.GetTotalTax();
         }
         return Math.Round(result, 2, MidpointRounding.AwayFromZero);
      }

      /// <summary>
      /// Gross total minus the gross discount from GetTotalDiscount(); with GetTotal 119.00 and
      /// Discount 10 the result is 107.10.
      /// </summary>
      public decimal GetTotalMinusDiscount() {
         if (this.FacturaDetaliiList == null || this.FacturaDetaliiList.Count == 0) return 0m;
         if (this.Discount > 0) {
            return this.GetTotal() - this.GetTotalDiscount();
         } else {
            return this.GetTotal();
         }
      }
   }
}
