/*
 * Grid cell position together with a direction.
 */
using UnityEngine;

namespace NORDEVEX
{
  public class InsertPosition
  {
    public Dir dir;
    public Vector2Int position;
  }
}
