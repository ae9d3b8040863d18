/*
 * Road block type that adds no behavior beyond RoadBlock.
 */
namespace GarneLia
{
	public class Hole : RoadBlock
	{
	}		
}
