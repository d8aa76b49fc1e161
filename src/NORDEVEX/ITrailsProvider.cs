/*
 * Turns trails on or off through one bool method.
 */
namespace NORDEVEX
{
    public interface ITrailsProvider
    {
        void SetActiveTrails(bool value);
    }
}
