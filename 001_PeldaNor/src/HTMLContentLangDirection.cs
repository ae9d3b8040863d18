/// <summary>
/// Two text directions; an unset field defaults to LeftToRight, value zero.
/// </summary>
public enum HTMLContentLangDirection
{
    LeftToRight,
    RightToLeft,
}
