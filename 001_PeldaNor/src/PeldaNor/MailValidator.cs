/*
 * Checks email and phone formats by regular expression; null input returns false instead of
 * throwing.
 */
using System;
using System.Text.RegularExpressions;

namespace PeldaNor
{
    public class MailValidator
    {
        private const string MATCH_EMAIL_PATTERN = @"^([a-zA-Z0-9_\-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\.)+))([a-zA-Z]{1,4}|[0-9]{1,3})(\]?)$";
        /// <summary>
        /// Accepts nine to fifteen digits or plus signs in any position: "+123456789" passes,
        /// "12345" fails.
        /// </summary>
        private const string MATCH_PHONE_PATTER = @"^[0-9\+]{9,15}$";

        public static bool IsEmail(string email)
        {
            return (email != null) && Regex.IsMatch(email, MATCH_EMAIL_PATTERN);
        }

        public static bool IsPhone(string phoneNumber)
        {
            return (!String.IsNullOrEmpty(phoneNumber)) && Regex.IsMatch(phoneNumber, MATCH_PHONE_PATTER);
        }
    }
}
