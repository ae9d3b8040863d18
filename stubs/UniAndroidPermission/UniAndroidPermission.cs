// Stand-in for UniAndroidPermission (Android runtime-permission plugin): keeps the granted permissions; a request is answered as the host sets (granted by default), as the user would in the system prompt.
using System;
using System.Collections.Generic;

public partial class UniAndroidPermission
{
    public static readonly HashSet<string> Granted = new HashSet<string>();

    /// <summary>What the user answers to the next system prompt.</summary>
    public static bool GrantOnRequest = true;

    public static bool IsPermitted(string permission)
    {
        return Granted.Contains(permission);
    }

    public static void RequestPermission(string permission, Action onAllow = null, Action onDeny = null)
    {
        if (GrantOnRequest)
        {
            Granted.Add(permission);
            onAllow?.Invoke();
        }
        else
        {
            onDeny?.Invoke();
        }
    }
}
