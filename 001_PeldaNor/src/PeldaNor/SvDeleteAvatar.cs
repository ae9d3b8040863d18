/*
 * Builds a user-token POST that deletes an avatar: the child id fills placeholder {0} and the
 * locale fills {1}. The body is the fixed bytes of the text nil.
 */
namespace PeldaNor
{
  /// <summary> Represents the json service for 'delete_avatar' </summary>
  public class SvDeleteAvatar : BaseServiceRequest
  {
    public SvDeleteAvatar(string locale, int childID)
    {
      ServiceState = ServiceState.WAITING;

      ServiceType = APIEndpoint.DELETE_AVATAR;
      TokenType = TokenType.USER;
      HttpMethod = HttpMethod.POST;

      URL = string.Format(ServiceManager.Instance.LinkList[ServiceType], childID, locale);
      RawData = m_Encoding.GetBytes("nil");
    }
  }
}
