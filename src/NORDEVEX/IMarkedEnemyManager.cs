/*
 * Contract with a settable flag for whether enemies can be marked.
 */
namespace NORDEVEX
{
	public interface IMarkedEnemyManager
	{
		bool CanMarkedEnemy { get; set; }
	}
}
