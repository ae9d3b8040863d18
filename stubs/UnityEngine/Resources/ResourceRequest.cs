// Stand-in for UnityEngine.ResourceRequest: an already finished Resources.LoadAsync.
namespace UnityEngine
{
    public partial class ResourceRequest : AsyncOperation
    {
        readonly Object m_Asset;

        public ResourceRequest() { }

        /// <summary>
        /// Marked complete on construction, unlike Unity, where the load finishes later.
        /// </summary>
        internal ResourceRequest(Object asset)
        {
            m_Asset = asset;
            Complete();
        }

        public Object asset { get { return m_Asset; } }

        internal static AsyncOperation Completed()
        {
            return new ResourceRequest(null);
        }
    }
}
