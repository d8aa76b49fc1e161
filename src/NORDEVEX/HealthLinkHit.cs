/*
 * Pairs an integer link identifier with a float damage amount in one value type.
 */
namespace NORDEVEX
{
	public struct HealthLinkHit
	{
		public int linkID;
		public float damage;
	}
}
