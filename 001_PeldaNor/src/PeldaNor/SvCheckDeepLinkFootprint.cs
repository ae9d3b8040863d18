/*
 * Builds a POST sent with the IP token kind; its body is the operating system and public IP,
 * serialized by JsonUtility into UTF-8 JSON.
 */
namespace PeldaNor
{
  using UnityEngine;

	public class SvCheckDeepLinkFootprint : BaseServiceRequest
	{
    public SvCheckDeepLinkFootprint(string opSystem, string ip)
    {
      ServiceState = ServiceState.WAITING;
      ServiceType = APIEndpoint.CHECK_DP_FOOTPRINT;
      TokenType = TokenType.IP;
      HttpMethod = HttpMethod.POST;

      URL = ServiceManager.Instance.LinkList[ServiceType];

      // build footprint
      var footprint = new Footprint {
        os = opSystem,
        public_ip = ip
      };

      string json = JsonUtility.ToJson(footprint);
      RawData = m_Encoding.GetBytes(json);
		}

    /// <summary>
    /// Serializable so JsonUtility writes its public fields, whose names become the JSON keys os
    /// and public_ip.
    /// </summary>
    [System.Serializable]
    class Footprint
    {
      public string os;
      public string public_ip;
    }
	}
}
