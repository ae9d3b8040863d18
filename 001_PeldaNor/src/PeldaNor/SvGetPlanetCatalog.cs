/*
 * Builds a GET with token kind NONE for the planet catalog. Locale, country, timestamp and app
 * version fill placeholders {0} to {3} in that order.
 */
namespace PeldaNor
{
  public class SvGetPlanetCatalog: BaseServiceRequest
  {
    public SvGetPlanetCatalog(string locale, string countryID, string timeStamp)
    {
      ServiceState = ServiceState.WAITING;

      ServiceType = APIEndpoint.GET_PLANETCATALOG;
      TokenType = TokenType.NONE;
      HttpMethod = HttpMethod.GET;

			URL = string.Format(ServiceManager.Instance.LinkList[ServiceType], locale, countryID, timeStamp, AppConfig.AppVersionMajorMinor);
      RawData = null;
    }
  }
}
