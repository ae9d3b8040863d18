/*
 * Data-free event that MemGameStore emits after a matched pair that is not the last.
 */
using StoryPlayerFlux;

namespace StoryPlayer{
	public class MemScoreChanged : IFluxEvent {
	}
	
}
