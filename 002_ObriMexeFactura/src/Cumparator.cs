/*
 * Cumparator holds a buyer's identity, address, bank and contact data for invoices. It supports
 * value equality and hashing over its id and most string fields, and ordering by name. Shallow
 * cloning, binary serialization and a copy-in method that overwrites a chosen set of fields from
 * another instance round it out. The fields are filled by constructors or by setters. Equals and
 * GetHashCode read the same fields, so instances used as dictionary keys must not change while
 * stored.
 */
using System;
using System.Linq;
using System.Text;
using System.ComponentModel;

namespace ObriMex.eFactura {
    /// <summary>
    /// Serializable lets the whole object graph be serialized, including the linked Delegat, which
    /// in turn points back to a Cumparator.
    /// </summary>
    [Serializable]
    public class Cumparator : ICloneable, INotifyPropertyChanged, IComparable<Cumparator> {
        protected int _id;
        protected string _cod;
        protected string _nume;
        protected string _cui;
        protected string _cont;
        protected string _banca;
        protected string _adresa;
        protected string _pctlucru;
        protected string _localitate;
        protected string _tara;
        protected string _telefon;
        protected string _regcom;
        protected string _email;
        protected string _judet;

        /// <summary>
        /// The field target keeps the event's compiler-made delegate field out of serialization, so
        /// subscribers such as bound views are not written along with the buyer.
        /// </summary>
        [field: NonSerialized()]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// New instances start with TipTert set to true unless a caller or the copy method sets it
        /// otherwise.
        /// </summary>
        public Boolean TipTert { get; set; } = true;

        public Cumparator() { }

        /// <summary>
        /// Complet
        /// </summary>
        /// <param name="pId">ID</param>
        /// <param name="pNume">Nume</param>
        /// <param name="pPrenume">Prenume</param>
        /// <param name="pCui">CUI</param>
        /// <param name="pCont">Cont</param>
        /// <param name="pBanca">Banca</param>
        /// <param name="pAdresa">Adresa</param>
        /// <param name="pLocalitate">Localitate</param>
        /// <param name="pTara">Tara</param>
        /// <param name="pTelefon">Telefon</param>
        /// <param name="pFax">Fax</param>
        /// <param name="pEmail">Email</param>
        /// <param name="pJudet">Judet</param>
        public Cumparator(int pId, string pNume, string pPrenume, string pCui, string pCont, string pBanca, string pAdresa, string pLocalitate, string pTara, string pTelefon, string pFax, string pEmail, string pJudet) {
            _id = pId;
            _nume = pNume;
            _cui = pCui;
            _cont = pCont;
            _banca = pBanca;
            _adresa = pAdresa;
            _localitate = pLocalitate;
            _tara = pTara;
            _telefon = pTelefon;
            _regcom = pFax;
            _email = pEmail;
            _judet = pJudet;
        }

        /// <summary>
        /// Only the id and name are set here; every other string stays null until assigned.
        /// </summary>
        public Cumparator(int pId, string pNume) {
            _id = pId;
            _nume = pNume;
        }

        public Cumparator(int pId) {
            _id = pId;
        }

