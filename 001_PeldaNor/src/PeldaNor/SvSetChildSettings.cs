/*
 * Builds a user-token POST that saves child settings. The locale fills the URL template, and the
 * body is nested JSON with content settings listing each child of the user, a physical activity
 * block, and time settings. Only the daily hours come from the caller; the other settings are
 * fixed values.
 */
namespace PeldaNor
{
  using UnityEngine;
  using System.Collections.Generic;

	public class SvSetChildSettings : BaseServiceRequest
	{
    public SvSetChildSettings(string locale,
      User user,
      int newTime)
		{
			ServiceState = ServiceState.WAITING;

			ServiceType = APIEndpoint.SET_CHILD_SETTINGS;
			TokenType = TokenType.USER;
			HttpMethod = HttpMethod.POST;

			URL = string.Format(ServiceManager.Instance.LinkList[ServiceType], locale);

      // Besides the children, only newTime comes from the caller. Age control, show activity and
      // time range are sent as 0, and repeat time is sent as 10.
      string json = new SvSetChildSettingsJson(
        0, // AGE CONTROL ENABLED
        user.Children,
        10, // PHYSICAL ACTIVITY REPEAT TIME
        0, // SHOW PHYSICAL ACTIVITY
        newTime, // hours_per_day
        0 // TIME RANGE
      ).ToString();

			RawData = m_Encoding.GetBytes(json);
		}

    private class SvSetChildSettingsJson
    {
      /// <summary>
      /// JsonUtility writes these nested classes as JSON objects only because they are marked
      /// Serializable; without that attribute they would be left out.
      /// </summary>
      [SerializeField] private ContentSettings content_settings;
      [SerializeField] private int physical_activity_repeat_time;
      [SerializeField] private int show_physical_activity;
      [SerializeField] private TimeSettings time_settings;

      public SvSetChildSettingsJson(
        int ageContentControlEnabled,
        Dictionary<int, Child> childs,
        int physicalActivityRepeatTime,
        int showPhysicalActivity,
        int hoursPerDay,
        int timeRange)
      {
        var avatarSettings = new List<AvatarSetting>();
        // Adds one entry per child in the dictionary. The keys are ignored and the id comes from
        // the Child itself. Two children give two array entries, and an empty dictionary gives an
        // empty avatar_settings array.
        foreach (var kp in childs)
        {
          var child = kp.Value;
          avatarSettings.Add(new AvatarSetting
          {
            id = child.ChildID.ToString(),
            date_of_birth = child.Birthday
          });
        }

        this.content_settings = new ContentSettings
        {
          age_content_control_enabled = ageContentControlEnabled,
          avatar_settings = avatarSettings
        };

				this.physical_activity_repeat_time = physicalActivityRepeatTime;
				this.show_physical_activity = showPhysicalActivity;
        this.time_settings = new TimeSettings
        {
          hours_per_day = hoursPerDay,
          time_range = timeRange
        };
			}

      public override string ToString() => JsonUtility.ToJson(this);
		}

    [System.Serializable]
    class ContentSettings
    {
      public int age_content_control_enabled;
      public List<AvatarSetting> avatar_settings;
    }

    [System.Serializable]
    class AvatarSetting
    {
      /// <summary>
      /// The birthday is sent as the int the Child holds, while the id is a string.
      /// </summary>
      public int date_of_birth;
      public string id;
    }

    [System.Serializable]
    class TimeSettings
		{
			public int hours_per_day;
			public int time_range;
		}
	}
}
