/*
 * Keeps the AspectRatioFitter on this object matched to the width-to-height ratio of the sprite on
 * the Image beside it. It runs once at Start and, because of ExecuteInEditMode, every editor frame
 * while not playing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor {
    [ExecuteInEditMode]
	public class AutoAspectRatioFitter : MonoBehaviour
	{
	    // Start is called before the first frame update
	    void Start()
	    {
	        UpdateRatio();
	    }

	    // Update is called once per frame
	    void Update()
	    {
	        // In play mode only Start sets the ratio, and the per-frame refresh applies only while
	        // editing.
	        if (Application.isPlaying)
	        {
	            return;
	        }

	        UpdateRatio();
	    }

	    private void UpdateRatio()
	    {
	        Image image = GetComponent<Image>();
	        if (image != null && image.sprite != null)
	        {
	            Vector2 spriteSize = image.sprite.textureRect.size;

	            // A 200 by 100 texture rect gives a ratio of 2.
	            float ratio = spriteSize.x / spriteSize.y;

	            AspectRatioFitter aspectRatioFitter = GetComponent<AspectRatioFitter>();
	            if (aspectRatioFitter != null)
	            {
	                aspectRatioFitter.aspectRatio = ratio;
	            }
	        }
	    }
	}
}
