/*
 * Builds a user-token GET that validates a QR code. Code, locale, child id and country fill {0} to
 * {3}, then a tmst ticks parameter is appended.
 */
namespace PeldaNor
{
  using System;

  /// <summary> Represents the json service 00012 'validate_qr' </summary>
  public class SvValidateQR : BaseServiceRequest
  {
    public SvValidateQR(string locale, string qrCode, int childID, string countryID)
    {
      ServiceState = ServiceState.WAITING;

      ServiceType = APIEndpoint.VALIDATE_QR;
      TokenType = TokenType.USER;
      HttpMethod = HttpMethod.GET;

      // This is the only request here that sets MaximumTimeoutRetries; every other request keeps
      // the default of 0.
      MaximumTimeoutRetries = 2;

			URL = string.Format(ServiceManager.Instance.LinkList[ServiceType], qrCode, locale, childID, countryID) + "&tmst=" + DateTime.Now.Ticks;
			RawData = null;
    }
  }
}
