/*
 * Button handler that, on each click, dispatches a start-game action carrying this level's
 * parameters and then an open-game action, in that order.
 */
using UnityEngine;
using UnityEngine.UI;

using FluxUnity;

namespace GarneLia
{
	public class StartLevelHandler : MonoBehaviour
	{
		public LevelParameters Parameters;

		void Start()
		{
			this.GetComponent<Button>().onClick.AddListener( () =>
			{
				FluxDispatcher<CRDispatcher>.Instance.Dispatch( new CRStartGame{ Parameters = Parameters});
				FluxDispatcher<CRDispatcher>.Instance.Dispatch( new OpenGame());
			});
		}
	}			
}
