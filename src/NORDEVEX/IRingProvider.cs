/*
 * Declares a contract that hands out AnchorHandle values, takes them back, and sets a capacity
 * with a clean flag.
 */
namespace NORDEVEX
{
    public interface IRingProvider
    {
        void ConfigureRingCapacity(int capacity, bool clean);
        AnchorHandle GetAnchor();
        void ReleaseAnchor(AnchorHandle anchorHandle);
    }
}
