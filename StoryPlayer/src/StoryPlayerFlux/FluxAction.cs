/*
 * Message passed through FluxDispatcher to stores' OnDispatch: an action type plus an untyped
 * payload that each handler casts, such as a bool.
 */
namespace StoryPlayerFlux{
	public class FluxAction{

		public FluxAction(){
			
		}
		public FluxAction(FluxActionType fType, object payload){
			this.ActionType = fType;
			this.Payload = payload;
		}
		public FluxActionType ActionType{get;set;}
		public object Payload{get;set;}
		public override string ToString ()
		{
			return string.Format ("[FluxAction: ActionType={0}, Payload={1}]", ActionType, Payload);
		}
	}
}
