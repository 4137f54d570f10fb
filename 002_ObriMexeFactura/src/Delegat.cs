/*
 * Delegat holds a person acting for a buyer: name, personal and ID-card data, contact details and
 * transport, plus a link to a Cumparator. Equality and hashing include the linked buyer by value,
 * so a change to that buyer's compared fields changes how this delegate compares and hashes. A
 * copy-in method overwrites only the name, ID-card and transport fields from another instance.
 */
using System;

namespace ObriMex.eFactura
{
    /// <summary>
    /// Serializing a Delegat also serializes its linked Cumparator, and through it that buyer's own
    /// Delegat reference.
    /// </summary>
    [Serializable]
    public class Delegat
    {
        protected int _id;
        protected Cumparator _cumparator;
        protected string _nume;
        protected string _cnp;
        protected string _ciserie;
        protected string _cinumar;
        protected string _adresa;
        protected string _localitate;
        protected string _tara;
        protected string _telefon;
        protected string _email;
        protected string _transport;

        public Delegat() { }

        /// <summary>
        /// Complet
        /// </summary>
        /// <param name="pId">ID</param>
        /// <param name="pCumparator">Cumparator</param>
        /// <param name="pNume">Nume</param>
        /// <param name="pCnp">CNP</param>
        /// <param name="pCiSerie">Ci Serie</param>
        /// <param name="pCiNumar">Ci Numar</param>
        /// <param name="pAdresa">Adresa</param>
        /// <param name="pLocalitate">Localitate</param>
        /// <param name="pTara">Tara</param>
        /// <param name="pTelefon">Telefon</param>
        /// <param name="pEmail">Email</param>
        /// <param name="pTransport">Transport</param>
        public Delegat(int pId, Cumparator pCumparator, string pNume, string pCnp, string pCiSerie, string pCiNumar, string pAdresa, string pLocalitate, string pTara, string pTelefon, string pEmail, string pTransport)
        {
            _id = pId;
            _cumparator = pCumparator;
            _nume = pNume;
            _cnp = pCnp;
            _ciserie = pCiSerie;
            _cinumar = pCiNumar;
            _adresa = pAdresa;
            _localitate = pLocalitate;
            _tara = pTara;
            _telefon = pTelefon;
            _email = pEmail;
            _transport = pTransport;
        }

        /// <summary>
        /// This overload sets every field except _transport, which stays null and reads back as ""
        /// through Transport.
        /// </summary>
        public Delegat(int pId, Cumparator pCumparator, string pNume, string pCnp, string pCiSerie, string pCiNumar, string pAdresa, string pLocalitate, string pTara, string pTelefon, string pEmail)
        {
            _id = pId;
            _cumparator = pCumparator;
            _nume = pNume;
            _cnp = pCnp;
            _ciserie = pCiSerie;
            _cinumar = pCiNumar;
            _adresa = pAdresa;
            _localitate = pLocalitate;
            _tara = pTara;
            _telefon = pTelefon;
            _email = pEmail;
        }

        /// <summary>
        /// Leaves the buyer link null, so NumeCumparator reads "" and its setter would throw until
        /// Cumparator is assigned.
        /// </summary>
        public Delegat(int pId, string pNume, string pCnp)
        {
            _id = pId;
            _nume = pNume;
            _cnp = pCnp;
        }

        public Delegat(int pId)
        {
            _id = pId;
        }

        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public Cumparator Cumparator
        {
            get { return _cumparator; }
            set { _cumparator = value; }
        }

        public string Nume
        {
            get { return _nume; }
            set { _nume = value; }
        }

        /// <summary>
        /// The getter returns "" when no buyer is linked. The setter writes straight into the
        /// linked buyer's Nume, so a buyer must be set first. Any other holder of that same
        /// Cumparator object also sees the new name.
        /// </summary>
        public string NumeCumparator
        {
            get => _cumparator != null ? _cumparator.Nume : "";
            set => _cumparator.Nume = value;
        }

        public string DisplayNume => _nume;

        public string Cnp
        {
            get { return _cnp; }
            set { _cnp = value; }
        }

        public string CiSerie
        {
            get { return _ciserie; }
            set { _ciserie = value; }
        }

        public string CiNumar
        {
            get { return _cinumar; }
            set { _cinumar = value; }
        }

        public string CiEliberat { get; set; }

        public string Adresa
        {
            get { return _adresa; }
            set { _adresa = value; }
        }

        public string Localitate
        {
            get { return _localitate; }
            set { _localitate = value; }
        }

        public string Tara
        {
            get { return _tara; }
            set { _tara = value; }
        }

        public string Telefon
        {
            get { return _telefon; }
            set { _telefon = value; }
        }

        public string Email
        {
            get { return _email; }
            set { _email = value; }
        }

        /// <summary>
        /// A null stored value reads as "", but Equals and GetHashCode use the raw field, so a null
        /// transport and an empty one read the same yet are not equal.
        /// </summary>
        public string Transport
        {
            get => _transport ?? "";
            set { _transport = value; }
        }

        public Boolean Deleted { get; set; }

        /// <summary>
        /// Compares the buyer link with object.Equals, which uses Cumparator's value equality. Two
        /// delegates pointing at separate but field-equal buyers therefore compare equal.
        /// CiEliberat and Deleted are not compared.
        /// </summary>
        protected bool Equals(Delegat other)
        {
            return _id == other._id && Equals(_cumparator, other._cumparator) && string.Equals(_nume, other._nume) && string.Equals(_cnp, other._cnp) && string.Equals(_ciserie, other._ciserie) && string.Equals(_cinumar, other._cinumar) && string.Equals(_adresa, other._adresa) && string.Equals(_localitate, other._localitate) && string.Equals(_tara, other._tara) && string.Equals(_telefon, other._telefon) && string.Equals(_email, other._email) && string.Equals(_transport, other._transport);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // An exact type match is required, so derived types never equal a plain Delegat.
            if (obj.GetType() != GetType()) return false;
            return Equals((Delegat)obj);
        }

        /// <summary>
        /// Follows Equals: the buyer contributes its own field-based hash, and null references add
        /// 0 at their step of the 397 chain. Editing the linked buyer's name, for example, changes
        /// this value, so a delegate stored in a hash set must keep its buyer unchanged.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = _id;
                hashCode = (hashCode * 397) ^ (_cumparator != null ? _cumparator.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (_nume != null ? _nume.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (_cnp != null ? _cnp.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (_ciserie != null ? _ciserie.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (_cinumar != null ? _cinumar.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (_adresa != null ? _adresa.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (_localitate != null ? _localitate.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (_tara != null ? _tara.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (_telefon != null ? _telefon.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (_email != null ? _email.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (_transport != null ? _transport.GetHashCode() : 0);
                return hashCode;
            }
        }

        /// <summary>
        /// Copies only the name, ID-card series, number and issuer, and transport. The id, buyer
        /// link, CNP, address and contacts are kept. Transport is read through its getter, so a
        /// null source value arrives here as "".
        /// </summary>
        public void GetDataFromSaga(Delegat sagaDelegat) {
            Nume = sagaDelegat.Nume;
            CiSerie = sagaDelegat.CiSerie;
            CiNumar = sagaDelegat.CiNumar;
            CiEliberat = sagaDelegat.CiEliberat;
            Transport = sagaDelegat.Transport;
        }
    }
}
