namespace PeldaNor
{
  /// <summary> Represents the json service for all USER FORM REGISTRATION to the server </summary>
  public class SvRegister : BaseServiceRequest
  {
    /// <summary>
    /// The body is passed in already built and sent as given, UTF-8 encoded.
    /// </summary>
    public SvRegister(string locale, string body)
    {
      ServiceState = ServiceState.WAITING;

      ServiceType = APIEndpoint.REGISTER;
      TokenType = TokenType.SESSION;
      HttpMethod = HttpMethod.POST;

      URL = string.Format(ServiceManager.Instance.LinkList[ServiceType], locale);
      RawData = m_Encoding.GetBytes(body);
    }
  }
}
