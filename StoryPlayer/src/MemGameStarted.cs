/*
 * Data-free marker event named for the memory game's start.
 */
using StoryPlayerFlux;

namespace StoryPlayer{
	public class MemGameStarted : IFluxEvent {
	}
		
}
