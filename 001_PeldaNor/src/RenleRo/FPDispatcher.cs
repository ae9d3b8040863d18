using FluxUnity;

namespace RenleRo
{
    //--------------------------------------------------------------------------------------
    //                                      DISPATCHER
    //--------------------------------------------------------------------------------------
    public class FPDispatcher : FluxDispatcher<FPDispatcher> { }
}
