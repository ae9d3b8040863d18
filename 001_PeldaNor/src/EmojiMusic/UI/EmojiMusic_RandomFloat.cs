/*
 * On each enable, writes a random float between minimumSeconds and maximimumSeconds into the named
 * parameter of this object's Animator.
 */
using UnityEngine;

namespace EmojiMusic.UI
{
    public class EmojiMusic_RandomFloat : MonoBehaviour
    {
        public float minimumSeconds = 1f;
        public float maximimumSeconds = 3f;
        public string variableName;

        private void OnEnable()
        {
            var sign = Random.Range(minimumSeconds, maximimumSeconds);
            GetComponent<Animator>().SetFloat(variableName, sign);
        }
    }
}
