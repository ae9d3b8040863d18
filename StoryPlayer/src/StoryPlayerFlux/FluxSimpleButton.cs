using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;

#if UNITY_5 || UNITY_4_6
namespace StoryPlayerFlux
{
	/// <summary>
	/// Component to be placed on the same object where a Button is used. It will dispatch an action of the given type.
	/// </summary>
	public class FluxSimpleButton : MonoBehaviour, ISerializationCallbackReceiver, IPointerClickHandler
	{
		#region public enum fields

		public FluxActionType ActionType;

		#endregion

		#region SerializedField
		[SerializeField][HideInInspector]
		string ActionTypeStr;
		#endregion


		public void OnPointerClick (PointerEventData eventData)
		{
			FluxDispatcher.Instance.Dispatch (new FluxAction (ActionType));
		}

		#region ISerializationCallbackReceiver Implementation

		public void OnAfterDeserialize ()
		{

			try{
				ActionType = (FluxActionType)Enum.Parse (typeof(FluxActionType), ActionTypeStr);
			}catch{
				Debug.LogException(new Exception("FluxSimpleButton: Error on Deserialize enum field - " + ActionTypeStr + " on object: " + name), this);
			}

		}

		public void OnBeforeSerialize ()
		{
			ActionTypeStr = ActionType.ToString ();
		}

		#endregion

	}
}

#endif
