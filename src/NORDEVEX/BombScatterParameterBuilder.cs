using Unity.Mathematics;

namespace NORDEVEX
{
    /// <summary>
    /// Writes a barrel's bomb scatter settings into its generic float4 parameters, in the layout
    /// BombScatterParameterUnpacker reads: x = bomb count, y = damage dealt to enemies,
    /// z = damage dealt to the hero. w is left as it was.
    /// </summary>
    public static class BombScatterParameterBuilder
    {
        public static void Build(int bombCount, float damageDealToEnemy, float damageDealToHero, ref float4 parameters)
        {
            parameters.x = bombCount;
            parameters.y = damageDealToEnemy;
            parameters.z = damageDealToHero;
        }
    }
}
