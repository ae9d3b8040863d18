namespace Forge.Unity.IxraDor
{
    /// <summary>
    /// Every clip the AudioManager plays; a clip's name is the value's name.
    /// </summary>
    public enum AudioClipEnum
    {
        AMBIENT_LOADING,
        AMBIENT_WATER,
        BUTTON_CAMERA_PRESS,
        BUTTON_CLICK,
        EFFECTS_BUBBLES,
        FIREWORKS,
        KidsMini_FishDie,
        KidsMini_FishGrab,
        MUSIC_BACKGROUND,
        NEW_TARGET,
        RADAR_POINT,
        RESULT_KO,
        RESULT_OK,
        STAR_GAINED,
        STAR_INCREASING,
        WIN_FANFARE
    }
}
