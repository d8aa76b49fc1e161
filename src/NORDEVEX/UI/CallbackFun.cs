/*
 * Parameterless void delegate, the same shape as System.Action.
 */
namespace NORDEVEX.UI
{
    public delegate void CallbackFun();
}
