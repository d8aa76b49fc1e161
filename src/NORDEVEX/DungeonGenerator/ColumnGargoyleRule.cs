/*
 * Places decor props at gargoyle trap cells along walls that have more than one height entry, in
 * main rooms only. CanSelect accepts a room when at least one such wall exists.
 * GetDecorTransformRule walks those walls. For each wall it turns every gargoyle trap that has a
 * placed trap object on that wall's side into a placement at the trap's cell, using this prop's
 * offsets.
 */
namespace NORDEVEX.DungeonGenerator
{
    using System.Collections.Generic;
    using UnityEngine;

    [CreateAssetMenu(menuName = "Database/MapGenerateData/TrapRule/ColumnGargoyleRule", fileName = "ColumnGargoyleRule")]
    public class ColumnGargoyleRule : DecorRuleBase
    {
        public override bool CanSelect(FinalizeData finalizeData)
        {
            // FindIndex returns -1 when no wall has a height list longer than one, so rooms with
            // only single-height walls cannot select this rule.
            var index = finalizeData.wallData.FindIndex(x => { return x.height.Count > 1; });
            if (index == -1)
            {
                return false;
            }

            return true;
        }

        public override void GetDecorTransformRule(PropData propData, ref FinalizeData finalizeData, URandom uRandom, out List<PropTransformData> propTransformData)
        {
            propTransformData = new List<PropTransformData>();

            // Rooms that are not main rooms get an empty list, and the cast to
            // MainRoomFinalizeData below relies on this check.
            if (finalizeData.IsMainRoom == false)
            {
                return;
            }

            var mainRoom = finalizeData as MainRoomFinalizeData;
            var walls = mainRoom.wallData.FindAll(x => { return x.height.Count > 1; });

            if (walls.Count > 0)
            {
                foreach (var wall in walls)
                {
                    var side = wall.side;
                    // The trap list is fetched per wall and matched by side below, so a trap is
                    // emitted for each qualifying wall whose side equals its prop side.
                    var listTrap = mainRoom.AllGargoyleTrap();

                    if (listTrap.Count > 0)
                    {
                        foreach (var trap in listTrap)
                        {
                            if (trap.isPositionPlaceTrapObject == false)
                            {
                                continue;
                            }

                            if (trap.propData.offsetTransform.side != side)
                            {
                                continue;
                            }

                            // The trap's x and y become the cell and z is 0. Offset and rotation
                            // come from this decor prop's data, not from the trap.
                            propTransformData.Add(new PropTransformData()
                            {
                                position = new Vector3Int(trap.position.x, trap.position.y, 0),
                                offsetPosition = propData.offsetTransform.offsetPosition,
                                rotation = propData.offsetTransform.offsetRotation,
                                side = side
                            });
                        }
                    }
                }
            }
        }
    }
}
