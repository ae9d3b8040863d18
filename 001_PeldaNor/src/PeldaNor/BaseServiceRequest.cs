/*
 * Holds the shared state of one web service request: endpoint kind, token kind, HTTP verb, URL,
 * encoded body, headers and response data. Each subclass fills these in its constructor, and the
 * public setters let the sending code update state, response code and headers later.
 */
namespace PeldaNor
{
	using System.Text;
	using System.Collections.Generic;

  public abstract class BaseServiceRequest : IServiceRequest
  {
    /// <summary>
    /// Shared by all subclasses to turn JSON text into the UTF-8 bytes stored in RawData.
    /// </summary>
    protected static UTF8Encoding m_Encoding = new UTF8Encoding();

    public ServiceState ServiceState { get; set; }
    public APIEndpoint ServiceType { get; protected set; }
    public TokenType TokenType { get; protected set; }
    public HttpMethod HttpMethod { get; protected set; }
    public int ResponseCode { get; set; }
    public int MaximumTimeoutRetries { get; set; }

    public string URL { get; protected set; }
    public string Body { get; set; }
    public byte[] RawData { get; protected set; }
    public Dictionary<string, string> Headers { get; set; }
    public Dictionary<string, string> ResponseHeaders { get; set; }

    protected BaseServiceRequest()
    {
    }
  }
}
