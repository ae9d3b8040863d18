/*
 * Builds a session-token POST that logs in, with the locale in the URL and the credentials in a
 * JSON body.
 */
namespace PeldaNor
{
  using UnityEngine;

  /// <summary> Represents the json service 00007 'login' </summary>
  public class SvLogin : BaseServiceRequest
  {
    public SvLogin(string locale, string email, string passwordHash)
    {
      ServiceState = ServiceState.WAITING;

      ServiceType = APIEndpoint.LOGIN;
      TokenType = TokenType.SESSION;
      HttpMethod = HttpMethod.POST;

      URL = string.Format(ServiceManager.Instance.LinkList[ServiceType], locale);

      // The password is already hashed by the caller and is sent under the password key; the email
      // is sent under username.
      string json = new SvLoginJson(email, passwordHash).ToString();
      RawData = m_Encoding.GetBytes(json);
    }

    private class SvLoginJson
    {
      /// <summary>
      /// These field names are the JSON keys the login body uses.
      /// </summary>
      [SerializeField] private string username;
      [SerializeField] private string password;

      public SvLoginJson(string userName, string pswd)
      {
        username = userName;
        password = pswd;
      }

      public override string ToString() => JsonUtility.ToJson(this);
    }
  }
}
