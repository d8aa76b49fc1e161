/*
 * Sets each entity's age to the elapsed share of its total lifetime, skipping non-positive totals,
 * in parallel.
 */
using Unity.Burst;
using Unity.Entities;

namespace NORDEVEX{
	public partial class EntityAgeSystem:SystemBase
	{
		protected override void OnUpdate()
		{
			Entities.WithBurst().ForEach((ref LifeTimeComponent lt,ref EntityAge age)=> {

				if(lt.totalLifetime > 0)
				{
					age.Value = 1 - lt.lifetime / lt.totalLifetime;
				}
				
			}).ScheduleParallel();
		}
	}
}
