using System;
using System.Collections.Generic;
using UnityEngine;

namespace PeldaNor
{
    [CreateAssetMenu, Serializable]
    public class StoryMakersLocalSurpriseDatabase : ScriptableObject, ISerializationCallbackReceiver
    {
        [SerializeField] StoryMakersLocalSurprise[] Surprises;
        public int TotalNumberOfSurprises => Surprises.Length;

        [NonSerialized]public List<SurpriseItem> SurpriseItems;
        
        public Sprite LoadSurpriseImageWithImageURL(string surpriseImageURL)
        {
            // Matches on ImageURL, which is not serialized and so exists only after
            // OnAfterDeserialize has run.
            return IEnumerableExtensions.Find(Surprises, surprise => surprise.ImageURL.Equals(surpriseImageURL)).Image;
        }
        
        #region ISerializationCallbackReceiver
        
        public void OnBeforeSerialize()
        {

        }
        
        public void OnAfterDeserialize()
        {
            SurpriseItems = new List<SurpriseItem>();
            const int idOffset = 9999;
            int i = 0;
            foreach (StoryMakersLocalSurprise surprise in Surprises)
            {
                surprise.ImageURL = "local://" + surprise.ID;
                SurpriseItem surpriseItem = new SurpriseItem();
                surpriseItem.title = surprise.ID;
                surpriseItem.image = surprise.ImageURL;
                // Ids count up from idOffset by position: the third surprise gets 9999 + 2 =
                // 10001.
                surpriseItem.id = idOffset + i;
                SurpriseItems.Add(surpriseItem);
                i++;
            }
        }
        #endregion
    }
}
