/*
 * One memory card UI element. It shows its back image while face down. A pointer click on a
 * face-down card flips it and reports it to the owning MemBoardRenderer, which may later call Hide
 * to turn it back.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace PeldaNor
{
    public class MemCard : MonoBehaviour, IPointerClickHandler
    {
        public Image BackImage;
        public Image FrontImage;

        public int ID { get; private set; }

        public bool HasFaceDown { get; private set; }

        MemBoardRenderer _Owner;
        void Start()
        {
            FrontImage.enabled = false;
            BackImage.enabled = true;
            HasFaceDown = true;
        }

        /// <summary>
        /// Must run before the card is clicked, since OnPointerClick reports to the _Owner set
        /// here. Both cards of a pair receive the same id.
        /// </summary>
        public void Initialize(Sprite backSprite, Sprite frontSprite, int id, MemBoardRenderer owner)
        {
            _Owner = owner;
            HasFaceDown = true;
            ID = id;
            BackImage.sprite = backSprite;
            FrontImage.sprite = frontSprite;
            FrontImage.enabled = false;
            BackImage.enabled = true;
        }

        public void OnPointerClick (PointerEventData eventData)
        {
            // Clicks on a face-up card are ignored, so a card is reported only once until it is
            // hidden again.
            if (HasFaceDown)
            {
                HasFaceDown = false;
                BackImage.enabled = false;
                FrontImage.enabled = true;
                _Owner.ProcessCard(this);
            }
        }

        public void Hide()
        {
            HasFaceDown = true;
            FrontImage.enabled = false;
            BackImage.enabled = true;
        }
    }
} // namespace
