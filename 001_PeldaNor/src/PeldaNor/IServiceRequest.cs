using System.Collections.Generic;

namespace PeldaNor
{
    /// <summary>
    /// A web API request as ServiceManager sends it: the request fills the address, token kind,
    /// method and body; the manager fills the response code, body and headers.
    /// </summary>
    public interface IServiceRequest
    {
        ServiceState ServiceState { get; set; }
        APIEndpoint ServiceType { get; }
        TokenType TokenType { get; }
        HttpMethod HttpMethod { get; }
        int ResponseCode { get; set; }
        int MaximumTimeoutRetries { get; set; }

        string URL { get; }
        string Body { get; set; }
        byte[] RawData { get; }
        Dictionary<string, string> Headers { get; set; }
        Dictionary<string, string> ResponseHeaders { get; set; }
    }
}
