/*
 * Requests an Android runtime permission and reports the answer through callbacks. If the
 * permission is already granted, onAllow runs at once. Otherwise the request is stored in a static
 * slot and checked when the app next resumes from a pause, which needs this component alive in a
 * scene.
 */
using System;
using UnityEngine;
using UnityEngine.Android;

public class UniAndroidPermission : MonoBehaviour
{
    /// <summary>
    /// Only one pending request is held. A second request before resume replaces the first, and the
    /// first's callbacks then never run.
    /// </summary>
    private static PermissionParameters _Parameters;

    private void Awake()
    {
        // Keeps the object across scene loads, so a pending request is still checked after a scene
        // change.
        DontDestroyOnLoad(gameObject);
    }

    public static void RequestPermission(
        string permission,
        Action onAllow = null,
        Action onDeny = null)
    {
        if (Permission.HasUserAuthorizedPermission(permission) == false)
        {
            _Parameters = new PermissionParameters
            {
                PermissionType = permission,
                AllowCallback = onAllow,
                DenyCallback = onDeny,
            };

            Debug.LogError("Requesting permission: " + permission);

            Permission.RequestUserPermission(permission);
        }
        else
        {
            onAllow?.Invoke();
        }
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        bool flag = _Parameters == null;

        Debug.LogError($"OnApplicationPause: Params: {flag} Pause: {pauseStatus}");
        // Either nothing is pending, or the app is entering a pause rather than returning from
        // one.
        if (_Parameters == null || pauseStatus)
            return;

        if (Permission.HasUserAuthorizedPermission(_Parameters.PermissionType))
        {
            Debug.LogError("HasUserAuthorizedPermission: " + _Parameters.PermissionType + " true");
            _Parameters.AllowCallback?.Invoke();
        }
        else
        {
            Debug.LogError("HasUserAuthorizedPermission: " + _Parameters.PermissionType + " false");
            _Parameters.DenyCallback?.Invoke();
        }

        // Clears the slot so that later resumes do not run the callbacks again.
        _Parameters = null;
    }

    public static bool IsPermitted(string permission)
    {
        return Permission.HasUserAuthorizedPermission(permission);
    }

    private class PermissionParameters
    {
        public string PermissionType;
        public Action AllowCallback;
        public Action DenyCallback;
    }
}
