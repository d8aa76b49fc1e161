/*
 * Transform channel: Position (0), Scale (1) or Rotation (2).
 */
namespace NORDEVEX.UI
{
    public enum TypeConfig
    {
        Position,
        Scale,
        Rotation
    }
}
