// Stand-in for iPhoneSpeaker (native iOS audio-route plugin): no device here, the call only records that the speaker route was asked for.
public static partial class iPhoneSpeaker
{
    public static bool ForcedToSpeaker { get; private set; }

    public static void ForceToSpeaker()
    {
        ForcedToSpeaker = true;
    }
}
