/*
 * Builds a GET with token kind NONE for the terms. The locale fills {0} and the integer country id
 * fills {1}, and no body is sent.
 */
namespace PeldaNor
{
  /// <summary> Represents the json service 00006 'terms' </summary>
  public class SvTerms : BaseServiceRequest
  {
    public SvTerms(string locale, int countryID)
    {
      ServiceState = ServiceState.WAITING;

      ServiceType = APIEndpoint.TERMS;
      TokenType = TokenType.NONE;
      HttpMethod = HttpMethod.GET;

      URL = string.Format(ServiceManager.Instance.LinkList[ServiceType], locale, countryID);
      RawData = null;
    }
  }
}
