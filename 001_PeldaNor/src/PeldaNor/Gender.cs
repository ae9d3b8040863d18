namespace PeldaNor
{
    /// <summary>
    /// A child's gender as the pickers show it; NONE when not given.
    /// </summary>
    public enum Gender
    {
        MALE,
        FEMALE,
        NONE
    }
}
