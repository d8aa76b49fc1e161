/*
 * Bucket modes; Default (0) is the value of an unset field.
 */
namespace NORDEVEX
{
    public enum BucketMode
    {
        Default = 0,
        NoDrain = 1,
        Subtract = 2,
    }
}
