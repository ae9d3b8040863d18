using System.IO;

using FluxUnity;
using PeldaNor;

using UnityEngine;

/// <summary>
/// The negative order makes Unity run this script's callbacks before scripts with the default
/// order.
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
			// Sprites are looked up from AvatarDatabase by index, so the saved index must lie
			// within Images.
			CurrentAvatar.Sprite = AvatarDatabase.Images[CurrentAvatar.ImageDatabaseIndex].Sprite;
		}
	}

	private string storyMakersDataDirectoryPath
	{
		get
		{
			// Abs folds negative IDs onto positive folders: IDs -5 and 5 both map to
			// story_makers/5.
			int childID = Mathf.Abs(FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentChild.ChildID);
			string childIDString = childID.ToString();
			string path = System.IO.Path.Combine(System.IO.Path.Combine(DeviceUtils.PersistentInternalDataPath, "story_makers"), childIDString);

			// Reading this property creates the child's folder on first access.
			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}
			return path;
		}
	}

	/// <summary>
	/// Other actions are ignored. Each handled action ends by writing the whole database to disk.
	/// </summary>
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
