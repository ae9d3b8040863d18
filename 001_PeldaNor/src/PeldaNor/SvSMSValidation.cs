/*
 * Builds a GET with token kind NONE that asks for SMS validation. The number fills {0} and the
 * locale fills {1}, then a tmst ticks parameter is appended after the template's query.
 */
namespace PeldaNor
{
	using System;

  /// <summary> Represents the json service 00004 'sms_validation' </summary>
  public class SvSMSValidation : BaseServiceRequest
  {
    public SvSMSValidation(string locale, string number)
    {
      ServiceState = ServiceState.WAITING;

      ServiceType = APIEndpoint.SMSVALIDATION;
      TokenType = TokenType.NONE;
      HttpMethod = HttpMethod.GET;

      URL = string.Format(ServiceManager.Instance.LinkList[ServiceType], number, locale) + "&tmst=" + DateTime.Now.Ticks;
      RawData = null;
    }
  }
}
