/*
 * Switches on the background, logo and light objects that match a catalog section.
 * RenderCatalogSectionBackground hands the section to ActivateSection, which picks one branch from
 * the section's flags. A thematic channel loads its remote background image into a sprite and
 * rescales it once it has loaded, while the five built-in sections each enable a root object and a
 * logo object. The lights step then enables every object in the light array for games, video,
 * stories or drawings. Objects are only activated here; this class never deactivates them.
 */
using UnityEngine;

namespace PeldaNor
{
	public class BackgroundRenderer : MonoBehaviour
	{
		public GameObject homeSectionRoot;
		public GameObject videoSectionRoot;
		public GameObject drawingSectionRoot;
		public GameObject storySectionRoot;
		public GameObject gamesSectionRoot;

		public GameObject homeSectionLogo;
		public GameObject videoSectionLogo;

		public GameObject drawingSectionLogo;
		public GameObject storySectionLogo;
		public GameObject gamesSectionLogo;

		public Light backgroundLight;

		public GameObject[] storiesLights;
		public GameObject[] gamesLights;
		public GameObject[] paintingLights;
		public GameObject[] videosLights;

		public SpriteRenderer thematicChannelBackgroundImage;

		private void Start() {
		}

		public void RenderCatalogSectionBackground(CatalogSection section) {
			this.ActivateSection (section);
		}

		/// <summary>
		/// Scales the sprite on x and y so its height fills the orthographic camera view. For
		/// example, with orthographicSize 5 the view is 10 units tall, so a sprite whose bounds are
		/// 4 units high gets a factor of 2.5.
		/// </summary>
		private void ResizeThematicChannelBackgroundImage() {

			if(this.thematicChannelBackgroundImage.sprite == null) {
				return;
			}

			var bounds = this.thematicChannelBackgroundImage.bounds;
			var screenHeight = Camera.main.orthographicSize*2.0f;
			var factor = screenHeight / bounds.size.y;
			this.thematicChannelBackgroundImage.transform.localScale = new Vector3 (factor,factor,1.0f);
		}

		private void ActivateSection(CatalogSection section) {

			// Thematic channels are checked first, so a custom section never enables a root or
			// logo. With no background URL it shows nothing, but it still reaches the lights step.
			if (section.isThematicChannel) {
				if (section.backgroundImageURL != null) {

					this.thematicChannelBackgroundImage.gameObject.SetActive (true);

					// The resize runs in the load callback because the sprite is only assigned by
					// the load. The pivot (0.5, 1) anchors the image at its top centre.
					ImageHelper.LoadSprite(this.thematicChannelBackgroundImage,section.backgroundImageURL,() => {
						this.ResizeThematicChannelBackgroundImage();
					},null,null,SpriteMeshType.FullRect,new Vector2(0.5f,1.0f));
				}
			}
			else if(section.isHomeSection) {
				this.homeSectionRoot.SetActive(true);
				this.homeSectionLogo.SetActive(true);
			} else if(section.isVideoSection) {
				this.videoSectionRoot.SetActive(true);
				this.videoSectionLogo.SetActive(true);
			} else if(section.isDrawingSection) {
				this.drawingSectionRoot.SetActive(true);
				this.drawingSectionLogo.SetActive(true);
			} else if(section.isStoriesSection) {
				this.storySectionRoot.SetActive(true);
				this.storySectionLogo.SetActive(true);
			} else if(section.isGamesSection) {
				this.gamesSectionRoot.SetActive(true);
				this.gamesSectionLogo.SetActive(true);
			}
				
			this.ProcessSectionLights (section);
		}

		private void ProcessSectionLights(CatalogSection section) {

			var lights = this.lightsForSection (section);
			if(lights == null) {
				return;
			}

			for(var i = 0;i<lights.Length; i++) {
				lights[i].SetActive(true);
			}
		}

		/// <summary>
		/// Home and thematic sections fall through to null, which ProcessSectionLights treats as
		/// having no lights to enable.
		/// </summary>
		private GameObject[] lightsForSection(CatalogSection section) {

			if(section.isGamesSection) {
				return this.gamesLights;
			}

			if(section.isVideoSection) {
				return this.videosLights;
			}

			if(section.isStoriesSection) {
				return this.storiesLights;
			}

			if(section.isDrawingSection) {
				return this.paintingLights;
			}

			return null;
		}
	}
}
