/// <summary>
/// Four difficulty levels; an unset field holds Easy, value zero.
/// </summary>
public enum MinigameDifficulty
{
    Easy,
    Normal,
    Medium,
    Hard
}
