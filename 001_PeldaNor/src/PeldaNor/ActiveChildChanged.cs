/*
 * Empty Flux event type; it carries no fields, only its type.
 */
namespace PeldaNor
{
    public class ActiveChildChanged : FluxUnity.IFluxEvent
    {
    }
}
