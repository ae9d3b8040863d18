/*
 * Holds a language code and a country code, parsed from or formatted as "language-COUNTRY", with
 * value equality over both parts.
 */
using System;

namespace PeldaNor
{
    public delegate void LocaleUpdate(Locale newLocale);

    public class Locale
    {
        public string LanguageCode
        {
            get;
            private set;
        }

        public string CountryCode
        {
            get; 
            private set;
        }

        /// <summary>
        /// Expects a hyphen: "en-US" gives "en" and "us". A string without one throws
        /// IndexOutOfRangeException, and null throws NullReferenceException.
        /// </summary>
        public Locale(string localeStr)
        {
            LanguageCode = localeStr.Split('-')[0];
            CountryCode = localeStr.Split('-')[1].ToLower();
        }

        public Locale(string languageCode, string countryCode)
        {
            LanguageCode = languageCode;
            CountryCode = countryCode;
        }

        public void SetLanguageCode(string languageCode)
        {
            LanguageCode = languageCode;
        }

        public void SetCountryCode(string countryCode)
        {
            CountryCode = countryCode;
        }

        public override string ToString()
        {
            // The country is upper-cased only on output, so "en-US" round-trips.
            return string.Format("{0}-{1}", LanguageCode, CountryCode.ToUpper());
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            Locale locale = obj as Locale;
            if ((Object)locale == null)
            {
                return false;
            }

            // Comparison is case-sensitive. The two-argument constructor and the setters keep the
            // case they are given, so "US" does not equal a parsed "us".
            return (LanguageCode == locale.LanguageCode) && (CountryCode == locale.CountryCode);
        }

        public override int GetHashCode()
        {
            return LanguageCode.GetHashCode() + CountryCode.GetHashCode();
        }

    }
}
