/*
 * Builds a user-token POST that updates an avatar. The child id fills {0} and the locale fills
 * {1}, and the caller's JSON text is encoded unchanged as the body.
 */
namespace PeldaNor
{
  /// <summary> Represents the json service for 'update_avatar' </summary>
  public class SvUpdateAvatar : BaseServiceRequest
  {
    public SvUpdateAvatar(string locale, int childID, string json)
    {
      ServiceState = ServiceState.WAITING;

      ServiceType = APIEndpoint.UPDATE_AVATAR;
      TokenType = TokenType.USER;
      HttpMethod = HttpMethod.POST;

      URL = string.Format(ServiceManager.Instance.LinkList[ServiceType], childID, locale);
      RawData = m_Encoding.GetBytes(json);
    }
  }
}
