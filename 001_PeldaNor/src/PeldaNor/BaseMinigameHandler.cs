/*
 * Defines what a surprise minigame exposes and provides a base class that stores the callbacks,
 * holds a StarMeter that subclasses raise and lower, and turns that meter into stars at game end.
 * Subclasses call Initalize first, call UpdateMeter after each meter change, and call
 * GameEndedEvent when their game reports that it is over.
 */
using UnityEngine;
using UnityEngine.Events;

namespace PeldaNor
{
	public interface IMinigameHandler
	{
		SurpriseryMiniGameType GameType { get; }
		void StartGame();
		int StarsGained { get; }
		int StarMeter { get; }
		void Initalize(PlaySurpriseryGameParameters supParams, Sprite surpriseSprite, UnityAction gamefinishCallback, UnityAction meterchangeCallback);
	}

	public abstract class BaseMinigameHandler : MonoBehaviour, IMinigameHandler
	{
		protected 	UnityAction					_GameFinishCallback;
		protected 	UnityAction					_MeterChangeCallback;

		protected     PlaySurpriseryGameParameters _SupParams;

		public	 abstract SurpriseryMiniGameType	GameType					{ get; }
		public	 abstract void						StartGame();
		/// <summary>
		/// Set only by CalculateStars, from the value that UnlockStars returns.
		/// </summary>
		public		int								StarsGained					{ get; private set; }
		public		int								StarMeter							{ get; protected set; }

		public virtual void Initalize( PlaySurpriseryGameParameters supParams, Sprite surpriseSprite, UnityAction gamefinishCallback, UnityAction meterchangeCallback)
		{
			_GameFinishCallback				= gamefinishCallback;
			_MeterChangeCallback			= meterchangeCallback;
			_SupParams = supParams;
			// Both counters are reset on every Initalize, so a reused handler starts from zero.
			StarsGained						= 0;
			StarMeter						= 0;
		}

		/// <summary>
		/// Calculate score and stars and save
		/// </summary>
		protected void GameEndedEvent()
		{
			CalculateStars();

            // Progress is recorded and saved only when the surprise progress has a nonzero ID. The
            // finish callback fires either way.
            if (_SupParams.SurpriseProgress.ID != 0)
            {
                _SupParams.SurpriseProgress.LastUnlock = StarsGained;
                FluxUnity.FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentChild.CurrentProgress.OnFinishSurpriseryGame(GameType);
                FluxUnity.FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentChild.CurrentProgress.Save();
            }


			if (_GameFinishCallback != null)
				_GameFinishCallback.Invoke();
		}

		/// <summary>
		/// Calculate max stars for this user
		/// </summary>
		private void CalculateStars()
		{
			int	gainedStars		= 0;

			// Meter 71 and up gives 3 stars, 42–70 gives 2, 12–41 gives 1, and below 12 gives 0.
			// For example, a meter of 50 requests 2, and the stored result is whatever UnlockStars
			// returns for that request.
			if (StarMeter >= 71)
			{
				gainedStars		= 3;
			}
			else if (StarMeter >= 42)
			{
				gainedStars		= 2;
			}
			else if (StarMeter >= 12)
			{
				gainedStars		= 1;
			}
			StarsGained		= _SupParams.SurpriseProgress.UnlockStars(gainedStars);
		}

		/// <summary>
		/// Called when minigame starts
		/// </summary>
		protected void GameStartedEvent()
		{
		Debug.LogError("[EVENT] Game Started");
		}

		protected void UpdateMeter()
		{
			if (_MeterChangeCallback != null)
				_MeterChangeCallback.Invoke();
		}
	}
}
