/*
 * Serializable country list with lookups between a country's Id and its Iso code. Each lookup
 * returns string.Empty when no country matches.
 */
using System.Collections.Generic;

namespace PeldaNor
{
    [System.Serializable]
    public class ContentCountry
    {
        public string Id {get;set;}
        public string Name {get;set;}
        public bool Sms {get;set;}
        public string Iso {get;set;}
    }

    [System.Serializable]
    public class ContentCountries
    {
        public List<ContentCountry> Countries { get; set; }

        /// <summary>
        /// Tries an exact Id match first, then compares Iso with the lowercased code, so "NO" finds
        /// a country whose Iso is "no".
        /// </summary>
        public string GetCountryCode(string code)
        {
            var country = this.Countries.Find(x => x.Id.CompareTo(code) == 0);

            if (country == null)
            {
                country = this.Countries.Find(x => x.Iso.CompareTo(code.ToLower()) == 0);
            }

            if (country == null)
            {
                return string.Empty;
            }

            return country.Iso;
        }

        public string GetCountryCodeById(string id)
        {
            var country = this.Countries.Find(x => x.Id == id);

            if (country == null)
            {
                return string.Empty;
            }

            return country.Iso;
        }

        /// <summary>
        /// Unlike GetCountryCode, this compares Iso exactly, with no lowercasing.
        /// </summary>
        public string GetCountryIdByCode(string code)
        {
            var country = this.Countries.Find(x => x.Iso == code);
            if(country == null)
            {
                return string.Empty;
            }

            return country.Id;
        }
    }
}
