/*
 * Builds a user-token GET listing the surprises unlocked for one child. Child id, locale, country
 * and current ticks fill {0} to {3}, and the ticks give each call a new URL.
 */
namespace PeldaNor
{
  using System;

  /// <summary> Represents the json service 00011 'unlocked_surprises' </summary>
  public class SvUnlockedSurprises : BaseServiceRequest
  {
    public SvUnlockedSurprises(string locale, int childID, string countryID)
    {
      ServiceState = ServiceState.WAITING;

      ServiceType = APIEndpoint.UNLOCKED_SURPRISES;
      TokenType = TokenType.USER;
      HttpMethod = HttpMethod.GET;

      URL = string.Format(ServiceManager.Instance.LinkList[ServiceType], childID, locale, countryID, DateTime.Now.Ticks.ToString());
      RawData = null;
    }
  }
}
