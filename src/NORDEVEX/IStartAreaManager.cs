/*
 * Exposes two read-only flags, one for having entered the floor and one for having entered the
 * armory.
 */
namespace NORDEVEX
{
    public interface IStartAreaManager
    {
        bool EnteredFloor { get; }
        bool EnteredArmory { get; }
    }
}
