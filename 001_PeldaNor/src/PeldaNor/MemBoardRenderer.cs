/*
 * Builds and runs the memory game board. When the store reports its assets loaded, it creates two
 * MemCard instances per card image under Root, pairs them randomly under a shared ID and sets the
 * grid's column count from the card total. Each card calls ProcessCard once it is face up. The
 * first card is remembered; on the second, the board shows Blocker, waits, then either hides both
 * cards or dispatches an unlock action that MemGameStore counts toward the end of the game.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Flux;
using PeldaNor.StoryPlayer;
using UnityEngine.UI;

namespace PeldaNor
{
    public class MemBoardRenderer : FluxBaseRenderer
    {
        public MemCard ItemPrefab;
        public Transform Root;
        public GameObject Blocker;

        MemGameStore _Store;
        bool _Uregistered;
        public GridLayoutGroup Grid;
        List<MemCard> _CardList;
        MemCard _FirstCard;
        AudioSource _AudioSource;

        void Start()
        {
            _Store = MemGameStore.Instance;
            _Store.RegisterObserver(this);
        }

        public override void Refresh(IFluxEvent refreshEvent)
        {
            if (refreshEvent is MGAssetsLoaded)
            {
                Initialize();
            }
            else if (refreshEvent is MGGameEnded)
            {
                PlayClip(_Store.VictoryClip);
            }
        }

        void Initialize()
        {
            if (_CardList == null)
            {
                _CardList = new List<MemCard>();
            }
            else
            {
                _CardList.Clear();
            }
            if (_AudioSource == null)
            {
                _AudioSource = GetComponent<AudioSource>();
            }
            
            // About two fifths of the card total, rounded to nearest, with a minimum of 2.
            // Example: 6 images give 12 cards and (int)(0.5 + 4.8) = 5 columns. 1 image gives 2
            // cards and 1 column, raised to 2.
            var cols = (int)(0.5f + (_Store.NumCards * 2) * 2 / 5.0f);
            if (cols < 2)
            {
                cols = 2;
            }
            Grid.constraintCount = cols;
            // tempCards holds the cards not yet paired. Each pairing below removes two, so all 2 ×
            // NumCards cards get initialized.
            var tempCards = new List<MemCard>();
            for (var i = 0; i < (_Store.NumCards * 2); i++)
            {
                var card = Instantiate(ItemPrefab);
                card.transform.SetParent(Root, false);
                _CardList.Add(card);
                tempCards.Add(card);
            }
            // Works on a copy, so removing used images leaves the store's list intact.
            var tempImageList = new List<Sprite>(_Store.CardImages);
            // Randomize pairs
            for (var i = 0; i < _Store.NumCards; i++)
            {
                // Pair i takes one random remaining image and two random remaining cards, both
                // given ID i. Removing the image afterwards means each image serves exactly one
                // pair.
                var c1Index = Random.Range(0, tempCards.Count);
                var imageIndex = Random.Range(0, tempImageList.Count);
                tempCards[c1Index].Initialize(_Store.BackImage, tempImageList[imageIndex], i, this);
                tempCards.RemoveAt(c1Index);

                var c2Index = Random.Range(0, tempCards.Count);
                tempCards[c2Index].Initialize(_Store.BackImage, tempImageList[imageIndex], i, this);
                tempCards.RemoveAt(c2Index);
                tempImageList.RemoveAt(imageIndex);
            }
        }

        /// <summary>
        /// Called by MemCard after it turns face up. The turn sound plays on every flip, and the
        /// pairing logic runs as a coroutine so it can wait.
        /// </summary>
        public void ProcessCard(MemCard newCard)
        {
            PlayClip(_Store.TurnClip);
            StartCoroutine(DoProcessCard(newCard));
        }

        IEnumerator DoProcessCard(MemCard newCard)
        {
            // A remembered first card means this flip completes a pair.
            if (_FirstCard != null)
            {
                Blocker.SetActive(true);
                // Cards match by ID, which Initialize gives to both cards of a pair. Either branch
                // waits 0.7 s so both faces stay visible for a moment.
                if (_FirstCard.ID != newCard.ID)
                {
                    yield return new WaitForSeconds(0.7f);
                    PlayClip(_Store.WrongClip);
                    _FirstCard.Hide();
                    // Hidden cards are face down and clickable again. Matched cards stay face up
                    // and so ignore further clicks.
                    newCard.Hide();
                }
                else
                {
                    yield return new WaitForSeconds(0.7f);
                    PlayClip(_Store.MatchClip);
                    // There is no payload because the store only counts these actions.
                    FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.MEM_UNLOCKED_CARD, null));
                }
                _FirstCard = null;
            }
            else
            {
                // First flip of a pair: remember the card and wait for the next one.
                _FirstCard = newCard;
            }
            // Blocker is switched off on every path, including the first flip, where it was never
            // switched on.
            Blocker.SetActive(false);
        }

        /// <summary>
        /// A null setting is skipped. A new clip replaces whatever the shared source was playing.
        /// </summary>
        void PlayClip(AudioClipSetting clip)
        {
            if (clip == null)
            {
                return;
            }
            _AudioSource.volume = clip.Volume;
            _AudioSource.pitch = clip.Pitch;
            _AudioSource.clip = clip.Clip;
            _AudioSource.Play();
        }

        void OnDestroy()
        {
            if (!_Uregistered)
            {
                _Uregistered = true;
                if (_Store != null)
                {
                    _Store.UnregisterObserver(this);
                }
            }
        }
    }
}
