/*
 * Flux store observer carrying a configurable keychain service name; its Refresh handler takes no
 * action.
 */
using UnityEngine;
using FluxUnity;

public class iOSKeychainSync : MonoBehaviour, IFluxStoreObserver
{
    public string KeychainServiceName = "com.symerex";
    
    public void Refresh(IFluxEvent refreshEvent)
    {
    }
}
