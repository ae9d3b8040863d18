/*
 * Turns the countries array under result.countries of a JSON response into Country objects, each
 * with an ID, a name and an SMS flag. Countries sort by name.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using SimpleJSON;
using UnityEngine;

namespace PeldaNor
{
    public class Country : IComparable<Country>
    {
        public int CountryID { get; private set; }
        public string Name { get; private set; }
        public bool SMS { get; private set; }

		public Country(int id, string name, bool sms = false)
        {
            CountryID = id;
            Name = name;
            SMS = sms;
        }

        /// <summary>
        /// The comparison ignores case and uses the invariant culture, so "chad" and "Chad" compare
        /// as equal.
        /// </summary>
        public int CompareTo(Country other)
        {
            return string.Compare(Name, other.Name, true, System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    public class CountryParser : IParse<System.Collections.Generic.List<Country>>
    {
        #region IParse implementation

        public string Json { get; private set; }

        public System.Collections.Generic.List<Country> Result { get; private set;}

        /// <summary>
        /// Keeps the raw JSON and the parsed list on the parser. Each call replaces Result with a
        /// new list in the order of the response.
        /// </summary>
        public System.Collections.Generic.List<Country> Parse (string json)
        {
            Json = json;
            JSONNode jn = JSON.Parse (json);
			JSONNode countries = jn["result"]["countries"];

            Result = new List<Country>();

            foreach (JSONNode countryInfo in countries.Children)
            {
				Result.Add (new Country(countryInfo ["id"].AsInt, countryInfo ["name"].Value, countryInfo ["sms"].AsBool));
            }

            this.Log ("Finished loading JSON");

			return Result;
        }
        #endregion
    }
}
