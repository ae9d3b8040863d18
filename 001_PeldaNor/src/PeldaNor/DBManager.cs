/*
 * Keeps the app's data in one SQLite file through a small reflection mapper: each row class
 * becomes a table named after the class, with one column per public read-write property and its
 * [PrimaryKey] property as the key. The public methods for settings, users, children, catalogs,
 * surprises and cached files go through Save, Get, Select, Delete or Execute, which share one
 * connection opened on first use. Save, Get, Select and Delete create a row class's table the
 * first time they touch it. Save replaces the whole row that has the same key, so callers write
 * complete rows.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Data.Sqlite;
using SimpleSQL;
using UnityEngine;

namespace PeldaNor
{
    /// <summary>
    /// The app's local database (SQLite file under the persistent data path): settings, the user
    /// and children, the saved catalog and the surprises. Each table is a row class whose
    /// [PrimaryKey] property is its key; every statement takes its values as parameters.
    /// </summary>
    public partial class DBManager : UnitySingleton<DBManager>
    {
        /// <summary>
        /// Joined to Application.persistentDataPath when the connection first opens; another name
        /// would start a new, empty database file.
        /// </summary>
        private const string DatabaseFile = "PeldaNor.db";

        /// <summary>
        /// Opened lazily by Connection and shared by every command; disposed and set to null in
        /// OnDestroy.
        /// </summary>
        private SqliteConnection _Connection;
        /// <summary>
        /// Row types whose CREATE TABLE has already been issued by Table&lt;T&gt;, so each type
        /// pays for it once.
        /// </summary>
        private readonly HashSet<Type> _Tables = new HashSet<Type>();

        #region Rows

        /// <summary>
        /// The last catalog the server sent for a locale.
        /// </summary>
        public class DBCatalog
        {
            /// <summary>
            /// Keyed by the locale's string form, so saving a catalog for the same locale replaces
            /// the previous json.
            /// </summary>
            [PrimaryKey]
            public string locale { get; set; }

            public string json { get; set; }
        }

        /// <summary>
        /// One surprise unlocked by a user or child.
        /// </summary>
        public class DBSurprise
        {
            /// <summary>
            /// Built as "ownerID:surpriseID" in AddSurprise, so unlocking the same surprise twice
            /// overwrites one row instead of adding a duplicate.
            /// </summary>
            [PrimaryKey]
            public string Key { get; set; }

            public int OwnerID { get; set; }

            public int SurpriseID { get; set; }
        }

        #endregion

        #region Settings

        /// <summary>
        /// Null when no row has that key; the typed overloads below return their default in that
        /// case.
        /// </summary>
        public Setting GetSetting(string key)
        {
            return Get<Setting>(key);
        }

        public string GetSetting(string key, string defaultValue)
        {
            var setting = GetSetting(key);
            return setting == null ? defaultValue : setting.Value;
        }

        /// <summary>
        /// Parsed with the invariant culture, matching AddSetting(int); a stored "abc" or "12.5"
        /// gives defaultValue rather than an error.
        /// </summary>
        public int GetSetting(string key, int defaultValue)
        {
            int value;
            var setting = GetSetting(key);
            return setting != null && int.TryParse(setting.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        /// <summary>
        /// Reads what bool.ToString writes ("True"/"False") and also "1" or "0"; anything else,
        /// such as "yes", returns defaultValue.
        /// </summary>
        public bool GetSetting(string key, bool defaultValue)
        {
            var setting = GetSetting(key);
            if (setting == null)
                return defaultValue;

            bool value;
            if (bool.TryParse(setting.Value, out value))
                return value;
            return setting.Value == "1" ? true : setting.Value == "0" ? false : defaultValue;
        }

        public void AddSetting(string key, string value)
        {
            // UpdatedDate holds UTC ticks; a second AddSetting for the same key overwrites both
            // the value and the date.
            Save(new Setting { Key = key, Value = value, UpdatedDate = DateTime.UtcNow.Ticks });
        }

        public void AddSetting(string key, int value)
        {
            AddSetting(key, value.ToString(CultureInfo.InvariantCulture));
        }

        public void AddSetting(string key, bool value)
        {
            // Stored as "True" or "False", which the bool GetSetting reads back through
            // bool.TryParse.
            AddSetting(key, value.ToString());
        }

        #endregion

        #region Users and children

        /// <summary>
        /// The stored account with that email, with the children stored on this device.
        /// </summary>
        public User GetUser(string email)
        {
            // Only the first row with that email is used; no match gives null.
            var row = Select<UserTable>("email = @p0", email).FirstOrDefault();
            if (row == null)
                return null;

            // A null filter reads every ChildTable row stored on the device, and all of them are
            // passed to User.CreateUser.
            return User.CreateUser(row, Select<ChildTable>(null));
        }

        public void UpdateUser(User user)
        {
            // Null users and guests are never stored.
            if (user == null || user.IsGuest)
                return;

            int countryID;
            // A CountryID that is not numeric, such as "US", leaves countryID at 0; the raw string
            // is still kept in CountryCode.
            int.TryParse(user.CountryID, out countryID);
            // The old row is read only to carry LastChild over, because Save replaces the whole
            // row and LastChild is not taken from user.
            var old = Get<UserTable>(user.UserID);
            Save(new UserTable
            {
                UserID = user.UserID,
                firstname = user.FirstName,
                lastname = user.LastName,
                date_of_birth = user.Birthday,
                email = user.Email,
                Password = user.Password,
                gender = user.Gender,
                pincode = user.Pincode,
                countryID = countryID,
                CountryCode = user.CountryID,
                Token = user.Token,
                locale = user.Locale != null ? user.Locale.ToString() : null,
                AvatarName = user.Avatar.Name,
                AvatarImage = user.Avatar.ImgPortrait,
                AvatarWink = user.Avatar.ImgWink,
                AvatarSleep = user.Avatar.ImgSleep,
                LastChild = old != null ? old.LastChild : 0,
                MaxChildTime = user.MaxChildTime
            });
        }

        /// <summary>
        /// Changes one column in place and leaves the rest of the row as it is; nothing changes
        /// when no row has that UserID. Execute does not create tables, so UserTable must already
        /// exist.
        /// </summary>
        public void UpdateMaxChildTime(User user)
        {
            Execute("UPDATE UserTable SET MaxChildTime = @p0 WHERE UserID = @p1", user.MaxChildTime, user.UserID);
        }

        public void UpdateChild(Child child)
        {
            // Replaces the stored row for this child as a whole; UseDefaultSettings is kept as 1
            // or 0.
            Save(new ChildTable
            {
                ChildID = child.ChildID,
                name = child.Avatar.Name,
                date_of_birth = child.Birthday,
                gender = child.Gender,
                use_generic_settings = child.UseDefaultSettings ? 1 : 0,
                one_eye_image = child.Avatar.ImgWink,
                eye_closed_image = child.Avatar.ImgSleep,
                image = child.Avatar.ImgPortrait
            });
        }

        public void RemoveChild(Child child)
        {
            // Deletes by the table's [PrimaryKey] column, with ChildID as its value.
            Delete<ChildTable>(child.ChildID);
        }

        #endregion

        #region Catalog

        /// <summary>
        /// The saved catalog for the user's locale, or null when none was saved.
        /// </summary>
        public DBCatalog GetDBCatalog(User user)
        {
            // Uses the same Locale.ToString() form that UpdateLocalCatalog stores.
            return Get<DBCatalog>(user.Locale.ToString());
        }

        public void UpdateLocalCatalog(Catalog catalog, string json)
        {
            Save(new DBCatalog { locale = catalog.Locale.ToString(), json = json });
        }

        #endregion

        #region Surprises

        public List<int> GetSurprises(int ownerID)
        {
            return Select<DBSurprise>("OwnerID = @p0", ownerID).Select(s => s.SurpriseID).ToList();
        }

        public void AddSurprise(int ownerID, int surpriseID)
        {
            Save(new DBSurprise { Key = ownerID + ":" + surpriseID, OwnerID = ownerID, SurpriseID = surpriseID });
        }

        public DBSupCatalog GetSupCatalog(string countryID)
        {
            return Get<DBSupCatalog>(countryID);
        }

        public void UpdateSupCatalog(string countryID, string json)
        {
            Save(new DBSupCatalog { CountryID = countryID, Json = json });
        }

        /// <summary>
        /// Every write is stored when it is made, so nothing waits here.
        /// </summary>
        public void FlushRequests()
        {
        }

        #endregion

        #region Cached files

        public Cache.CachedFile GetCachedFile(string url)
        {
            // Cached files are keyed by url; CacheManager treats a null row, or a row whose file
            // is gone, as not cached.
            return Get<Cache.CachedFile>(url);
        }

        public void AddCachedFile(Cache.CachedFile file)
        {
            // Saving a url that is already listed replaces its row, so a re-download updates the
            // filename, size and dates.
            Save(file);
        }

        #endregion

        #region Table access

        private SqliteConnection Connection
        {
            get
            {
                if (_Connection == null)
                {
                    string path = Path.Combine(Application.persistentDataPath, DatabaseFile);
                    // Pooling is off, so disposing the connection closes the database file.
                    _Connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Pooling = false }.ToString());
                    _Connection.Open();
                }
                return _Connection;
            }
        }

        /// <summary>
        /// Runs when the singleton's object is destroyed; setting the field to null lets a later
        /// access reopen the connection.
        /// </summary>
        private void OnDestroy()
        {
            if (_Connection != null)
            {
                _Connection.Dispose();
                _Connection = null;
            }
        }

        private static PropertyInfo[] Columns(Type type)
        {
            // Only public instance properties with both a getter and a setter become columns; the
            // same list drives CREATE TABLE, INSERT and reading rows back.
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.CanWrite).ToArray();
        }

        private static PropertyInfo Key(Type type)
        {
            // Takes the first column marked [PrimaryKey], inherited markers included; a row class
            // without one throws as soon as its table is used.
            var key = Columns(type).FirstOrDefault(p => p.IsDefined(typeof(PrimaryKeyAttribute), true));
            if (key == null)
                throw new Exception("Table " + type.Name + " has no [PrimaryKey]");
            return key;
        }

        private static string ColumnType(Type type)
        {
            // string maps to TEXT, float and double to REAL, and every other type to INTEGER.
            if (type == typeof(string)) return "TEXT";
            if (type == typeof(float) || type == typeof(double)) return "REAL";
            return "INTEGER";
        }

        private SqliteCommand Command(string sql, params object[] values)
        {
            var command = Connection.CreateCommand();
            command.CommandText = sql;
            // Values bind by position to @p0, @p1 and so on; null is bound as DBNull and stored as
            // SQL NULL.
            for (int i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            return command;
        }

        private void Execute(string sql, params object[] values)
        {
            using (var command = Command(sql, values))
                command.ExecuteNonQuery();
        }

        /// <summary>
        /// Creates the row class's table on its first use.
        /// </summary>
        private string Table<T>()
        {
            var type = typeof(T);
            // HashSet.Add is true only the first time for a type, and IF NOT EXISTS leaves a table
            // already in the file untouched. Properties added to a row class later are therefore
            // not added to an existing table.
            if (_Tables.Add(type))
            {
                var key = Key(type);
                // For DBSurprise this gives "Key TEXT PRIMARY KEY, OwnerID INTEGER, SurpriseID
                // INTEGER", in property order.
                var columns = Columns(type).Select(p => p.Name + " " + ColumnType(p.PropertyType) + (p == key ? " PRIMARY KEY" : ""));
                Execute("CREATE TABLE IF NOT EXISTS " + type.Name + " (" + string.Join(", ", columns) + ")");
            }
            return type.Name;
        }

        private void Save<T>(T row)
        {
            string table = Table<T>();
            var columns = Columns(typeof(T));
            // For DBCatalog this builds "INSERT OR REPLACE INTO DBCatalog (locale, json) VALUES
            // (@p0, @p1)"; the replace removes any row with the same key first, so unset
            // properties are written as well.
            string sql = "INSERT OR REPLACE INTO " + table + " (" + string.Join(", ", columns.Select(c => c.Name)) + ") VALUES ("
                         + string.Join(", ", columns.Select((c, i) => "@p" + i)) + ")";
            Execute(sql, columns.Select(c => c.GetValue(row)).ToArray());
        }

        private void Delete<T>(object key)
        {
            Execute("DELETE FROM " + Table<T>() + " WHERE " + Key(typeof(T)).Name + " = @p0", key);
        }

        private T Get<T>(object key) where T : new()
        {
            // Returns default(T), null for these row classes, when no row matches.
            return Select<T>(Key(typeof(T)).Name + " = @p0", key).FirstOrDefault();
        }

        private List<T> Select<T>(string where, params object[] values) where T : new()
        {
            // where is raw SQL placed after WHERE; its placeholders must be @p0, @p1 and so on, in
            // the order of values.
            string sql = "SELECT * FROM " + Table<T>() + (where != null ? " WHERE " + where : "");
            var rows = new List<T>();
            var columns = Columns(typeof(T));
            using (var command = Command(sql, values))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var row = new T();
                    foreach (var c in columns)
                    {
                        object value = reader[c.Name];
                        // NULL columns are skipped, leaving the property at the value new T() gave
                        // it.
                        if (value == DBNull.Value)
                            continue;
                        var target = Nullable.GetUnderlyingType(c.PropertyType) ?? c.PropertyType;
                        // SQLite hands integers back as long and text as string, so each value is
                        // converted to the property's type, with Nullable<> unwrapped; a stored 7
                        // read as long becomes int 7 for OwnerID.
                        c.SetValue(row, Convert.ChangeType(value, target, CultureInfo.InvariantCulture));
                    }
                    rows.Add(row);
                }
            }
            return rows;
        }

        #endregion
    }
}
