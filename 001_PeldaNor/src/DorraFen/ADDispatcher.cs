/*
 * Dispatcher type whose shared Instance carries the game's audio and drawing actions.
 */
using FluxUnity;

namespace DorraFen
{
    public class ADDispatcher : FluxDispatcher<ADDispatcher>
    {
    }
}
