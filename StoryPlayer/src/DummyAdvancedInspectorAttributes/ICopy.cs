/*
 * Declares a Copy method that takes a destination object and returns an object.
 */
namespace DummyAdvancedInspectorAttributes
{
    public interface ICopy
    {

        object Copy(object destination);
    }

}
