/*
 * Drives one Animator bool on a random timer while the component is enabled. Each pass waits a
 * random time between the two second limits and then either pulses the bool true for a single
 * frame or flips its current value. Disabling the component stops the loop.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AnimatorBoolRandomSetter : MonoBehaviour {

    public string variableName;
    public Behaviour setBehaviour;
    public float minimumSeconds = 1;
    public float maximimumSeconds = 3;

    private Coroutine animateRoutine;

    void OnEnable()
    {
        animateRoutine = StartCoroutine(Animate());
    }
    void OnDisable()
    {
        if (animateRoutine != null)
        {
            StopCoroutine(animateRoutine);
            animateRoutine = null;
        }
    }

    IEnumerator Animate()
    {
        while (true)
        {
            float secs = UnityEngine.Random.Range(minimumSeconds, maximimumSeconds);
            yield return new WaitForSeconds(secs);
            Animator animator = GetComponent<Animator>();
            if (setBehaviour == Behaviour.TickTrue)
            {
                animator.SetBool(variableName, true);
                // The one-frame wait lets the Animator see the true value before it is cleared.
                yield return null;
                animator.SetBool(variableName, false);
            }
            else if (setBehaviour == Behaviour.Switch)
            {
                animator.SetBool(variableName, !animator.GetBool(variableName));
            }
        }
    }

    public enum Behaviour
    {
        TickTrue = 0,
        Switch = 1
    }
}
