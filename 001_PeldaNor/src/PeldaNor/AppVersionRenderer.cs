/*
 * Shows the attached Text only for the first instance started in the catalog state and fades it
 * out after five seconds; later instances deactivate themselves.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using DG.Tweening;
using PeldaNor.Flux;

namespace PeldaNor
{
	public class AppVersionRenderer : MonoBehaviour
	{
		static bool alreadyShown = false;

		IEnumerator Start()
		{
			if (alreadyShown || AppNavigationStore.Instance.CurrentNavigationState != AppNavigationStore.AppNavigationState.Catalog)
			{
				gameObject.SetActive(false);
				yield break;
			}

			alreadyShown = true;

			yield return new WaitForSeconds(5.0f);

			GetComponent<Text>().DOFade(0.0f, 0.5f);
		}
	}
}
