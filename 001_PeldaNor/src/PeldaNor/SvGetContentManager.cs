namespace PeldaNor
{
	public class SvGetContentManager : BaseServiceRequest
	{
		public SvGetContentManager()
		{
			ServiceState = ServiceState.WAITING;

			ServiceType = APIEndpoint.GET_CONTENT_MANAGER;
			TokenType = TokenType.NONE;
			HttpMethod = HttpMethod.GET;

      var platform = "ios";
#if UNITY_EDITOR || UNITY_ANDROID
			platform = "android";
#endif

      URL = string.Format(ServiceManager.Instance.LinkList[ServiceType], platform);
			RawData = null;
		}
	}
}
