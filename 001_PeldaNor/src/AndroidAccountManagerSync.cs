/*
 * Pushes the current session token, email and password to a native Android class whenever a Flux
 * store calls Refresh. The call passes the UnityPlayer class object and the account type along
 * with the credentials.
 */
using UnityEngine;
using PeldaNor;
using FluxUnity;

public class AndroidAccountManagerSync : MonoBehaviour, IFluxStoreObserver
{
    private void Start()
    {
        if (Application.platform != RuntimePlatform.Android)
            return;
            
		// The object survives scene loads only on Android; on other platforms Start returns first.
		DontDestroyOnLoad(gameObject);
    }
    public string accountType = "com.symerex.peldanor";
    public void Refresh(IFluxEvent refreshEvent)
    {
		string token = ServiceManager.Instance.SessionToken;
        string email = FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.Email;
        string password = FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.Password;
        
        // Returns without calling Java when the email or the password is null or empty.
        if(string.IsNullOrEmpty(email)
            || string.IsNullOrEmpty(password)
            || string.IsNullOrEmpty(password))
        {
            return;
        }

		// The using blocks dispose both Java class references right after the single static call.
		using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		using (AndroidJavaClass jb = new AndroidJavaClass("com.cynero.symerex.accountmanager.AccountManagerSync"))
		{
			jb.CallStatic("NativeUpdateAccount", jc, accountType, token, email, password);
		}
    }
}
