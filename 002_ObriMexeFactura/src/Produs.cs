/*
 * Holds one product as a mutable record: identity, pricing per sales channel, unit and VAT rate,
 * stock value, display and ordering data, images and nutritional values, almost all exposed as
 * plain get/set properties. Identity is the Id alone: Equals and GetHashCode both use it, while
 * CompareTo and the static Compare methods order by text fields instead. A product can own a list
 * of sub-products, but SetMetaProducts must run before that list exists, because the MetaProducts
 * setter only swaps a list that is already there. Clone gives a shallow copy, and the copy
 * constructor carries over only a few fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace ObriMex.eFactura
{
    /// <summary>
    /// Marked serializable so whole Produs graphs, including the sub-product list and both Image
    /// fields, can go through .NET serialization; any field added later must be of a serializable
    /// type, or serializing the object fails.
    /// </summary>
    [Serializable()]
    public class Produs : ICloneable, IComparable<Produs>
    {
        protected int _id;
        protected int _idPComp;
        protected int _tipprodus;
        protected int _categorieprodus;
        protected int _nrp;
        protected int _indexpg;
        protected long _idOrder;
        /// <summary>
        /// Starts true, so every constructor, the copy constructor included, yields an active
        /// product unless Activ is cleared afterwards.
        /// </summary>
        protected bool _activ = true;
        protected string _unitatemasura;
        protected decimal _cotatva;
        protected string _denumire;
        protected string _modPrep;
        protected int _modOrdonare;
        protected string _codarticol;
        protected string _barcode;
        protected string _descriere;
        protected string _displayUnitateMasura;
        protected decimal _pret;
        protected decimal _stocGestiuneValoare;
        protected decimal _pretintrare;
        /// <summary>
        /// Stays null after every constructor; only SetMetaProducts allocates it, and only when
        /// TipProdus is 9.
        /// </summary>
        protected List<Produs> _metaProducts;
        protected decimal _displayCantitate;
        protected decimal _addCant;
        protected bool _favorit;
        protected bool _listat;
        protected bool _cumulation;
        protected int _ordineAfisare;
        protected DateTime _datas;
        protected bool _deletedProdus;

        /// <summary>
        /// Held by reference, so copies made by Clone share the same Image objects, and disposing
        /// one disposes it for both.
        /// </summary>
        protected Image _image;
        protected Image _imageEditProdus;

        /// <summary>
        /// Leaves every field at its default: zero Id and prices, null strings and sub-product
        /// list, Activ true.
        /// </summary>
        public Produs()
        {
        }

        public Produs(int pId, string pDenumire)
        {
            _id = pId;
            _denumire = pDenumire;

        }

        public Produs(int pId)
        {
           _id = pId;
        }

        /// <summary>
        /// Copies only Id, unit, VAT rate, name, article code and description; prices, flags,
        /// images and sub-products are not taken, so a source with Pret 12.5 gives a copy with Pret
        /// 0 and Activ true. Throws NullReferenceException when produs is null.
        /// </summary>
        public Produs(Produs produs)
        {
            _id = produs.Id;
            _unitatemasura = produs.UnitateMasura;
            _cotatva = produs.CotaTva;
            _denumire = produs.Denumire;
            _codarticol = produs.CodArticol;
            _descriere = produs.Descriere;
        }

        #region Properties
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public long IdOrderDetail
        {
            get;
            set;
        }

        public int IdPComp
        {
            get { return _idPComp; }
            set { _idPComp = value; }
        }

        public Int32 CategorieProdus
        {
            get { return _categorieprodus; }
            set { _categorieprodus = value; }
        }

        public string UnitateMasura
        {
            get { return _unitatemasura; }
            set { _unitatemasura = value; }
        }

        public decimal CotaTva
        {
            get { return _cotatva; }
            set { _cotatva = value; }
        }

        public string Denumire
        {
            get { return _denumire; }
            set { _denumire = value; }
        }

        public string DenumireShop
        {
            get;
            set;
        }

        public string ModPrep
        {
            get { return _modPrep; }
            set { _modPrep = value; }
        }

        public short Prepared
        {
            get;
            set;
        }

        public DateTime PrepareDate
        {
            get;
            set;
        }

        public int ModOrdonare
        {
            get { return _modOrdonare; }
            set { _modOrdonare = value; }
        }
        /// <summary>
        /// Articol Code
        /// </summary>
        public string CodArticol
        {
            get { return _codarticol; }
            set { _codarticol = value; }
        }

        public string Barcode
        {
            get { return _barcode; }
            set { _barcode = value; }
        }

        public string Descriere
        {
            get { return _descriere; }
            set { _descriere = value; }
        }

        public decimal DisplayCantitate
        {
            get { return _displayCantitate; }
            set { _displayCantitate = value; }
        }

        public decimal AddCant
        {
            get { return _addCant; }
            set { _addCant = value; }
        }

        /// <summary>
        /// The setter only takes effect when a list already exists: on a fresh product the
        /// assignment is ignored and the getter keeps returning null, so call SetMetaProducts
        /// first. Once a list exists, even assigning null is accepted, after which later
        /// assignments are ignored again.
        /// </summary>
        public List<Produs> MetaProducts
        {
            get { return _metaProducts; }
            set
            {
                if (_metaProducts != null)
                {
                    _metaProducts = value;
                }
            }
        }

        /// <summary>
        /// Builds a new filtered list on every read, keeping sub-products whose Pret is strictly
        /// above zero. Returns null when there is no list or it is empty, but an empty list when
        /// all prices are zero or negative: prices 0, 5 and -1 give a one-item list holding the 5
        /// product. The items themselves are shared with MetaProducts.
        /// </summary>
        public List<Produs> MetaProductsPosPrice
        {
            get
            {
                List<Produs> result = null;
                if (_metaProducts != null && _metaProducts.Count > 0)
                {
                    result = _metaProducts.Where(mp => mp.Pret > 0M).ToList();
                }

                return result;
            }
        }

        /// <summary>
        /// Always discards the current sub-product list, so earlier entries are lost; a new empty
        /// list is created only when TipProdus is 9 at the moment of the call, so set TipProdus
        /// before calling.
        /// </summary>
        public void SetMetaProducts()
        {
            _metaProducts = null;
            if (_tipprodus == 9)
            {
                _metaProducts = new List<Produs>();
            }
        }

        public decimal StocGestiuneValoare
        {
            get { return _stocGestiuneValoare; }
            set { _stocGestiuneValoare = value; }
        }

        public decimal Pret
        {
            get { return _pret; }
            set { _pret = value; }
        }

        public decimal PretGlovo
        {
            get;
            set;
        }

        public decimal PretTazz
        {
            get;
            set;
        }

        public decimal PretBolt
        {
            get;
            set;
        }

        public decimal PretIntrare
        {
            get { return _pretintrare; }
            set { _pretintrare = value; }
        }

        public Boolean Activ
        {
            get { return _activ; }
            set { _activ = value; }
        }

        public Boolean Favorit
        {
            get { return _favorit; }
            set { _favorit = value; }
        }

        public Boolean Online
        {
            get;
            set;
        }

        public Boolean Restaurant
        {
            get;
            set;
        }

        public Boolean DirectSale
        {
            get;
            set;
        }

        public Boolean Delivery
        {
            get;
            set;
        }

        public Boolean Glovo
        {
            get;
            set;
        }

        public Boolean GlovoOption
        {
            get;
            set;
        }

        public Boolean Tazz
        {
            get;
            set;
        }

        public Boolean Bolt
        {
            get;
            set;
        }

        public Boolean Transport
        {
            get;
            set;
        }

        public Boolean Tip
        {
            get;
            set;
        }

        public string ImageUrl
        {
            get;
            set;
        }

        public Boolean Listat
        {
            get { return _listat; }
            set { _listat = value; }
        }

        public int IdExtern
        {
            get;
            set;
        }

        public int IdExtern2
        {
            get;
            set;
        }

        public DateTime DataSend
        {
            get { return _datas; }
            set { _datas = value; }
        }

        public Boolean Cumulation
        {
            get { return _cumulation; }
            set { _cumulation = value; }
        }

        public int OrdineAfisare
        {
            get { return _ordineAfisare; }
            set { _ordineAfisare = value; }
        }

        public Int32 TipProdus
        {
            get { return _tipprodus; }
            set { _tipprodus = value; }
        }

        public Boolean PriceVariable
        {
            get;
            set;
        }

        public Boolean PriceZero
        {
            get;
            set;
        }

        public Boolean PrintLabel
        {
            get;
            set;
        }

        public int Nrp
        {
            get { return _nrp; }
            set { _nrp = value; }
        }

        public Image Image
        {
            get { return _image; }
            set { _image = value; }
        }

        public Image ImageEditProdus
        {
            get { return _imageEditProdus; }
            set { _imageEditProdus = value; }
        }
        public int IndexPg
        {
            get { return _indexpg; }
            set { _indexpg = value; }
        }
        public Int64 IdOrder
        {
            get { return _idOrder; }
            set { _idOrder = value; }
        }

        public decimal GrasimiValue
        {
            get;
            set;
        }

        public decimal AciziGrasiSaturatiValue
        {
            get;
            set;
        }

        public decimal AciziGrasiMononesaturatiValue
        {
            get;
            set;
        }

        public decimal AciziGrasiPolinesaturatiValue
        {
            get;
            set;
        }

        public decimal GlucideValue
        {
            get;
            set;
        }

        public decimal ZaharuriValue
        {
            get;
            set;
        }

        public decimal PolioliValue
        {
            get;
            set;
        }

        public decimal AmidonValue
        {
            get;
            set;
        }

        public decimal FibreValue
        {
            get;
            set;
        }

        public decimal ProteineValue
        {
            get;
            set;
        }

        public decimal SareValue
        {
            get;
            set;
        }

        public decimal SalatrimValue
        {
            get;
            set;
        }

        public decimal AlcoolEtilicValue
        {
            get;
            set;
        }

        public decimal AciziOrganiciValue
        {
            get;
            set;
        }

        public decimal EnergeticalValueInKcal
        {
            get;
            set;
        }

        public decimal EnergeticalValueInKJ
        {
            get;
            set;
        }

        public bool ReadOnly
        {
            get;
            set;
        }

        public bool DeletedProdus
        {
            get { return _deletedProdus; }
            set { _deletedProdus = value; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Two products are equal exactly when their Ids match, whatever their names or prices;
        /// null or a non-Produs argument gives false. Because the check uses "as", a subclass
        /// instance with the same Id also counts as equal, and two new products that both keep the
        /// default Id 0 are equal too.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            else
            {
                Produs p1 = obj as Produs;
                if (p1 != null)
                {
                    if (p1.Id == Id)
                        return true;
                    else
                        return false;
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// The hash is taken from the Id, as Equals is, so equal products hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return _id.GetHashCode();
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy: value fields are duplicated, but the sub-product
        /// list and images are the same objects, so adding to the clone's MetaProducts also changes
        /// the original's.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        #region Comparers

        /// <summary>
        /// These match Comparison&lt;Produs&gt; and can be passed to List&lt;Produs&gt;.Sort. Each
        /// uses culture-sensitive string.CompareTo on p1's field, so a null field on p1 throws
        /// NullReferenceException, while a null field on p2 only makes p1 sort after it.
        /// </summary>
        public static int CompareDenumire(Produs p1, Produs p2)
        {
            return p1.Denumire.CompareTo(p2.Denumire);
        }
        public static int CompareCodArticol(Produs p1, Produs p2)
        {
            return p1.CodArticol.CompareTo(p2.CodArticol);
        }
        public static int CompareUnitateMasura(Produs p1, Produs p2)
        {
            return p1.UnitateMasura.CompareTo(p2.UnitateMasura);
        }
        public static int CompareDescriere(Produs p1, Produs p2)
        {
            return p1.Descriere.CompareTo(p2.Descriere);
        }
        public static int CompareBarcode(Produs p1, Produs p2)
        {
            return p1.Barcode.CompareTo(p2.Barcode);
        }

        #endregion
        #endregion

        /// <summary>
        /// The natural order is by Denumire, not by Id, so it does not agree with Equals: two
        /// products with different Ids and the same name compare as 0, and a SortedSet using this
        /// order keeps only one of them. A null other or a null own Denumire throws.
        /// </summary>
        public int CompareTo(Produs other)
        {
            return Denumire.CompareTo(other.Denumire);
        }
    }
}
