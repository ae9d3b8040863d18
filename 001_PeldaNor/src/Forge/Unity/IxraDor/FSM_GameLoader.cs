using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Forge.Unity.IxraDor
{
/// <summary>
/// Loads the game scene, then picks the level and target and fills the NPC fish.
/// </summary>
public class FSM_GameLoader : FSM_SceneLoader
{
	/// <summary>
	/// Kept on the state, so it carries across replays in one session.
	/// </summary>
	private bool firstPlay = true;

	private FishesTable.FishType previousTargetType;

	private List<FishesTable.FishData> elegibleFishDataList = new List<FishesTable.FishData>();
	private List<FishWeight> eligibleNPCFishList = new List<FishWeight>();

	private GeneralSettings generalSettings;

	private GameUI gameUI;

	public override void OnStateEnter(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
	{
		base.OnStateEnter(animator, animatorStateInfo, layerIndex);
		
		generalSettings = ApplicationController.GetInstance().GetGeneralSettings();

		AudioManager.Instance.SetMusicChannelVolume(AudioManager.MusicChannelTypeEnum.Ambient, 1f);

	}

	protected override void OnLoadingAnimationCompleted(LoadingScreenUI.FadeType fadeType)
	{
		// If we started a fade in, that means we are about to load a new scene, previous one is
		// no longer needed
		if (fadeType == LoadingScreenUI.FadeType.In)
		{
			if (ARManager.Instance != null)
			{
				// Stop ARTracking so we free up resources when loading the
				// next scene while the load screen is still in front of the
				// screen
				ARManager.Instance.StopTracking();
			}
		}
		
		base.OnLoadingAnimationCompleted(fadeType);		
	}

	protected override bool IsSceneLoaded()
	{
		// true if game manager is ready
		return GameManager.GetInstance() != null && ApplicationController.GetInstance().GetRootUI() as GameUI != null;
	}

	protected override void OnSceneLoaded()
	{
		var ac = ApplicationController.GetInstance();

		var levelParameters = CreateNewLevel();

		GameManager gameManager = GameManager.GetInstance();
		gameManager.SetLevelParameters(levelParameters);
		gameManager.SetFishesTable(ac.GetFishesTable());
		gameManager.InitLevel();
		
		gameManager.SetGameRenderingMode(ac.GetGameRenderingMode());
		if (ac.GetGameRenderingMode() == GameManager.GameRenderingMode.Normal)
		{
			gameManager.SetSphereOpacity(generalSettings.GetEnvironmentOpacity());
		}
		else
		{
			gameManager.SetSphereOpacity(1f);
		}
		
		gameManager.SetGameMode(ac.GetGameMode());
		gameManager.SetCameraParameters(ac.GetCameraMovementType(), generalSettings.GetCameraMaxXRotation());

		PopulateNPCs();

		var levelsTable = ac.GetLevelsTable();
		var fishesTable = ac.GetFishesTable();
		
		
		// Init UI
		gameUI = ac.GetRootUI() as GameUI;
		gameUI.InitBoard(levelsTable, fishesTable);
		gameUI.SetCurrentTarget(levelParameters.targetType);
		gameUI.Show();
		
		ac.IsComingFromGameResult = false;

		base.OnSceneLoaded();
	}

	private LevelsTable.LevelParameters CreateNewLevel()
	{
		elegibleFishDataList.Clear();
		
		ApplicationController ac = ApplicationController.GetInstance();
		LevelsTable levelsTable = ac.GetLevelsTable();
		FishesTable fishesTable = ac.GetFishesTable();

		//For the new player, always select the first non-completed level
		foreach (LevelsTable.Level level in levelsTable.levels)
		{
			if (!level.lockableObject.unlocked)
			{
				previousTargetType = level.targetType;
				firstPlay = false;
				ac.SetCurrentStoryLevel(level);
				// Story mode: the first level not yet unlocked is always played before any endless
				// level.
				return levelsTable.CreateLevel(level.difficultyLevel, level.targetType);
			}
		}

		//Otherwise, find the new level.
		//get all unlocked fishes except the current fish
		foreach (FishesTable.FishData fish in fishesTable.fishesList)
		{
			if (fish.lockableObject.unlocked)
			{
				//if it's first play, add all
				//else, add only different animals than the previous one
				if (firstPlay || fish.type != previousTargetType)
				{
					elegibleFishDataList.Add(fish);
				}
			}
		}

		// If the only unlocked fish was the previous target, allow it again.
		if (elegibleFishDataList.Count == 0)
		{
			foreach (FishesTable.FishData fish in fishesTable.fishesList)
			{
				if (fish.lockableObject.unlocked)
				{
					elegibleFishDataList.Add(fish);
				}
			}
		}
		int randomIndex = UnityEngine.Random.Range(0, elegibleFishDataList.Count);
		firstPlay = false;
		previousTargetType = elegibleFishDataList[randomIndex].type;
		ac.SetCurrentEndlessFishTarget(previousTargetType);
		ac.SetCurrentStoryLevel(null);
		return levelsTable.CreateLevel(ac.GetEndlessDifficultyLevel(), elegibleFishDataList[randomIndex].type);
	}

	private void PopulateNPCs()
	{
		eligibleNPCFishList.Clear();
		GameManager gameManager = GameManager.GetInstance();
		int numberOfNPCs = GameManager.GetInstance().GetNumberOfNPCs();
		if (numberOfNPCs == 0)
		{
			return;
		}
		//get all unlocked fishes except the current fish
		foreach (FishesTable.FishData fish in ApplicationController.GetInstance().GetFishesTable().fishesList)
		{
			if (fish.lockableObject.unlocked && fish.type != previousTargetType)
			{
				FishWeight newFishWeight = new FishWeight();
				newFishWeight.fishType = fish.type;
				eligibleNPCFishList.Add(newFishWeight);
			}
		}
		//No NPCs eligible
		if (eligibleNPCFishList.Count == 0)
		{
			return;
		}

		//First, link element with regular probability (same for every one)
		//Every time it's added, elements with link higher to it, their probability is reduced.
		for (int i = 0; i < numberOfNPCs; i++)
		{
			gameManager.SetNPC(GetFishNPC());
		}
	}

	private FishesTable.FishType GetFishNPC()
	{
		float currentWeight = 0;
		foreach (FishWeight fishWeight in eligibleNPCFishList)
		{
			currentWeight += fishWeight.currentWeight;
		}

		float randomValueInRange = UnityEngine.Random.Range(0f, currentWeight);

		currentWeight = 0f;
		foreach (FishWeight fishWeight in eligibleNPCFishList)
		{
			currentWeight += fishWeight.currentWeight;
			// Picks the first fish whose running weight total reaches the random value.
			if (currentWeight >= randomValueInRange)
			{
				fishWeight.currentWeight /= generalSettings.GetNPCWeightDivCoefficient();
				return fishWeight.fishType;
			}
		}

		// Reached only if no fish matched, such as with rounding at the very top of the range.
		return FishesTable.FishType.Turtle;
	}

	private class FishWeight
	{
		public FishesTable.FishType fishType;
		public float currentWeight = 1;
	}
}
}
