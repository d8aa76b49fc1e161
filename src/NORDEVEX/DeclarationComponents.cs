using Unity.Entities;

namespace NORDEVEX
{
}
