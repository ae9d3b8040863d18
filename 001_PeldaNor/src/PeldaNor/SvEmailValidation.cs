/*
 * Builds a session-token POST that validates an email address. The address goes into the URL
 * template rather than the body, which stays null.
 */
namespace PeldaNor
{
  /// <summary> Represents the json service 00005 'email_validation' </summary>
  public class SvEmailValidation : BaseServiceRequest
  {
    public SvEmailValidation(string email)
    {
      ServiceState = ServiceState.WAITING;

      ServiceType = APIEndpoint.EMAILVALIDATION;
      TokenType = TokenType.SESSION;
      HttpMethod = HttpMethod.POST;

      URL = string.Format(ServiceManager.Instance.LinkList[ServiceType], email);
      RawData = null;
    }
  }
}
