/*
 * A mask that restarts its particle system each time the mouth opens and stops it when the mouth
 * closes, after the base handling runs.
 */
using PeldaNor;
using UnityEngine;

namespace Emoji {
    public class SelfieEffectBlackcat : EmojiBaseMask {
        public ParticleSystem particle;
        public override void OnMouthOpen() {
            base.OnMouthOpen();
            if (particle != null) {
                // Stop before Play so that opening the mouth during playback restarts the effect
                // from the start.
                particle.Stop();
                particle.Play();
            }
        }
        public override void OnMouthClosed() {
            base.OnMouthClosed();
            if (particle != null) {
                if (particle.isPlaying) {
                    particle.Stop();
                }
            }
        }
    }
}
