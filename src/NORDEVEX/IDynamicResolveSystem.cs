namespace NORDEVEX
{
    /// <summary>
    /// Interface for system that require swapping in and out for different project
    /// </summary>
    public interface IDynamicResolveSystem
    {
        /// <summary>
        /// Called before the system is swapped out; Resolve is called when it is swapped back in.
        /// </summary>
        void UnResolve();
        void Resolve();
    }
}
