/*
 * A Flux store that tracks which screen the app is on and loads the matching scene. OnDispatch
 * maps navigation actions to a GameNavigationState and emits AppNavigationStateChanged.
 * SetSceneForState then opens that state's scene, unless it is the state whose scene was opened
 * last. Unlock screens remember an origin state so that CloseFlierUnlock can return to it. QR goes
 * through a native service whose callbacks either show the main menu or dispatch an unlock and
 * open the unlock scene. ShouldDestroyOnLoad returns false, so this state outlives the scenes the
 * store opens.
 */
using UnityEngine;
using UnityEngine.UI;
using FluxUnity;
using UnityEngine.SceneManagement;
using MKExternal;


namespace GarneLia
{
/// <summary>
/// Scene names passed to OpenScene. QR has no scene because it opens a native service, and
/// Transition has none either.
/// </summary>
public static class GameScene
{
	public static string 	MainMenuSceneName  		= "GarneLia_StartMenu";
	public static string 	GameSceneName  			= "GarneLia_Game";
	public static string 	FlierUnlockSceneName 	= "GarneLia_UnlockScene";
	public static string 	EndGameSceneName 		= "GarneLia_EndGameScene";
}

/// <summary>
/// PreviousState is filled from the store's _PreviousState snapshot, not from
/// PreviousNavigationState.
/// </summary>
public class AppNavigationStateChanged : IFluxEvent
{
	public CRNavigationStore.GameNavigationState 		PreviousState;
	public CRNavigationStore.GameNavigationState 		CurrentState;
}

public class AppNavigationReload : IFluxEvent {}

public class CRNavigationStore : FluxBaseMonoBehaviourStore<CRNavigationStore>
{
	public enum GameNavigationState
	{
		MainMenu,
		Game,
		QR,
		FlierUnlock,
		EndGame,
		Transition
	};
	
	public override int 					FluxStoreID 		=> 2;
	public override IFluxDispatcher 		Dispatcher 			=> FluxDispatcher<CRDispatcher>.Instance;

	private GameNavigationState 			_CurNavState;
	private GameNavigationState 			_NextState;
	
	/// <summary>
	/// A snapshot of the state taken at the start of each dispatch other than ReplayGame and
	/// TransitionSceneLoaded, before any change. Events therefore report the state as it was before
	/// that action.
	/// </summary>
	private GameNavigationState 			_PreviousState;
	
	/// <summary>
	/// The state that CloseFlierUnlock returns to. While in QR it keeps the state from before QR,
	/// so MainMenu then QR then FlierUnlock closes back to MainMenu.
	/// </summary>
	private GameNavigationState 			_UnlockRequestOrigin;

	public GameNavigationState 				CurrentNavigationState
	{
		get { return _CurNavState; }
		private set
		{
			// Each assignment shifts the old value into PreviousNavigationState, even when the new
			// value is the same.
			PreviousNavigationState = _CurNavState;
			_CurNavState = value;
		}
	}
	
	public GameNavigationState 				PreviousNavigationState { get; private set; }
	/// <summary>
	/// Holds the VehicleType that the unlock scene reads. It is set before the state changes.
	/// </summary>
	public object 							LoadPayload { get; private set; }
	
	/// <summary>
	/// The state whose scene was opened last. It starts at MainMenu, the enum's first value, so a
	/// first request for MainMenu opens no scene.
	/// </summary>
	private GameNavigationState 			_gameNavigationState;

	/// <summary>
	/// The store lives across the scene loads it makes, so it knows which scene is showing.
	/// </summary>
	protected override bool ShouldDestroyOnLoad()
	{
		return false;
	}
	
	override public void OnDispatch (IFluxAction action)
	{
		if(action is ReplayGame)
		{
			// Reloads the active scene directly, with no state change and no event.
			ReloadCurrentScene();
		}
		else if(action is TransitionSceneLoaded)
		{
			CurrentNavigationState = _NextState;
			EmitChanges(new AppNavigationStateChanged
			{
				CurrentState = CurrentNavigationState, 
				PreviousState = _PreviousState
			});
		}
		else
		{
			_PreviousState = CurrentNavigationState;
		}

		if(action is CROpenMainMenu)
		{
			// The guard avoids reassigning the same state, which would overwrite
			// PreviousNavigationState. The event is emitted either way.
			if(CurrentNavigationState != GameNavigationState.MainMenu)
			{
				CurrentNavigationState = GameNavigationState.MainMenu;
			}
			EmitChanges(new AppNavigationStateChanged{ 
				CurrentState = CurrentNavigationState, 
				PreviousState = _PreviousState
			});
		
			SetSceneForState();
		}
		else if(action is OpenGame)
		{
			if(CurrentNavigationState != GameNavigationState.Game)
			{
				CurrentNavigationState = GameNavigationState.Game;
			}
			EmitChanges(new AppNavigationStateChanged{ 
				CurrentState = CurrentNavigationState, 
				PreviousState = _PreviousState
			});
			
			SetSceneForState();
		}
		else if(action is OpenQR _)
		{
			// Ignored when already in QR. Otherwise the origin becomes the state from before QR.
			if(CurrentNavigationState != GameNavigationState.QR)
			{
				_UnlockRequestOrigin = CurrentNavigationState;
				
				CurrentNavigationState = GameNavigationState.QR;
				EmitChanges(new AppNavigationStateChanged{ 
					CurrentState = CurrentNavigationState, 
					PreviousState = _PreviousState
				});
				
				SetSceneForState();
			}
		}
		else if(action is OpenVehicleUnlock)
		{
			if(CurrentNavigationState != GameNavigationState.FlierUnlock)
			{
				LoadPayload = ((OpenVehicleUnlock)action).VehicleType;
				
				// Coming from QR keeps the earlier origin, so closing the unlock screen skips past
				// QR.
				if(CurrentNavigationState != GameNavigationState.QR)
				{
					_UnlockRequestOrigin = CurrentNavigationState;
				}
				CurrentNavigationState = GameNavigationState.FlierUnlock;
				EmitChanges(new AppNavigationStateChanged{ 
					CurrentState = CurrentNavigationState, 
					PreviousState = _PreviousState
				});
				
				SetSceneForState();
			}
		}
		else if(action is CloseFlierUnlock)
		{
			// CloseFlierUnlock does nothing outside FlierUnlock.
			if(CurrentNavigationState == GameNavigationState.FlierUnlock)
			{
				CurrentNavigationState = _UnlockRequestOrigin;
				EmitChanges(new AppNavigationStateChanged{ 
					CurrentState = CurrentNavigationState, 
					PreviousState = _PreviousState
				});
				
				SetSceneForState();
			}
		}
		else if(action is OpenEndGame)
		{
			if(CurrentNavigationState != GameNavigationState.EndGame)
			{
				// EndGame also overwrites the unlock origin with the state it was entered from.
				_UnlockRequestOrigin = CurrentNavigationState;
				CurrentNavigationState = GameNavigationState.EndGame;
				EmitChanges(new AppNavigationStateChanged{ 
					CurrentState = CurrentNavigationState, 
					PreviousState = _PreviousState
				});
				
				SetSceneForState();
			}
		}
	}

