/*
 * Builds a user-token GET for logout. A tmst parameter with the current ticks is appended with
 * "&", so the formatted template must already contain a query string.
 */
namespace PeldaNor
{
  using System;

  /// <summary> Represents the json service 00008 'logout' </summary>
  public class SvLogout : BaseServiceRequest
  {
    public SvLogout(string locale)
    {
      ServiceState = ServiceState.WAITING;

      ServiceType = APIEndpoint.LOGOUT;
      TokenType = TokenType.USER;
      HttpMethod = HttpMethod.GET;

      URL = string.Format(ServiceManager.Instance.LinkList[ServiceType], locale) + "&tmst=" + DateTime.Now.Ticks;
      RawData = null;
    }
  }
}
