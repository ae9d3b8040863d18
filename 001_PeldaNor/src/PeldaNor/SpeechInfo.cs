/*
 * ScriptableObject asset holding one language's voice clips as AudioClipSetting values, with a
 * single clip for some prompts and a list for others. The bundle manager loads it from a language
 * bundle by asset name and passes it to callers. Its assets belong to that bundle and are unloaded
 * when another bundle replaces it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PeldaNor
{
    [CreateAssetMenu(fileName = "SpeechInfo", menuName = "SpeechInfo", order = 1)]
    public class SpeechInfo : ScriptableObject
    {
        /// <summary>
        /// Stored as data only; bundle selection uses the manager's own configured codes, not this
        /// field.
        /// </summary>
        public string LangCode;
        public AudioClipSetting Welcome;
        public AudioClipSetting WelcomeBack;
        public List<AudioClipSetting> WelcomeNext;
        public List<AudioClipSetting> DaylyAvailable;
        public AudioClipSetting UnlockedAndPlay;
        public AudioClipSetting UnlockTomorrow;
        public AudioClipSetting PlayForSTars;
        public AudioClipSetting PlayComplete;
        public List<AudioClipSetting> PlayCheer;
        public List<AudioClipSetting> ParentGate;
        public AudioClipSetting PlayLearn;
        public AudioClipSetting ReadStories;
        public AudioClipSetting DiscoverPlanet;
        public AudioClipSetting DrawAndPaint;
        public AudioClipSetting WatchVideos;
        public AudioClipSetting DownloadStart;
        public List<AudioClipSetting> DownloadProgress;
        public AudioClipSetting WelcomeSurprisery;
        public AudioClipSetting SurpriseryExplanation;
        public AudioClipSetting SurpriseryStartup;
        public AudioClipSetting OnBoardingStage1;
        public AudioClipSetting OnBoardingStage4;
        public AudioClipSetting OnBoardingStage5;
        public AudioClipSetting OnBoardingStage6;
        public AudioClipSetting OnBoardingStage7;
        public AudioClipSetting OnBoardingStage8;
        public AudioClipSetting ReasonToRegister;
    }
}
