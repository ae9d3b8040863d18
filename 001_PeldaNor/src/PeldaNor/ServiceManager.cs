using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using FluxUnity;
using UnityEngine;
using UnityEngine.Networking;

namespace PeldaNor
{
    /// <summary>
    /// Sends the Sv* requests to the app's web API. The addresses come from the settings file
    /// StreamingAssets/ServerLinks.txt (the base address, then one address template per
    /// endpoint); each request gets the token its TokenType names in the X-Reply-Token header.
    /// </summary>
    public class ServiceManager : UnitySingleton<ServiceManager>
    {
        #region Private Static Members

        /// <summary>
        /// Negative codes mark local failures so they cannot be mistaken for HTTP status codes.
        /// </summary>
        private const int NETWORK_ERROR = -3;

        private const int NETWORK_TIMEDOUT = -2;

        private const int NETWORK_INVALID_CODE = -1;

        private const string S_LINKS_FILE = "ServerLinks.txt";

        private const string S_TOKEN_HEADER = "X-Reply-Token";

        #endregion

        private float m_Timeout = 10;

        private string m_IPToken;

        public Dictionary<APIEndpoint, string> LinkList { get; private set; }

        public string SessionToken { get; private set; }

        public string DeviceToken { get; private set; }

        /// <summary>
        /// The token of the account logged in during this run; Login sets it from the server's
        /// reply.
        /// </summary>
        public string UserToken { get; set; }

        public string PushToken { get; set; }

        protected override void Initialize()
        {
            LoadLinks(Path.Combine(Application.streamingAssetsPath, S_LINKS_FILE));
        }

        /// <summary>
        /// Lines are "KEY value"; BASE_URL is put in front of every endpoint's template, TIMEOUT is
        /// the wait in seconds before a request counts as timed out.
        /// </summary>
        private void LoadLinks(string path)
        {
            LinkList = new Dictionary<APIEndpoint, string>();
            string baseUrl = string.Empty;
            var templates = new Dictionary<APIEndpoint, string>();

            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;

                int space = line.IndexOf(' ');
                string key = space < 0 ? line : line.Substring(0, space);
                string value = space < 0 ? string.Empty : line.Substring(space + 1).Trim();

                APIEndpoint endpoint;
                if (key == "BASE_URL")
                    baseUrl = value.TrimEnd('/');
                else if (key == "TIMEOUT")
                    m_Timeout = float.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
                else if (key == "IP_TOKEN")
                    m_IPToken = value;
                else if (Enum.TryParse(key, out endpoint))
                    templates[endpoint] = value;
                else
                    Debug.LogWarning("ServiceManager: unknown setting " + key);
            }

            foreach (var pair in templates)
            {
                LinkList[pair.Key] = baseUrl + pair.Value;
            }
        }

        /// <summary>
        /// Sends the request, retrying a timed-out one up to its MaximumTimeoutRetries, and yields
        /// it last with ResponseCode and Body set. A request that needs the session or device token
        /// first opens a session.
        /// </summary>
        public IEnumerator GetService(IServiceRequest request)
        {
            if ((request.TokenType == TokenType.SESSION && string.IsNullOrEmpty(SessionToken))
                || (request.TokenType == TokenType.DEVICE && string.IsNullOrEmpty(DeviceToken)))
            {
                yield return StartSession(request.TokenType == TokenType.SESSION);
            }

            UpdateHeaders(request);
            request.ServiceState = ServiceState.RUNNING;

            int attempt = 0;
            do
            {
                yield return SendRequest(request);
            }
            while (request.ResponseCode == NETWORK_TIMEDOUT && attempt++ < request.MaximumTimeoutRetries);

            request.ServiceState = ServiceState.DONE;
            this.Log("[CODE]: " + request.ResponseCode + " URL: " + request.URL);

            yield return request;
        }

        /// <summary>
        /// Registers the device when it has no token yet, then, when asked, starts a session with
        /// the device token.
        /// </summary>
        private IEnumerator StartSession(bool session)
        {
            if (string.IsNullOrEmpty(DeviceToken))
            {
                var register = new SvDeviceRegister(Locale);
                UpdateHeaders(register);
                yield return SendRequest(register);
                if (register.ResponseCode != 200)
                    yield break;
                DeviceToken = DeviceKey.CreateFromJSON(register.Body).device_token;
            }

            if (!session)
                yield break;

            var start = new SvSessionStart(Locale);
            UpdateHeaders(start);
            yield return SendRequest(start);
            if (start.ResponseCode == 200)
            {
                SessionToken = SessionKey.CreateFromJSON(start.Body).session_id;
            }
        }

