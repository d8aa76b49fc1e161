/*
 * Exposes two read-only wave values: a float enemy amount modifier and an int elite count bonus.
 */
namespace NORDEVEX
{
    public interface IWaveGenenerationModifier
    {
        float EnemyAmountModifier { get; }
       
        int EliteCountBonus { get; }
    }
}
