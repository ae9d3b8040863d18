using FluxUnity;

namespace PeldaNor
{
    /// <summary>
    /// The app's dispatcher: every PeldaNor store registers here.
    /// </summary>
    public class MKDispatcher : FluxDispatcher<MKDispatcher> { }
}
