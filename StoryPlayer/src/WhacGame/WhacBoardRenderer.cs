/*
 * Pops items on the whac-a-mole board, driven by WhacGameStore. It observes the store and starts
 * one popping coroutine when the game starts, or at Start if the game is already playing. Every
 * half of ItemUpTime it puts a random item into a random free hole. The loop ends once the store
 * leaves Playing, or is stopped on WhacGameEnded.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FluxUnity;
using StoryPlayer.OnBoarding;
using UnityEngine;

namespace StoryPlayer.WhacGame
{
	/// <summary>
	/// Pops a random item out of a random free hole at intervals while the game is played.
	/// </summary>
	public class WhacBoardRenderer : FluxBaseRenderer
	{
		public List<WhacHoleRenderer> Holes = new List<WhacHoleRenderer>();

		private WhacGameStore m_Store;
		private Coroutine m_Popping;

		private void Start()
		{
			m_Store = WhacGameStore.Instance;
			m_Store.RegisterObserver(this);
			if (m_Store.GameState == MiniGameState.Playing)
				StartPopping();
		}

		private void OnDestroy()
		{
			if (m_Store != null)
				m_Store.UnregisterObserver(this);
		}

		public override void Refresh(IFluxEvent refreshEvent)
		{
			if (refreshEvent is WhacGameStarted)
				StartPopping();
			else if (refreshEvent is WhacGameEnded && m_Popping != null)
				StopCoroutine(m_Popping);
		}

		private void StartPopping()
		{
			// The null check keeps a second start from running two coroutines at once, and an
			// inactive object starts none.
			if (m_Popping == null && isActiveAndEnabled)
				m_Popping = StartCoroutine(PopItems());
		}

		private IEnumerator PopItems()
		{
			while (m_Store.GameState == MiniGameState.Playing)
			{
				// For example, an ItemUpTime of 2 s tries a pop every 1 s, so about two items are
				// up at a time; the state is checked again after the wait.
				yield return new WaitForSeconds(m_Store.ItemUpTime * 0.5f);
				if (m_Store.GameState != MiniGameState.Playing)
					break;
				var freeHoles = Holes.Where(hole => !hole.IsUp).ToList();
				if (freeHoles.Count > 0 && m_Store.Items.Count > 0)
				{
					var hole = freeHoles[Random.Range(0, freeHoles.Count)];
					hole.PopUp(m_Store.Items[Random.Range(0, m_Store.Items.Count)], m_Store.ItemUpTime);
					// The hint points at the first item until the first whack completes it.
					if (m_Store.ShowOnBoarding && !OnBoardingStore.Instance.WhacOnboardingCompleted && OnBoardingControl.Instance != null && !OnBoardingControl.Instance.Showing)
						OnBoardingControl.Instance.ShowClickHoverUiElement(hole.GetComponent<RectTransform>());
				}
			}
			m_Popping = null;
		}
	}
}
