/*
 * Numbers stream animations in bands of explicit values: FX 1 to 6, sink 10 to 12, damage text 20
 * to 29, traps 50 to 54, trap rotation 80 and 81, and bomb scatter 100 to 106.
 */
namespace NORDEVEX
{
    public enum StreamAnimationType
    {
        None,

		//FX
		AppearCoin = 1,
        AppearExp = 2,
        AttractedExp = 3,
        AppearRelic = 4,
        IdleItemChest = 5,
        AppearItemChest = 6,
        
        //Sink Animation
        Sink_Translation = 10,
        Sink_Rotation = 11,
        Sink_Scale = 12,

		//DamageText
		DamageNumberAppear = 20,
		DamageNumberDisappear = 21,
        DamageNumberMovementY = 22,
		DamageNumberMovementXZ = 23,
		PlayerDamageNumberAppear = 24,
		PlayerDamageNumberDisappear = 25,
		PlayerDamageNumberMovementY = 26,
		PlayerDamageNumberMovementXZ = 27,
		DamageNumberAppearSuperCrit = 28,
		DamageNumberDisappearSuperCrit = 29,
        
        //Trap
        SpikesTrapUp = 50,
        SpikesTrapDown = 51,
        
        FireTrapUp = 52,
        FireTrapDown = 53,
        FallingTrap = 54,

        //Trap Rotation
        FireTrapRotation = 80,
        FireTrapRotationDelay = 81,
        
        //Melee staff
         BombScatterPatternMovement1 = 100,
         BombScatterPatternMovement2 = 101,
         BombScatterPatternMovement3 = 102,
         BombScatterPatternMovement4 = 103,
         BombScatterPatternMovement5 = 104,
         BombScatterPatternMovement6 = 105,
        
        /// <summary>
        /// Start and End share 100 and 105 with BombScatterPatternMovement1 and 6, so an inclusive
        /// test from Start to End covers all six; Continuous at 106 lies just outside.
        /// </summary>
        BombScatterMovementPatternStart = 100,
        BombScatterMovementPatternEnd = 105,
        Continuous = 106,
    }
}
