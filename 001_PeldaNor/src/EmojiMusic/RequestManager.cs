/*
 * Runs the client's HTTP traffic as Unity coroutines. The generic GET, POST and PUT enumerators
 * build a UnityWebRequest, send it and yield a Response holding the status code and body, logging
 * any non-2xx outcome. Each endpoint routine wraps one of these in a RequestCoroutine, parses the
 * JSON body, caches some results in fields and reports through a static event with RequestArgs.
 * Login stores the token pair and starts a loop that refreshes the token every 1800 seconds; the
 * playlist request waits for a login result, and the tracklist request waits for a playlist
 * result. Play logs are saved as one file each by the static AddToLog methods, and two loops
 * started from Start upload them, deleting delivered files and moving failed ones into pending
 * folders that are rescanned about every 10 seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Threading;

using UnityEngine;
using UnityEngine.Networking;
using TaltaZo;
using EmojiMusic.COM;
using EmojiMusic.COM.Login;
using EmojiMusic.COM.Playlists;
using EmojiMusic.COM.Tracklist;
using EmojiMusic.COM.DownloadTrack;
using EmojiMusic.COM.Unlock;
using EmojiMusic.COM.Logs;
using EmojiMusic.COM.SetUserPlayList;
using EmojiMusic.COM.GetUserPlayList;
using EmojiMusic.COM.QrCode;
using MKExternal;

namespace EmojiMusic
{
	/// <summary>
	/// Every request runs as a coroutine started on this object, so pending requests and the
	/// refresh and upload loops end if the object is destroyed or its GameObject is deactivated.
	/// </summary>
	public class RequestManager : Singleton<RequestManager>
	{
		/// <summary>
		/// Login
		/// </summary>
		string token = "";
		/// <summary>
		/// Set together with token by a successful login. Only KeepAlive_routine reads it, and a
		/// refresh replaces token but leaves this value as it is.
		/// </summary>
		string refreshToken = "";
		/// <summary>
		/// login_obj stays null until the first successful login. GetPlaylist_routine polls it once
		/// a second and sends nothing until it is set.
		/// </summary>
		[HideInInspector]
		EmojiMusic.COM.Login.RootObject login_obj;

		/// <summary>
		/// Playlist
		/// </summary>
		[HideInInspector]
		EmojiMusic.COM.Playlists.RootObject playlist_obj;

		/// <summary>
		/// Tracklist
		/// </summary>
		[HideInInspector]
		EmojiMusic.COM.Tracklist.RootObject tracklist_obj;

		/// <summary>
		/// Download
		/// </summary>
		[HideInInspector]
		EmojiMusic.COM.DownloadTrack.RootObject download_obj;

		/// <summary>
		/// getUserPlaylist
		/// </summary>
		[HideInInspector]
		EmojiMusic.COM.GetUserPlayList.Result userPlaylist_obj;

		/// <summary>
		/// Coroutine to keep alive the session
		/// </summary>
		Coroutine keepAlive_routine;

		#region EVENTS
		/// <summary>
		/// Raised after the login attempt and again after every keep-alive refresh, success or
		/// failure, so subscribers can receive it many times per session.
		/// </summary>
		public static event EventHandler<EventArgs> OnLoginFinished;
		/// <summary>
		/// The delegate is passed in as a value, so the null check and the call use the same
		/// subscriber list; with no subscribers nothing happens. The sender is the singleton
		/// instance.
		/// </summary>
		private static void RunEvent(System.EventHandler<System.EventArgs> evt, EventArgs args)
		{
			if (evt != null)
				evt(instance, args);
		}

		public static event EventHandler<EventArgs> OnPlaylistFinished;

		public static event EventHandler<EventArgs> OnTracklistFinished;

		public static event EventHandler<EventArgs> OnUnlockFinished;

		public static event EventHandler<EventArgs> OnDownloadTrackListFinished;

		/// <summary>
		/// Raised by GetUserPlayList_routine and also by SetUserUnlockedPlaylist_routine when a set
		/// fails, so listeners here can see set failures.
		/// </summary>
		public static event EventHandler<EventArgs> OnGetUserPlayList;

		/// <summary>
		/// Raised only when a set request succeeds, with the parsed playlist result.
		/// </summary>
		public static event EventHandler<EventArgs> OnSetUserPlayList;

		public static event EventHandler<EventArgs> OnQrCodeFinished;
		#endregion

		#region GENERIC REQUEST METHODS


		/// <summary>
		/// api-key header added to the main API requests. Requests to the internal URLs send an
		/// X-Reply-Token header instead.
		/// </summary>
		public static HeaderElem header = new HeaderElem("api-key", "YOUR_API_KEY");
		/// <summary>
		/// Yields twice: first the send operation, which resumes once the request completes, then
		/// the Response, which callers read as request.result. Null data sends a request with no
		/// body.
		/// </summary>
		public static IEnumerator POST(string url, System.Object data, params HeaderElem[] headers)
		{
			UnityWebRequest request = new UnityWebRequest(url);
			request.method = "POST";
			if (data != null)
			{
				byte[] bodyRaw = Encoding.UTF8.GetBytes(JsonUtility.ToJson(data));
				request.uploadHandler = (UploadHandler)new UploadHandlerRaw(bodyRaw);
			}
			request.downloadHandler = (DownloadHandler)new DownloadHandlerBuffer();
			request.SetRequestHeader("Content-Type", "application/json");
			foreach (HeaderElem header in headers)
			{
				request.SetRequestHeader(header.key, header.val);
			}

			yield return request.Send();

			Response r = new Response();

			// A network failure has no status code, so -1 marks it and data stays null. The r.code
			// > 0 checks below then skip reading the response text.
			if (request.isNetworkError)
			{
				r.code = -1;
			}
			else
			{
				r.code = request.responseCode;
				r.data = request.downloadHandler.text;
			}
			// HTTP errors keep their real code and body, so callers can pass both on, but both
			// kinds set hasError.
			r.hasError = request.isHttpError || request.isNetworkError;

			// For login URLs the body is left out of the log because its arguments carry the
			// password.
			AddToLogResponse(url, r.code, (!url.Contains(Macros.url_login)) ? JsonUtility.ToJson(data) : null, (r.code > 0) ? request.downloadHandler.text : null);
			yield return r;
		}

		/// <summary>
		/// Sends the string unchanged with the given content type. A string argument selects this
		/// overload over the object one. Because contentType comes before the params array, a
		/// caller that adds headers must also pass contentType, as KeepAlive_routine does with the
		/// form-encoded type.
		/// </summary>
		public static IEnumerator POST(string url, string dataJson, string contentType = "application/json", params HeaderElem[] headers)
		{
			UnityWebRequest request = new UnityWebRequest(url);
			request.method = "POST";
			if (dataJson != null)
			{
				byte[] bodyRaw = Encoding.UTF8.GetBytes(dataJson);
				request.uploadHandler = (UploadHandler)new UploadHandlerRaw(bodyRaw);
			}
			request.downloadHandler = (DownloadHandler)new DownloadHandlerBuffer();
			request.SetRequestHeader("Content-Type", contentType);
			foreach (HeaderElem header in headers)
			{
				request.SetRequestHeader(header.key, header.val);
			}

			yield return request.Send();

			Response r = new Response();

			if (request.isNetworkError)
			{
				r.code = -1;
			}
			else
			{
				r.code = request.responseCode;
				r.data = request.downloadHandler.text;
			}
			r.hasError = request.isHttpError || request.isNetworkError;

			// Login and refresh bodies are both left out of the log, because the refresh body
			// carries the refresh token.
			AddToLogResponse(url, r.code, (!url.Contains(Macros.url_login) && !url.Contains(Macros.url_refresh)) ? dataJson : null, (r.code > 0) ? request.downloadHandler.text : null);

			yield return r;
		}

		/// <summary>
		/// A string body is sent unchanged, and any other object is serialized with JsonUtility.
		/// The exact-type check means only a real string counts as raw text.
		/// </summary>
		public static IEnumerator PUT(string url, System.Object data, params HeaderElem[] headers)
		{
			UnityWebRequest request = new UnityWebRequest(url);
			request.method = "PUT";
			if (data != null)
			{
				if (data.GetType() == typeof(string))
				{
					byte[] bodyRaw = Encoding.UTF8.GetBytes(data as string);
					request.uploadHandler = (UploadHandler)new UploadHandlerRaw(bodyRaw);
				}
				else
				{
					byte[] bodyRaw = Encoding.UTF8.GetBytes(JsonUtility.ToJson(data));
					request.uploadHandler = (UploadHandler)new UploadHandlerRaw(bodyRaw);
				}
			}
			request.downloadHandler = (DownloadHandler)new DownloadHandlerBuffer();
			request.SetRequestHeader("Content-Type", "application/json");
			foreach (HeaderElem header in headers)
			{
				request.SetRequestHeader(header.key, header.val);
			}

			yield return request.Send();

			Response r = new Response();

			if (request.isNetworkError)
			{
				r.code = -1;
			}
			else
			{
				r.code = request.responseCode;
				r.data = request.downloadHandler.text;
			}
			r.hasError = request.isHttpError || request.isNetworkError;

			AddToLogResponse(url, r.code, (!url.Contains(Macros.url_login)) ? JsonUtility.ToJson(data) : null, (r.code > 0) ? request.downloadHandler.text : null);

			yield return r;
		}

		/// <summary>
		/// Sends no body but still sets the JSON Content-Type header, followed by any extra
		/// headers.
		/// </summary>
		public static IEnumerator GET(string url, params HeaderElem[] headers)
		{
			UnityWebRequest request = new UnityWebRequest(url);
			request.method = "GET";
			request.downloadHandler = (DownloadHandler)new DownloadHandlerBuffer();
			request.SetRequestHeader("Content-Type", "application/json");
			foreach (HeaderElem header in headers)
			{
				request.SetRequestHeader(header.key, header.val);
			}

			yield return request.Send();

			Response r = new Response();

			if (request.isNetworkError)
			{
				r.code = -1;
			}
			else
			{
				r.code = request.responseCode;
				r.data = request.downloadHandler.text;
			}
			r.hasError = request.isHttpError || request.isNetworkError;

			AddToLogResponse(url, r.code, null, (r.code > 0) ? request.downloadHandler.text : null);
			yield return r;
		}

		/// <summary>
		/// Only codes outside 200–299 are logged. For example, 204 returns silently, while 404 or
		/// the -1 network marker writes a warning with the URL, code, request body and response
		/// text.
		/// </summary>
		static void AddToLogResponse(string url, long code, string data = null, string response = null)
		{
			if (code >= 200 && code < 300)
			{
				return;
			}

			TaltaZo.Log.Warning(new string[]{"TEST_WWW", url, code.ToString(), data, response});
		}
		#endregion

		#region LOGIN
		/// <summary>
		/// Uses fixed credentials. The delay, in seconds, postpones the request.
		/// </summary>
		public void Login(float delay = 0f)
		{
			StartCoroutine(Login_routine("anonymous@emojimusic.example", "YOUR_PASSWORD", delay));
		}

		IEnumerator Login_routine(string email, string password, float delay = 0f)
		{
			yield return new WaitForSeconds(delay);
			RequestCoroutine request;

			request = new RequestCoroutine
				(this,
					POST(
							Macros.URL(Macros.url_login),

							new COM.Login.Arguments()
							{
								_username = email,
								_password = password,
							},

							header
						)
				);
			yield return request.coroutine;

			// The second value the POST enumerator yields is a Response, so this cast matches what
			// the generic methods produce.
			Response r = (Response)request.result;

			if (r.hasError)
			{
				EmojiMusic.COM.Error.Response error;
				try { error = JsonUtility.FromJson<EmojiMusic.COM.Error.Response>(r.data); } catch (Exception)
				{
					;
				}

				RunEvent(OnLoginFinished, new RequestArgs(false, (int)r.code, r.data));
			}
			else
			{
				// A body that did not arrive is reported as a failed login, with the code passed
				// along.
				if (r.data == null)
				{
					RunEvent(OnLoginFinished, new RequestArgs(false, (int)r.code, r.data));
				}
				else
				{
					// Filling login_obj releases any GetPlaylist_routine waiting on it. Both
					// tokens come from the nested result object.
					login_obj = JsonUtility.FromJson<EmojiMusic.COM.Login.RootObject>(r.data);
					token = login_obj.result.token;
					refreshToken = login_obj.result.refresh_token;

					RunEvent(OnLoginFinished, new RequestArgs(true));

					// Restarts the refresh timer, so the next refresh comes 1800 seconds after
					// this login.
					KeepAlive();
				}
			}
		}

		/// <summary>
		/// Stops any running refresh loop before starting a new one. Since only this method starts
		/// the loop, at most one refresh loop runs at a time.
		/// </summary>
		public void KeepAlive()
		{
			if (keepAlive_routine != null)
			{
				StopCoroutine(keepAlive_routine);
				keepAlive_routine = null;
			}

			keepAlive_routine = StartCoroutine(KeepAlive_routine());
		}

		/// <summary>
		/// Loops until stopped. Every 1800 seconds it posts the refresh token as a form body. A
		/// failure does not end the loop; it is reported through OnLoginFinished without a code,
		/// and the next attempt comes 1800 seconds later.
		/// </summary>
		IEnumerator KeepAlive_routine()
		{
			while (true)
			{
				yield return new WaitForSeconds(1800);

				Debug.Log("****************************** REFRESH ******************************");
				RequestCoroutine request;
				request = new RequestCoroutine
					(this,
						POST(
								Macros.URL(Macros.url_refresh),
								"refresh_token=" + refreshToken,
								"application/x-www-form-urlencoded",
								header
							)
					);
				yield return request.coroutine;

				Response r = (Response)request.result;

				if (r.hasError)
				{
					EmojiMusic.COM.Error.Response error;
					try { error = JsonUtility.FromJson<EmojiMusic.COM.Error.Response>(r.data); } catch (Exception)
					{
						;
					}

					RunEvent(OnLoginFinished, new RequestArgs(false));
				}
				else
				{
					if (r.data == null)
					{
						RunEvent(OnLoginFinished, new RequestArgs(false));
					}
					else
					{
						// The refresh response only replaces token. refreshToken keeps the value
						// from the last login.
						EmojiMusic.COM.Login.RefreshResult _obj = JsonUtility.FromJson<EmojiMusic.COM.Login.RefreshResult>(r.data);
						token = _obj.token;

						RunEvent(OnLoginFinished, new RequestArgs(true));
					}
				}
			}
		}
		#endregion

		#region PLAYLIST
		public void GetPlaylist()
		{
			GetPlaylist(Macros.territoryCode, Macros.languageCode);
		}
		/// <summary>
		/// The territory and language replace the VAR1 and VAR2 tags in the playlist URL.
		/// </summary>
		public void GetPlaylist(string territory, string language)
		{
			StartCoroutine(GetPlaylist_routine(territory, language));
		}


		/// <summary>
		/// Polls once a second until a login has succeeded. It has no timeout, so it keeps waiting
		/// if login never succeeds.
		/// </summary>
		IEnumerator GetPlaylist_routine(string territory, string language)
		{
			while (login_obj == null)
			{
				yield return new WaitForSeconds(1f);
			}

			RequestCoroutine request;
			// Sends only the api-key header; no bearer token is attached to this request.
			request = new RequestCoroutine
					(this,
						GET(
								Macros.URL(
											Macros.url_playlist
											.Replace(Macros.tag_VAR1, territory)
											.Replace(Macros.tag_VAR2, language)),
								header
							)
					);
			yield return request.coroutine;

			Response r = (Response)request.result;

			if (r.hasError)
			{
				EmojiMusic.COM.Error.Response error;
				try { error = JsonUtility.FromJson<EmojiMusic.COM.Error.Response>(r.data); } catch (Exception)
				{
					;
				}

				RunEvent(OnPlaylistFinished, new RequestArgs(false, (int)r.code, r.data));
			}
			else
			{
				if (r.data == null)
				{
					RunEvent(OnPlaylistFinished, new RequestArgs(false, (int)r.code, r.data));
				}
				else
				{
					// Filling playlist_obj releases any GetTracklist_routine waiting on it.
					playlist_obj = JsonUtility.FromJson<EmojiMusic.COM.Playlists.RootObject>(r.data);


					RunEvent(OnPlaylistFinished, new RequestArgs(true) { playlist = playlist_obj });
				}
			}
		}
		#endregion

		#region USER UNLOCKED PLAYLIST
		/// <summary>
		/// The user id comes from the ParentID of the MKExternalInterface app context.
		/// </summary>
		public void GetUserUnlockedPlaylist()
		{
			StartCoroutine(GetUserPlayList_routine(MKExternalInterface.Instance.GetAppContext().ParentID));
		}

		/// <summary>
		/// Waits one second, then fills the user id into the internal URL. On success the body is
		/// parsed without a null check, and the result is cached in userPlaylist_obj.
		/// </summary>
		IEnumerator GetUserPlayList_routine(int userId)
		{
			Debug.Log("****************************** Getting User Unlocked Playlists ******************************");

			yield return new WaitForSeconds(1f);
			RequestCoroutine request;
			request = new RequestCoroutine
					(this,
						GET(
								Macros.URLInternal(Macros.url_internal_getUserLists).Replace(Macros.tag_VAR1, userId.ToString()),
								new HeaderElem("X-Reply-Token", "Token YOUR_REPLY_TOKEN")
							)
					);
			yield return request.coroutine;

			Response r = (Response)request.result;

			if (r.hasError)
			{
				RunEvent(OnGetUserPlayList, new RequestArgs(false) { code = (int)r.code });
			}
			else
			{
				userPlaylist_obj = JsonUtility.FromJson<EmojiMusic.COM.GetUserPlayList.Result>(r.data);

				RunEvent(OnGetUserPlayList, new RequestArgs(true) { userUnlockedPlaylist = userPlaylist_obj });
			}
		}

		public void SetUserUnlockedPlaylist(string playlistID, int userID, int timestamp)
		{
			Debug.LogError("SetUserUnlockedPlaylist (" + playlistID + ")");
			StartCoroutine(SetUserUnlockedPlaylist_routine(playlistID, userID, timestamp));
		}

		/// <summary>
		/// The playlist id must parse as an int; for example "42" becomes 42. Any value that fails
		/// to convert is reported on OnGetUserPlayList with code -1, and no request is sent.
		/// </summary>
		IEnumerator SetUserUnlockedPlaylist_routine(string _playlistID, int _userID, int _timestamp)
		{
			yield return new WaitForSeconds(1f);
			int playlistID = -1;
			try { playlistID = Convert.ToInt32(_playlistID); } catch (Exception)
			{
				RunEvent(OnGetUserPlayList, new RequestArgs(false) { code = -1 });
				yield break;
			}

			RequestCoroutine request;
			request = new RequestCoroutine
					(this,
						POST(
								Macros.URLInternal(Macros.url_internal_setUserLists),

								new COM.SetUserPlayList.Arguments()
								{
									user_id = _userID,
									playlist_id = playlistID,
									timestamp = _timestamp
								},

								new HeaderElem("X-Reply-Token", "Token YOUR_REPLY_TOKEN")
							)
					);
			yield return request.coroutine;

			Response r = (Response)request.result;

			Debug.Log(r.code + " - " + r.data);

			if (r.hasError)
			{
				RunEvent(OnGetUserPlayList, new RequestArgs(false) { code = (int)r.code });
			}
			else
			{
				// The set response is parsed into the same Result type as the get response and
				// replaces the cached userPlaylist_obj.
				userPlaylist_obj = JsonUtility.FromJson<EmojiMusic.COM.GetUserPlayList.Result>(r.data);

				RunEvent(OnSetUserPlayList, new RequestArgs(true) { userUnlockedPlaylist = userPlaylist_obj });
			}
		}
		#endregion

		#region TRACKLIST
		/// <summary>
		/// Uses the default territory and language from Macros.
		/// </summary>
		public void GetTracklist(string playlist)
		{
			StartCoroutine(GetTracklist_routine(Macros.territoryCode, Macros.languageCode, playlist));
		}
		public void GetTracklist(string territory, string language, string playlist)
		{
			StartCoroutine(GetTracklist_routine(territory, language, playlist));
		}

		/// <summary>
		/// Waits once a second until a playlist response has been parsed, then sends the api-key
		/// header plus the current bearer token.
		/// </summary>
		IEnumerator GetTracklist_routine(string territory, string language, string playlist)
		{
			while (playlist_obj == null)
			{
				yield return new WaitForSeconds(1f);
			}

			RequestCoroutine request;
			request = new RequestCoroutine
					(this,
						GET(
								Macros.URL(
											Macros.url_tracklist
												.Replace(Macros.tag_VAR1, territory)
												.Replace(Macros.tag_VAR2, language)
												.Replace(Macros.tag_VAR3, playlist)
										),
								header,
								new HeaderElem("authorization", "Bearer " + token)
							)
					);
			yield return request.coroutine;

			Response r = (Response)request.result;

			if (r.hasError)
			{
				EmojiMusic.COM.Error.Response error;
				try { error = JsonUtility.FromJson<EmojiMusic.COM.Error.Response>(r.data); } catch (Exception)
				{
					;
				}

				// playlistID is attached on failure too, so a listener can tell which playlist
				// request failed.
				RunEvent(OnTracklistFinished, new RequestArgs(false, (int)r.code, r.data) { playlistID = playlist });
			}
			else
			{
				if (r.data == null)
				{
					RunEvent(OnTracklistFinished, new RequestArgs(false, (int)r.code, r.data) { playlistID = playlist });
				}
				else
				{
					tracklist_obj = JsonUtility.FromJson<EmojiMusic.COM.Tracklist.RootObject>(r.data);

					RunEvent(OnTracklistFinished, new RequestArgs(true) { tracklist = tracklist_obj, playlistID = playlist });
				}
			}
		}

		#endregion

		#region UNLOCK
		/// <summary>
		/// userId defaults to -1. Note that the routine takes it before deviceId, in a different
		/// order from this method.
		/// </summary>
		public void UnlockCode(string code, int playlistIndex, string deviceId, string countrylangCode, int userId = -1)
		{
			StartCoroutine(UnlockCode_routine(code, playlistIndex, userId, deviceId, countrylangCode));
		}

		/// <summary>
		/// The code is upper-cased before sending; for example, "ab12" is sent as "AB12". On
		/// success the single playlist_id fills both the one-element playlistCountryIds array and
		/// the string playlistID.
		/// </summary>
		IEnumerator UnlockCode_routine(string code, int playlistIndex, int userId, string deviceId, string countrylangCode)
		{
			yield return new WaitForSeconds(1f);

			RequestCoroutine request;
			request = new RequestCoroutine
					(this,
						POST(
								Macros.URLInternal(Macros.url_internal_unlock),

								new EmojiMusic.COM.Unlock.Arguments()
								{
									qr_code = code.ToUpper(),
									user_id = userId,
									device_id = deviceId,
									country_code_language = countrylangCode
								},

								new HeaderElem("X-Reply-Token", "Token YOUR_REPLY_TOKEN")
							)
					);
			yield return request.coroutine;

			Response r = (Response)request.result;

			if (r.hasError)
			{
				EmojiMusic.COM.Error.Response error;
				try { error = JsonUtility.FromJson<EmojiMusic.COM.Error.Response>(r.data); } catch (Exception)
				{
					;
				}

				RunEvent(OnUnlockFinished, new RequestArgs(false) { code = (int)r.code });
			}
			else
			{
				if (r.data == null)
				{
					RunEvent(OnUnlockFinished, new RequestArgs(false) { code = (int)r.code });
				}
				else
				{
					EmojiMusic.COM.Unlock.Result obj = JsonUtility.FromJson<EmojiMusic.COM.Unlock.Result>(r.data);

					RunEvent(OnUnlockFinished,
						new RequestArgs(true)
						{
							unlock = obj,
							playlistIndex = playlistIndex,
							playlistCountryIds = new int[] { obj.playlist_id },
							timestamp = obj.timestamp,
							playlistID = "" + obj.playlist_id
						});
				}
			}
		}

		/// <summary>
		/// The caller supplies the full URL, and the code is upper-cased as in the unlock request.
		/// </summary>
		public void ResetCode(string url, string code)
		{
			StartCoroutine(ResetCode_routine(url, code));
		}

		public IEnumerator ResetCode_routine(string url, string code)
		{
			yield return new WaitForSeconds(1f);

			RequestCoroutine request;
			request = new RequestCoroutine
					(this,
						POST(
								url,

								new EmojiMusic.COM.Unlock.ResetArgs()
								{
									qr_code = code.ToUpper()
								},

								new HeaderElem("X-Reply-Token", "Token YOUR_REPLY_TOKEN")
							)
					);
			// The routine waits for the request to finish, but the response is not read and no
			// event is raised.
			yield return request.coroutine;
		}

		#endregion

		#region Check Qr Code
		public void CheckQrCode(string code, string countrylangCode)
		{
			StartCoroutine(CheckQrCode_routine(code, countrylangCode));
		}

		/// <summary>
		/// Fills the code into VAR1 and the country-language pair into VAR2. On success only the
		/// playlist id, as a string, reaches listeners.
		/// </summary>
		IEnumerator CheckQrCode_routine(string code, string countrylangCode)
		{
			yield return new WaitForSeconds(1f);

			RequestCoroutine request;
			request = new RequestCoroutine
					(this,
						GET(
								Macros.URLInternal(Macros.url_internal_qrcode)
								.Replace(Macros.tag_VAR1, code)
								.Replace(Macros.tag_VAR2, countrylangCode),

								new HeaderElem("X-Reply-Token", "Token YOUR_REPLY_TOKEN")
							)
					);
			yield return request.coroutine;

			Response r = (Response)request.result;

			if (r.hasError)
			{
				EmojiMusic.COM.Error.Response error;
				try { error = JsonUtility.FromJson<EmojiMusic.COM.Error.Response>(r.data); } catch (Exception)
				{
					;
				}

				RunEvent(OnQrCodeFinished, new RequestArgs(false) { code = (int)r.code });
			}
			else
			{
				if (r.data == null)
				{
					RunEvent(OnQrCodeFinished, new RequestArgs(false) { code = (int)r.code });
				}
				else
				{
					EmojiMusic.COM.QrCode.Result obj = JsonUtility.FromJson<EmojiMusic.COM.QrCode.Result>(r.data);

					RunEvent(OnQrCodeFinished,
						new RequestArgs(true)
						{
							playlistID = "" + obj.playlist_id
						});
				}
			}
		}

		#endregion

		#region DOWNLOAD TRACK
		public void DownloadTrackList(string playlistID, string trackID)
		{
			StartCoroutine(DownloadTrackList_routine(Macros.territoryCode, Macros.languageCode, playlistID, trackID));
		}

		public void DownloadTrackList(string territory, string language, string playlistID, string trackID)
		{
			StartCoroutine(DownloadTrackList_routine(territory, language, playlistID, trackID));
		}

		/// <summary>
		/// Fills four URL tags and sends the current token. Unlike the tracklist request, it does
		/// not wait for login, so if called earlier it sends whatever token holds.
		/// </summary>
		IEnumerator DownloadTrackList_routine(string territory, string language, string playlistID, string trackID)
		{
			Debug.Log("DownloadTrackList_routine");
			RequestCoroutine request;
			request = new RequestCoroutine
					(this,
						GET(
								Macros.URL(
											Macros.url_download
												.Replace(Macros.tag_VAR1, territory)
												.Replace(Macros.tag_VAR2, language)
												.Replace(Macros.tag_VAR3, playlistID)
												.Replace(Macros.tag_VAR4, trackID)
										),
								header,
								new HeaderElem("authorization", "Bearer " + token)
							)
					);
			yield return request.coroutine;

			Response r = (Response)request.result;

			if (r.hasError)
			{
				EmojiMusic.COM.Error.Response error;
				try { error = JsonUtility.FromJson<EmojiMusic.COM.Error.Response>(r.data); } catch (Exception)
				{
					;
				}

				RunEvent(OnDownloadTrackListFinished, new RequestArgs(false, (int)r.code, r.data));
			}
			else
			{
				if (r.data == null)
				{
					RunEvent(OnDownloadTrackListFinished, new RequestArgs(false, (int)r.code, r.data));
				}
				else
				{
					download_obj = JsonUtility.FromJson<EmojiMusic.COM.DownloadTrack.RootObject>(r.data);

					RunEvent(OnDownloadTrackListFinished, new RequestArgs(true) { download = download_obj });
				}
			}
		}
		#endregion

		#region STREAM AUDIO
		public void StreamTrack(EmojiMusic_Track track, EmojiMusic_Player player)
		{
			StartCoroutine(Stream_routine(track, player));
		}

		/// <summary>
		/// Downloads the track URL with the api-key and bearer headers, polling every 0.1 seconds
		/// until done. On error it logs the message and sends an analytics event, swallowing any
		/// exception from that call. Otherwise it builds a streamed MPEG clip and plays it if
		/// ready, then stores the full bytes encrypted on disk.
		/// </summary>
		IEnumerator Stream_routine(EmojiMusic_Track track, EmojiMusic_Player player)
		{
			string url = track.GetAudioURL();

			UnityEngine.WWW www = new UnityEngine.WWW(url,
					null,
					new Dictionary<string, string>
					{
									{ "api-key", "YOUR_API_KEY" },
									{ "authorization", "Bearer " + token }
					}
				);

			while (!www.isDone)
			{
				yield return new WaitForSeconds(0.1f);
			}
			// Waits one more frame after the download reports done, before its error and data are
			// read.
			yield return null;
			if (!string.IsNullOrEmpty(www.error))
			{
				TaltaZo.Log.Error(new string[] { www.error });
				try
				{
					MKExternalInterface.Instance.TrackAnalyticsEvent("EmojiMusic", "API UM Stream Error", "[" + www.error + "][" + track.track.ToLogString() + "]", 0);
				}
				catch (Exception)
				{
					;
				}
			}
			else
			{
				UnityEngine.AudioClip clip;
				try
				{
					// The arguments request a 2D clip in streaming mode, decoded as MPEG audio.
					clip = www.GetAudioClip(false, true, UnityEngine.AudioType.MPEG);
					if (clip != null && clip.isReadyToPlay)
					{
						player.PlayClip(clip, track);
					}
					else
					{
						TaltaZo.Log.Warning(new string[] { "CLIP NOT READY" });
					}
				}
				catch (Exception E)
				{
					TaltaZo.Log.Error(new string[] { E.ToString() });
				}
				// Waits until the download's progress reaches 1 before its bytes are read.
				while (www.progress < 1)
				{
					yield return new WaitForSeconds(0.1f);
				}
				// The bytes are read here, inside the coroutine, so the worker thread receives
				// only this array and the track.
				byte[] temp = www.bytes;

				// Encryption and the file write run on a separate thread so they do not stall
				// frames. An exception there is not caught by this coroutine.
				new Thread(new ThreadStart(() =>
				{
					SaveEncryptMusic(track.GetTrackLocalPath(), temp);
				})).Start();
			}
		}

		/// <summary>
		/// Encrypts the whole buffer with AvoEx.AesEncryptor and overwrites any existing file at
		/// the path.
		/// </summary>
		void SaveEncryptMusic(string path, byte[] data)
		{
			File.WriteAllBytes(path, AvoEx.AesEncryptor.Encrypt(data));
		}
		#endregion

		#region LOGS
		/// <summary>
		/// Builds and creates the four log folders under the data base folder, then starts both
		/// upload loops. The AddToLog methods read these folder fields, so they depend on this
		/// method having run from Start.
		/// </summary>
		void PrepareLog()
		{
			path_log_folder = Path.Combine(EmojiMusic_DataManager.baseFolder, "log");

			log_file_directory_UM = Path.Combine(path_log_folder, "ServerLogUM");
			if (!Directory.Exists(log_file_directory_UM))
			{
				Directory.CreateDirectory(log_file_directory_UM);
			}

			log_file_directory_Internal = Path.Combine(path_log_folder, "ServerLogInternal");
			if (!Directory.Exists(log_file_directory_Internal))
			{
				Directory.CreateDirectory(log_file_directory_Internal);
			}

			pending_file_directory_UM = Path.Combine(path_log_folder, "PendingUM");
			if (!Directory.Exists(pending_file_directory_UM))
			{
				Directory.CreateDirectory(pending_file_directory_UM);
			}

			pending_file_directory_Internal = Path.Combine(path_log_folder, "PendingInternal");
			if (!Directory.Exists(pending_file_directory_Internal))
			{
				Directory.CreateDirectory(pending_file_directory_Internal);
			}

			pending_file_path_UM = Path.Combine(pending_file_directory_UM, Singleton<RequestManager>.instance.pending_file);
			pending_file_path_Internal = Path.Combine(pending_file_directory_Internal, Singleton<RequestManager>.instance.pending_file);

			StartCoroutine(LogUM_routine());
			StartCoroutine(LogInternal_routine());
		}

		/// <summary>
		/// Shared by both log kinds and incremented on each ID, so IDs created in the same tick
		/// still differ.
		/// </summary>
		static long idCounter = 0;
		/// <summary>
		/// Combines a U_ or I_ prefix, a GUID, the UTC file time, the counter and a random int.
		/// Each log therefore gets its own file name, which both upload loops rely on to delete or
		/// move files one by one.
		/// </summary>
		string GetUniqueLogID(bool UM = true)
		{
			return "log_" + (UM ? "U_" : "I_") + Guid.NewGuid().ToString() + "_" + DateTime.UtcNow.ToFileTimeUtc() + "_" + (idCounter++) + "_" + UnityEngine.Random.Range(0, int.MaxValue);
		}

		/// <summary>
		/// Writes one file per play to the upload folder and sends nothing itself. userId and
		/// formatId are fixed values here, and the other fields come from the caller and the
		/// device.
		/// </summary>
		public static void AddToLogUM(string territory, string language, string playlistID, string endReason, float playTime, string releaseID, string trackID)
		{
			TaltaZo.Log.Info(new string[] { "sevenID[" + trackID + "] playlistID[" + playlistID + "] totalTimePlayed[" + playTime + "] endReason[" + endReason + "]" });

			LogOffline logs = new LogOffline();
			logs.territory = territory;
			logs.language = language;
			logs.playlistID = playlistID;
			logs.endReason = endReason;
			logs.userId = 51843;
			logs.userAgent = SystemInfo.deviceModel + " - " + SystemInfo.operatingSystem;
			logs.totalTimePlayed = playTime;
			// Stored as UTC in ISO form with a trailing Z.
			logs.dateTimePlayed = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
			logs.releaseId = releaseID;
			logs.formatId = 17;
			logs.trackId = trackID;

			string fullPath = Path.Combine(Singleton<RequestManager>.instance.log_file_directory_UM, Singleton<RequestManager>.instance.GetUniqueLogID());
			TaltaZo.MyJSON.SaveInfoBytes<LogOffline>(logs, fullPath);

		}

		/// <summary>
		/// streamDate keeps only the UTC date, and the play time is rounded up to whole seconds;
		/// for example, 12.1 becomes 13.
		/// </summary>
		public static void AddToLogInternal(string _trackTitle, string _albumName, string _artistName, string _trackID, string _territoryLanguage, string endReason, float playTime)
		{
			LogOfflineInternal logs = new LogOfflineInternal();
				logs.trackTitle = _trackTitle;
				logs.albumName = _albumName;
				logs.artistName = _artistName;
				logs.trackID = _trackID;
				logs.streamDate = DateTime.UtcNow.ToString("yyyy-MM-dd");
				logs.territoryLanguage = _territoryLanguage;
				logs.endReason = endReason;
				logs.playedTime = Mathf.CeilToInt(playTime);

			string fullPath = Path.Combine(Singleton<RequestManager>.instance.log_file_directory_Internal, Singleton<RequestManager>.instance.GetUniqueLogID(false));
			TaltaZo.MyJSON.SaveInfoBytes<LogOfflineInternal>(logs, fullPath);
		}

		/// <summary>
		/// After an initial 8-second wait, each pass scans the pending folder if more than
		/// pending_file_timout seconds have passed since the last pending scan, and the new-log
		/// folder otherwise. lastTime starts at -20, so the first pass reads the pending folder.
		/// With no files or no internet, the pass waits 1, 2, 3, 4, then 5 seconds; ac is capped at
		/// 5 and is not reset.
		/// </summary>
		IEnumerator LogUM_routine()
		{
			int ac = 0;

			float lastTime = -pending_file_timout * 2;
			bool pendingFileFlag = false;

			yield return new WaitForSeconds(8f);
			while (true)
			{
				string[] files;
				if (Time.realtimeSinceStartup - lastTime > pending_file_timout)
				{
					files = Directory.GetFiles(pending_file_directory_UM);
					lastTime = Time.realtimeSinceStartup;
					pendingFileFlag = true;
				}
				else
				{
					files = Directory.GetFiles(log_file_directory_UM);
					pendingFileFlag = false;
				}


				if (files.Length == 0 || !EmojiMusic_InternetChecker.instance.HasInternet)
				{
					if (ac < 5)
					{
						ac++;
					}
					yield return new WaitForSeconds(ac);
				}
				else
				{
					foreach (string file in files)
					{
						LogOffline _log = TaltaZo.MyJSON.LoadInfoBytes<LogOffline>(file);

						EmojiMusic.COM.Logs.Log log = new EmojiMusic.COM.Logs.Log();
						log.endReason = _log.endReason;
						log.userId = _log.userId;
						log.userAgent = _log.userAgent;
						log.totalTimePlayed = _log.totalTimePlayed;
						log.dateTimePlayed = _log.dateTimePlayed;
						log.releaseId = _log.releaseId;
						log.formatId = _log.formatId;
						log.trackId = _log.trackId;

						// Each file becomes its own request carrying a one-element logs list.
						// Territory and language fill the URL tags, and the current bearer token
						// is sent.
						RequestCoroutine request = new RequestCoroutine(this,
							POST(
									Macros.URL(Macros.url_logs.Replace(Macros.tag_VAR1, _log.territory).Replace(Macros.tag_VAR2, _log.language)),

									new EmojiMusic.COM.Logs.Arguments()
									{
										logs = new List<EmojiMusic.COM.Logs.Log> { log },
										playlistId = _log.playlistID
									},

									header,
									new HeaderElem("authorization", "Bearer " + token)
								)
						   );

						yield return request.coroutine;

						Response r = (Response)request.result;

						bool ERROR = false;
						if (r.hasError)
						{
							ERROR = true;
							try
							{
								EmojiMusic.COM.Error.Response error = JsonUtility.FromJson<EmojiMusic.COM.Error.Response>(r.data);
								// A 400 whose body contains this phrase counts as delivered, so
								// the file is deleted rather than retried.
								if (r.code == 400 && r.data.Contains(" digital track id was not found"))
								{
									ERROR = false;
								}
							}
							catch (Exception)
							{
								;
							}
						}
						else
						{
							// A success code with no body counts as delivered.
							if (r.data == null)
							{
								ERROR = false;
							}
							else
							{
								EmojiMusic.COM.Logs.Result obj = JsonUtility.FromJson<EmojiMusic.COM.Logs.Result>(r.data);
								// Delivery succeeds when the result entries include "OK".
								// Otherwise each message is printed and the file is treated as
								// failed.
								if (obj.result.Contains("OK"))
								{
									ERROR = false;
								}
								else
								{
									foreach (string msj in obj.result)
									{
										Debug.Log(" - " + msj);
									}
									ERROR = true;
								}
							}
						}

						// A failed file from the new-log folder moves to the pending folder. A
						// failed file read from the pending folder stays there for the next
						// pending scan. A delivered file is deleted from either folder.
						if (ERROR)
						{
							if (!pendingFileFlag)
							{
								File.Copy(file, file.Replace(log_file_directory_UM, pending_file_directory_UM));
								File.Delete(file);
							}
						}
						else
						{
							File.Delete(file);
						}
					}
				}

				yield return new WaitForSeconds(1f);
			}
		}

		/// <summary>
		/// Follows the same schedule, backoff and pending-folder rules as the other upload loop,
		/// but posts each file to the internal log URL with the reply-token header.
		/// </summary>
		IEnumerator LogInternal_routine()
		{
			int ac = 0;

			float lastTime = -pending_file_timout * 2;
			bool pendingFileFlag = false;

			yield return new WaitForSeconds(8f);
			while (true)
			{
				string[] files;
				if (Time.realtimeSinceStartup - lastTime > pending_file_timout)
				{
					files = Directory.GetFiles(pending_file_directory_Internal);
					lastTime = Time.realtimeSinceStartup;
					pendingFileFlag = true;
				}
				else
				{
					files = Directory.GetFiles(log_file_directory_Internal);
					pendingFileFlag = false;
				}


				if (files.Length == 0 || !EmojiMusic_InternetChecker.instance.HasInternet)
				{
					if (ac < 5)
					{
						ac++;
					}
					yield return new WaitForSeconds(ac);
				}
				else
				{
					foreach (string file in files)
					{
						// Files named .DS_Store are deleted without being parsed or sent.
						if (file.Contains(".DS_Store"))
						{
							File.Delete(file);

							continue;
						}

						LogOfflineInternal _log = TaltaZo.MyJSON.LoadInfoBytes<LogOfflineInternal>(file);

						LogInternal log = new LogInternal();
							log.track_title = _log.trackTitle;
							log.album_name = _log.albumName;
							log.artist_name = _log.artistName;
							log.track_id = _log.trackID;
							log.stream_date = _log.streamDate;
							log.territory_language = _log.territoryLanguage;
							log.end_reason = _log.endReason;
							log.played_time = _log.playedTime;

						RequestCoroutine request = new RequestCoroutine(this,
							POST(
									Macros.URLInternal(Macros.url_internal_Logs),
									log,

									new HeaderElem("X-Reply-Token", "Token YOUR_REPLY_TOKEN")
								)
						   );

						yield return request.coroutine;

						Response r = (Response)request.result;

						bool ERROR = false;
						if (r.hasError)
						{
							EmojiMusic.COM.Error.Response error;
							try
							{
								error = JsonUtility.FromJson<EmojiMusic.COM.Error.Response>(r.data);
							}
							catch (Exception)
							{
								;
							}
							ERROR = true;
						}
						else
						{
							if (r.data == null)
							{
								ERROR = false;
							}
							else if (r.code >= 200 && r.code < 300)
							{
								ERROR = false;
							}
							else
							{
								Debug.Log(r.code + " - " + r.data);
								ERROR = true;
							}
						}

						if (ERROR)
						{
							if (!pendingFileFlag)
							{
								// Overwrites any file with the same name already in the pending
								// folder, then removes the original.
								File.Copy(file, file.Replace(log_file_directory_Internal, pending_file_directory_Internal), true);
								File.Delete(file);
							}
						}
						else
						{
							File.Delete(file);
						}
					}
				}

				yield return new WaitForSeconds(1f);
			}
		}
		#endregion

		/// <summary>
		/// These paths are set once in PrepareLog and read by the AddToLog methods and the upload
		/// loops.
		/// </summary>
		string path_log_folder;
		string log_file_directory_UM;
		string pending_file_directory_UM;
		string pending_file_path_UM;

		string pending_file = "server_pending_file.txt";
		/// <summary>
		/// Compared against Time.realtimeSinceStartup, so it is in seconds; this sets how often the
		/// pending folders are rescanned.
		/// </summary>
		int pending_file_timout = 10;

		string log_file_directory_Internal;
		string pending_file_directory_Internal;
		string pending_file_path_Internal;

		/// <summary>
		/// Setting up the log folders here starts the upload loops as soon as the object starts.
		/// </summary>
		void Start()
		{
			PrepareLog();
		}

		/// <summary>
		/// Pressing U sends a QR code check with fixed arguments, and its outcome goes to
		/// OnQrCodeFinished.
		/// </summary>
		void Update()
		{
			if (Input.GetKeyDown(KeyCode.U))
			{
				CheckQrCode("EN6asdad03", "it_en");
			}
		}
	}
}
