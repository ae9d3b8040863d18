namespace PeldaNor
{
    /// <summary>
    /// The kind of a brush (BrushItem.Type); its values are set in the brush assets, and no code
    /// names one.
    /// </summary>
    public enum BrushType
    {
    }
}
