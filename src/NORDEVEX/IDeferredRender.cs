/*
 * Exposes a single read-only flag, IsDeferredMode.
 */
namespace NORDEVEX
{
    public interface IDeferredRender
    {
        bool IsDeferredMode { get;  }
    }
}
