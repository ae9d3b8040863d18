namespace Cynero.MK.Ralvovik
{
    /// <summary>
    /// One value per career mask; the database, the saved unlock list and the fun facts are keyed
    /// by it.
    /// </summary>
    public enum RalvovikProfession
    {
        Veterinary,
        Baker,
        Director,
        Dj,
        Painter,
        Scientist,
        Skater,
        Soccer
    }
}
