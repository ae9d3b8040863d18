/*
 * One family tab. Initialize stores the family and its manager, colors the circle with the family
 * color, and loads the family logo, showing the image only once loading calls back. Click asks the
 * manager to select this tab, and SetActive switches the animator state and the circle color.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor
{
    public class TabButton : MonoBehaviour
    {
        public RawImage CollectionImage;
        public Image ColorCircle;
        public Animator Animator;

        private TabManager TabManager;
        private Color SelectedColor;
        private Color IdleColor;

        public SurpriseFamily Family { get; private set; }

        public void Initialize(SurpriseFamily family, TabManager tManager)
        {
            if (family == null) return;

            CollectionImage.enabled = false;
            Family = family;
            TabManager = tManager;
            IdleColor = ColorCircle.color = Family.GetColor();
            // Multiplying a Color by 1.1 scales every channel, alpha included, so a red of 0.5
            // becomes 0.55.
            SelectedColor = IdleColor * 1.1f;
            ImageHelper.LoadIntoRawImage(image: CollectionImage, imageUrl: family.logo, noPhotoPlaceholder: null,
                textMessage: null, callback: () =>
                {
                    CollectionImage.enabled = true;
                });
        }

        public void Click()
        {
            TabManager.SetActive(this);
        }

        public void SetActive(bool value)
        {
            Animator.SetBool("Selected", value);

            if (value)
            {
                ColorCircle.color = SelectedColor;
            }
            else
            {
                ColorCircle.color = IdleColor;
            }
        }
    }
}
