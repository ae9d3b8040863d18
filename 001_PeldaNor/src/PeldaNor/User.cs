/*
 * Holds the signed-in or guest account in memory and keeps the local database in step with it.
 * Factories build a user from a server reply, from stored user and child rows, as the lazily made
 * shared guest, or from fixed sample values. The two CreateUser factories and the UpdateUser,
 * UpdateMaxChildTime and UpdateChildren methods write through DBManager. Every factory takes the
 * Locale from the device, and CountryID follows locale changes only for guests.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace PeldaNor
{
	public class User
	{
		/// <summary>
		/// Filled by the CultureInfo property on first read and never cleared in this class, so
		/// later SetLanguageCode or SetLocale calls leave the first culture in place.
		/// </summary>
		private CultureInfo m_CultureInfo		= null;
		private static User m_Default			= null;


        public int UserID { get; private set; }
        public string CountryID { get; set; }
        public int Birthday { get; private set; }
        public Avatar Avatar { get; private set; }
        public string FirstName { get; private set; }
        public string LastName { get; private set; }
        public string Password { get; private set; }
        public string Email { get; private set; }
        public string Pincode { get; private set; }
        public string Gender { get; private set; }
        public string Token { get; private set; }
        public bool IsGuest { get; private set; }
        public int MaxChildTime { get; private set; }
        public Dictionary<int, Child> Children { get; private set; }
        public Locale Locale { get; private set; }
        public bool AllowNotifications { get; private set; }

        public CultureInfo CultureInfo
        {
	        get
	        {
		        if ( m_CultureInfo == null )
		        {
			        m_CultureInfo = GetCultureinfo( Locale.LanguageCode );
		        }
		     
		        return m_CultureInfo;
	        }
		}

        public string CurrentCountryCode
        {
	        get
	        {
		        // A guest follows the device's current country, while a registered user keeps the
		        // country from their profile.
		        if ( IsGuest )
		        {
			        return DeviceUtils.GetCountryCode();
		        }
		        else
		        {
			        return CountryID;
		        }
	        }
        }

        public string GetLanguageCode
        {
	        get
	        {
		        return DeviceUtils.GetLanguageCode();
	        }
        }

        /// <summary>
        /// Without dbStore the token changes only in memory; pass true to persist the whole user
        /// through DBManager.
        /// </summary>
        public void SetToken( string token, bool dbStore = false )
        {
            Token = token;
            if (dbStore)
            {
                UnitySingleton<DBManager>.Instance.UpdateUser(this);
            }
        }

		/// <summary>
		/// The locale's country always changes; CountryID follows only for a guest, since a
		/// registered user's CountryID comes from the profile.
		/// </summary>
		public void SetCountryCode( string countryCode )
		{
			Locale.SetCountryCode( countryCode );
			if ( IsGuest )
			{
                CountryID = countryCode;
			}
		}

		public void SetLanguageCode( string languageCode )
		{
			// Changes the locale's language in place, as SetCountryCode changes its country.
			Locale.SetLanguageCode( languageCode );
		}

		public void SetLocale( Locale locale )
		{
			Locale = locale;
			if ( IsGuest )
			{
                CountryID = Locale.CountryCode;
			}
		}

        /// <summary>
        /// Notifications count as allowed when any of the four flags is set; only the in-memory
        /// value changes here.
        /// </summary>
        public void UpdateNotifications(UserNotifications uNotifications)
        {
            if (uNotifications.email_notification_enable || uNotifications.mk_educational_contents || uNotifications.mk_events || uNotifications.mk_promotions)
                AllowNotifications = true;
            else
                AllowNotifications = false;
        }

        /// <summary>
        /// Private so users come only from the factories; starts with an empty child map and a
        /// blank avatar that the factories fill or replace.
        /// </summary>
        private User()
		{
            Children = new Dictionary<int, Child>();
			Avatar = new Avatar();
		}

		/// <summary>
		/// Builds a registered user from a server reply and saves it. Returns null for null input.
		/// UserID is int.Parse of avatar_settings.id, so an empty or non-numeric id throws.
		/// Children start empty.
		/// </summary>
		public static User CreateUser( UserInfo uInfo )
		{
            if (uInfo == null)
            {
                return null;
            }
            
            User tempUser = new User();

			tempUser.IsGuest = false;
            tempUser.UserID = int.Parse(uInfo.avatar_settings.id);
			tempUser.CountryID = uInfo.country;
			tempUser.Birthday = uInfo.date_of_birth;
			tempUser.Email = uInfo.email;
			tempUser.FirstName = uInfo.firstname;
			tempUser.LastName = uInfo.lastname;
			tempUser.Pincode = uInfo.pincode;
			tempUser.Gender = uInfo.gender;
            if (string.IsNullOrEmpty(tempUser.Gender))
            {
                tempUser.Gender = "M";
            }
			tempUser.Token = uInfo.token;
            tempUser.Password = uInfo.password;
            tempUser.MaxChildTime = uInfo.maxchildtime;

			tempUser.Avatar.Name = uInfo.avatar_settings.name;
			tempUser.Avatar.ImgPortrait = uInfo.avatar_settings.image;
			tempUser.Avatar.ImgWink = uInfo.avatar_settings.one_eye_image;
			tempUser.Avatar.ImgSleep = uInfo.avatar_settings.eye_closed_image;

			var language = DeviceUtils.GetLanguageCode();
			var country = DeviceUtils.GetCountryCode();

			// The locale comes from the device settings, not from the reply's country field.
			tempUser.Locale = new Locale( language, country );

            UnitySingleton<DBManager>.Instance.UpdateUser(tempUser);

			return tempUser;
		}

		/// <summary>
		/// Rebuilds a user from its stored row and child rows, then writes it back. The integer
		/// countryID becomes its decimal string, so 39 becomes "39". Returns null for a null row; a
		/// null child list leaves Children empty.
		/// </summary>
		public static User CreateUser( UserTable uTable, List<ChildTable> cList )
		{
			if ( uTable == null ) 
            {
				return null;
			}

			User tempUser = new User();

			tempUser.IsGuest = false;
            tempUser.UserID = uTable.UserID;
			tempUser.CountryID = uTable.countryID.ToString();
			tempUser.Birthday = uTable.date_of_birth;
			tempUser.Email = uTable.email;
			tempUser.FirstName = uTable.firstname;
			tempUser.LastName = uTable.lastname;
			tempUser.Pincode = uTable.pincode;
			tempUser.Gender = uTable.gender;
			if ( string.IsNullOrEmpty( tempUser.Gender ) )
			{
				tempUser.Gender = "M";
			}
			tempUser.Token = uTable.Token;
            tempUser.Password = uTable.Password;

			var language = DeviceUtils.GetLanguageCode();
			var country = DeviceUtils.GetCountryCode();

			tempUser.Locale = new Locale( language, country );
			tempUser.MaxChildTime = uTable.MaxChildTime;
			tempUser.Avatar.Name = uTable.AvatarName;
			tempUser.Avatar.ImgPortrait = uTable.AvatarImage;
			tempUser.Avatar.ImgWink = uTable.AvatarWink;
			tempUser.Avatar.ImgSleep = uTable.AvatarSleep;
            
            if( cList != null)
            {
                for (int i = 0; i < cList.Count; i++)
                {
                    // Each Child gets this user as its parent; two rows with the same ChildID make
                    // Dictionary.Add throw ArgumentException.
                    Child newChild = new Child(cList[i], tempUser);
                    tempUser.Children.Add(newChild.ChildID, newChild);
                }
            }

            UnitySingleton<DBManager>.Instance.UpdateUser(tempUser);

            return tempUser;
		}

		/// <summary>
		/// Refreshes profile fields from a server reply. Email is not taken from the reply. Token
		/// and password are overwritten only when the reply carries a non-empty value, so a reply
		/// without them keeps the stored ones. ignoreAvatar keeps the current avatar name and
		/// images.
		/// </summary>
		public void UpdateUser( UserInfo uInfo, bool ignoreAvatar = false )
		{
			CountryID = uInfo.country;
			Birthday = uInfo.date_of_birth;
			FirstName = uInfo.firstname;
			LastName = uInfo.lastname;
			Pincode = uInfo.pincode;
			Gender = uInfo.gender;
            AllowNotifications = uInfo.allowNotif;

            if ( !string.IsNullOrEmpty( uInfo.token ) )
            {
                Token = uInfo.token;
            }

            if (!string.IsNullOrEmpty(uInfo.password))
            {
                Password = uInfo.password;
            }

            if ( !ignoreAvatar )
			{
				Avatar.Name = uInfo.avatar_settings.name;
				Avatar.ImgPortrait = uInfo.avatar_settings.image;
				Avatar.ImgWink = uInfo.avatar_settings.one_eye_image;
				Avatar.ImgSleep = uInfo.avatar_settings.eye_closed_image;
			}

            UnitySingleton<DBManager>.Instance.UpdateUser(this);
		}

		/// <summary>
		/// Applies edits from a local form: the name goes into FirstName only, LastName is left as
		/// it is, and countryID is stored as its string form. The user is then saved.
		/// </summary>
		public void UpdateUser( string name, string email, int countryID, string gender, int birthday, bool notifications )
		{
            CountryID = countryID.ToString();
			Birthday = birthday;
			Email = email;
			FirstName = name;
			Gender = gender;
            AllowNotifications = notifications;
                        
			UnitySingleton<DBManager>.Instance.UpdateUser( this );
		}

		public void UpdateMaxChildTime( int time )
		{
			MaxChildTime = time;
            UnitySingleton<DBManager>.Instance.UpdateMaxChildTime(this);
		}

		/// <summary>
		/// Replaces Children with the server list, keyed by int.Parse of each item's id.
		/// tempChildren is the same dictionary as the old Children, so each matched child is
		/// removed from it. Whatever remains afterwards is deleted from the database. Example: old
		/// {1,2} and server [2,3] give {2 updated, 3 created}, and 1 is removed.
		/// </summary>
		public void UpdateChildren( AvatarSettings aSettings )
		{
            if (Children == null)
            {
                Children = new Dictionary<int, Child>();
            }
            
            Dictionary<int, Child> tempChildren = Children;
            Dictionary<int, Child> newChildren = new Dictionary<int, Child>();
			for ( int i = 0; i < aSettings.avatars_settings.Count; i++ )
			{
                int id = int.Parse(aSettings.avatars_settings[i].id);
                Child child;
				if ( tempChildren.ContainsKey( id ) )
				{
                    child = tempChildren[id];
					child.UpdateChild( aSettings.avatars_settings[i] );
                    newChildren.Add(id, child);
					// Removing here leaves only the vanished children in tempChildren. If an id is
					// repeated in the list, it falls to the else branch and Add throws
					// ArgumentException.
					tempChildren.Remove( id );
				}
				else
				{
                    child = new Child( aSettings.avatars_settings[i], this );
					newChildren.Add( id, child );
				}
                UnitySingleton<DBManager>.Instance.UpdateChild(child);
			}
            
            Children = newChildren;

			if ( tempChildren.Count > 0 )
			{
                Debug.Log("Removing child on UpdateChildren " + aSettings.avatars_settings.Count);
                foreach ( KeyValuePair<int, Child> removeChild in tempChildren)
				{
					UnitySingleton<DBManager>.Instance.RemoveChild( removeChild.Value );
				}
			}
		}

		/// <summary>
		/// Tries a culture named code-code first, so "de" gives "de-de". If that constructor
		/// throws, it takes the first specific culture whose name contains the code anywhere, and
		/// it falls back to the current culture when none match.
		/// </summary>
		private CultureInfo GetCultureinfo( string code )
		{
			try
			{
				return new CultureInfo( code + "-" + code );
			}
			catch
			{
			}

			CultureInfo[] cul = CultureInfo.GetCultures( CultureTypes.SpecificCultures );
			foreach ( CultureInfo ci in cul )
			{
				if ( ci.Name.Contains( code ) )
				{
					return ci;
				}
			}

			return CultureInfo.CurrentCulture;
		}

        /// <summary>
        /// Returns the child with the smallest id by scanning all keys. With no children, the final
        /// lookup uses int.MaxValue and throws KeyNotFoundException.
        /// </summary>
        public Child GetFirstChild()
        {
            int firstChild = int.MaxValue;

            foreach (KeyValuePair<int, Child> entry in Children)
            {
                if(entry.Key < firstChild)
                {
                    firstChild = entry.Key;
                }
            }

            return Children[firstChild];
        }

		/// <summary>
		/// Shared guest user, built once on first access and then returned on every read.
		/// </summary>
		public static User Default
		{
			get
			{
				if ( m_Default == null )
				{
					m_Default = CreateDefault();
				}

				return m_Default;
			}
		}

		/// <summary>
		/// The guest has UserID -1, the bundled guest portrait, and the device's locale and
		/// country. The shared Child.Default is stored under key -1, and SetParent links that child
		/// back to this user.
		/// </summary>
		private static User CreateDefault()
		{
			User tempUser = new User();

			tempUser.IsGuest = true;

			Avatar avatar = new Avatar();
			avatar.ImgPortrait = AppConfig.GetBundledImageFullURL( "/Avatar/guest.png" );
			tempUser.Avatar = avatar;

			var language = DeviceUtils.GetLanguageCode();
			var country = DeviceUtils.GetCountryCode();

			tempUser.Locale = new Locale( language, country );

            tempUser.CountryID = country;

            tempUser.UserID = -1;
			tempUser.Children.Add( -1, Child.Default );
			Child.Default.SetParent( tempUser );

			return tempUser;
		}

		/// <summary>
		/// Builds a registered user filled with fixed sample values and two sample children keyed
		/// by their ids; unlike CreateUser, it makes no DBManager call.
		/// </summary>
		public static User CreateDummy()
		{
			User tempUser = new User();

			tempUser.IsGuest = false;
			tempUser.Email = "dummy.user@mail.example";
			tempUser.Gender = "M";
			tempUser.Birthday = 884041200;
			tempUser.CountryID = "526151";
			tempUser.Pincode = "1234";
			tempUser.FirstName = "Sam";
			tempUser.UserID = 30390847;
			tempUser.Password = "PASSWORD_HASH_PLACEHOLDER";
            
            Avatar avatar = new Avatar();
			avatar.ImgPortrait = "http://api.service.example/img/0/0/64550.png/1.0";
			avatar.ImgSleep = "http://api.service.example/img/0/0/64551.png/1.0";
			avatar.ImgWink = "http://api.service.example/img/0/0/64552.png/1.0";
			avatar.Name = "Dumbo";
			tempUser.Avatar = avatar;

			var language = DeviceUtils.GetLanguageCode();
			var country = DeviceUtils.GetCountryCode();

			tempUser.Locale = new Locale( language, country );

            tempUser.Children.Add(286644, Child.CreateDummy(286644, "child 1", "F", -1, "http://api.service.example/img/0/0/27466202.png/1.0",
                "http://api.service.example/img/0/0/27466204.png/1.0", "http://api.service.example/img/0/0/27466203.png/1.0", tempUser));
			tempUser.Children.Add(292441, Child.CreateDummy(292441, "child 2", "M", -1, "http://api.service.example/img/0/0/64442.png/1.0",
				"http://api.service.example/img/0/0/64444.png/1.0", "http://api.service.example/img/0/0/64443.png/1.0", tempUser));

			return tempUser;
		}

        public override string ToString()
        {
			return string.Format("[User] {0} {1}", Locale, UserID);
        }
	}
}
