/*
 * Builds a POST with token kind NONE that unlocks one surprise. Child, surprise id, locale and
 * country fill the URL template, followed by a ticks parameter and an optional QR code.
 */
namespace PeldaNor
{
  using System;

  /// <summary> Represents the json service 00013 'unlock_surprise' </summary>
  public class SvUnlockSurprise : BaseServiceRequest
  {
    public SvUnlockSurprise(string locale, int childID, int supID, string qrCode, string countryID)
    {
      ServiceState = ServiceState.WAITING;

      ServiceType = APIEndpoint.UNLOCK_SURPRISE;
      TokenType = TokenType.NONE;
      HttpMethod = HttpMethod.POST;

      URL = string.Format(ServiceManager.Instance.LinkList[ServiceType], childID, supID, locale, countryID) + "&tmst=" + DateTime.Now.Ticks;

      // The qrcode parameter is appended only when a non-empty code is given.
      if (!string.IsNullOrEmpty(qrCode))
      {
        URL += "&qrcode=" + qrCode;
      }

      // This POST sends a single-space body rather than null.
      RawData = m_Encoding.GetBytes(" ");
    }
  }
}
