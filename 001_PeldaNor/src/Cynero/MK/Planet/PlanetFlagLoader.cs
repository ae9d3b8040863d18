using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Cynero.MK.Planet
{
    /// <summary>
    /// Flag and question images: local flags from the scene's list (else Resources/Planet/Flags),
    /// remote images downloaded once into a shared cache. A remote name without a scheme is a file
    /// under StreamingAssets.
    /// </summary>
    public class PlanetFlagLoader : MonoBehaviour
    {
        private const string LOCAL_FLAGS_FOLDER = "Planet/Flags/";

        [SerializeField] private List<Sprite> m_LocalFlags = new List<Sprite>();

        private static PlanetFlagLoader s_Instance;
        private static readonly Dictionary<string, Sprite> s_RemoteImages = new Dictionary<string, Sprite>();
        private static readonly HashSet<string> s_Loading = new HashSet<string>();

        private void Awake()
        {
            s_Instance = this;
        }

        private void OnDestroy()
        {
            if (s_Instance == this)
            {
                // Downloads stop with their loader, so they may start again on the next one.
                s_Instance = null;
                s_Loading.Clear();
            }
        }

        /// <summary>
        /// Starts the download unless the image is cached or already loading. Empty names are ignored.
        /// </summary>
        public static void LoadRemoteImage(string image)
        {
            if (string.IsNullOrEmpty(image) || s_RemoteImages.ContainsKey(image) || s_Loading.Contains(image))
            {
                return;
            }

            if (s_Instance == null)
            {
                s_Instance = new GameObject(typeof(PlanetFlagLoader).Name).AddComponent<PlanetFlagLoader>();
            }
            s_Loading.Add(image);
            s_Instance.StartCoroutine(s_Instance.Download(image));
        }

        /// <summary>
        /// Null until the image has been downloaded.
        /// </summary>
        public static Sprite GetImageSprite(string image)
        {
            Sprite sprite;
            if (!string.IsNullOrEmpty(image) && s_RemoteImages.TryGetValue(image, out sprite))
            {
                return sprite;
            }
            return null;
        }

        public Sprite GetFlagLocalSprite(string flag)
        {
            var sprite = m_LocalFlags.Find(s => s != null && s.name == flag);
            if (sprite == null)
            {
                sprite = Resources.Load<Sprite>(LOCAL_FLAGS_FOLDER + flag);
            }
            return sprite;
        }

        /// <summary>
        /// A failed download is logged and forgotten, so a later question may try it again.
        /// </summary>
        private IEnumerator Download(string image)
        {
            string url = image.Contains("://") ? image : "file://" + Path.Combine(Application.streamingAssetsPath, image);
            var www = new WWW(url);
            yield return www;

            s_Loading.Remove(image);
            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.LogError("Planet image failed to load: " + url + " " + www.error);
                yield break;
            }

            var texture = www.texture;
            s_RemoteImages[image] = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }
    }
}
