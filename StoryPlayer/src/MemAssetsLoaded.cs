/*
 * Data-free event that MemGameStore emits from LoadAssets; MemBoardRenderer builds the board when
 * it arrives.
 */
using StoryPlayerFlux;

namespace StoryPlayer{
	public class MemAssetsLoaded : IFluxEvent {
	}
}
