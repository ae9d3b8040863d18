// Stand-in for the app's web API server: the records it keeps across starts (accounts, children, ids, devices, sessions) and the country its address look-up answers.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace PeldaNorServer
{
    public partial class LoopbackServer
    {
        readonly string m_RecordsFile;
        string m_SavedRecords;

        /// <summary>
        /// The country of the client's address (GET_IP_ADDRESS): the device's region, as the app's own
        /// DeviceUtils reads it (US where the device names none).
        /// </summary>
        public string Country { get; set; } = CultureInfo.CurrentCulture.Name.Contains("-") ? new RegionInfo(CultureInfo.CurrentCulture.Name).TwoLetterISORegionName : "US";

        /// <summary>Reads what the records file kept, if there is one.</summary>
        void LoadRecords()
        {
            if (m_RecordsFile == null || !File.Exists(m_RecordsFile)) return;
            m_SavedRecords = File.ReadAllText(m_RecordsFile);
            var records = JsonNode.Parse(m_SavedRecords);
            m_NextId = (int)records["next_id"];
            foreach (var device in records["devices"].AsArray()) m_Devices.Add((string)device);
            foreach (var session in records["sessions"].AsArray()) m_Sessions.Add((string)session);
            foreach (var code in records["used_qr_codes"].AsArray()) m_UsedQRCodes.Add((string)code);
            foreach (var pair in records["unlocked"].AsObject()) m_Unlocked[int.Parse(pair.Key)] = pair.Value.AsArray().Select(v => (string)v).ToList();
            foreach (var pair in records["users"].AsObject())
            {
                var account = new Account
                {
                    Password = (string)pair.Value["password"], Token = (string)pair.Value["token"], Info = (JsonObject)pair.Value["info"].DeepClone(),
                    Notifications = (JsonObject)pair.Value["notifications"].DeepClone(), ChildSettings = (JsonObject)pair.Value["child_settings"].DeepClone()
                };
                foreach (var child in pair.Value["children"].AsArray()) account.Children.Add((JsonObject)child.DeepClone());
                m_Users[pair.Key] = account;
            }
        }

        /// <summary>Writes the records to the records file when they changed.</summary>
        void SaveRecords()
        {
            if (m_RecordsFile == null) return;
            var users = new JsonObject();
            foreach (var pair in m_Users)
            {
                users[pair.Key] = new JsonObject
                {
                    ["password"] = pair.Value.Password, ["token"] = pair.Value.Token, ["info"] = pair.Value.Info.DeepClone(),
                    ["notifications"] = pair.Value.Notifications.DeepClone(), ["child_settings"] = pair.Value.ChildSettings.DeepClone(),
                    ["children"] = new JsonArray(pair.Value.Children.Select(c => c.DeepClone()).ToArray())
                };
            }
            var unlocked = new JsonObject();
            foreach (var pair in m_Unlocked) unlocked[pair.Key.ToString()] = Strings(pair.Value);
            var text = new JsonObject
            {
                ["next_id"] = m_NextId, ["devices"] = Strings(m_Devices), ["sessions"] = Strings(m_Sessions),
                ["used_qr_codes"] = Strings(m_UsedQRCodes), ["unlocked"] = unlocked, ["users"] = users
            }.ToJsonString();
            if (text == m_SavedRecords) return;
            Directory.CreateDirectory(Path.GetDirectoryName(m_RecordsFile));
            File.WriteAllText(m_RecordsFile, text);
            m_SavedRecords = text;
        }
    }
}
