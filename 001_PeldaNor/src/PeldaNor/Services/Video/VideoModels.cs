/*
 * A ScriptableObject asset, created from the editor's asset menu, that holds a list of named video
 * categories, each paired with a RenderTexture.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PeldaNor.Services.Video
{
    [CreateAssetMenu(fileName = "New Video Categories", menuName = "Planet/Categories", order = 10)]
    public class CategoriesScriptable : ScriptableObject
    {
        public List<VideoCategories> VideoCategories;
    }

    [System.Serializable]
    public class VideoCategories
    {
        public string Name;
        public RenderTexture RenderTexture;
    }
}
