/*
 * Carries the amount and reason of one star change inside star events.
 */
namespace PeldaNor
{
	public class AvatarStarChange
	{
		public int Amount;
		public string Reason;
	}
}
