// Stand-in for UnityEngine.AssetBundle (story player part): the generic sub-asset load the story's bundle manager calls.
namespace UnityEngine
{
    public partial class AssetBundle
    {
        public AssetBundleRequest LoadAssetWithSubAssetsAsync<T>(string name) { return LoadAssetAsync(name, typeof(T)); }
    }
}
