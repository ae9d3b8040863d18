/*
 * Clickable component that dispatches its configured FluxActionType with no payload. The enum is
 * serialized by name through ActionTypeStr, so the saved value does not depend on the members'
 * numeric values.
 */
using System;

using Flux;

using UnityEngine;
using UnityEngine.EventSystems;

namespace Flux
{
	public class FluxSimpleButton : MonoBehaviour, IPointerClickHandler, ISerializationCallbackReceiver
	{
		public FluxActionType ActionType;

		[SerializeField, HideInInspector]
		private string ActionTypeStr;

		public void OnPointerClick(PointerEventData eventData)
		{
			FluxDispatcher.Instance.Dispatch(new FluxAction(ActionType, null));
		}

		public void OnAfterDeserialize()
		{
			try
			{
				ActionType = (FluxActionType)Enum.Parse(typeof(FluxActionType), ActionTypeStr);
			}
			catch
			{
				// If the stored name is no longer in the enum, ActionType keeps the value it was
				// deserialized with.
				Debug.LogException(new Exception("FluxSimpleButton: Error on Deserialize enum field - " + ActionTypeStr + " on object: " + name), this);
			}
		}

		public void OnBeforeSerialize()
		{
			ActionTypeStr = ActionType.ToString();
		}
	}
}
