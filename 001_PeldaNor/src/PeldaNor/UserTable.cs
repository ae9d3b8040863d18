/*
 * Defines the row shape of the user table for SimpleSQL, with UserID as the primary key.
 * User.CreateUser(UserTable, ...) copies these columns into a User, turning the integer countryID
 * into a string and reading MaxChildTime and the avatar columns.
 */
namespace PeldaNor
{
    public class UserTable
    {
        [SimpleSQL.PrimaryKey]
        public int UserID { get; set; }
        public string firstname { get; set; }
        public string lastname { get; set; }
        public int date_of_birth { get; set; }
        public string email { get; set; }
        public string Password { get; set; }
        public string gender { get; set; }
        public string pincode { get; set; }
        public int countryID { get; set; }
        public string CountryCode { get; set; }
        public string Token { get; set; }
        public string locale { get; set; }
        public string AvatarName { get; set; }
        public string AvatarImage { get; set; }
        public string AvatarWink { get; set; }
        public string AvatarSleep { get; set; }
        public int LastChild { get; set; }
        public int MaxChildTime { get; set; }
    }
}
