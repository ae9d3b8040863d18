/*
 * Adapts MemGameStore to IGameAsset: its events are the store's own, InitializeGame passes the
 * params on as MemGameParams, and StartGame activates the store's GameObject before starting it.
 */
using UnityEngine;
using UnityEngine.Events;

namespace StoryPlayer{
	public class MemGameAsset : MonoBehaviour, IGameAsset {
		public MemGameStore Store;
		public UnityEvent OnGameStarted{
			get{
				return Store.OnGameStarted;
			}
		}

		public UnityEvent OnGameEnded{
			get{
				return Store.OnGameEnded;
			}
		}

		public MyBoolEvent OnWrongAnswer{
			get{
				return Store.OnUnlockSuccess;
			}
		}
		public bool Active{get; private set;}

		void Start () {
		
		}

		public void InitializeGame(IGameParams gParams){
			Store.LoadAssets (gParams as MemGameParams);
		}

		public void StartGame(){
			Store.gameObject.SetActive (true);
			Store.StartGame ();
		}
	}
}
