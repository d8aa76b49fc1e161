/*
 * Four T values, N00, N10, N01 and N11, for one noise cell.
 */
namespace NORDEVEX
{
    public struct NoiseTableCell<T>
    {
        public T N00, N10, N01, N11;
    }
}
