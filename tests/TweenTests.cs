/*
 * Drives a locked campaign map pin's tap wobble through engine frames with DOTween, and checks the
 * wobble's scale range, that taps during it are ignored, and that a killed tween leaves the pin
 * stuck mid-animation. LockedPin builds the pin each test uses, and Animating reads its private
 * animation flag.
 */
using System.Reflection;
using DG.Tweening;
using FlyAngry;
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class TweenTests
    {
        /// <summary>
        /// Builds the pin while its root is inactive, so the pin, its audio source, both pin
        /// objects and both texts exist before activation; the wobble transform is a child of the
        /// locked pin object, and the pin is initialized with level 3 and -1.
        /// </summary>
        static CampaignMapLevelPin LockedPin(out Transform wobble)
        {
            var root = new GameObject("pin");
            root.SetActive(false);
            var pin = root.AddComponent<CampaignMapLevelPin>();
            root.AddComponent<AudioSource>();
            pin.UnlockedPin = new GameObject("unlocked");
            pin.LockedPin = new GameObject("locked");
            wobble = new GameObject("wobble").transform;
            wobble.SetParent(pin.LockedPin.transform);
            pin.UnlockedLevelText = new GameObject("unlocked text").AddComponent<TextMeshPro>();
            pin.LockedLevelText = new GameObject("locked text").AddComponent<TextMeshPro>();
            root.SetActive(true);
            var level = ScriptableObject.CreateInstance<LevelParameters>();
            level.LevelID = 3;
            pin.Initialize(level, -1);
            return pin;
        }

        static bool Animating(CampaignMapLevelPin pin)
        {
            // Reads the private _Animating field through reflection; renaming that field makes
            // GetField return null and this line throw.
            return (bool)typeof(CampaignMapLevelPin).GetField("_Animating", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(pin);
        }

        [Fact]
        public void LockedPinWobblesOverTheFramesAndIgnoresTapsUntilItsLastTweenCompletes()
        {
            UnityMain.Run(() =>
            {
                var pin = LockedPin(out var wobble);
                // A locked pin reports that it cannot be clicked.
                Assert.False(pin.CanClick);

                pin.OnPointerClick(null);
                Assert.True(Animating(pin));
                float max = 1f, min = 1f;
                // Thirty frames are enough for the whole wobble; the loop records the extreme x
                // scales along the way.
                for (int frame = 0; frame < 30; frame++)
                {
                    // a tap while it wobbles is ignored: the wobble never grows past 1.2
                    if (frame == 3) pin.OnPointerClick(null);
                    EngineHost.Step();
                    max = Mathf.Max(max, wobble.localScale.x);
                    min = Mathf.Min(min, wobble.localScale.x);
                }
                // The scale peaks at 1.2, dips to 0.8 and ends back at 1, and the flag clears only
                // once the last tween has completed.
                Assert.Equal(1.2f, max, 3);
                Assert.Equal(0.8f, min, 3);
                Assert.Equal(1f, wobble.localScale.x, 3);
                Assert.False(Animating(pin));
            });
        }

        [Fact]
        public void AKilledTweenStopsWhereItWasAndNeverCompletes()
        {
            UnityMain.Run(() =>
            {
                var pin = LockedPin(out var wobble);
                pin.OnPointerClick(null);
                // A 0.05 s step leaves the first tween partway, so the scale lies strictly between
                // 1 and its 1.2 peak.
                EngineHost.Step(0.05f);
                float reached = wobble.localScale.x;
                Assert.InRange(reached, 1.01f, 1.19f);

                // Killing every tween on the wobble transform freezes it where it is, and twenty
                // more frames change nothing.
                DOTween.Kill(wobble);
                EngineHost.Run(20);
                Assert.Equal(reached, wobble.localScale.x);
                // The flag stays set because the completion that would clear it never runs.
                Assert.True(Animating(pin));
            });
        }
    }
}