        private void NotifyPropertyChanged(string propertyName) {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public bool Import { get; set; }

        public int Id {
            get { return _id; }
            set { _id = value; }
        }

        public string Nume {
            get { return _nume; }
            set { _nume = value; }
        }

        public string Cod {
            get { return _cod; }
            set { _cod = value; }
        }

        /// <summary>
        /// Falls back to the numeric id when Cod is null or empty, so Id 42 with no Cod yields
        /// "42", and Cod "C7" yields "C7".
        /// </summary>
        public string CodOrId => !String.IsNullOrEmpty(Cod) ? Cod : Id.ToString();

        public string Cui {
            get { return _cui; }
            set { _cui = value; }
        }

        public string Cont {
            get { return _cont; }
            set { _cont = value; }
        }

        public string Banca {
            get { return _banca; }
            set { _banca = value; }
        }

        public string Adresa {
            get { return _adresa; }
            set { _adresa = value; }
        }

        public string PctLucru {
            get { return _pctlucru; }
            set { _pctlucru = value; }
        }

        public string Localitate {
            get { return _localitate; }
            set { _localitate = value; }
        }

        public string Tara {
            get { return _tara; }
            set { _tara = value; }
        }

        public string Telefon {
            get { return _telefon; }
            set { _telefon = value; }
        }

        public string RegCom {
            get { return _regcom; }
            set { _regcom = value; }
        }

        public string Email {
            get { return _email; }
            set { _email = value; }
        }

        public string Judet {
            get { return _judet; }
            set { _judet = value; }
        }

        public string Analitic { get; set; }

        /// <summary>
        /// Joins the address parts with ", " and skips each empty or null part after Adresa. For
        /// example, Adresa "Str. X 1", Localitate "Cluj", an empty Judet and Tara "RO" give "Str. X
        /// 1, Cluj, RO". Adresa itself is appended without a check, so a null Adresa with
        /// Localitate "Cluj" gives ", Cluj".
        /// </summary>
        public string DisplayFullAddress {
            get {
                var sb = new StringBuilder();
                sb.Append(Adresa);
                if (!String.IsNullOrEmpty(Localitate)) {
                    sb.Append(", ");
                    sb.Append(Localitate);
                }
                if (!String.IsNullOrEmpty(Judet)) {
                    sb.Append(", ");
                    sb.Append(Judet);
                }
                if (!String.IsNullOrEmpty(Tara)) {
                    sb.Append(", ");
                    sb.Append(Tara);
                }
                return sb.ToString();
            }
        }

        public Boolean IsTva { get; set; }
        public Boolean Person { get; set; }
        public Boolean Deleted { get; set; }
        public Delegat Delegat { get; set; }

        /// <summary>
        /// Compares the id and twelve string fields with ordinal string.Equals. Cod, Analitic, the
        /// flags and Delegat take no part, so two buyers differing only in those count as equal.
        /// </summary>
        protected bool Equals(Cumparator other) {
            return _id == other._id && string.Equals(_nume, other._nume) && string.Equals(_cui, other._cui) && string.Equals(_cont, other._cont) && string.Equals(_banca, other._banca) && string.Equals(_adresa, other._adresa) && string.Equals(_pctlucru, other._pctlucru) && string.Equals(_localitate, other._localitate) && string.Equals(_tara, other._tara) && string.Equals(_telefon, other._telefon) && string.Equals(_regcom, other._regcom) && string.Equals(_email, other._email) && string.Equals(_judet, other._judet);
        }

        public override bool Equals(object obj) {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact runtime type must match, so a subclass instance never equals a base
            // instance even with the same field values.
            if (obj.GetType() != GetType()) return false;
            return Equals((Cumparator)obj);
        }

        /// <summary>
        /// Uses the same fields as Equals in a multiply-by-397-and-xor chain; null strings add 0.
        /// With _id 1 and all strings null, the value after _nume is 397 and after _cui is 157609.
        /// unchecked lets the products wrap instead of throwing on overflow.
        /// </summary>
        public override int GetHashCode() {
            unchecked {
                var hashCode = _id;
                hashCode = (hashCode * 397) ^ (_nume != null ? _nume.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (_cui != null ? _cui.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (_cont != null ? _cont.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (_banca != null ? _banca.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (_adresa != null ? _adresa.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (_pctlucru != null ? _pctlucru.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (_localitate != null ? _localitate.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (_tara != null ? _tara.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (_telefon != null ? _telefon.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (_regcom != null ? _regcom.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (_email != null ? _email.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (_judet != null ? _judet.GetHashCode() : 0);
                return hashCode;
            }
        }

        /// <summary>
        /// These static comparers suit List.Sort. The first argument's field must be non-null or
        /// the call throws, and a null in the second argument's field sorts after any string.
        /// </summary>
        public static int CompareNume(Cumparator c1, Cumparator c2) {
            return c1.Nume.CompareTo(c2.Nume);
        }

        public static int CompareTara(Cumparator c1, Cumparator c2) {
            return c1.Tara.CompareTo(c2.Tara);
        }

        public static int CompareLocalitate(Cumparator c1, Cumparator c2) {
            return c1.Localitate.CompareTo(c2.Localitate);
        }

        public static int CompareEmail(Cumparator c1, Cumparator c2) {
            return c1.Email.CompareTo(c2.Email);
        }

        public static int CompareAdresa(Cumparator c1, Cumparator c2) {
            return c1.Adresa.CompareTo(c2.Adresa);
        }

        public static int CompareTelefon(Cumparator c1, Cumparator c2) {
            return c1.Telefon.CompareTo(c2.Telefon);
        }

        /// <summary>
        /// Orders by Nume only, with the culture-sensitive string.CompareTo, so the same null rule
        /// applies to this instance's name.
        /// </summary>
        public int CompareTo(Cumparator other) {
            return Nume.CompareTo(other.Nume);
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy: the clone shares the same Delegat object and keeps
        /// a copy of the event's subscriber list.
        /// </summary>
        public Object Clone() {
            return MemberwiseClone();
        }

        public decimal GetDatorie() {
            return 0;
        }

        /// <summary>
        /// Overwrites this buyer's code, name, tax and registry data, account, address parts,
        /// country, contacts and the TipTert and IsTva flags with the given instance's values. Id,
        /// Localitate, PctLucru, Person, Deleted, Import and Delegat are left as they were, so a
        /// buyer keeps its own id and links after the copy.
        /// </summary>
        public void GetDataFromSaga(Cumparator sagaCumparator) {
            Cod = sagaCumparator.Cod;
            Nume = sagaCumparator.Nume;
            Cui = sagaCumparator.Cui;
            RegCom = sagaCumparator.RegCom;
            Analitic = sagaCumparator.Analitic;
            Adresa = sagaCumparator.Adresa;
            Judet = sagaCumparator.Judet;
            Banca = sagaCumparator.Banca;
            Cont = sagaCumparator.Cont;
            TipTert = sagaCumparator.TipTert;
            Tara = sagaCumparator.Tara;
            Telefon = sagaCumparator.Telefon;
            Email = sagaCumparator.Email;
            IsTva = sagaCumparator.IsTva;
        }
    }
}
