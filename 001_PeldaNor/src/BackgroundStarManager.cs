/*
 * Collects the child animators once at start. Then, every 20th frame, a 40% roll shows a star on
 * one randomly chosen child.
 */
using UnityEngine;
using System.Collections.Generic;

public class BackgroundStarManager : MonoBehaviour
	{
		List<Animator> m_AnimList;
	
		void Start () {
			m_AnimList = new List<Animator>();
			for ( int i = 0; i < transform.childCount; i++) {
				Animator anim = transform.GetChild(i).GetComponent<Animator>();
				if (anim != null)
					m_AnimList.Add(anim);
			}
			// Deactivating stops Update from indexing an empty list, which would throw.
			if( m_AnimList.Count == 0 ){
				gameObject.SetActive(false);
			}
		}

		void Update () {
			if( Time.frameCount % 20 == 0 ){ // Every 20 frame, test!
				if( Random.Range(0,100) < 40 ){ // 40%
						int pickOne = Random.Range(0, m_AnimList.Count);
						m_AnimList[pickOne].SetTrigger("trgShowStar");
				}
			}
		}
}
