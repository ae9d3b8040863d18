/*
 * A two-toggle gender selector whose labels take the Selected or DeSelected color as their toggle
 * turns on or off. SetGender sets the toggles from a Gender value, and GetGender maps them back,
 * giving NONE when neither is on.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor
{
	public class GenderControl : MonoBehaviour 
	{
		#region Public members

		public ToggleGroup TGroup;

		public Toggle MaleButton;

		public Toggle FemaleButton;

		public Text MaleLabel;

		public Text FemaleLabel;

		public Color Selected;

		public Color DeSelected;

		#endregion

		#region Unity methods

		// Use this for initialization
		void Start () 
		{
			// Each toggle recolors its own label whenever its value changes.
			MaleButton.onValueChanged.AddListener (((b) => 
			{
				OnToggleChanged (MaleLabel, b);
			}));

			FemaleButton.onValueChanged.AddListener (((b) => 
			{
				OnToggleChanged (FemaleLabel, b);
			}));
		}
		#endregion

		#region Private methods
		private void OnToggleChanged(Text text, bool value)
		{
			if (value) 
			{
				text.color = Selected;
			}
			else 
			{
				text.color = DeSelected;
			}
		}
		#endregion

		#region Public methods
		public void SetGender(Gender mode)
		{
			// Switch-off is allowed for the moment so that NONE can clear both toggles, then it is
			// turned off again.
			TGroup.allowSwitchOff = true;
			switch (mode) 
			{
				case Gender.NONE: 
				{
					MaleButton.isOn = false; 
					FemaleButton.isOn = false; 
					break;
				}
				case Gender.FEMALE: 
				{
					FemaleButton.isOn = true;
					MaleButton.isOn = false;
					break;
				}
				case Gender.MALE:
				{
					FemaleButton.isOn = false;
					MaleButton.isOn = true;
					break;
				}
			}
			// The labels are recolored here too, because a toggle that already held the requested
			// value raises no change event.
			OnToggleChanged(MaleLabel, MaleButton.isOn);
			OnToggleChanged(FemaleLabel, FemaleButton.isOn);
			TGroup.allowSwitchOff = false;
		}

		public Gender GetGender()
		{
			// Male is checked first, so it wins if both toggles are on.
			if (MaleButton.isOn) 
			{
				return Gender.MALE;
			} 
			else if (FemaleButton.isOn) 
			{
				return Gender.FEMALE;
			}
			return Gender.NONE;
		}
		#endregion
	}
}
