/// <summary>
/// Lifecycle stages of a minigame; an unset value reads as None.
/// </summary>
public enum MiniGameState
{
    None,
    Initializing,
    Ready,
    Playing,
    Closed
}
