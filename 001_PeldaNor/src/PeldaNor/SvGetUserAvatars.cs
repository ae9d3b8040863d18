/*
 * Builds a user-token GET for the user's avatars. The locale fills {0} and the current ticks fill
 * {1}, so repeated calls get distinct URLs.
 */
namespace PeldaNor
{
  using System;

  public class SvGetUserAvatars : BaseServiceRequest
  {
    public SvGetUserAvatars(string locale)
    {
      ServiceState = ServiceState.WAITING;

      ServiceType = APIEndpoint.USER_AVATAR;
      TokenType = TokenType.USER;
      HttpMethod = HttpMethod.GET;

      URL = string.Format(ServiceManager.Instance.LinkList[ServiceType], locale, DateTime.Now.Ticks.ToString());
      RawData = null;
    }
  }
}
