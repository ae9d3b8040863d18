/// <summary>
/// What a FieldValidator checks its input against.
/// </summary>
public enum FieldType
{
	Email,
	PhoneNumber,
	Password,
	Value,
	Date,
	Regex
}

/// <summary>
/// The state a FieldValidator shows for its input.
/// </summary>
public enum FieldValidationState
{
	Unfilled,
	Valid,
	Invalid
}
