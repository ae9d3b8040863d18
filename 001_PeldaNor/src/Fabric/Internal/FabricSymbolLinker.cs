/*
 * Declares an empty public class whose only member is a parameterless constructor.
 */
namespace Fabric.Internal
{
    public class FabricSymbolLinker
    {
        public FabricSymbolLinker()
            {
            }
    }
}
