/*
 * Holds one invoice line: its product, VAT rate, quantity and VAT-inclusive unit price. It derives
 * rounded totals, net amounts and VAT from these values, rounding to 2 decimals with midpoints
 * away from zero. Equality and hashing look only at Id.
 */
namespace ObriMex.eFactura
{
  using System;

  /// <summary>
  /// Clasa generata pentru tabela FacturaDetails
  /// </summary>
  [Serializable]
  public class FacturaDetails: ICloneable
  {
    #region Campuri

    protected int _id;

    protected int _idfactura;

    protected Produs _produs;

    protected decimal _cotatva;

    protected decimal _cantitate;

    protected decimal _pretunitar;

    protected decimal _pret;

    #endregion

    #region Constructori
    /// <summary>
    /// Constructor fara parametri
    /// </summary>
    public FacturaDetails()
    {
    }

    /// <summary>
    /// Constructor cu parametri 
    /// </summary>
    public FacturaDetails(int pId)
    {
      _id = pId;
    }
    #endregion

    #region Proprietati
    /// <summary>
    /// Clasa FacturaDetails 
    /// Proprietatea Id
    /// </summary>
    /// <summary>
    /// campuri chei
    /// </summary>	
    public int Id
    {
      get
      {
        return _id;
      }
      set
      {
        _id = value;
      }
    }

    public decimal PretUnitar
    {
      get
      {
        return _pretunitar;
      }
      set
      {
        _pretunitar = value;
      }
    }

    public int IdFactura
    {
      get
      {
        return _idfactura;
      }
      set
      {
        _idfactura = value;
      }
    }

    public Produs Produs
    {
      get
      {
        return _produs;
      }
      set
      {
        _produs = value;
      }
    }

    public decimal CotaTva
    {
      get
      {
        return _cotatva;
      }
      set
      {
        _cotatva = value;
      }
    }

    public decimal Cantitate
    {
      get
      {
        return _cantitate;
      }
      set
      {
        _cantitate = value;
      }
    }

    public decimal Pret
    {
      get
      {
        return _pret;
      }
      set
      {
        _pret = value;
      }
    }
    #endregion

    #region ICloneable Members
    public object Clone()
    {
      // MemberwiseClone is shallow, so the copy shares the same Produs instance.
      return (FacturaDetails)this.MemberwiseClone();
    }
    #endregion

    #region Equality Members

    public override bool Equals(object obj)
    {
      if (obj == null)
      {
        return false;
      }

      FacturaDetails c = obj as FacturaDetails;

      if (c != null)
      {
        // Lines are equal whenever their Ids match, whatever their other fields hold, so two lines
        // still at Id 0 compare equal.
        if (c.Id == this.Id)
        {
          return true;
        }
        return false;
      }
      else
        return false;
    }

    #endregion

    #region Object Members

    public override int GetHashCode()
    {
      // Hashes only _id to stay consistent with Equals.
      return _id.GetHashCode();
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Get the rounded total amount (quantity times unit price)
    /// </summary>
    public decimal GetTotal(bool useDiscount = false)
    {
      // Example: Cantitate 3 times PretUnitar 2.335 gives 7.005, which rounds to 7.01.
      return Decimal.Round(Cantitate * PretUnitar, 2, MidpointRounding.AwayFromZero);
    }

    public decimal GetTaxable()
    {
      // Removes VAT from the gross unit price. Example: with CotaTva 19 and PretUnitar 119,
      // 100/119*119 gives 100.00.
      return Decimal.Round(100 / (100 + CotaTva) * PretUnitar, 2, MidpointRounding.AwayFromZero);
    }

    public decimal GetTotalTaxable()
    {
      // Multiplies before rounding, so the result can differ by a cent from GetTaxable() times
      // Cantitate.
      return Decimal.Round(100 / (100 + CotaTva) * PretUnitar * Cantitate, 2, MidpointRounding.AwayFromZero);
    }

    public decimal GetTax()
    {
      // Subtracts the already rounded net price, so GetTaxable() plus GetTax() equals PretUnitar
      // exactly.
      return Decimal.Round((PretUnitar - GetTaxable()), 2, MidpointRounding.AwayFromZero);
    }

    public decimal GetTotalTax()
    {
      // Derived as a difference, so GetTotalTaxable() plus GetTotalTax() always equals GetTotal().
      return Decimal.Round(GetTotal() - GetTotalTaxable(), 2, MidpointRounding.AwayFromZero);
    }
    #endregion
  }
}
