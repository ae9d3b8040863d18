/*
 * Builds the registration request body as a JSON string by hand. ToJson joins the terms and adds
 * the surprises that DBManager holds under id -1. It nests the child avatar name and those
 * surprises inside a one-element child_avatars array.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PeldaNor
{
    /// <summary>
    /// Only the id and accepted flag are sent for each term.
    /// </summary>
    public class UserTermsCond
    {
        public string id;
        public bool accepted;
    }
    
    public class UserRegister
    {

        public string pincode;
        public string AvatarName;
        public string password;
        public string gender;
        public List<UserTermsCond> terms_conds;
        public string email;
        public string ChildAvatarName;
        public string country;
        public long date_of_birth;
        public List<string> UnlockedSurprises;

        public string ToJson()
        {
            string transString = "";

            // Items are separated by ", " and the last one gets a trailing space instead. For
            // example, two terms give {"id": "a","accepted": true}, {"id": "b","accepted": false}
            // . bool.ToString is lowered to true or false for JSON.
            for( int i =0; i<terms_conds.Count; i++)
            {
                if ( i<terms_conds.Count-1)
                {
                   transString +="{\"id\": \"" + terms_conds[i].id + "\",\"accepted\": " + terms_conds[i].accepted.ToString().ToLower()+"}, ";
                }
                else
                {
                    transString += "{\"id\": \"" + terms_conds[i].id + "\",\"accepted\": " + terms_conds[i].accepted.ToString().ToLower() + "} ";
                }
                    
                    
            }


            string unlockedString = "" ;
             List<int>  surpriseList = UnitySingleton<DBManager>.Instance.GetSurprises(-1);
                        

            // Without surprises the field is left out. Otherwise the ids are written as strings,
            // so [3, 7] becomes [ {"id": "3"},{"id": "7"} ].
            if( surpriseList !=null && surpriseList.Count>0)
            {
                unlockedString = ", \"unlocked_surprises\": [ ";

                for(int s=0; s<surpriseList.Count-1; s++)
                {
                    unlockedString =unlockedString + "{\"id\": \"" + surpriseList[s] + "\"}," ;
                }

                unlockedString = unlockedString + "{\"id\": \"" + surpriseList[surpriseList.Count-1]+ "\"} ]" ;
            }

          
            // Values are concatenated by hand; string fields are escaped so quotes, backslashes
            // and line breaks stay inside their JSON strings.
            transString = "{\"pincode\": \"" +
            Esc(pincode) + "\",\"avatar\": {\"name\": \"" +
            Esc(AvatarName) + "\" },\"password\": \"" + 
            Esc(password) + "\",\"gender\": \"" +
            Esc(gender) + "\",\"terms_conds\": [" + transString + "],\"email\": \""+
            Esc(email) + "\",\"child_avatars\": [{\"name\": \"" +
            Esc(ChildAvatarName) + "\" "+unlockedString+" }],\"country\": \"" +
            Esc(country) + "\",\"date_of_birth\": " + 
            date_of_birth 
            +"}";
           return transString;
        }

        /// <summary>
        /// Escapes backslashes first so the backslashes it adds for quotes and control characters
        /// are not doubled. Null stays null, which concatenation writes as an empty string.
        /// </summary>
        private static string Esc(string s)
        {
            if (s == null) return s;
            return s.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "\\r").Replace("\t", "\\t");
        }
    }
}
