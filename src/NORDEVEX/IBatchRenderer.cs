/*
 * Contract for drawing status icons from a native list of per-unit icon data.
 */
using Unity.Collections;

namespace NORDEVEX
{
	public interface IBatchRenderer
	{
		void RenderStatusIcon(NativeList<UnitIconData> unitIconList);
	}
}
