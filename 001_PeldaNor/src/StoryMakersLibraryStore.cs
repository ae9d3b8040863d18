/*
 * Flux store that loads the story makers database from the child's StoryMaker storage folder and
 * keeps it in step with dispatched actions. Initialize builds the database and resolves the
 * current avatar's sprite from AvatarDatabase. OnDispatch routes save-story, update-avatar and
 * remove-story actions to handlers, and each handler changes the database and then writes it to
 * disk.
 */
using System.IO;

using FluxUnity;
using PeldaNor;

using UnityEngine;

/// <summary>
/// A negative execution order makes Unity run this script's event functions before those of
/// default-order scripts.
/// </summary>
[DefaultExecutionOrder(-200)]
public class StoryMakersLibraryStore : FluxBaseMonoBehaviourStore<StoryMakersLibraryStore>
{
	[HideInInspector]
	public StoryMakersDatabase Database;

	public StoryMakersAvatarDatabase AvatarDatabase;
	public StoryMakersAvatar CurrentAvatar;

	public override int FluxStoreID { get { return 6; } }
	public override IFluxDispatcher Dispatcher { get { return MKDispatcher.Instance; } }

	protected override void Initialize()
	{
		base.Initialize();
		
		Database = new StoryMakersDatabase(storyMakersDataDirectoryPath);
		CurrentAvatar = Database.CurrentAvatar;
		if (CurrentAvatar != null)
		{
			// The sprite is not read from the database; it is looked up by ImageDatabaseIndex,
			// which must fall within AvatarDatabase.Images.
			CurrentAvatar.Sprite = AvatarDatabase.Images[CurrentAvatar.ImageDatabaseIndex].Sprite;
		}
	}

	private string storyMakersDataDirectoryPath
	{
		get
		{
			// The child's folder under the StoryMaker content folder, where ContentManager moves the old
			// story_makers/<child> folders on start; reading it creates the folder on first access.
			return StoragePathProvider.GetStorageDirectoryPath(ContentType.StoryMaker);
		}
	}

	public override void OnDispatch(IFluxAction action)
	{
		if (action is SaveCreatedStory)
		{
			HandleSaveCreatedStoryAction((SaveCreatedStory) action);
		}
		else if (action is UpdateAvatar)
		{
			HandleUpdateAvatarAction((UpdateAvatar) action);
		}
		else if (action is RemoveStory)
		{
			HandleRemoveStory((RemoveStory) action);
		}
	}

	void HandleUpdateAvatarAction(UpdateAvatar action)
	{
		Database.CurrentAvatar = action.Avatar;
		// Read back from Database so the store exposes the value the database kept.
		CurrentAvatar = Database.CurrentAvatar;
		if (CurrentAvatar != null)
		{
			CurrentAvatar.Sprite = AvatarDatabase.Images[CurrentAvatar.ImageDatabaseIndex].Sprite;
		}
		Database.SaveToDisk();
	}

	void HandleSaveCreatedStoryAction(SaveCreatedStory action)
	{
		Database.SaveStory(new StoryMakersCreatedStory
		                   {
			                   AvatarUsed = action.Avatar,
			                   StoryURL = action.StoryURL,
			                   SurpriseUsed = action.Surprise,
			                   ChoicesMade = action.ChoicesMade,
			                   StoryName = action.StoryName
		                   });

		Database.SaveToDisk();
	}

	void HandleRemoveStory(RemoveStory action)
	{
		Database.RemoveStory(action.Story);
		Database.SaveToDisk();
	}
}
