/*
 * Byte-backed trap shapes, Sphere 0 through Diamond 3.
 */
namespace NORDEVEX
{
	public enum TrapShape : byte
	{
		Sphere,
		Box,
		Circle,
		Diamond,
	}
}
