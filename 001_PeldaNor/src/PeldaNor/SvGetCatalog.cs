namespace PeldaNor
{
	using FluxUnity;

  public class SvGetCatalog : BaseServiceRequest
  {
    public SvGetCatalog(User currentUser, int timestamp)
    {
      ServiceState = ServiceState.WAITING;

      ServiceType = APIEndpoint.CATALOG;
      TokenType = TokenType.NONE;
      HttpMethod = HttpMethod.GET;

      var platform = "ios";
#if UNITY_EDITOR || UNITY_ANDROID
			platform = "android";
#endif

      URL = string.Format(
				ServiceManager.Instance.LinkList[ServiceType],
				currentUser.Locale,
        AppConfig.AppVersionMajorMinor,
        currentUser.CountryID,
        platform,
        timestamp
      );

			this.Log("Fetching catalog from " + URL);

      RawData = null;
    }
  }
}
