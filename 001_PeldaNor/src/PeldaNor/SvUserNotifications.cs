/*
 * Builds a user-token GET for notification settings. The locale fills {0} and the current ticks
 * fill {1}, so repeated calls get distinct URLs.
 */
namespace PeldaNor
{
  using System;

  public class SvUserNotifications : BaseServiceRequest
  {
    public SvUserNotifications(string locale)
    {
      ServiceState = ServiceState.WAITING;

      ServiceType = APIEndpoint.USER_NOTIFICATION_SETTINGS;
      TokenType = TokenType.USER;
      HttpMethod = HttpMethod.GET;

      URL = string.Format(ServiceManager.Instance.LinkList[ServiceType], locale, DateTime.Now.Ticks.ToString());
      RawData = null;
    }
  }
}
