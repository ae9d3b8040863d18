/*
 * On each catalog section change, loads the new section's background image into a sprite and shows
 * it. A section without a background fades out the current one and deactivates it after a short
 * delay. Every other event is ignored.
 */
using System.Collections;
using System.Collections.Generic;
using Flux;
using PeldaNor.Flux;
using UnityEngine;
using UnityEngine.Events;

namespace PeldaNor
{
    public class NewHomeCatalogSectionBackgroundRenderer : MonoBehaviour, IFluxStoreObserver {
        
        // width refers to width of printable content. Height refers to a derived height
        public SpriteRenderer SectionBackgroundRenderer;
        public GameObject root;
        public Animator animator;
        
        public float SectionBackgroundRendererWorldSize = 9.930909f; 
        public float SectionBackgroundRendererRatio = 1.777995f; 

        void Start()
        {
            CatalogStore.Instance.RegisterObserver(this);
        }

        void OnDestroy()
        {
            CatalogStore.Instance.UnregisterObserver(this);
        }

        public void Refresh(IFluxEvent refreshEvent)
        {

            if (!(refreshEvent is CatalogSectionChanged))
            {
                return;
            }

            CatalogSection current = CatalogStore.Instance.currentSection;
            
            // Captured so that the load callback applies the texture only if the current section
            // still uses this URL. Loads that finish after a further section change are dropped.
            var loadingURL = current.backgroundImageURL;
            if (current.backgroundImageURL != null)
            {
                ImageHelper.LoadImage(gameObject, current.backgroundImageURL, null,
                    texture2D =>
                    {
                        if (CatalogStore.Instance.currentSection.backgroundImageURL == loadingURL)
                        {
                            SetTexture(texture2D);
                            root.SetActive(true);
                            // The same "Hidden" trigger fires on both show and hide, so the
                            // animator toggles between states.
                            animator.SetTrigger("Hidden");
                        }
                    }, 
                    () =>
                    {
    
                    }
                );
            }
            else
            {
                if (root.activeSelf)
                {
                    animator.SetTrigger("Hidden");
                    // Deactivation waits one second so the hide animation can play, and happens
                    // only when the root is active.
                    StartCoroutine(DeactiveDelayed(root, 1.0f));
                }
            }
        }

        private IEnumerator DeactiveDelayed(GameObject go, float delay)
        {
            yield return new WaitForSeconds(delay);
            go.SetActive(false);
        }

        private void SetTexture(Texture2D texture)
        {
            // Pixels per unit equal texture width divided by world size, so the sprite always
            // spans SectionBackgroundRendererWorldSize units in width. For example, 1986 px /
            // 9.930909 ≈ 200 px per unit, giving a width of about 9.93 units, with the height
            // following the image's aspect.
            float worldTextureWidth = texture.width / SectionBackgroundRendererWorldSize;
            
            SectionBackgroundRenderer.sprite = Sprite.Create(texture, new Rect(0,0,texture.width,texture.height), new Vector2(0.5f, 0.5f), worldTextureWidth, 0, SpriteMeshType.FullRect);
        }
    }
}
