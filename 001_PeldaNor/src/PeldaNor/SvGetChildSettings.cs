/*
 * Builds a user-token GET for child settings. The current DateTime ticks fill the second
 * placeholder, so repeated calls get distinct URLs.
 */
namespace PeldaNor
{
  using System;

  public class SvGetChildSettings : BaseServiceRequest
  {
    public SvGetChildSettings(string locale)
    {
      ServiceType = APIEndpoint.GET_CHILD_SETTINGS;
      TokenType = TokenType.USER;
      HttpMethod = HttpMethod.GET;

      URL = string.Format(ServiceManager.Instance.LinkList[ServiceType], locale, DateTime.Now.Ticks.ToString());
      RawData = null;
    }
  }
}
