/*
 * Lists an item's play states; NotReady is zero, the default.
 */
namespace NORDEVEX
{
    public enum ItemPlayStatus
    {
        NotReady,
        Ready,
        Stored,
        /// <summary>
        /// Alias of NotReady, so a switch cannot list both as cases.
        /// </summary>
        InCountdown = NotReady
    }
}
