namespace PeldaNor
{
    /// <summary>
    /// Decides what item a cell holds; null leaves the cell empty.
    /// </summary>
    public interface IHexPattern
    {
        HexPanternItem? Evaluate(Hex hex);
    }
}
