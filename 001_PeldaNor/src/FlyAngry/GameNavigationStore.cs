/*
 * Tracks which screen the app shows and opens that screen's scene through the external host.
 * OnDispatch maps open and close actions to a navigation state and emits a state-changed event
 * that carries the state held before the action. Setting the current state also shifts the old
 * value into PreviousNavigationState. The unlock screen remembers where it was requested from, so
 * closing it returns there. Replay reloads the active scene directly, and a loaded transition
 * scene applies the stored next state.
 */
using UnityEngine;
using FluxUnity;
using MKExternal;

namespace FlyAngry
{
	public class AppNavigationStateChanged : IFluxEvent
	{
		public GameNavigationStore.GameNavigationState PreviousState;
	    public GameNavigationStore.GameNavigationState CurrentState;
	}

	public class AppNavigationReload : IFluxEvent
	{
	}

	public class GameNavigationStore : FluxBaseStore<GameNavigationStore>
	{
	    public enum GameNavigationState
	    {
	        MainMenu = 0,
	        Game,
	        QR,
	        FlierUnlock,
	        EndGame,
			Transition,
			Home,
			AdventureDashboard
	    }
	    
	    /// <summary>
	    /// The setter shifts the old value into PreviousNavigationState on every assignment, even
	    /// when the value doesn't change.
	    /// </summary>
	    public GameNavigationStore.GameNavigationState CurrentNavigationState
	    {
	        get
	        {
	            return _CurNavState;
	        }

	        private set
	        {
	            PreviousNavigationState = _CurNavState;
	            _CurNavState = value;
	        }
	    }

	    public GameNavigationStore.GameNavigationState PreviousNavigationState { get; private set; }

	    public override int FluxStoreID { get { return 2; } }

	    public override IFluxDispatcher Dispatcher { get { return ABDispatcher.Instance; } }

	    /// <summary>
	    /// The flier type handed to the unlock screen, boxed as object. It is set only by
	    /// OpenFlierUnlock and is not cleared on close.
	    /// </summary>
	    public object LoadPayload { get; private set; }

	    private GameNavigationState _CurNavState;
		private GameNavigationState _NextState;

	    /// <summary>
	    /// Captured at the start of each action except replay and transition-loaded, and reported
	    /// as PreviousState in the emitted events.
	    /// </summary>
	    private GameNavigationState _PreviousState;
			
	    /// <summary>
	    /// Where closing the unlock screen returns. Opening QR or the end game stores the current
	    /// state. Opening unlock from QR keeps the state QR was opened from, so closing skips past
	    /// QR.
	    /// </summary>
	    private GameNavigationState _UnlockRequestOrigin;

	    /// <summary>
	    /// The state whose scene was opened last; null before any.
	    /// </summary>
	    private GameNavigationState? _SceneState;
		
