/*
 * Models a child profile under a parent User: birthday, gender, an Avatar and a ChildProgress
 * loaded for it. Constructors build a child from nothing, from a server AvatarSettingItem or from
 * a local ChildTable row; the server path and UpdateChild also overwrite progress from the item
 * and save it. A lazily created guest child with ID -2 keeps gender, birthday and portrait in one
 * setting string. GetUpdateJson builds a JSON object string from given fields.
 */
using System;
using System.Collections.Generic;

namespace PeldaNor
{
    public class Child
    {
        const string S_GUESTCHILDKEY = "GuestChildData";
        
        public int ChildID { get; private set; }

        /// <summary>
        /// Value that Age passes to EpochConverter.FromUnixTime; constructors store -1 when no date
        /// is given.
        /// </summary>
        public int Birthday { get; set; }

        public string Gender { get; set; }

        public User Parent { get; private set; }

        public Avatar Avatar { get; private set; }

        public ChildProgress CurrentProgress { get; private set; }

        public ChildProgress AProgress { get { return CurrentProgress; } }
        
        public bool UseDefaultSettings { get; private set; }

        /// <summary>
        /// Needs a non-empty gender and an age of at least 1, so an unknown birthday (age -1) or a
        /// child under one year fails.
        /// </summary>
        public bool AreSexAndAgeDefined => !string.IsNullOrEmpty(Gender) && Age > 0;

        public int Age
        {
            get
            {
                if (Birthday < 0 )
                    return -1;
                
                var today = DateTime.Now;
                var dob = EpochConverter.FromUnixTime(Birthday);
                int age = today.Year - dob.Year;
                // Subtracts one when this year's birthday hasn't come yet: a year difference of 8
                // gives 7 when dob is later than today moved back 8 years.
                if (dob > today.AddYears(-age))
                    age--;

                return age;
            }
        }


        private static Child m_Default;

        /// <summary>
        /// Built on first read and then shared; CreateDefault fills it from the stored guest
        /// setting.
        /// </summary>
        public static Child Default
        {
            get
            {
                if (m_Default == null)
                    m_Default = CreateDefault();

                return m_Default;
            }
        }

        /// <summary>
        /// Bare child with only an ID and an empty Avatar, used by CreateDefault and CreateDummy.
        /// </summary>
        public Child(int childID)
        {
            ChildID = childID;
            Avatar = new Avatar();
            CurrentProgress = ChildProgress.Load(this);
        }

        /// <summary>
        /// New child with no ID yet: birthday -1, empty gender and images, and a localized default
        /// avatar name.
        /// </summary>
        public Child(User parent)
        {
            Parent = parent;
            Birthday = -1;
            Gender = "";
            Avatar = new Avatar();
            Avatar.Name = UnitySingleton<MKLanguageManager>.Instance.GetTextValue(
                "REGISTRATION_DEFAULT_CHILD_AVATAR_NAME");
            Avatar.ImgPortrait = "";
            Avatar.ImgSleep = "";
            Avatar.ImgWink = "";
            CurrentProgress = ChildProgress.Load(this);
        }

        /// <summary>
        /// asi.id must parse as an int or int.Parse throws. Progress is loaded, then overwritten
        /// with the item's drawings, avatars and stars, then saved.
        /// </summary>
        public Child(AvatarSettingItem asi, User parent)
        {
            Parent = parent;
            ChildID = int.Parse(asi.id);
            if (!string.IsNullOrEmpty(asi.date_of_birth))
                Birthday = int.Parse(asi.date_of_birth);
            else
                Birthday = -1;
            Gender = asi.gender;
            UseDefaultSettings = asi.use_generics_settings;
            Avatar = new Avatar();
            Avatar.Name = asi.name;
            Avatar.ImgSleep = asi.eye_closed_image;
            Avatar.ImgPortrait = asi.image;
            Avatar.ImgWink = asi.one_eye_image;
            
            // Load receives this child, so it runs after ID, birthday and avatar are set.
            CurrentProgress = ChildProgress.Load(this);
            
            CurrentProgress.OverrideDrawings(asi.unlocked_drawings);
            CurrentProgress.OverrideAvatars(asi.unlocked_avatars);
            CurrentProgress.OverrideStars(asi.stars);
            
            CurrentProgress.Save();
        }

        /// <summary>
        /// Builds from a local row; use_generic_settings of 1 means true, any other value false,
        /// and progress gets no server overrides.
        /// </summary>
        public Child(ChildTable cTable, User parent)
        {
            Parent = parent;
            ChildID = cTable.ChildID;
            Birthday = cTable.date_of_birth;
            Gender = cTable.gender;
            UseDefaultSettings = cTable.use_generic_settings == 1;
            Avatar = new Avatar();
            Avatar.Name = cTable.name;
            Avatar.ImgSleep = cTable.eye_closed_image;
            Avatar.ImgPortrait = cTable.image;
            Avatar.ImgWink = cTable.one_eye_image;
            
            CurrentProgress = ChildProgress.Load(this);
        }

