using UnityEngine;

public class closeCreator : MonoBehaviour {

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
	public void Close(){
		// Leaves this view by dispatching OPEN_CATALOG with no payload.
		Flux.FluxDispatcher.Instance.Dispatch( new Flux.FluxAction( Flux.FluxActionType.OPEN_CATALOG, null ) );
	}
}