        private IEnumerator SendRequest(IServiceRequest request)
        {
            UnityWebRequest www = null;
            // If the address is unusable, www stays null and the request ends with
            // NETWORK_INVALID_CODE.
            try
            {
                www = new UnityWebRequest(request.URL, request.HttpMethod == HttpMethod.POST ? UnityWebRequest.kHttpVerbPOST : UnityWebRequest.kHttpVerbGET);
                www.downloadHandler = new DownloadHandlerBuffer();
                if (request.HttpMethod == HttpMethod.POST && request.RawData != null)
                {
                    www.uploadHandler = new UploadHandlerRaw(request.RawData);
                }
                if (request.Headers != null)
                {
                    foreach (var header in request.Headers)
                    {
                        www.SetRequestHeader(header.Key, header.Value);
                    }
                }
                www.SendWebRequest();
            }
            catch (Exception e)
            {
                Debug.LogError("Failed to create request (" + request.URL + "): " + e.Message);
                www = null;
            }

            if (www == null)
            {
                request.ResponseCode = NETWORK_INVALID_CODE;
                yield break;
            }

            // Wall-clock timeout: after m_Timeout seconds the wait stops and the transfer is
            // aborted.
            DateTime startTime = DateTime.Now;
            while (!www.isDone)
            {
                if (DateTime.Now - startTime > TimeSpan.FromSeconds(m_Timeout))
                {
                    www.Abort();
                    request.ResponseCode = NETWORK_TIMEDOUT;
                    yield break;
                }
                yield return null;
            }

            if (www.responseCode <= 0)
            {
                request.ResponseCode = NETWORK_ERROR;
                request.Body = null;
            }
            else
            {
                request.ResponseCode = (int)www.responseCode;
                request.Body = www.downloadHandler.text;
                request.ResponseHeaders = www.GetResponseHeaders();
            }
            www.Dispose();
        }

        /// <summary>
        /// Existing headers are kept; the token header is added or overwritten only for requests
        /// that need a token.
        /// </summary>
        private void UpdateHeaders(IServiceRequest request)
        {
            if (request.Headers == null)
            {
                request.Headers = new Dictionary<string, string>();
                request.Headers.Add("Content-Type", "application/json");
            }

            if (request.TokenType != TokenType.NONE)
            {
                request.Headers[S_TOKEN_HEADER] = GetToken(request.TokenType) ?? string.Empty;
            }
        }

        private string GetToken(TokenType tokenType)
        {
            switch (tokenType)
            {
                case TokenType.SESSION:
                    return SessionToken;
                case TokenType.USER:
                    // The token of this run's login, else the one the remembered account was
                    // stored with.
                    if (!string.IsNullOrEmpty(UserToken) || !FluxBaseMonoBehaviourStore<UserManagerStore>.InstanceExists)
                        return UserToken;
                    return FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.Token;
                case TokenType.DEVICE:
                    return DeviceToken;
                case TokenType.IP:
                    return m_IPToken;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Logs in with the email and the MD5 of the password, fetches the account's children and
        /// dispatches MKUserDoLogin with both; yields true on success, false when the server
        /// refused or could not be reached.
        /// </summary>
        public IEnumerator Login(string email, string passwordHash)
        {
            string locale = Locale;
            var login = new SvLogin(locale, email, passwordHash);
            yield return GetService(login);

            if (login.ResponseCode != 200)
            {
                this.LogWarning("Login refused: " + login.ResponseCode);
                yield return false;
                yield break;
            }

            UserInfo userInfo = UserInfo.CreateFromJSON(login.Body);
            // The server never sends the password back; the account keeps the hash it logged in
            // with, which the password confirmation compares against.
            if (string.IsNullOrEmpty(userInfo.password))
            {
                userInfo.password = passwordHash;
            }
            UserToken = userInfo.token;

            var avatars = new SvGetUserAvatars(locale);
            yield return GetService(avatars);

            if (avatars.ResponseCode != 200)
            {
                this.LogWarning("Login: avatars failed: " + avatars.ResponseCode);
                yield return false;
                yield break;
            }

            AvatarSettings avatarSettings = AvatarSettings.CreateFromJSON(avatars.Body);
            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MKUserDoLogin { UserInfo = userInfo, AvatarSettings = avatarSettings });

            yield return true;
        }

        /// <summary>
        /// The device's locale, which the requests made before any account is known are sent in.
        /// </summary>
        private string Locale
        {
            get { return new Locale(DeviceUtils.GetLanguageCode(), DeviceUtils.GetCountryCode()).ToString(); }
        }

        public void GetUserInfoAsync(string locale, Action<IServiceRequest> callback)
        {
            StartCoroutine(GetServiceAsync(new SvGetUserInfo(locale), callback));
        }

        public void GetUserAvatarsAsync(string locale, Action<IServiceRequest> callback)
        {
            StartCoroutine(GetServiceAsync(new SvGetUserAvatars(locale), callback));
        }

        public void GetUserNotificationsAsync(string locale, Action<IServiceRequest> callback)
        {
            StartCoroutine(GetServiceAsync(new SvUserNotifications(locale), callback));
        }

        public void GetChildSettingsAsync(string locale, Action<IServiceRequest> callback)
        {
            StartCoroutine(GetServiceAsync(new SvGetChildSettings(locale), callback));
        }

        private IEnumerator GetServiceAsync(IServiceRequest request, Action<IServiceRequest> callback)
        {
            yield return GetService(request);
            callback(request);
        }

        /// <summary>
        /// Lower-case hex MD5 of the UTF-8 text, as the server stores passwords.
        /// </summary>
        public static string ToMD5Hash(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty));
                var sb = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                {
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }
    }
}
