/*
 * Marker events the Arkanoid store emits through EmitRefresh so its observing renderers can react;
 * only ArkanoidGameEnded carries data.
 */
using StoryPlayerFlux;

namespace StoryPlayer
{
	public class ArkanoidScoreChanged : IFluxEvent
	{
		public ArkanoidScoreChanged()
		{
		}
	}

	public class ArkanoidGameStarted : IFluxEvent
	{
		public ArkanoidGameStarted()
		{
		}
	}

	public class ArkanoidGameEnded : IFluxEvent
	{
		/// <summary>
		/// Set true when every block has been cleared, false when the last life is lost.
		/// </summary>
		public bool Victory;
		public ArkanoidGameEnded()
		{	
		}
	}

	public class ArkanoidAddNewBall : IFluxEvent
	{
		public ArkanoidAddNewBall()
		{	
		}
	}

	public class ArkanoidAssetsLoaded : IFluxEvent
	{
		public ArkanoidAssetsLoaded()
		{
		}
	}
}
