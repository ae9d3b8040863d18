/*
 * Turns a JSON response into AvatarInfo objects, one per child of result.avatars, each built from
 * its avatar_id and thumb fields.
 */
using SimpleJSON;
using System.Collections.Generic;

namespace PeldaNor
{
    public class AvatarParser : IParse<List<AvatarInfo>>
    {
        public string Json { get; private set; }
        public List<AvatarInfo> Result { get; private set; }
        
        public List<AvatarInfo> Parse(string json)
        {
            Json = json;
            
            var jsonNode = JSON.Parse(json);
            
            var avatarsNode = jsonNode["result"]["avatars"];

            // Result is replaced on each call and Json keeps the last input, so both reflect only
            // the latest Parse.
            Result = new List<AvatarInfo>();
            
            foreach (var answ in avatarsNode.Children)
            {
                Result.Add(new AvatarInfo(answ["avatar_id"].AsInt, 
                    answ["thumb"].Value));
            }
                
 
            return Result;
        }
    }
}
