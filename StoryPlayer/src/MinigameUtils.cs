/*
 * Cycles sprites onto a renderer as a coroutine and defines small serializable UnityEvent wrappers
 * plus plain attribute classes for game text and animated sprites. Animate must be started with
 * StartCoroutine. When it has more than one sprite it loops forever, so the caller must stop it.
 * GameTextAttributes copies font, size, best-fit range and color onto a UI Text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace StoryPlayer
{
    public static class AnimationUtils
    {
        /// <summary>
        /// With two or more sprites, shows them in list order with Delay seconds between frames and
        /// wraps after the last one; three sprites show 0, 1, 2, 0 and so on. With one sprite it
        /// sets that sprite once and ends. A null animatedSprite ends at once and leaves the
        /// renderer unchanged.
        /// </summary>
        public static IEnumerator Animate(SpriteRenderer spriteRenderer, AnimatedSprite animatedSprite)
        {
            int currentSpriteIndex = 0;

            if (animatedSprite != null)
            {
                if (animatedSprite.SpriteList.Count > 1)
                {
                    while (true)
                    {
                        spriteRenderer.sprite = animatedSprite.SpriteList[currentSpriteIndex];

                        currentSpriteIndex++;

                        // Resets to zero once the index passes the last sprite, so the loop wraps
                        // around.
                        if (currentSpriteIndex == animatedSprite.SpriteList.Count)
                            currentSpriteIndex = 0;

                        yield return new WaitForSeconds(animatedSprite.Delay);
                    }
                }
                else
                    spriteRenderer.sprite = animatedSprite.SpriteList[0];
            }
        }
    }

    #region classes

    [Serializable]
    public class MyBoolEvent : UnityEngine.Events.UnityEvent<bool> { }

    [Serializable]
    public class MyVector3Event : UnityEngine.Events.UnityEvent<Vector3> { }

    [Serializable]
    public class MyMonoEvent : UnityEngine.Events.UnityEvent<MonoBehaviour> { }

    [Serializable]
    public class MyCollider2DEvent : UnityEngine.Events.UnityEvent<Collider2D> { }

    /// <summary>
    /// Text game objects attributes
    /// </summary>
    public class GameTextAttributes
    {
        public Font TextFont;
        public Color TextColor;
        public int FontSize;

        public int BestFitMinSize;
        public int BestFitMaxSize;

        public string DefaultText;

        /// <summary>
        /// Copies the styling onto the given Text; DefaultText is not applied here. A null text
        /// only logs an error.
        /// </summary>
        public void SetAttributes(UnityEngine.UI.Text text)
        {
            if (text != null)
            {
                text.font = TextFont;
                text.fontSize = FontSize;
                text.resizeTextMinSize = BestFitMinSize;
                text.resizeTextMaxSize = BestFitMaxSize;
                text.color = TextColor;
            }
            else
                Debug.LogError("[GameTextAttribute SetAttributes] Text is null and shouldn't be");
        }
    }

    /// <summary>
    /// Animated sprite attributes
    /// </summary>
    public class AnimatedSprite
    {
        public List<Sprite> SpriteList;

        public float Delay;
    }
    #endregion classes
}
