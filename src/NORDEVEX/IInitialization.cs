/*
 * Contract with a single parameterless Initialization method.
 */
namespace NORDEVEX
{
	public interface IInitialization
	{
		void Initialization();
	}
}
