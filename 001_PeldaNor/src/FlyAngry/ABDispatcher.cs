using FluxUnity;

namespace FlyAngry
{
    //--------------------------------------------------------------------------------------
    //                                      DISPATCHER
    //--------------------------------------------------------------------------------------
    public class ABDispatcher : FluxDispatcher<ABDispatcher> { }
}
