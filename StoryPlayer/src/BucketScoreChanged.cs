/*
 * Data-free event that BucketGameStore emits after a catch that leaves the score below
 * TargetScore.
 */
using StoryPlayerFlux;

namespace StoryPlayer{
	public class BucketScoreChanged : IFluxEvent {
	}
	
}
