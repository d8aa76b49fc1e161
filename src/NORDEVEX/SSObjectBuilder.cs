/*
 * Chainable extension methods that set cleanup timing and tags on any SSObject subtype and return
 * the same instance as the caller's own type, so they can follow spawn calls.
 */
namespace NORDEVEX
{
    public static class SSObjectBuilder
    {
        public static T SetDelayClean<T>(this T ssObject, float duration) where T : SSObject
        {
            ssObject.isAutoClean = true;
            ssObject.cleanTimer = duration;
            return ssObject;
        }

        public static T SetTag<T>(this T ssObject, int tagID) where T : SSObject
        {
            ssObject.tag = tagID;
            return ssObject;
        }

        public static T SetTag<T>(this T ssObject, SSObjectTag tagID) where T : SSObject
        {
            ssObject.tag = (int)tagID;
            return ssObject;
        }
    }
}
