/*
 * Carries one dispatched action: its FluxActionType and an untyped payload that each store casts
 * itself. ToString formats both for logging.
 */
namespace Flux
{
	public class FluxAction
	{
		public FluxAction ()
		{
		}

		public FluxAction (FluxActionType fType, object payload = null)
		{
			ActionType = fType;
			Payload = payload;
		}

		public FluxActionType ActionType { get; set; }

		public object Payload { get; set; }

		public override string ToString ()
		{
			return string.Format ("[FluxAction: ActionType={0}, Payload={1}]", ActionType, Payload);
		}
	}
}
