using UnityEngine;
using FlyAngry;
using FluxUnity;
using ZXing;

public class QRTester : MonoBehaviour
{
    private FlyAngryConfigurationStore _Store;

	// Use this for initialization
	private void Start ()
	{
		// _Store is set in Start, so it is null before the first frame.
		_Store = FluxBaseMonoBehaviourStore<FlyAngryConfigurationStore>.Instance;
	}

	// Update is called once per frame
	void Update ()
	{

	}

    public void Coisa()
    {
        // OpenQR is dispatched first and StartQR second, both on the same ABDispatcher instance.
        FluxDispatcher<ABDispatcher>.Instance.Dispatch(new OpenQR());
        FluxDispatcher<ABDispatcher>.Instance.Dispatch(new StartQR());
    }
}
