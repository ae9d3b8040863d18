// Stand-in for UnityEngine.Handheld: device calls that do nothing here (vibration and movies are counted/logged).
namespace UnityEngine
{
    public enum FullScreenMovieControlMode { Full = 0, Minimal = 1, CancelOnInput = 2, Hidden = 3 }

    public partial class Handheld
    {
        public static int vibrateCount { get; private set; }
        public static string lastMovie { get; private set; }

        public static void Vibrate() { vibrateCount++; }

        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode)
        {
            lastMovie = path;
            Debug.Log("Handheld.PlayFullScreenMovie: " + path);
            return true;
        }
    }
}