	    public override void OnDispatch( IFluxAction action )
	    {
		    // Replay emits the reload event first, then reloads the active scene without changing
		    // the navigation state.
		    if (action is ReplayGame)
		    {
			    EmitChanges(new AppNavigationReload());	
			    UnityEngine.SceneManagement.SceneManager.LoadScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
			    return;
		    }
		    
	        if(action is TransitionSceneLoaded)
	        {
		        CurrentNavigationState = _NextState;
		        EmitChanges(new AppNavigationStateChanged()
	            {
			        CurrentState = CurrentNavigationState,
			        PreviousState = _PreviousState,
	            });
				return;
	        }
		    
	        // Recorded before any branch, so events report the state the action started from.
	        // Unlisted actions still overwrite it.
	        _PreviousState = CurrentNavigationState;

	        if (action is OpenMainMenu)
	        {
	            // Reopening the main menu keeps the state but still emits the event and requests
	            // the scene, which SetSceneForState skips when it is already open.
	            if (CurrentNavigationState != GameNavigationState.MainMenu)
	            {
					CurrentNavigationState = GameNavigationState.MainMenu;                
	            }

				EmitChanges(new AppNavigationStateChanged()
	            {
			        CurrentState = CurrentNavigationState,
			        PreviousState = _PreviousState,
	            });
				SetSceneForState();
	        }
	        else if (action is OpenGame)
	        {
		        Debug.LogError("Opening game...");
	            if (CurrentNavigationState != GameNavigationState.Game)
	            {
					CurrentNavigationState = GameNavigationState.Game;                
	            }
			
				EmitChanges(new AppNavigationStateChanged()
	            {
			        CurrentState = CurrentNavigationState,
			        PreviousState = _PreviousState,
	            });
				SetSceneForState();

	        }
	        else if (action is OpenQR)
	        {
	            // QR changes state and emits the event but opens no scene, so the current scene
	            // stays loaded.
	            if (CurrentNavigationState != GameNavigationState.QR)
	            {
	                _UnlockRequestOrigin = CurrentNavigationState;
					CurrentNavigationState = GameNavigationState.QR;
				          
					EmitChanges(new AppNavigationStateChanged()
	                {
				        CurrentState = CurrentNavigationState,
				        PreviousState = _PreviousState,
	                });

	            }
	        }
	        else if (action is OpenFlierUnlock)
	        {
	            if (CurrentNavigationState != GameNavigationState.FlierUnlock)
	            {
	                LoadPayload = ((OpenFlierUnlock)action).FlierType;
	                
	                // Coming from QR keeps the earlier origin, so the unlock screen returns to the
	                // screen shown before QR.
	                if (CurrentNavigationState != GameNavigationState.QR)
	                {
	                    _UnlockRequestOrigin = CurrentNavigationState;
	                }

	                CurrentNavigationState = GameNavigationState.FlierUnlock;
				    
					EmitChanges(new AppNavigationStateChanged()
	                {
				        CurrentState = CurrentNavigationState,
				        PreviousState = _PreviousState,
	                });
				SetSceneForState();
	            }
	        }
	        else if (action is CloseFlierUnlock)
	        {
	            // Ignored unless the unlock screen is showing.
	            if (CurrentNavigationState == GameNavigationState.FlierUnlock)
	            {
	                CurrentNavigationState = _UnlockRequestOrigin;
				    
					EmitChanges(new AppNavigationStateChanged()
	                {
				        CurrentState = CurrentNavigationState,
				        PreviousState = _PreviousState,
	                });
				SetSceneForState();
	            }
	        }
	        else if (action is OpenEndGame)
	        {
	            if (CurrentNavigationState != GameNavigationState.EndGame)
	            {
	                _UnlockRequestOrigin = CurrentNavigationState;
	                CurrentNavigationState = GameNavigationState.EndGame;
				    
					EmitChanges(new AppNavigationStateChanged()
	                {
				        CurrentState = CurrentNavigationState,
				        PreviousState = _PreviousState,
	                });
				SetSceneForState();
	            }
	        }
	    }

	    /// <summary>
	    /// Opens the scene of the new state through the host, once per change of state. QR and
	    /// the transition have no scene of their own.
	    /// </summary>
	    private void SetSceneForState()
	    {
		    // Repeated requests for the same state open nothing. The first call always proceeds
		    // because _SceneState starts null and never equals a state.
		    if (_SceneState == CurrentNavigationState)
		    {
			    return;
		    }
		    _SceneState = CurrentNavigationState;

		    // States without a case, such as Home or AdventureDashboard, open no scene but are
		    // still recorded as the last scene state.
		    switch (CurrentNavigationState)
		    {
			    case GameNavigationState.MainMenu:
				    MKExternalInterface.Instance.OpenScene(GameScene.MainMenuSceneName);
				    break;
			    case GameNavigationState.Game:
				    MKExternalInterface.Instance.OpenScene(GameScene.GameSceneName);
				    break;
			    case GameNavigationState.FlierUnlock:
				    MKExternalInterface.Instance.OpenScene(GameScene.FlierUnlockSceneName);
				    break;
			    case GameNavigationState.EndGame:
				    MKExternalInterface.Instance.OpenScene(GameScene.EndGameSceneName);
				    break;
		    }
	    }
	}
}
