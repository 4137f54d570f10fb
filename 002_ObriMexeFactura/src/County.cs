/*
 * Defines a county record tied to a country, and a static table of 42 counties that each link to
 * the first entry of the country list. Reading CountyList rebuilds the whole table and calls
 * Country.CountryList once per county, so every read yields fresh objects and each county holds
 * its own Country instance. Ids come from a counter bumped after each insert, so they follow
 * insertion order and an entry's Id is its list index plus one.
 */
using System;
using System.Collections.Generic;

namespace ObriMex.eFactura
{
    [Serializable]
    public class County
    {
        public County()
        {
        }
        /// <summary>
        /// Converts the bool flag to the short 1 or 0 that Visible stores; country is kept as
        /// given, with no null check.
        /// </summary>
        public County(int id, string name, string prefix, Country country, bool visible = true)
        {
            this.Id = id;
            this.Name = name;
            this.Prefix = prefix;
            this.Country = country;
            this.Visible = (short)(visible ? 1 : 0);
        }

        public virtual int Id { get; set; }
        public virtual string Name { get; set; }
        public virtual string Prefix { get; set; }
        /// <summary>
        /// Links to the owning country; the static table always fills it with a Country whose Id is
        /// 1.
        /// </summary>
        public virtual Country Country { get; set; }
        /// <summary>
        /// Defaults to 1, so objects made with the parameterless constructor start out visible.
        /// </summary>
        public virtual short Visible { get; set; } = 1;



        /// <summary>
        /// Builds a new list on every get, so callers that change an entry or the list do not
        /// affect later reads; cache the result if it is read often.
        /// </summary>
        public static List<County> CountyList
        {
            get
            {
                //populate counties
                List<County> counties = new List<County>();
                // Ids are assigned by position, so inserting a county anywhere but the end
                // renumbers every county after it and changes Ids that other data may refer to.
                int counter = 1;

                //adding counties
                counties.Add(new County(counter, "Alba", "AB", Country.CountryList[0]));
                counter++;
                counties.Add(new County(counter, "Arad", "AR", Country.CountryList[0]));
                counter++;
                counties.Add(new County(counter, "Arges", "AG", Country.CountryList[0]));
                counter++;
                counties.Add(new County(counter, "Bacau", "BC", Country.CountryList[0]));
                counter++;
                counties.Add(new County(counter, "Bihor", "BH", Country.CountryList[0]));
                counter++;
                counties.Add(new County(counter, "Bistrita Nasaud", "BN", Country.CountryList[0]));
                counter++;
                counties.Add(new County(counter, "Botosani", "BT", Country.CountryList[0]));
                counter++;
                counties.Add(new County(counter, "Braila", "BR", Country.CountryList[0]));
                counter++;
                counties.Add(new County(counter, "Brasov", "BV", Country.CountryList[0]));
                counter++;
                // Bucuresti gets Id 10 and is the only entry with a one-letter prefix, so code
                // that assumes two-character prefixes must allow for it.
                counties.Add(new County(counter, "Bucuresti", "B", Country.CountryList[0]));
                counter++;
                counties.Add(new County(counter, "Buzau", "BZ", Country.CountryList[0]));
                counter++;
                counties.Add(new County(counter, "Calarasi", "CL", Country.CountryList[0]));
                counter++;
                counties.Add(new County(counter, "Caras Severin", "CS", Country.CountryList[0]));
                counter++;
                counties.Add(new County(counter, "Cluj", "CJ", Country.CountryList[0]));
                counter++;
                counties.Add(new County(counter, "Constanta", "CT", Country.CountryList[0]));
                counter++;
                counties.Add(new County(counter, "Covasna", "CV", Country.CountryList[0]));
                counter++;
                counties.Add(new County(counter, "Dambovita", "DB", Country.CountryList[0]));
                counter++;
                counties.Add(new County(counter, "Dolj", "DJ", Country.CountryList[0]));
                counter++;
                counties.Add(new County(counter, "Galati", "GL", Country.CountryList[0]));
                counter++;
                counties.Add(new County(counter, "Giurgiu", "GR", Country.CountryList[0]));
                counter++;
                counties.Add(new County(counter, "Gorj", "GJ", Country.CountryList[0]));
                counter++;
                counties.Add(new County(counter, "Harghita", "HR", Country.CountryList[0]));
                counter++;
                counties.Add(new County(counter, "Hunedoara", "HD", Country.CountryList[0]));
                counter++;
                counties.Add(new County(counter, "Ialomita", "IL", Country.CountryList[0]));
                counter++;
                counties.Add(new County(counter, "Iasi", "IS", Country.CountryList[0]));
                counter++;
                // Ilfov follows Iasi, so the counter is 26 here; the alphabetical order is what
                // fixes each Id.
                counties.Add(new County(counter, "Ilfov", "IF", Country.CountryList[0]));
                counter++;
                counties.Add(new County(counter, "Maramures", "MM", Country.CountryList[0]));
                counter++;
                counties.Add(new County(counter, "Mehedinti", "MH", Country.CountryList[0]));
                counter++;
                counties.Add(new County(counter, "Mures", "MS", Country.CountryList[0]));
                counter++;
                counties.Add(new County(counter, "Neamt", "NT", Country.CountryList[0]));
                counter++;
                counties.Add(new County(counter, "Olt", "OT", Country.CountryList[0]));
                counter++;
                counties.Add(new County(counter, "Prahova", "PH", Country.CountryList[0]));
                counter++;
                counties.Add(new County(counter, "Salaj", "SJ", Country.CountryList[0]));
                counter++;
                counties.Add(new County(counter, "Satu Mare", "SM", Country.CountryList[0]));
                counter++;
                counties.Add(new County(counter, "Sibiu", "SB", Country.CountryList[0]));
                counter++;
                counties.Add(new County(counter, "Suceava", "SV", Country.CountryList[0]));
                counter++;
                counties.Add(new County(counter, "Teleorman", "TR", Country.CountryList[0]));
                counter++;
                counties.Add(new County(counter, "Timis", "TM", Country.CountryList[0]));
                counter++;
                counties.Add(new County(counter, "Tulcea", "TL", Country.CountryList[0]));
                counter++;
                counties.Add(new County(counter, "Valcea", "VL", Country.CountryList[0]));
                counter++;
                counties.Add(new County(counter, "Vaslui", "VS", Country.CountryList[0]));
                counter++;
                // Vrancea is the 42nd add, so the highest Id is 42 and the list holds 42 counties.
                counties.Add(new County(counter, "Vrancea", "VN", Country.CountryList[0]));
                counter++;

                //and return it
                return counties;
            }
        }
    }
}
