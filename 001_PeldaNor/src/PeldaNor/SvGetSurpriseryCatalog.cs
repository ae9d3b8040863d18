/*
 * Builds a GET with token kind NONE for the Surprisery catalog. Locale, country, timestamp and app
 * version fill placeholders {0} to {3}, and the finished URL is logged.
 */
namespace PeldaNor
{
  public class SvGetSurpriseryCatalog : BaseServiceRequest
  {
    public SvGetSurpriseryCatalog(string locale, string countryID, string timeStamp)
    {
      ServiceState = ServiceState.WAITING;

      ServiceType = APIEndpoint.GET_SURPRISERYCATALOG;
      TokenType = TokenType.NONE;
      HttpMethod = HttpMethod.GET;

			URL = string.Format(ServiceManager.Instance.LinkList[ServiceType], locale, countryID, timeStamp, AppConfig.AppVersionMajorMinor);
      RawData = null;

			this.Log("Sup catalog URL: " + URL);
    }
  }
}
