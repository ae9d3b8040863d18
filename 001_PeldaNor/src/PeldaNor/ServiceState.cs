namespace PeldaNor
{
    /// <summary>
    /// A request waits until ServiceManager sends it, runs while it is in flight and is done once
    /// its response code is set.
    /// </summary>
    public enum ServiceState
    {
        WAITING,
        RUNNING,
        DONE
    }
}
