/*
 * The request verbs an IServiceRequest reports to ServiceManager.
 */
namespace PeldaNor
{
    public enum HttpMethod
    {
        GET,
        POST
    }
}
