namespace ObriMex.eFactura
{
  using System;

  /// <summary>
  /// Clasa generata pentru tabela Firma
  /// </summary>
  [Serializable]
  public class Firma: ICloneable
  {
    #region Campuri

    protected int _id;

    protected string _nume;

    protected string _denumirerestaurant;

    protected string _cui;

    protected string _cont;

    protected string _banca;

    protected string _adresa;

    protected string _localitate;

    protected string _tara;

    protected string _telefon;

    protected string _fax;

    protected string _email;

    protected string _adresaweb;

    protected string _judet;

    /// <summary>
    /// CapitalSocial, RaportGestiune and RegistruCasa are plain decimals. Nothing in this class
    /// validates their range or sign.
    /// </summary>
    protected decimal _capitalsocial;

    protected decimal _raportgestiune;

    protected decimal _registrucasa;

    protected string _nrregcom;

    protected byte[] _imagine;

    #endregion

    #region Constructori
    /// <summary>
    /// Constructor fara parametri
    /// </summary>
    public Firma()
    {
    }

    /// <summary>
    /// Constructor cu parametri 
    /// </summary>
    public Firma(
        int pId
      , string pNume
      , string pCui
      , string pCont
      , string pBanca
      , string pAdresa
      , string pLocalitate
      , string pTara
      , string pTelefon
      , string pFax
      , string pEmail
      , string pJudet
      , decimal pCapitalSocial
      , decimal pRaportGestiune
      , decimal pRegistruCasa
      , string pNrRegCom
      )
    {
      // This constructor does not set DenumireRestaurant, AdresaWeb, Imagine, the mail settings or
      // the flag properties. They keep their defaults: null, zero or false.
      _id = pId;
      _nume = pNume;
      _cui = pCui;
      _cont = pCont;
      _banca = pBanca;
      _adresa = pAdresa;
      _localitate = pLocalitate;
      _tara = pTara;
      _telefon = pTelefon;
      _fax = pFax;
      _email = pEmail;
      _judet = pJudet;
      _capitalsocial = pCapitalSocial;
      _raportgestiune = pRaportGestiune;
      _registrucasa = pRegistruCasa;
      _nrregcom = pNrRegCom;
    }

    /// <summary>
    /// Constructor cu cheia primara .
    /// </summary>
    public Firma(int pId, string pNume)
    {
      _id = pId;
      _nume = pNume;
    }

    /// <summary>
    /// Constructor cu cheia primara .
    /// </summary>
    public Firma(int pId)
    {
      _id = pId;
    }
    #endregion

    #region Proprietati
    /// <summary>
    /// Clasa Firma 
    /// Proprietatea Id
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
    /// <summary>
    /// Clasa Firma 
    /// Proprietatea Nume
    /// </summary>			
    public string Nume
    {
      get
      {
        return _nume;
      }
      set
      {
        _nume = value;
      }
    }

    public string DenumireRestaurant
    {
      get
      {
        return _denumirerestaurant;
      }
      set
      {
        _denumirerestaurant = value;
      }
    }
    /// <summary>
    /// Clasa Firma 
    /// Proprietatea Cui
    /// </summary>			
    public string Cui
    {
      get
      {
        return _cui;
      }
      set
      {
        _cui = value;
      }
    }
    /// <summary>
    /// Clasa Firma 
    /// Proprietatea Cont
    /// </summary>			
    public string Cont
    {
      get
      {
        return _cont;
      }
      set
      {
        _cont = value;
      }
    }
    /// <summary>
    /// Clasa Firma 
    /// Proprietatea Banca
    /// </summary>			
    public string Banca
    {
      get
      {
        return _banca;
      }
      set
      {
        _banca = value;
      }
    }
    /// <summary>
    /// Clasa Firma 
    /// Proprietatea Adresa
    /// </summary>			
    public string Adresa
    {
      get
      {
        return _adresa;
      }
      set
      {
        _adresa = value;
      }
    }
    /// <summary>
    /// Clasa Firma 
    /// Proprietatea Localitate
    /// </summary>			
    public string Localitate
    {
      get
      {
        return _localitate;
      }
      set
      {
        _localitate = value;
      }
    }
    /// <summary>
    /// Clasa Firma 
    /// Proprietatea Tara
    /// </summary>			
    public string Tara
    {
      get
      {
        return _tara;
      }
      set
      {
        _tara = value;
      }
    }
    /// <summary>
    /// Clasa Firma 
    /// Proprietatea Telefon
    /// </summary>			
    public string Telefon
    {
      get
      {
        return _telefon;
      }
      set
      {
        _telefon = value;
      }
    }
    /// <summary>
    /// Clasa Firma 
    /// Proprietatea Fax
    /// </summary>			
    public string Fax
    {
      get
      {
        return _fax;
      }
      set
      {
        _fax = value;
      }
    }
    /// <summary>
    /// Clasa Firma 
    /// Proprietatea Email
    /// </summary>			
    public string Email
    {
      get
      {
        return _email;
      }
      set
      {
        _email = value;
      }
    }

