/*
 * Records one team member's flier type and whether it is still alive.
 */
namespace FlyAngry
{
	public class FlierLife
	{
		public FlierType Type;
		public bool Alive;
	}
}
