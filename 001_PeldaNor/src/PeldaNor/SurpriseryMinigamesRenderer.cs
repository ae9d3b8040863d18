using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FluxUnity;
using UnityEngine;

namespace PeldaNor
{
    /// <summary>
    /// The Minigames content's screen: starts the handler of the surprise game kind that the
    /// opening payload names, with the surprise's picture, and closes the content when the game
    /// has ended or at the back key.
    /// </summary>
    public class SurpriseryMinigamesRenderer : MonoBehaviour
    {
        public List<BaseMinigameHandler> Handlers;
        public SpriteRenderer SurpriseSprite;

        private PlaySurpriseryGameParameters m_Params;
        private BaseMinigameHandler m_Handler;

        private void Start()
        {
            m_Params = FluxBaseStore<AppNavigationStore>.Instance.TransitionPayload as PlaySurpriseryGameParameters;
            // Without a payload (opened from the hub) the first game kind plays for a random surprise
            // and saves nothing, as Bubblezor does.
            if (m_Params == null)
            {
                var items = FluxBaseStore<SurpriseryStore>.Instance.SurpriseInfo.AllItemList.Values.ToList();
                m_Params = new PlaySurpriseryGameParameters { SurpriseProgress = new SurpriseProgress(0), FamilyColor = Color.grey, SurpriseItem = items[Random.Range(0, items.Count)] };
            }
            m_Handler = Handlers.Find(h => h.GameType == m_Params.MiniGameType);
            // Only the handler of this game kind is shown.
            foreach (var handler in Handlers)
            {
                handler.gameObject.SetActive(handler == m_Handler);
            }

            ImageHelper.LoadSprite(SurpriseSprite, m_Params.SurpriseItem.image, StartGame, ContentManager.CloseExternalContent);
        }

        private void Update()
        {
            // The back key leaves the game for the collection.
            if (Input.GetKeyDown(KeyCode.Escape) && !MessageBox.Instance.Active)
            {
                ContentManager.CloseExternalContent();
            }
        }

        private void StartGame()
        {
            m_Handler.Initalize(m_Params, SurpriseSprite.sprite, OnGameFinished, null);
            m_Handler.StartGame();
        }

        private void OnGameFinished()
        {
            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MK_SUP_MINIGAME_ENDED { GameType = m_Handler.GameType });
            StartCoroutine(Close());
        }

        private IEnumerator Close()
        {
            // The game's end shows for a moment before the collection comes back.
            yield return new WaitForSeconds(2f);
            ContentManager.CloseExternalContent();
        }
    }
}
