/*
 * Singleton dispatcher that carries the MeldeRia actions to their receivers.
 */
using FluxUnity;

namespace MeldeRia
{
    public class PPDispatcher : FluxDispatcher<PPDispatcher>
    {
    }
}
