using FluxUnity;

namespace StoryPlayer.Arkanoid
{
	#region Actions
	/// <summary>
	/// Dispatched by the ball when it falls below the paddle.
	/// </summary>
	public class AK_LOST_BALL : IFluxAction
	{
	}

	public class AK_BLOCK_DESTROYED : IFluxAction
	{
	}

	/// <summary>
	/// Dispatched by the table once its last block is gone.
	/// </summary>
	public class AK_BLOCKS_CLEARED : IFluxAction
	{
	}

	public class AK_GENERATED_BLOCKS : IFluxAction
	{
		public int NumBlocks;
	}

	public class AK_PADDLE_DRAG : IFluxAction
	{
	}

	/// <summary>
	/// Dispatched when the paddle picks a falling power-up.
	/// </summary>
	public class MG_PICK_POWERUP : IFluxAction
	{
		public PowerUpType Type;
	}
	#endregion
}
