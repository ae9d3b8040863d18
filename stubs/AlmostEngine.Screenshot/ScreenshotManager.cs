// Stand-in for AlmostEngine.Screenshot (Ultimate Screenshot Creator): captures the (unrendered, blank) game view into a texture and exports it as PNG.
using System;
using System.IO;
using UnityEngine;

namespace AlmostEngine.Screenshot
{
    [Serializable]
    public partial class ScreenshotResolution
    {
        public Texture2D m_Texture;
    }

    public partial class ScreenshotManager : MonoBehaviour
    {
        public ScreenshotResolution m_GameViewResolution = new ScreenshotResolution();

        /// <summary>Where ExportAllToFiles writes: Screenshots under the app's data folder.</summary>
        public string ExportFolder { get { return Path.Combine(Application.persistentDataPath, "Screenshots"); } }

        /// <summary>Captures the game view at screen size; nothing is rendered, so the picture is black.</summary>
        public void UpdateAll()
        {
            m_GameViewResolution.m_Texture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
        }

        /// <summary>Writes the last capture as a PNG file named by the time.</summary>
        public void ExportAllToFiles()
        {
            if (m_GameViewResolution.m_Texture == null)
                UpdateAll();
            Directory.CreateDirectory(ExportFolder);
            string path = Path.Combine(ExportFolder, "Screenshot_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".png");
            File.WriteAllBytes(path, m_GameViewResolution.m_Texture.EncodeToPNG());
        }
    }
}
