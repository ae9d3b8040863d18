namespace PeldaNor
{
  using System;

  /// <summary> Represents the json service for getting the user information </summary>
  public class SvGetUserInfo : BaseServiceRequest
  {
    /// <summary>
    /// Placeholder order is locale, then the current tick count.
    /// </summary>
    public SvGetUserInfo(string locale)
    {
      ServiceState = ServiceState.WAITING;

      ServiceType = APIEndpoint.USER_INFO;
      TokenType = TokenType.USER;
      HttpMethod = HttpMethod.GET;

      URL = string.Format(ServiceManager.Instance.LinkList[ServiceType], locale, DateTime.Now.Ticks.ToString());
      RawData = null;
    }
  }
}