        /// <summary>
        /// Updates in place from a server item, keeping ID, parent and the Avatar instance, then
        /// overrides and saves progress like the item constructor.
        /// </summary>
        public void UpdateChild(AvatarSettingItem asi)
        {
            if (!string.IsNullOrEmpty(asi.date_of_birth))
                Birthday = int.Parse(asi.date_of_birth);
            else
                Birthday = -1;
            Gender = asi.gender;
            UseDefaultSettings = asi.use_generics_settings;
            Avatar.Name = asi.name;
            Avatar.ImgSleep = asi.eye_closed_image;
            Avatar.ImgPortrait = asi.image;
            Avatar.ImgWink = asi.one_eye_image;
            
            CurrentProgress.OverrideDrawings(asi.unlocked_drawings);
            CurrentProgress.OverrideAvatars(asi.unlocked_avatars);
            CurrentProgress.OverrideStars(asi.stars);
            
            CurrentProgress.Save();
        }

        public void SetParent(User parent)
        {
            Parent = parent;
        }

        public void SetID(int newID)
        {
            ChildID = newID;
        }

        /// <summary>
        /// Concatenates the JSON by hand; name has its double quotes escaped. gender is added only
        /// when non-empty, date_of_birth only when birthday &gt; 0, each array only when non-null
        /// and non-empty; id is written as a string, stars as a number. Name Al, id 5, no gender,
        /// birthday -1, stars 3, drawings a and b, no avatars gives { "name": "Al", "id": "5",
        /// "stars": 3, "unlocked_drawings": ["a","b"] }.
        /// </summary>
        public static string GetUpdateJson(string name, string gender, int birthday, int avatar_id, int stars, 
            List<string> unlockedDrawings, List<int> unlockedAvatars )
        {
            var jsonUpdate = "{ ";
            
            jsonUpdate += "\"name\": \"" + name.Replace("\"", "\\\"") + "\", ";
            jsonUpdate += "\"id\": \"" + avatar_id + "\"";
            if (!string.IsNullOrEmpty(gender))
                jsonUpdate += ", \"gender\": \"" + gender + "\"";

            if (birthday > 0)
                jsonUpdate += ", \"date_of_birth\": " + birthday;

            jsonUpdate += ", \"stars\": " + stars;

            if (unlockedDrawings != null && unlockedDrawings.Count > 0)
            {
                jsonUpdate += ", \"unlocked_drawings\": [";
                for (int i = 0; i < unlockedDrawings.Count; i++)
                {
                    jsonUpdate += "\"" + unlockedDrawings[i] + "\"";
                    if (i < unlockedDrawings.Count - 1)
                        jsonUpdate += ",";
                }

                jsonUpdate += "]";
            }

            if (unlockedAvatars != null && unlockedAvatars.Count > 0)
            {
                jsonUpdate += ", \"unlocked_avatars\": [";
                for (int i = 0; i < unlockedAvatars.Count; i++)
                {
                    jsonUpdate += unlockedAvatars[i];
                    if (i < unlockedAvatars.Count - 1)
                        jsonUpdate += ",";
                }

                jsonUpdate += "]";
            }

            jsonUpdate += " }";

            return jsonUpdate;

        }

        /// <summary>
        /// When no guest setting is stored, the portrait falls back to the bundled guest image.
        /// </summary>
        private static Child CreateDefault()
        {
            var child = new Child(-2);

            var av = child.Avatar;
            av.Name = "Guest Child";

            if (!child.LoadDefaultChild())
            {
                av.ImgPortrait = AppConfig.GetBundledImageFullURL("/Avatar/guest.png");
            }

            return child;
        }
        
        /// <summary>
        /// Joins gender, birthday and portrait with ';', e.g. "f;-1;" for unknown birthday and no
        /// portrait; LoadDefaultChild splits them back in this order.
        /// </summary>
        public void SaveDefaultChild()
        {
            var val = Gender + ";" + Birthday + ";" + Avatar.ImgPortrait;
            DBManager.Instance.AddSetting(S_GUESTCHILDKEY, val);
        }

        /// <summary>
        /// Returns false and changes nothing when no setting exists. An unparsable birthday part
        /// leaves Birthday as is; an empty portrait part uses the bundled guest image.
        /// </summary>
        private bool LoadDefaultChild()
        {
            var default_child = DBManager.Instance.GetSetting(S_GUESTCHILDKEY);
            if (default_child != null)
            {
                var parts = default_child.Value.Split(';');
                
                Gender = parts[0];

                int birth;
                if (int.TryParse(parts[1], out birth))
                    Birthday = birth;

                if (string.IsNullOrEmpty(parts[2]))
                {
                    Avatar.ImgPortrait = AppConfig.GetBundledImageFullURL("/Avatar/guest.png");
                }
                else
                {
                    Avatar.ImgPortrait = parts[2];
                }
                
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds a child from given values; img, wink and sleep become the avatar's images.
        /// </summary>
        public static Child CreateDummy(int id, string name, string gender, int birthday, string img, string wink, string sleep, User parent)
        {
            var child = new Child(id)
            {
                Parent = parent,
                Gender = gender,
                Birthday = birthday
            };
            var av = new Avatar();
            av.Name = name;
            av.ImgPortrait = AppConfig.GetBundledImageFullURL("/Avatar/guest.png");
            child.Avatar = av;
            av.ImgPortrait = img;
            av.ImgWink = wink;
            av.ImgSleep = sleep;
            
            return child;
        }
    }
}
