using UnityEngine;
using System.Collections;
using System.Text.RegularExpressions;
using UnityEngine.UI;
using System;
using TMPro;

/// <summary>
/// Field validator.
/// This script is added as a component to any gameobject with an input field and validates it.
/// </summary>
public class FieldValidator : MonoBehaviour
{
	/// <summary>
	/// The validation animator.
	/// This animator is used to play the different states (serves for notifying different states graphically)
	/// </summary>
	public Animator ValidationAnimator;
	FieldType _Type;
	
	/// <summary>
	/// Gets or sets the type.
	/// This is the field type. From Email to regex.
	/// </summary>
	/// <value>The type.</value>
	public FieldType Type
	{
		get { return _Type; }
		set
		{
			_Type = value;
			
			if(ValidationField != null)
			{
				switch( _Type)
				{
				// Only Email and PhoneNumber change the content type; other types keep it as it
				// was.
				case FieldType.Email:
					ValidationField.contentType = InputField.ContentType.EmailAddress;
					break;
				case FieldType.PhoneNumber:
					ValidationField.contentType = InputField.ContentType.Standard;
                    break;
				}
				
				
			}
		}
	}
	
	/// <summary>
	/// Gets a value indicating if the field is valid
	/// </summary>
	/// <value><c>true</c> if this instance is valid; otherwise, <c>false</c>.</value>
	public bool IsValid
	{
		get { return _CurrentState == FieldValidationState.Valid ; }
	}
	
	/// <summary>
	/// Validator string. If the field is a value, this is the value that should equal the filled input
	/// </summary>
	public string ValidationString;
    /// <summary>
	/// The validation field.
	/// Input field component.
	/// </summary>
	public InputField ValidationField;
	/// <summary>
	/// The validation text.
	/// Text component. This is only used if ValidationField is not set.
	/// </summary>
	public Text ValidationText;
	/// <summary>
	/// The current state.
	/// This is the current state of the field.
	/// </summary>
	FieldValidationState _CurrentState;
	
	/// <summary>
	/// The on update.
	/// This triggers whenever there is a possibility that the validation state changed.
	/// </summary>
	public UnityEngine.Events.UnityEvent OnUpdate;
	
	
	/// <summary>
	/// The field animator.
	/// This contains the animator used to show that there has been input
	/// </summary>
	Animator FieldAnimator;
	
	// Use this for initialization
	void Start ()
	{
		_CurrentState = FieldValidationState.Unfilled;
		// This replaces any inspector-assigned field with this object's InputField, and with null
		// if there is none.
		ValidationField = GetComponent<InputField>();
		FieldAnimator = GetComponent<Animator>();
	}
	
	void OnEnable()
	{
		
		StartCoroutine( CheckValid());
		// Set after the coroutine starts, so its end-of-frame check compares against Unfilled and
		// an empty field fires no trigger.
		_CurrentState = FieldValidationState.Unfilled;
	}
	
	public void OnFieldChange(string value)
	{
		StartCoroutine( CheckValid());
	}
	
	/// <summary>
	/// Checks if the field is valid.
	/// Note this method compensates for the fact that it takes a few frames for the text to change to the right value.
	/// </summary>
	/// <returns>The valid.</returns>
	IEnumerator CheckValid()
	{
		yield return new WaitForEndOfFrame();
		
		// Starting from the current state means a Type with no case below leaves the state
		// unchanged.
		FieldValidationState LastGoodState = _CurrentState;
		
		if(FieldAnimator == null)
		{
			FieldAnimator = GetComponent<Animator>();
        }
		
		string currentText = "";
        if (ValidationField != null)
			currentText = ValidationField.text;
		else if(ValidationText != null)
			currentText = ValidationText.text;
		else 
		{
			Debug.LogError ("Validation Fields not properly set: " + gameObject.name);
			yield break;
		}
		
		if( ! string.IsNullOrEmpty( currentText ))
		{
			switch( Type)
			{
				case FieldType.Email:
                    if (!PeldaNor.MailValidator.IsEmail(currentText))
					{
						LastGoodState = FieldValidationState.Invalid;
					}
					else
					{
						LastGoodState = FieldValidationState.Valid;
					}
					break;
				case FieldType.Password:
					// 6 to 255 characters with at least one digit and one ASCII letter: "abc123"
					// passes, "abcdef" fails.
					if(! Regex.IsMatch(currentText, @"^(?=.*\d)(?=.*[a-zA-Z]).{6,255}$"))
					{
						LastGoodState = FieldValidationState.Invalid;
					}
					else
					{
						LastGoodState = FieldValidationState.Valid;
					}
					break;
				case FieldType.Value:
					// Exact, case-sensitive match; ValidationString must be non-null here.
					if( ! ValidationString.Equals( currentText ) )
					{
						LastGoodState = FieldValidationState.Invalid;
					}
					else
					{
						LastGoodState = FieldValidationState.Valid;
					}
					break;
				case FieldType.Date:
					// Any non-empty text counts as a valid date.
					LastGoodState = FieldValidationState.Valid;
					break;
				case FieldType.Regex:
					// The pattern is unanchored unless it anchors itself, so "\d" already matches
					// "a1b".
					if(! Regex.IsMatch (currentText, ValidationString))
					{
						LastGoodState = FieldValidationState.Invalid;
					}
					else
					{
						LastGoodState = FieldValidationState.Valid;
					}
					break;
				case FieldType.PhoneNumber:
                    if (!PeldaNor.MailValidator.IsPhone(currentText))
					{
						LastGoodState = FieldValidationState.Invalid;
					}
					else
					{
						LastGoodState = FieldValidationState.Valid;
					}
					break;
			}
			// "Filled" follows non-empty text, whatever the validity.
			FieldAnimator.SetBool("Filled", true);
		}
		else
		{
			FieldAnimator.SetBool("Filled", false);
			LastGoodState = FieldValidationState.Unfilled;
		}
		
		// The trigger name is the state's enum name, and OnUpdate only fires when the state
		// actually changes.
		if( LastGoodState != _CurrentState)
		{
			_CurrentState = LastGoodState;
			
			ValidationAnimator.SetTrigger( _CurrentState.ToString());
			if( OnUpdate != null )
				OnUpdate.Invoke();
		}
	}
}
