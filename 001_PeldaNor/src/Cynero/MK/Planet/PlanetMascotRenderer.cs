/*
 * Animates the mascot as a state machine over m_CurrentState and plays its sounds through one
 * AudioSource that stays disabled while silent. Update polls that state every frame. An idle
 * mascot falls asleep after m_SleepWaitTime seconds without touch or mouse input, and otherwise
 * blinks or waves at random intervals. A touch wakes a sleeping mascot into a wave, and a jump
 * ends when the animator leaves its jump state. PlanetMascotEvt refreshes map the store's
 * CurrentMascotState to talk, shut, jump or the spaceship sound, and AnswerRenderer calls the
 * public triggers directly.
 */
using System;
using System.Collections;
using FluxUnity;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Cynero.MK.Planet {

  public class PlanetMascotRenderer : FluxBaseRenderer {
    /// <summary>
    /// These hashes are compared against the shortNameHash of layer 0 to tell which animator state
    /// is playing.
    /// </summary>
    private static readonly int s_IdleState = Animator.StringToHash("Mascot_standby");
    private static readonly int s_JumpState = Animator.StringToHash("Mascot_jump");
    [SerializeField] Animator m_MascotAnimator;
    [SerializeField] AudioSource m_AudioSource;
    [SerializeField] AudioClipSetting m_SnoringClip;
    [SerializeField] AudioClipSetting m_JumpClip;
    [SerializeField] AudioClipSetting m_WhohoClip;
    [SerializeField] AudioClipSetting m_BlinkClip;
    [SerializeField] AudioClipSetting m_TalkClip;
    [SerializeField] AudioClipSetting m_SpaceshipClip;
    [SerializeField] PlanetMascotState m_CurrentState;
    [SerializeField] float m_SleepWaitTime;
    DateTime m_LastInteration;
    DateTime m_LastRandAnim;
    int m_NextWaitTime;

    PlanetStore _Store;
    bool _Unregistered = false;

    void OnDestroy() {
      if (!_Unregistered) {
        _Unregistered = true;

        if (_Store != null) {
          _Store.UnregisterObserver(this);
        }
      }
    }

    private void Start() {
      _Store = FluxBaseMonoBehaviourStore<PlanetStore>.Instance;
      _Store.RegisterObserver(this);
    }

    public override void Refresh(IFluxEvent refreshEvent) {
      if (refreshEvent is PlanetMascotEvt) {
        var state = _Store.CurrentMascotState;
        switch (state) {
          case PlanetMascotState.Talk: TriggerTalk(); break;
          case PlanetMascotState.Shut: TriggerShut(); break;
          case PlanetMascotState.Jump: TriggerJump(); break;
          case PlanetMascotState.Spaceship: TriggerStartSpaceship(); break;
        }
      }
    }

    /// <summary>
    /// The first random animation comes 10 s after Awake; Update draws the later gaps.
    /// </summary>
    void Awake() {
      m_CurrentState = PlanetMascotState.Idle;
      m_AudioSource.enabled = false;
      m_LastInteration = DateTime.Now;
      m_LastRandAnim = DateTime.Now;
      m_NextWaitTime = 10;
    }

    void Update() {
      if (m_CurrentState == PlanetMascotState.Jump) {
        if (m_MascotAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash != s_JumpState) {
          m_CurrentState = PlanetMascotState.Idle;
        }
      } else if (m_CurrentState == PlanetMascotState.Sleep) {
        // Waking goes straight into a wave and sets the next random gap to 10 to 19 s, because
        // Random.Range with ints excludes its maximum.
        if (Input.touchCount > 0 || Input.GetMouseButton(0)) {
          TriggerAwake();
          m_CurrentState = PlanetMascotState.Wave;
          StartCoroutine(Wave());
          m_LastRandAnim = DateTime.Now;
          m_NextWaitTime = UnityEngine.Random.Range(10, 20);
        }
      } else if (m_CurrentState == PlanetMascotState.Idle) {
        if (Input.touchCount > 0 || Input.GetMouseButton(0)) {
          m_LastInteration = DateTime.Now;
        }

        // This timer runs before the spaceship check, so the mascot can fall asleep while the
        // spaceship sound plays.
        if (DateTime.Now - m_LastInteration > TimeSpan.FromSeconds(m_SleepWaitTime)) {
          Sleep();
          return;
        }

        if (m_SpaceshipClip != null && m_AudioSource.clip == m_SpaceshipClip.Clip && m_AudioSource.isPlaying) { return; }

        // Each pick sets a 9 to 17 s gap, and Random.Range(0, 10) < 3 gives a wave 3 times in 10
        // and a blink otherwise.
        if (DateTime.Now - m_LastRandAnim > TimeSpan.FromSeconds(m_NextWaitTime)) {
          m_NextWaitTime = UnityEngine.Random.Range(9, 18);
          m_LastRandAnim = DateTime.Now;
          if (UnityEngine.Random.Range(0, 10) < 3) {
            m_CurrentState = PlanetMascotState.Wave;
            StartCoroutine(Wave());
          } else {
            m_CurrentState = PlanetMascotState.Blink;
            StartCoroutine(Blink());
          }
        }
      }
    }

    public void TriggerJump() {
      if (m_CurrentState != PlanetMascotState.Idle) {
        return;
      }

      PlayAudio(m_JumpClip);
      m_CurrentState = PlanetMascotState.Jump;
      m_MascotAnimator.SetTrigger("Jump");
    }

    /// <summary>
    /// Unlike TriggerJump, this skips the idle check, so a correct answer jumps from any state.
    /// </summary>
    public void TriggerWhoho() {
      PlayAudio(m_WhohoClip);
      m_CurrentState = PlanetMascotState.Jump;
      m_MascotAnimator.SetTrigger("Jump");
    }

    public void TriggerBlink() {
      if (m_CurrentState != PlanetMascotState.Idle) {
        return;
      }

      PlayAudio(m_BlinkClip);
      m_CurrentState = PlanetMascotState.Blink;
      StartCoroutine(Blink());
    }

    public void TriggerWave() {
      if (m_CurrentState != PlanetMascotState.Idle) {
        return;
      }

      m_CurrentState = PlanetMascotState.Wave;
      StartCoroutine(Wave());
    }

    public void TriggerTalk() {
      PlayAudio(m_TalkClip);
      m_CurrentState = PlanetMascotState.Talk;
      m_MascotAnimator.SetBool("Talk", true);
    }

    public void TriggerShut() {
      // Audio stops only if the mascot was talking or the talk clip is still loaded, so other
      // sounds keep playing.
      if (m_CurrentState == PlanetMascotState.Talk || (m_TalkClip != null && m_AudioSource.clip == m_TalkClip.Clip)) { StopAudio(); }
      m_CurrentState = PlanetMascotState.Idle;
      m_MascotAnimator.SetBool("Talk", false);
    }

    public void TriggerStartSpaceship() {
      PlayAudio(m_SpaceshipClip);
    }

    /// <summary>
    /// The guard drops a blink if the state changed before the coroutine ran. Once the animator is
    /// back in idle, the coroutine waits the loaded clip's length and stops the audio only if no
    /// other state took over meanwhile.
    /// </summary>
    IEnumerator Blink() {
      if (m_CurrentState != PlanetMascotState.Blink) {
        yield break;
      }

      m_MascotAnimator.SetTrigger("Blink");
      PlayAudio(m_BlinkClip);
      while (m_MascotAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash != s_IdleState) {
        yield return null;
      }
      yield return new WaitForSeconds(m_AudioSource.clip.length);
      if (m_CurrentState == PlanetMascotState.Blink) { StopAudio(); }
      m_CurrentState = PlanetMascotState.Idle;
    }

    IEnumerator Wave() {
      if (m_CurrentState != PlanetMascotState.Wave) {
        yield break;
      }

      m_CurrentState = PlanetMascotState.Wave;
      m_MascotAnimator.SetTrigger("Wave");

      // The first loop waits for the wave animation to leave the idle state and gives up if the
      // state changes. The second loop waits for the animator to return to idle.
      while (m_CurrentState == PlanetMascotState.Wave && m_MascotAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash == s_IdleState) {
        yield return null;
      }
      while (m_MascotAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash != s_IdleState) {
        yield return null;
      }
      if (m_CurrentState == PlanetMascotState.Wave) { StopAudio(); }
      m_CurrentState = PlanetMascotState.Idle;
    }

    /// <summary>
    /// Only an idle mascot can sleep, and the snoring uses its clip setting's own loop flag.
    /// </summary>
    void Sleep() {
      if (m_CurrentState != PlanetMascotState.Idle) {
        return;
      }

      m_CurrentState = PlanetMascotState.Sleep;
      PlayAudio(m_SnoringClip);
      m_MascotAnimator.SetBool("Sleep", true);
    }

    void TriggerAwake() {
      if (m_CurrentState == PlanetMascotState.Sleep) { StopAudio(); }
      m_CurrentState = PlanetMascotState.Idle;
      m_LastInteration = DateTime.Now;
      m_MascotAnimator.SetBool("Sleep", false);
    }

    /// <summary>
    /// A null setting is ignored and leaves the current sound playing. Otherwise the source is
    /// enabled and takes the setting's volume, pitch and loop.
    /// </summary>
    void PlayAudio(AudioClipSetting clip) {
      if (clip != null) {
        m_AudioSource.enabled = true;
        m_AudioSource.clip = clip.Clip;
        m_AudioSource.volume = clip.Volume;
        m_AudioSource.pitch = clip.Pitch;
        m_AudioSource.loop = clip.Loop;
        m_AudioSource.Play();
      }
    }

    /// <summary>
    /// Clearing the clip matters because TriggerShut and the idle spaceship check compare against
    /// the loaded clip.
    /// </summary>
    void StopAudio() {
      m_AudioSource.Stop();
      m_AudioSource.enabled = false;
      m_AudioSource.clip = null;
    }
  }
}
