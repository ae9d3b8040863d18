/*
 * Builds a user-token GET for the daily item. The child, locale and country come from the
 * UserManagerStore singleton, and ticks fill the last placeholder.
 */
namespace PeldaNor
{
  using FluxUnity;
  using System;

  public class SvGetDaily : BaseServiceRequest
  {
    public SvGetDaily(string locale)
    {
      ServiceState = ServiceState.WAITING;

      ServiceType = APIEndpoint.DAILY_SUP;
      TokenType = TokenType.USER;
      HttpMethod = HttpMethod.GET;
      // Guests get no child, so childId stays -1 and the passed locale and the user's country are
      // sent.
      Child currentChild = null;
      if (!FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.IsGuest)
      {
        currentChild = FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentChild;
      }

      int childId = -1;
      string countryId = FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.CountryID;

      // For a signed-in child, the parent's locale and country replace the passed locale and the
      // user's country.
      if (currentChild != null)
      {
        childId = currentChild.ChildID;
        locale = currentChild.Parent.Locale.ToString();
        countryId = currentChild.Parent.CountryID;
      }

      URL = string.Format(ServiceManager.Instance.LinkList[ServiceType], childId, locale, countryId, DateTime.Now.Ticks.ToString());
      RawData = null;
    }
  }
}
