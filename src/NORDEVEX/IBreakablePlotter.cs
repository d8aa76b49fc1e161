/*
 * Contract for clearing a native list of integer grid coordinates.
 */
using Unity.Collections;
using Unity.Mathematics;

namespace NORDEVEX
{
	public interface IBreakablePlotter
	{
		void ClearCoordinates(NativeList<int2> coordList);
	}
}
