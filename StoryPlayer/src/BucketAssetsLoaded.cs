/*
 * Data-free event that BucketGameStore emits once LoadAssets has copied every parameter.
 */
using StoryPlayerFlux;

namespace StoryPlayer{
	public class BucketAssetsLoaded : IFluxEvent {
	}
}