	private void SetSceneForState()
	{
		// Skips the load when the state matches the last one opened. For example, OpenGame while
		// already in Game does not reload; ReplayGame is the path that reloads.
		if(_gameNavigationState == CurrentNavigationState)
		{
			return;
		}

		_gameNavigationState = CurrentNavigationState;
		
		switch(CurrentNavigationState)
		{
			case GameNavigationState.MainMenu:
				MKExternalInterface.Instance.OpenScene(GameScene.MainMenuSceneName);
				break;
			case GameNavigationState.Game:
				MKExternalInterface.Instance.OpenScene(GameScene.GameSceneName);
				break;
			case GameNavigationState.QR:
				// QR has no scene; it opens the native scanner instead.
				OpenQR();
				break;
			case GameNavigationState.FlierUnlock:
				MKExternalInterface.Instance.OpenScene(GameScene.FlierUnlockSceneName);
				break;
			case GameNavigationState.EndGame:
				MKExternalInterface.Instance.OpenScene(GameScene.EndGameSceneName);
				break;
			default:
				break;
		}
	}
	
	private void ReloadCurrentScene()
	{
		var scene = SceneManager.GetActiveScene().name;
		SceneManager.LoadScene(scene);
	}
	
	/// <summary>
	/// The first callback handles the native UI closing, and the second receives a scanned code.
	/// Both run outside OnDispatch, so the _PreviousState they report comes from the last dispatch.
	/// </summary>
	private void OpenQR()
	{
		MKExternalInterface.Instance.OpenQRService(
			() =>
			{
				// Showing the main menu after closing native UI
				CurrentNavigationState = GameNavigationState.MainMenu;
				// Setting _gameNavigationState as well keeps a later MainMenu request from opening
				// the scene again. No AppNavigationStateChanged is emitted on this path.
				_gameNavigationState = CurrentNavigationState;
				
				MKExternalInterface.Instance.OpenScene(GameScene.MainMenuSceneName);	
			},
			code =>
			{
				// On QR Unlock Success
				// A code that is not a key in QRList shows the main menu, as when the native UI is closed.
				VehicleType vType;
				try
				{
					vType = CRConfigurationStore.Instance.QRList[code];
				}
				catch(System.Collections.Generic.KeyNotFoundException)
				{
					CurrentNavigationState = GameNavigationState.MainMenu;
					_gameNavigationState = CurrentNavigationState;
					
					MKExternalInterface.Instance.OpenScene(GameScene.MainMenuSceneName);
					return;
				}

				// The unlock info carries only the scanned code.
				QRUnlockVehicleInfo unlockInfo = new QRUnlockVehicleInfo();
				unlockInfo.QRCode = code;
				FluxDispatcher<CRDispatcher>.Instance.Dispatch(
					new UnlockVehicleQR
					{  
						VehicleInfo = unlockInfo
					});

				// The unlock action is sent before the unlock scene is loaded.
				LoadUnlock(vType);
			},
			ScreenOrientation.LandscapeLeft);
	}
	
	/// <summary>
	/// Mirrors the OpenVehicleUnlock branch. Because it is called from the QR callback while the
	/// state is QR, the origin from before QR is kept.
	/// </summary>
	private void LoadUnlock(VehicleType vType)
	{
		LoadPayload = vType;
		
		if(CurrentNavigationState != GameNavigationState.QR)
		{
			_UnlockRequestOrigin = CurrentNavigationState;
		}
		CurrentNavigationState = GameNavigationState.FlierUnlock;
		EmitChanges(new AppNavigationStateChanged{ 
			CurrentState = CurrentNavigationState, 
			PreviousState = _PreviousState
		});
		
		SetSceneForState();
	}
}
	
}
