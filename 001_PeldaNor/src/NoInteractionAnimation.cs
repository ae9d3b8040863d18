/*
 * Starts a sleep animation and a snore sound once WaitTime seconds pass with no touch or mouse
 * input, and wakes on the next input. When a SleepLock instance exists, its IsLocked flag alone
 * decides sleeping and waking, and input is ignored. Sleeping and waking both fire the same
 * trigger. The sleeping field keeps each transition from repeating every frame.
 */
using UnityEngine;

using PeldaNor;

public class NoInteractionAnimation : MonoBehaviour
{
    public Animator Animator;
    public float WaitTime;
    public string TriggerName;
    private AudioSource _AudioSource;

    public AudioClipSetting Snoring;

    private bool sleeping = false;

    private void Start()
    {
        _AudioSource = GetComponent<AudioSource>();
        _AudioSource.enabled = false;

        Invoke("TriggerSleep", WaitTime);
    }

    private void Update()
    {
        if (SleepLock.Instance != null)
        {
            if (SleepLock.Instance.IsLocked && !sleeping)
            {
                // Drops the pending timed call so that TriggerSleep does not fire a second time.
                CancelInvoke();
                TriggerSleep();
            }
            else if(!SleepLock.Instance.IsLocked && sleeping)
            {
                Invoke("TriggerSleep", WaitTime);
                TriggerAwake();
            }
        }
        else
        {
            if (Input.touchCount > 0 || Input.GetMouseButton(0))
            {
                if (sleeping)
                {
                    TriggerAwake();
                }
                CancelInvoke();
                Invoke("TriggerSleep", WaitTime);
            }
        }
    }

    private void TriggerSleep()
    {
        // While a SleepLock exists but is unlocked, the timed call does nothing, so only the lock
        // can start sleep.
        if (SleepLock.Instance != null && !SleepLock.Instance.IsLocked) return;
        sleeping = true;
        _AudioSource.enabled = true;
        _AudioSource.clip = Snoring.Clip;
        _AudioSource.volume = Snoring.Volume;
        _AudioSource.pitch = Snoring.Pitch;
        _AudioSource.loop = Snoring.Loop;
        _AudioSource.Play();
        Animator.SetTrigger(TriggerName);
    }
    private void TriggerAwake()
    {
        sleeping = false;
        _AudioSource.Stop();
        _AudioSource.enabled = false;
        Animator.SetTrigger(TriggerName);
    }
}
