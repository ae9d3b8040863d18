/*
 * One row in the terms list. Set fills in the text, id, link and mandatory flag, and sets the
 * accept and deny toggles from the term's state. Changes to the accept toggle are passed to the
 * registered callback along with the row's id.
 */
using FluxUnity;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor
{
	public class TermsItem : MonoBehaviour
	{

		#region Properties
		public int ID { get; private set; }
		public bool IsMandatory { get; private set; }

		public bool IsAccepted
		{
			get { return AcceptToggle.isOn; }
		}
		#endregion Properties

		#region Events
		event TermCallback Callback;
		#endregion Events

		#region Fields
		public Toggle AcceptToggle;
		public Toggle DenyToggle;
		public Text DescText;
		public Button ReadButton;
		string m_Link;
		#endregion Fields

		#region MonoBehaviors
		void Start()
		{
			transform.localScale = Vector2.one;
			AcceptToggle.onValueChanged.AddListener((value) => OnAcceptChange(value));
		}

		void OnEnable()
		{

		}

		void OnAcceptChange(bool value)
		{
			if (Callback != null)
				Callback(ID, value);
		}
		#endregion MonoBehaviors

		#region Public methods
		public void Set(TermsCond tc, TermCallback callback)
		{

			// Removing the callback first stops a reused row from holding it twice when Set is
			// called again.
			Callback -= callback;
			Callback += callback;

			ID = int.Parse(tc.id);

			TextHelper.SetText(DescText, tc.text);
			DescText.resizeTextForBestFit = true;

			m_Link = tc.link;

			IsMandatory = tc.mandatory;


			// The read button is shown only when a link exists.
			ReadButton.gameObject.SetActive(!string.IsNullOrEmpty(m_Link));

			if (tc.accepted)
			{
				DenyToggle.isOn = false;
				AcceptToggle.isOn = true;

				// An accepted term reports true at once, so the owner's totals include it.
				if (Callback != null)
					Callback(ID, true);
			}
			else
			{
				AcceptToggle.isOn = false;
				DenyToggle.isOn = true;
			}

		}
		#endregion Public methods

		public void OpenLink()
		{
			if (!string.IsNullOrEmpty(m_Link))
				Application.OpenURL(m_Link);
		}
	}
}
