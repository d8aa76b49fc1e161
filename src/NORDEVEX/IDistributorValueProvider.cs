/*
 * Contract exposing one read-only float distribution value.
 */
namespace NORDEVEX
{
	public interface IDistributorValueProvider
	{
		float DistributeValue { get; }
	}
}
