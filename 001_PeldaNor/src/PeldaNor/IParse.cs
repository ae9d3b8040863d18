namespace PeldaNor
{
    /// <summary>
    /// Turns a server reply into T; DataFetcher hands the parser itself to its callback.
    /// </summary>
    public interface IParse<T>
    {
        string Json { get; }
        T Result { get; }
        T Parse(string json);
    }
}
