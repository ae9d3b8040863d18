using UnityEngine;

namespace EmojiMusic.UI
{
    /// <summary>
    /// One bar of the player's background: it bounces to the music and stands still while paused.
    /// </summary>
    public class TestBackgroundBar : MonoBehaviour
    {
        public bool isPaused;
        public float speed = 4f;

        float baseHeight;
        float phase;

        void Start()
        {
            baseHeight = transform.localScale.y;
            phase = Random.Range(0f, Mathf.PI * 2f);
        }

        void Update()
        {
            if (isPaused)
            {
                return;
            }
            Vector3 scale = transform.localScale;
            scale.y = baseHeight * (0.75f + 0.25f * Mathf.Sin(Time.time * speed + phase));
            transform.localScale = scale;
        }
    }
}
