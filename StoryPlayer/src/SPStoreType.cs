/*
 * Identifies the stores; StoryCustomizationStore uses StoryCustomization, value 0, as its Flux
 * store ID.
 */
namespace StoryPlayer
{
	public enum SPStoreType
    {
		StoryCustomization,
        StoryNavigation,
		DrawingActivity,
		Arkanoid,
		BucketGame,
		JigsawGame,
		MemoryGame,
		Onboarding,
		QuizGame,
		SlideGame,
		WhacGame,
	}
}
