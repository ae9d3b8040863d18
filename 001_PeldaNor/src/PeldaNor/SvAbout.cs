/*
 * Builds a session-token GET for the about endpoint with no body; the locale fills the first
 * placeholder of the URL template.
 */
namespace PeldaNor
{
  /// <summary> Represents the json service 00009 'about' </summary>
  public class SvAbout : BaseServiceRequest
  {
    public SvAbout(string locale)
    {
      ServiceState = ServiceState.WAITING;

      ServiceType = APIEndpoint.ABOUT;
      TokenType = TokenType.SESSION;
      HttpMethod = HttpMethod.GET;

      URL = string.Format(ServiceManager.Instance.LinkList[ServiceType], locale);
      RawData = null;
    }
  }
}
