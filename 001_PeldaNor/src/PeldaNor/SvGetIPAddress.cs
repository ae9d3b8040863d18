/*
 * Builds a GET with the IP token kind to the unformatted IP address endpoint, with no body.
 */
namespace PeldaNor
{
  public class SvGetIPAddress : BaseServiceRequest
  {
    public SvGetIPAddress()
    {
      ServiceState = ServiceState.WAITING;

      ServiceType = APIEndpoint.GET_IP_ADDRESS;
      TokenType = TokenType.IP;
      HttpMethod = HttpMethod.GET;

      URL = ServiceManager.Instance.LinkList[ServiceType];
			RawData = null;
		}
	}
}
