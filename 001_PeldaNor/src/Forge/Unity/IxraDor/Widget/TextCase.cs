namespace Forge.Unity.IxraDor.Widget
{
    /// <summary>
    /// How a localized text is cased when shown.
    /// </summary>
    public enum TextCase
    {
        Normal,
        Lower,
        Upper
    }
}
