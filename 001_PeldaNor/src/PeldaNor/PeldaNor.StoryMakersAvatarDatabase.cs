/*
 * Asset listing the selectable avatar images; after every deserialize it sets each image's Index
 * to its list position, so an Index can be used to look the image back up in Images.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PeldaNor
{
    [CreateAssetMenu]
    public class StoryMakersAvatarDatabase : ScriptableObject, ISerializationCallbackReceiver
    {
        public List<StoryMakerAvatarImage> Images;
        
        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {
            
        }

        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            int index = 0;
            foreach (StoryMakerAvatarImage image in Images)
            {
                image.Index = index++;
            }
        }
    }
}
