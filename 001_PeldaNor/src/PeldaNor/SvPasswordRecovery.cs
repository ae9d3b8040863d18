/*
 * Builds a session-token POST that asks for password recovery. The locale fills the URL template,
 * and the email is the only body field.
 */
namespace PeldaNor
{
  using UnityEngine;

  /// <summary> Represents the json service 00010 'password_recovery' </summary>
  public class SvPasswordRecovery : BaseServiceRequest
  {
    public SvPasswordRecovery(string locale, string email)
    {
      ServiceState = ServiceState.WAITING;

      ServiceType = APIEndpoint.PASSWORDRECOVERY;
      TokenType = TokenType.SESSION;
      HttpMethod = HttpMethod.POST;

      URL = string.Format(ServiceManager.Instance.LinkList[ServiceType], locale);

      string json = new SvPasswordRecoveryJson(email).ToString();
      RawData = m_Encoding.GetBytes(json);
    }

    private class SvPasswordRecoveryJson
    {
      [SerializeField] private string email;

      public SvPasswordRecoveryJson(string email) { this.email = email; }

      public override string ToString() => JsonUtility.ToJson(this);
    }
  }
}
