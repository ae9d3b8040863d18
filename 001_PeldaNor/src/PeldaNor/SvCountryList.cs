/*
 * Builds a GET with token kind NONE for the country list; the endpoint URL is used as is, with no
 * formatting and no body.
 */
namespace PeldaNor
{
  /// <summary> Represents the json service 00003 'country_list' </summary>
  public class SvCountryList : BaseServiceRequest
  {
    public SvCountryList()
    {
      ServiceState = ServiceState.WAITING;

      ServiceType = APIEndpoint.COUNTRY_LIST;
      TokenType = TokenType.NONE;
      HttpMethod = HttpMethod.GET;

      URL = ServiceManager.Instance.LinkList[ServiceType];
      RawData = null;
    }
  }
}
