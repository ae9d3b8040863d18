/*
 * Builds a user-token POST that creates an avatar: the locale fills the URL template, and the name
 * and avatar id go into a JSON body.
 */
namespace PeldaNor
{
  using UnityEngine;

  /// <summary> Represents the json service for 'create_avatar' </summary>
  public class SvCreateAvatar : BaseServiceRequest
  {
    public SvCreateAvatar(string locale, string name, int avatar_id)
    {
      ServiceState = ServiceState.WAITING;

      ServiceType = APIEndpoint.CREATE_AVATAR;
      TokenType = TokenType.USER;
      HttpMethod = HttpMethod.POST;

      URL = string.Format(ServiceManager.Instance.LinkList[ServiceType], locale);

      // The avatar id is converted to a string first, so the JSON holds it as a quoted value, e.g.
      // "avatar_id":"7" rather than a number.
      string json = new SvCreateAvatarJson(avatar_id.ToString(), (name)).ToString();
      RawData = m_Encoding.GetBytes(json);
    }

    private class SvCreateAvatarJson
    {
      /// <summary>
      /// JsonUtility includes private fields only when they are marked SerializeField; the field
      /// names are the keys the server receives.
      /// </summary>
      [SerializeField] private string avatar_id;
      [SerializeField] private string name;

      public SvCreateAvatarJson(string avatarId, string name)
      {
				this.avatar_id = avatarId;
				this.name = name;
			}

      public override string ToString() => JsonUtility.ToJson(this);
    }
	}
}
