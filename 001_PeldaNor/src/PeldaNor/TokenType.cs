namespace PeldaNor
{
    /// <summary>
    /// Which token goes in a request's X-Reply-Token header; NONE sends no header.
    /// </summary>
    public enum TokenType
    {
        NONE,
        SESSION,
        USER,
        DEVICE,
        IP
    }
}
