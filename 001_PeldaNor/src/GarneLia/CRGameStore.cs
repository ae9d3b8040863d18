/*
 * A Flux store that runs one race. Initialize sets the starting state: three lives, a zero
 * checkpoint, vehicle data for the selected vehicle type, and the campaign ease tier. OnDispatch
 * then reacts to dispatched actions, moving State from Starting through Coundown and Driving to
 * Result, and emits events for listeners. When the map is initialized, it spawns the vehicle
 * through Recycler, places it on the current chunk's path and starts the countdown. Running out of
 * fuel, a crash with no lives left, or reaching the end each go through OnGameEnd, which updates
 * stars and difficulty in persistent data, saves, reports analytics and emits ShowResultEvent.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using FluxUnity;
using DG.Tweening;
using MKExternal;

namespace GarneLia
{

public class CRGameStore : FluxBaseMonoBehaviourStore<CRGameStore>
{
	public override int						FluxStoreID => 1;
	public override IFluxDispatcher 		Dispatcher => FluxDispatcher<CRDispatcher>.Instance;
	
	[Header("Config")]
	public float							EndBlockZ = 17000;
	
	[Header("Refs")]
	public CameraHandler 					CamHandler;
	
	public PathManager						PathManager;
	public VehicleDB 						VehicleDB;
	
	public AudioClip 						VictoryMusic;
	
	public RectTransform					FuelAnchorRT;
	
	public AudioSource 						MusicSource;

	public BaseVehicle						CurrentVehicle { get; private set; }

	public VehicleData						VehicleData { get; private set; }
	public Vector3							CurrentCheckpoint { get; private set; }
	public int 								CurrentLives { get; private set; }
	/// <summary>
	/// Reads 0 while there is no vehicle, for example before CRMapInitialized or after CRNewGame
	/// clears it.
	/// </summary>
	public float 							FuelLevel => (CurrentVehicle != null) ? CurrentVehicle.FuelPercentage : 0;

	public GameState 						State { get; private set; }
	
	public int 								EaseTier { get; private set; }
	public float							GravityModifier { get; private set; }
	public float							PowerModifier { get; private set; }
	
	public LevelParameters 					LevelParameters;
	public PrefabDatabase PrefabDatabase;
	public bool IsGamePaused {get; private set;}

	/// <summary>
	/// Set in Initialize. Elapsed play time for analytics is Time.time minus this value.
	/// </summary>
	private float _StartTime;

	protected override void Initialize ()
	{
		base.Initialize();
		
		State = GameState.Starting;
		// Three is also the most stars OnGameEnd can record, because a victory stores the
		// remaining lives as stars.
		CurrentLives = 3;
		CurrentCheckpoint = Vector3.zero;
		
		// Stats from this entry initialize the spawned vehicle in the CRMapInitialized branch, so
		// Initialize has to run before that action arrives.
		VehicleData = VehicleDB.VehicleList[CRConfigurationStore.Instance.SelectedVehicleType];

		_StartTime = Time.time;

		// The inspector-assigned LevelParameters stays in use unless the configuration store
		// supplies one.
		if(CRConfigurationStore.Instance.LevelParameters != null)
			LevelParameters = CRConfigurationStore.Instance.LevelParameters;

		// Makes sure CurrentCampaignData exists before CurrentEase is read from it below.
		if(CRConfigurationStore.Instance.CurrentCampaignData == null)
			CRConfigurationStore.Instance.DebugCreateCurrentCampaignData();
		
		EaseTier = CRConfigurationStore.Instance.CurrentCampaignData.CurrentEase;
		GravityModifier = 1;
		PowerModifier = 1;
	}

	
	override public void OnDispatch (IFluxAction action)
	{
		if(action is CRMapInitialized)
		{

			var vt = CRConfigurationStore.Instance.SelectedVehicleType;
			
			// PrefabDatabase.VehicleList and VehicleDB.VehicleList are both indexed by the same
			// selected vehicle type.
			var vehiclePrefab = PrefabDatabase.VehicleList[vt];
            // Spawn reuses a pooled instance of the prefab's component type if one is queued, and
            // otherwise instantiates the prefab.
            var poolVehicle = Recycler.Instance.Spawn(vehiclePrefab) as MonoBehaviour;

            CurrentVehicle = poolVehicle.GetComponent<BaseVehicle>();
			CurrentVehicle.InitializeVehicle(VehicleData.Stats);
			// The start point is the first waypoint node of the current chunk's inner-left path.
			// Fire later follows that same path, and crash resets return to that node.
			CurrentVehicle.gameObject.transform.position =
				ChunkManager.Instance.CurrentChunk.Paths.InnerLeftPath.WPNodeList[0].transform.position;
			
			CamHandler.SetTarget(CurrentVehicle.transform);
			State = GameState.Coundown;

			// Paths are rebuilt from the current and next chunk here and again on every
			// CurrentChunkChangedEvent.
			PathManager.UpdatePaths(
				ChunkManager.Instance.CurrentChunk, 
				ChunkManager.Instance.NextChunk);

			EmitChanges(new CRStartCountdownEvent());
		}	
		else if (action is CRCountDownFinished)
		{
			State = GameState.Driving;
			CurrentVehicle.Fire(ChunkManager.Instance.CurrentChunk.Paths.InnerLeftPath);
			
			EmitChanges(new CRGameStartedEvent());
		}
		else if(action is CRVehicleCrashed)
		{
			// Only refocuses; no life is taken until a separate CRProcessCrash action arrives.
			EmitChanges(new FocusCrashedEvent());
		}
		else if(action is CRProcessCrash)
		{
			// Example: starting from 3 lives, the first crash leaves 2 and resets, the second
			// leaves 1, and the third reaches 0 and ends the game as a defeat.
			CurrentLives--;
			if(CurrentLives > 0)
			{
				Debug.LogError("Vehicle CRASHED");
				State = GameState.Coundown;
				EmitChanges(new CRCrashReset { ResetNode = ChunkManager.Instance.CurrentChunk.Paths.InnerLeftPath.WPNodeList[0]});	
			}
			else
			{
				OnGameEnd(false);
			}
		}
		else if(action is CRProcessOutOfFuel)
		{
			// Running out of fuel ends the game at once, whatever lives remain.
			CurrentLives = 0;
			OnGameEnd(false);
		}
		else if (action is CRVehicleReachedEnd)
		{
			OnGameEnd(true);
		}
		else if(action is CRNewGame)
		{
			// The vehicle is destroyed rather than returned to the Recycler, and clearing it makes
			// FuelLevel read 0 until the next map initialization.
			if(CurrentVehicle != null)
			{
				Destroy(CurrentVehicle.gameObject);
			}
			CurrentCheckpoint = Vector3.zero;
			CurrentVehicle = null;

			EmitChanges(new LoadMapEvent());
		}
		else if(action is BoostUsedEvent)
		{
			OnBoostUsed();
			// BoostUsedEvent implements both IFluxAction and IFluxEvent, so the same type is
			// received as an action and emitted again as an event.
			EmitChanges(new BoostUsedEvent());
		}
		else if(action is CROpenMainMenu)
		{
			// Leaving for the main menu is reported as giving up, but only if TrackLevelEnd's
			// State check passes.
			TrackLevelEnd(Time.time - _StartTime, false, true);
		}
		else if(action is CurrentChunkChangedEvent)
		{
			PathManager.UpdatePaths(
				ChunkManager.Instance.CurrentChunk, 
				ChunkManager.Instance.NextChunk);
		}
	}

	private void TrackLevelEnd(float time, bool victory, bool gaveup)
	{
		// Results are reported only while Driving or Result, so leaving during Starting or
		// Coundown sends nothing. A true gaveup takes precedence over victory.
		if(State == GameState.Driving || State == GameState.Result)
		{
			string result = "";
			if(gaveup)
			{
				result = "Gaveup Level";
			}
			else if(victory)
			{
				result = "Level Ended - Victory";
			}
			else
			{
				result = "Level Ended - Defeat";
			}
			// The cast truncates the time, so 73.9 seconds is reported as 73.
			var time_int = (int)time;
			MKExternalInterface.Instance.TrackAnalyticsEvent("ObdeLia", result, string.Format("Level - {0}", LevelParameters.LevelID), time_int);
		}
	}
	
	private void OnBoostUsed()
	{
		if(CurrentVehicle == null) return;
	}

	private void OnGameEnd(bool reachedGoal)
	{
		State = GameState.Result;
		// DOTween fades the music volume to 0.5 over one second.
		MusicSource.DOFade(0.5f, 1);
		
		// Report the level difficulty results
		var cd = CRConfigurationStore.Instance.PersistentData.GetCampaignLevelData(LevelParameters.LevelID);
		// The first result for a level registers it with 0 stars, so cd is not null below.
		if(cd == null)
		{
			cd = CRConfigurationStore.Instance.PersistentData.RegisterCampaignLevel(LevelParameters.LevelID, 0);  
		}
		
		if(reachedGoal)
		{
			// Stars only ever rise, and AddStars receives only the new ones. Example: with 1
			// stored star and 3 lives left, 2 stars are added and 3 are stored. A stored -1 is
			// treated as 0, so 3 lives add 3.
			if (cd.Stars < CurrentLives)
			{
				// Sometimes the stars are negative -1, -2
				var existingStars = cd.Stars;
				if (existingStars < 0)
				{
					existingStars = 0;
				}
				var difference = CurrentLives - existingStars;

				MKExternalInterface.Instance.AddStars(difference, "");
				CRConfigurationStore.Instance.PersistentData.RegisterCampaignLevel(LevelParameters.LevelID, CurrentLives);
			}

			var nextLevel = LevelParameters.LevelID + 1;
			cd = CRConfigurationStore.Instance.PersistentData.GetCampaignLevelData(nextLevel);
			// A next level with no data yet is reported as unlocked; nothing is registered for it
			// here.
			if (cd == null)
			{
				MKExternalInterface
					.Instance
					.TrackAnalyticsEvent(
						"ObdeLia", 
						"Level Unlocked", 
						string.Format("Level - {0}", nextLevel),
						null);
			}
			
			CRConfigurationStore.Instance.PersistentData.ResetCampaignDifficulty(LevelParameters.LevelID);
		}
		else
		{
			// A defeat records zero lives, and the campaign difficulty for the level is then
			// lowered through persistent data.
			CurrentLives = 0;
			Debug.LogError("Increasing easiness");
			CRConfigurationStore.Instance.PersistentData.DecreasesCampaignDifficulty(LevelParameters.LevelID);
		}

		// Saves once, after every persistent change for this result.
		CRConfigurationStore.Instance.PersistentData.Save();
		
		// Runs after State is set to Result, so TrackLevelEnd's State check passes.
		TrackLevelEnd(Time.time - _StartTime, reachedGoal, false);
		
		// Only ReachedGoal is filled in; PointList stays unset.
		EmitChanges(new ShowResultEvent{ ReachedGoal = reachedGoal });
	}
}

/// <summary>
/// These event types carry no data; listeners react to the type alone.
/// </summary>
public class CRGameStartedEvent 		: IFluxEvent {}
public class LoadMapEvent				: IFluxEvent {}
public class FocusCrashedEvent 			: IFluxEvent {}
public class LoadCheckPointEvent		: IFluxEvent {}
public class CRStartCountdownEvent      : IFluxEvent {}
public class CheckpointActivatedEvent 	: IFluxEvent {}
public class BoostUsedEvent 			: IFluxAction, IFluxEvent {}


public class LivesUpdateEvent			: IFluxEvent
{
	public BaseVehicle Vehicle;
}


public class ShowResultEvent			: IFluxEvent
{
	public bool 					ReachedGoal;
	public List<Vector3> 			PointList;
}


}
