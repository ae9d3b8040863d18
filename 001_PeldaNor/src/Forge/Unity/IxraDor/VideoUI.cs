/*
 * Video UI element exposing a public onVideoFinished callback and StopVideo.
 */
namespace Forge.Unity.IxraDor
{
    public class VideoUI : GenericUI
    {
        public System.Action onVideoFinished;
        public void StopVideo()
        {
        }
    }
}
