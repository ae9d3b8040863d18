/// <summary>
/// Separates story content from game content; unset values default to Story.
/// </summary>
public enum HTMLContentType
{
    Story,
    Game
}
