using System.Text.RegularExpressions;

namespace PeldaNor
{
    /// <summary>
    /// Avatar image set built from the portrait URL; the sleep and wink images use the next two
    /// numbers.
    /// </summary>
    public class AvatarInfo
    {
        public int AvatarID { get; private set; }        
        
        public string AvatarPortrait { get; private set; }
        
        public string AvatarSleep { get; private set; }        
        
        public string AvatarWink { get; private set; }
        
        
        public AvatarInfo(int avatarID, string portrait)
        {
            AvatarID = avatarID;
            
            // Takes the digits right before ".png"; with no match int.Parse fails on an empty
            // string and throws.
            var regex = new Regex(@"\d+(\.png)");
            var match = regex.Match(portrait);
            
            var value = match.Value.Replace(".png", "");            
            int imgID = int.Parse(value);
            
            AvatarPortrait = portrait;
            // Replaces the number before ".png", e.g. "a/12.png" gives sleep "a/13.png" and
            // wink "a/14.png"; the same digits elsewhere in the URL stay as they are.
            AvatarSleep = portrait.Remove(match.Index, match.Length).Insert(match.Index, match.Value.Replace(imgID.ToString(), (imgID + 1).ToString()));
            AvatarWink = portrait.Remove(match.Index, match.Length).Insert(match.Index, match.Value.Replace(imgID.ToString(), (imgID + 2).ToString()));
            
         }
        
    
    }
}
