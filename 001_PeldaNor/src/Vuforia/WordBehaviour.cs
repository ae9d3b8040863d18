namespace Vuforia
{
    /// <summary>
    /// This class acts as an implementation for Words
    /// </summary>
    public class WordBehaviour : WordAbstractBehaviour
    {
    }
}
