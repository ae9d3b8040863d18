/*
 * Builds the POST that registers the device, sent with token kind NONE. The locale fills the URL
 * template, and the body is JSON made from app configuration and the device id.
 */
namespace PeldaNor
{
  using UnityEngine;

  /// <summary> Represents the json service 00001 'Device_register' </summary>
  public class SvDeviceRegister : BaseServiceRequest
  {
    public SvDeviceRegister(string locale)
    {
      ServiceState = ServiceState.WAITING;

      ServiceType = APIEndpoint.DEVICE_REGISTER;
      TokenType = TokenType.NONE;
      HttpMethod = HttpMethod.POST;

      URL = string.Format(ServiceManager.Instance.LinkList[ServiceType], locale);

      // The body carries AppConfig.AppVersionMajorMinor, the platform, the UDID from DeviceUtils
      // and a fixed app id literal.
      string json = new SvRegisterJson(AppConfig.AppVersionMajorMinor,
        AppConfig.AppPlatform,
        DeviceUtils.GetUDID(),
        "Toybox_Surprise_App").ToString();
      RawData = m_Encoding.GetBytes(json);
    }

    /// <summary>
    /// Private fields are marked SerializeField so JsonUtility includes them; renaming a field
    /// changes the key the server receives.
    /// </summary>
    private class SvRegisterJson
    {
      [SerializeField] private string app_version;
      [SerializeField] private string app_platform;
      [SerializeField] private string device_udid;
      [SerializeField] private string app_id;

      public SvRegisterJson(
        string appVersion,
        string appPlatform,
        string deviceUdid,
        string appId)
      {
				this.app_version = appVersion;
				this.app_platform = appPlatform;
				this.device_udid = deviceUdid;
				this.app_id = appId;
      }

      public override string ToString() => JsonUtility.ToJson(this);
    }
  }
}
