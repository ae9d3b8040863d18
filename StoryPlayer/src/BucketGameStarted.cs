/*
 * Data-free event that BucketGameStore emits from StartGame after GameState becomes Playing.
 */
using StoryPlayerFlux;

namespace StoryPlayer{
	public class BucketGameStarted : IFluxEvent {
	}
		
}
