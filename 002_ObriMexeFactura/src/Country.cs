/*
 * Holds a country record with a short visibility flag, plus a static country table that is rebuilt
 * on each read. The table's single entry is Romania, with Id 1 at index 0.
 */
using System;
using System.Collections.Generic;

namespace ObriMex.eFactura
{
    [Serializable]
    public class Country
    {
        public Country()
        {
        }
        public Country(int id, string name, string prefix, bool visible = true)
        {
            this.Id = id;
            this.Name = name;
            this.Prefix = prefix;
            // Visible is a short, so true is stored as 1 and false as 0.
            this.Visible = (short)(visible ? 1 : 0);
        }

        public virtual int Id 
        { 
            get; set; 
        }
        public virtual string Name 
        { 
            get; set; 
        }
        public virtual string Prefix 
        { 
            get; set; 
        }
        public virtual short Visible 
        { 
            get; set; 
        } = 1;

        /// <summary>
        /// Each get returns a new list of new objects, so edits to a returned entry are lost on the
        /// next read.
        /// </summary>
        public static List<Country> CountryList
        {
            get
            {
                //populate country list
                List<Country> countries = new List<Country>();
                int counter = 1;

                countries.Add(new Country(counter, "Romania", "RO"));
                counter++;

                //and return it
                return countries;
            }
        }
    }
}
