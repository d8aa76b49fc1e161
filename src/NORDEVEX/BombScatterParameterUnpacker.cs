using Unity.Mathematics;

namespace NORDEVEX
{
    /// <summary>
    /// Reads a barrel's bomb scatter settings out of its generic float4 parameters:
    /// x = bomb count, y = damage dealt to enemies, z = damage dealt to the hero.
    /// </summary>
    public readonly struct BombScatterParameterUnpacker
    {
        private readonly float4 _parameters;

        public BombScatterParameterUnpacker(float4 parameters)
        {
            _parameters = parameters;
        }

        public int BombCount => (int)math.floor(_parameters.x + 0.5f);
        public float DamageDealToEnemy => _parameters.y;
        public float DamageDealToHero => _parameters.z;
    }
}
