namespace StoryPlayer
{
	/// <summary>
	/// Marker for the parameters a story game page hands to its IGameAsset.
	/// </summary>
	public interface IGameParams
	{
	}
}
