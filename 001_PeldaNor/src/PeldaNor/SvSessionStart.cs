/*
 * Builds the device-token POST that starts a session. The locale goes into both the URL and the
 * body, and the body also carries device fields and the push token from ServiceManager.
 */
namespace PeldaNor
{
  using UnityEngine;

  /// <summary> Represents the json service 00002 'session_start' </summary>
  public class SvSessionStart : BaseServiceRequest
  {
    public SvSessionStart(string locale)
    {
      ServiceState = ServiceState.WAITING;

      ServiceType = APIEndpoint.SESSION_START;
      TokenType = TokenType.DEVICE;
      HttpMethod = HttpMethod.POST;

      // The push token is read once here so the null-or-empty check and the value passed to the
      // body use the same value.
      string push_id = ServiceManager.Instance.PushToken;
      URL = string.Format(ServiceManager.Instance.LinkList[ServiceType], locale);

			// Apart from the locale and the push id, every device field is a fixed literal. An
			// empty or missing push token is sent as the text "null", a JSON string rather than a
			// JSON null.
			string json = new SvSessionStartJson(
				"wifi", // NETWORK
				"x86_64", // MODEL
				"75F72EAC-B43F-456C-AB45-F6DAE4A5CE2E", // VENDOR
				"1024", // WIDTH
				"9.2", // OS VERSION
				locale,
				"768", // HEIGHT
				"iPhone OS", // OS NAME
				(string.IsNullOrEmpty(push_id)) ? "null" : push_id).ToString();

      RawData = m_Encoding.GetBytes(json);
    }

		/// <summary>
		/// The field declaration order sets the JSON key order. The constructor takes arguments
		/// positionally, so the literals above must stay aligned with its parameter order: width
		/// comes before os version, and height comes after locale.
		/// </summary>
		private class SvSessionStartJson
		{
			[SerializeField] private string network_status;
			[SerializeField] private string device_model;
			[SerializeField] private string device_vendor;
			[SerializeField] private string screen_width;
			[SerializeField] private string os_version;
			[SerializeField] private string locale;
			[SerializeField] private string screen_height;
			[SerializeField] private string os_name;
			[SerializeField] private string push_id;

			public SvSessionStartJson(
				string netStatus,
				string devModel,
				string devVendor,
				string scrWidth,
				string osVersion,
				string locale,
				string scrHeight,
				string osName,
				string pushId)
			{
				this.network_status = netStatus;
				this.device_model = devModel;
				this.device_vendor = devVendor;
				this.screen_width = scrWidth;
				this.os_version = osVersion;
				this.locale = locale;
				this.screen_height = scrHeight;
				this.os_name = osName;
				this.push_id = pushId;
			}

			public override string ToString() => JsonUtility.ToJson(this);
		}
  }
}
