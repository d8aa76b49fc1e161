namespace NORDEVEX
{
    public enum ItemPlayStatus
    {
        NotReady,
        Ready
    }
}