    /// <summary>
    /// Kept with the rest of the company data, so it goes wherever a Firma instance is serialized
    /// or cloned.
    /// </summary>
    public string EmailPassword
    {
      get;
      set;
    }

    /// <summary>
    /// Together with EmailPort and EmailSsl, these hold the outgoing mail settings. EmailPort
    /// defaults to 0 and EmailSsl to false until they are set.
    /// </summary>
    public string EmailServer
    {
      get;
      set;
    }

    public int EmailPort
    {
      get;
      set;
    }
    public bool EmailSsl
    {
      get;
      set;
    }

    /// <summary>
    /// Clasa Firma 
    /// Proprietatea AdresaWeb
    /// </summary>			
    public string AdresaWeb
    {
      get
      {
        return _adresaweb;
      }
      set
      {
        _adresaweb = value;
      }
    }
    /// <summary>
    /// Clasa Firma 
    /// Proprietatea Judet
    /// </summary>			
    public string Judet
    {
      get
      {
        return _judet;
      }
      set
      {
        _judet = value;
      }
    }
    /// <summary>
    /// Clasa Firma 
    /// Proprietatea CapitalSocial
    /// </summary>			
    public decimal CapitalSocial
    {
      get
      {
        return _capitalsocial;
      }
      set
      {
        _capitalsocial = value;
      }
    }
    /// <summary>
    /// Clasa Firma 
    /// Proprietatea RaportGestiune
    /// </summary>			
    public decimal RaportGestiune
    {
      get
      {
        return _raportgestiune;
      }
      set
      {
        _raportgestiune = value;
      }
    }
    /// <summary>
    /// Clasa Firma 
    /// Proprietatea RegistruCasa
    /// </summary>			
    public decimal RegistruCasa
    {
      get
      {
        return _registrucasa;
      }
      set
      {
        _registrucasa = value;
      }
    }
    /// <summary>
    /// Clasa Firma 
    /// Proprietatea NrRegCom
    /// </summary>			
    public string NrRegCom
    {
      get
      {
        return _nrregcom;
      }
      set
      {
        _nrregcom = value;
      }
    }
    /// <summary>
    /// Clasa Firma 
    /// Proprietatea Imagine
    /// </summary>			
    public byte[] Imagine
    {
      // Returns the stored array itself, not a copy, so changes made by a caller show up in this
      // Firma.
      get
      {
        return _imagine;
      }
      set
      {
        _imagine = value;
      }
    }

    /// <summary>
    /// Both flags default to false. This class does not check them against each other, so both can
    /// be true at once.
    /// </summary>
    public bool TvaIncasare
    {
      get;
      set;
    }

    public bool NoVat
    {
      get;
      set;
    }

    /// <summary>
    /// An optional external store identifier. It is null unless set.
    /// </summary>
    public string GlovoStoreId
    {
      get;
      set;
    }

    public string ImageUrl
    {
      get;
      set;
    }
    #endregion

    #region ICloneable Members
    public object Clone()
    {
      // A shallow copy. The clone and the original share the Imagine byte array, so changing its
      // bytes through either one affects both. The strings are immutable, so they are unaffected.
      return this.MemberwiseClone();
    }
    #endregion
  }
}
