/*
 * Data-free event that MemGameStore emits after the last pair unlocks; MemBoardRenderer then plays
 * the victory clip.
 */
using StoryPlayerFlux;

namespace StoryPlayer{
	public class MemGameEnded : IFluxEvent {
	}
	
}
