/*
 * Delegate that edits a struct component in place through ref, so no copy is returned.
 */
namespace NORDEVEX
{
    public delegate void SetComponentAction<T>(ref T component) where T : struct;
}
