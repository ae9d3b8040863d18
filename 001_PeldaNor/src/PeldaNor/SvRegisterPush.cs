/*
 * Builds a session-token POST that registers the push token. The locale fills two URL
 * placeholders, and the token is sent as push_id in a JSON body.
 */
namespace PeldaNor
{
  using UnityEngine;

  /// <summary> Represents the json service for registering the push token on the server </summary>
  public class SvRegisterPush : BaseServiceRequest
  {
    public SvRegisterPush(Locale locale)
    {
      ServiceState = ServiceState.WAITING;

      ServiceType = APIEndpoint.REGISTER_PUSH;
      TokenType = TokenType.SESSION;
      HttpMethod = HttpMethod.POST;

      // The Locale object supplies its string form for {0} and its CountryCode for {1}.
      URL = string.Format(ServiceManager.Instance.LinkList[ServiceType], locale.ToString(), locale.CountryCode);

      // The push token is read from ServiceManager when the request is built, so it must be set
      // before construction.
      string json = new SvRegisterPushJson(ServiceManager.Instance.PushToken).ToString();
      RawData = m_Encoding.GetBytes(json);
    }

    private class SvRegisterPushJson
    {
      [SerializeField] private string push_id;

      public SvRegisterPushJson(string pushId) { this.push_id = pushId; }

      public override string ToString() => JsonUtility.ToJson(this);
    }
  }
}
