using FluxUnity;

namespace StoryPlayer.Arkanoid
{
	#region Actions
	/// <summary>
	/// Sent when the ball falls past the paddle.
	/// </summary>
	public class AK_LOST_BALL : IFluxAction
	{
	}

	/// <summary>
	/// Sent when a block's health reaches zero.
	/// </summary>
	public class AK_BLOCK_DESTROYED : IFluxAction
	{
	}

	/// <summary>
	/// Sent when the last destructible block is gone.
	/// </summary>
	public class AK_BLOCKS_CLEARED : IFluxAction
	{
	}

	/// <summary>
	/// Sent once the table has laid out its blocks; NumBlocks counts the destructible ones.
	/// </summary>
	public class AK_GENERATED_BLOCKS : IFluxAction
	{
		public int NumBlocks;
	}

	/// <summary>
	/// Sent when the player drags the paddle.
	/// </summary>
	public class AK_PADDLE_DRAG : IFluxAction
	{
	}

	/// <summary>
	/// Sent when the paddle picks up a falling power-up of the given type.
	/// </summary>
	public class MG_PICK_POWERUP : IFluxAction
	{
		public PowerUpType Type;
	}
	#endregion
}
