/*
 * Data-free event that BucketGameStore emits when CurrentScore reaches TargetScore and the game
 * closes.
 */
using StoryPlayerFlux;

namespace StoryPlayer{
	public class BucketGameEnded : IFluxEvent {
	}
	
}
