/*
 * Declares two message types, one carrying a selected area and navigation index and one carrying
 * nothing, plus a dispatcher type derived from FluxDispatcher.
 */
using FluxUnity;

namespace CalraTra
{
    public class KidsRoom_ObjectSelected : IFluxAction, IFluxEvent
    {
        public KidsRoom_Area Area;
        public int NavigationIndex;
    }
    
    public class KidsRoom_CloseContent : IFluxAction, IFluxEvent
    {
        public KidsRoom_CloseContent()
        {
        }
    }
    
    public class KidsRoom_Dispatcher : FluxDispatcher<KidsRoom_Dispatcher>
    {
        public KidsRoom_Dispatcher()
        {
        }
    }
}
