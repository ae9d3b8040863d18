/*
 * Builds a user-token POST that updates notification settings. The locale fills the URL template,
 * and the caller's JSON text is encoded unchanged as the body.
 */
namespace PeldaNor
{
  public class SvUpdateNotifications : BaseServiceRequest
  {
    public SvUpdateNotifications(string locale, string json)
    {
      ServiceState = ServiceState.WAITING;

      ServiceType = APIEndpoint.UPDATE_NOTIFICATIONS;
      TokenType = TokenType.USER;
      HttpMethod = HttpMethod.POST;

      URL = string.Format(ServiceManager.Instance.LinkList[ServiceType], locale);
      RawData = m_Encoding.GetBytes(json);
    }
  }
}
