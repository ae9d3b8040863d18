/*
 * A Flux store that records which onboarding steps are complete. Each onboarding action arriving
 * through the SPDispatcher sets its matching flag to true and emits OnBordingStateChanged to
 * observers. The flags have private setters and this class only ever sets them to true, so once a
 * step completes it stays complete. A repeated action emits the event again without changing any
 * state.
 */
using FluxUnity;

namespace StoryPlayer.OnBoarding
{
	public class OnBoardingStore : FluxBaseStore<OnBoardingStore>
	{
		public override int FluxStoreID { get { return 7; } }

		/// <summary>
		/// Renderers dispatch onboarding actions through this same dispatcher singleton, so their
		/// actions reach OnDispatch.
		/// </summary>
		public override IFluxDispatcher Dispatcher
		{
			get { return FluxDispatcher<SPDispatcher>.Instance; }
		}


		public bool JigsawPuzzleOnBoardCompleted { get; private set; }
		public bool SlidePuzzleOnBoardCompleted { get; private set; }

		public bool DrawingBrushOnBoardCompleted { get; private set; }
		public bool DrawingStrokeOnBoardCompleted { get; private set; }

		public bool ArkanoidOnBoardCompleted { get; private set; }
		public bool BucketOnBoardCompleted { get; private set; }

		public bool MemoryFirstOnBoardCompleted { get; private set; }
		public bool MemorySecondOnBoardCompleted { get; private set; }
		public bool WhacOnboardingCompleted { get; private set; }

		/// <summary>
		/// Actions that match no branch are ignored, and no event is emitted for them.
		/// </summary>
		public override void OnDispatch(IFluxAction action)
		{
			if (action is ONBOARDING_JIGSAW_PIECE)
			{
				JigsawPuzzleOnBoardCompleted = true;
				EmitChanges(new OnBordingStateChanged());
			}
			else if (action is ONBOARDING_SLIDE_PIECE)
			{
				SlidePuzzleOnBoardCompleted = true;
				EmitChanges(new OnBordingStateChanged());
			}
			else if (action is ONBOARDING_BRUSH_SELECTED)
			{
				DrawingBrushOnBoardCompleted = true;
				EmitChanges(new OnBordingStateChanged());
			}
			else if (action is ONBOARDING_BRUSH_STROKE)
			{
				DrawingStrokeOnBoardCompleted = true;
				EmitChanges(new OnBordingStateChanged());
			}
			else if (action is ONBOARDING_ARKANOID_START)
			{
				ArkanoidOnBoardCompleted = true;
				EmitChanges(new OnBordingStateChanged());
			}
			else if (action is ONBOARDING_BUCKET_START)
			{
				BucketOnBoardCompleted = true;
				EmitChanges(new OnBordingStateChanged());
			}
			else if (action is ONBOARDING_MEMORY_SEL_FIRST)
			{
				MemoryFirstOnBoardCompleted = true;
				EmitChanges(new OnBordingStateChanged());
			}
			else if (action is ONBOARDING_MEMORY_SEL_SECOND)
			{
				MemorySecondOnBoardCompleted = true;
				EmitChanges(new OnBordingStateChanged());
			}
			else if (action is ONBOARDING_WHAC_WHACKED)
			{
				WhacOnboardingCompleted = true;
				EmitChanges(new OnBordingStateChanged());
			}
		}
	}

	/// <summary>
	/// This event carries no data; observers read the flags from the store when they receive it.
	/// </summary>
	public class OnBordingStateChanged : IFluxEvent
	{
	}
}
