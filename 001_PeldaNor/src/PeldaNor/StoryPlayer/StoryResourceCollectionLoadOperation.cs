/*
 * Tracks a batch of image, audio and font load operations, all started in the constructor, and
 * lets a coroutine yield until every one has finished. Finished operations are pruned each time
 * keepWaiting is polled, and failures are only logged.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PeldaNor.StoryPlayer
{
	
	public class StoryResourceCollectionLoadOperation : CustomYieldInstruction 
	{
		public bool Success { get; private set; }
		/// <summary>
		/// Operations leave the list only when keepWaiting runs, so progress advances as the
		/// instruction is polled. With 4 operations and 1 pending it reads 1 - 1/4 = 0.75, and an
		/// empty batch reads 1.
		/// </summary>
		public float Progress { get { return totalOperations == 0 ? 1.0F : 1.0F - ((float)(NumPendingOperations) / (float)(totalOperations)); } }
		public int NumPendingOperations { get { return resourceLoadPendingOperations.Count; } }

		public override bool keepWaiting
		{
			get
			{
				resourceLoadPendingOperations.RemoveAll((operation) => {
					if (operation.Finished)
					{
						if (!operation.Success)
							Debug.LogError("Failed to load resource " + operation.URL);
						
						return true;
					}

					return false;
				});

				if (NumPendingOperations > 0)
					return true;


				// Success becomes true once nothing is pending, even when some operations failed.
				Success = true;
				return false;
			}
		}

		List<StoryResourceLoadOperation> resourceLoadPendingOperations = new List<StoryResourceLoadOperation>();
		int totalOperations;

		public StoryResourceCollectionLoadOperation(StoryImageResource[] images, StoryAudioResource[] sounds, StoryFontResource[] fonts, StorySharedFontCache FontCache, bool preload = false)
		{
			resourceLoadPendingOperations.Clear();

			foreach (var image in images)
				resourceLoadPendingOperations.Add(new StoryImageResourceLoadOperation(image, preload));
			
			foreach (var sound in sounds)
				resourceLoadPendingOperations.Add(new StoryAudioResourceLoadOperation(sound, preload));
			
			foreach (var font in fonts)
				resourceLoadPendingOperations.Add(new StoryFontResourceLoadOperation(font, FontCache));
			
			totalOperations = NumPendingOperations;
		}
	}
}
