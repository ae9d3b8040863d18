/*
 * Every 25th frame, while base layer 0 of the animator sits in the standby state, a 10% roll fires
 * one of four asteroid triggers.
 */
using UnityEngine;

public class BackgroundAsteroidManager : MonoBehaviour {
		public Animator AsteroidAnimator;
		private static int m_StandbyStateID = Animator.StringToHash("Asteroids_standby");
		
		private void Update () {
			if( Time.frameCount % 25 == 0 ){ // Every 25 frame, test!
				if( AsteroidAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash == m_StandbyStateID ){
					if( Random.Range(0,100) < 10 ){ // 10%
						// The integer range excludes 5, so this picks 1 to 4.
						int picOne = Random.Range(1,5);
						AsteroidAnimator.SetTrigger( "trgAsteroid"+picOne );
					}
				}
			}
		}
		
}
