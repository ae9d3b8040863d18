/*
 * Animator state behaviour that loops the run sound while its state is active.
 */
using UnityEngine;

public class AnimalRunLoopSound : StateMachineBehaviour
{
	#region Member variables

	AnimalSounds _AnimalSounds;

	#endregion



	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (_AnimalSounds == null)
		{
			// Cached after the first lookup, which searches the animator's object and its parents.
			_AnimalSounds = animator.GetComponentInParent<AnimalSounds>();
		}

		_AnimalSounds.PlayRun();
	}

	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		_AnimalSounds.StopRunLoop();
	}
}
