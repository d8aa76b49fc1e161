/*
 * Describes one placeable prop type: its identity, trap and wall flags, prefabs, transform options
 * and footprint size. Helpers derive placement behaviour from those fields. FinalizeData stores
 * PropData values in cells and reads propID, wallData.wallSide, canNotAddDecor and decorData from
 * them when testing placement.
 */
namespace NORDEVEX.DungeonGenerator
{
    [System.Serializable]
    public struct PropData
    {
        public PropID propID;
        public FloorType floorType;
        public bool isTrap;
        public TrapType trapType;
        public WallPropData wallData;
        public DecorData decorData;
        public string name;
        public bool canNotAddDecor;
        public bool canAddAtAnyCell;
        public int priority;
        public PropRuleBase propRule;
        public System.Collections.Generic.List<PropPrefab> propPrefab;
        public System.Collections.Generic.List<AdditionPrefab> additionPrefab;
        public bool useRandomTransform;
        public System.Collections.Generic.List<OffsetTransform> randomTransform;
        public bool randomRotate;
        public OffsetTransform offsetTransform;
        public RandomRotate randomRotateData;

        /// <summary>
        /// Footprint in cells, where x is width, y is length and z is height, matching the box that
        /// the FinalizeData placement checks scan.
        /// </summary>
        [UnityEngine.Tooltip("(Width, Lenght, Height)")]
        public UnityEngine.Vector3Int size;
        public UnityEngine.Vector2Int randomNumber;
        public bool isObstacle;
        public ObstacleData obstacleData;

        /// <summary>
        /// Field-by-field copy. The List fields and propRule are references, so the copy shares
        /// those lists and that object with the original, and changes to a list show in both.
        /// </summary>
        public PropData Clone()
        {
            var data = new PropData()
            {
                propID = this.propID,
                floorType = this.floorType,
                isTrap = this.isTrap,
                trapType = this.trapType,
                wallData = this.wallData,
                decorData = this.decorData,
                name = this.name,
                priority = this.priority,
                propRule = this.propRule,
                propPrefab = this.propPrefab,
                additionPrefab = this.additionPrefab,
                useRandomTransform = this.useRandomTransform,
                randomTransform = this.randomTransform,
                randomRotate = this.randomRotate,
                offsetTransform = this.offsetTransform,
                randomRotateData = this.randomRotateData,
                size = this.size,
                randomNumber = this.randomNumber,
                canNotAddDecor = this.canNotAddDecor,
                canAddAtAnyCell = this.canAddAtAnyCell,
                isObstacle = this.isObstacle,
                obstacleData = this.obstacleData
            };

            return data;
        }

        public bool IsWallProp => propID == PropID.Wall || propID == PropID.WallDeep;
        
        /// <summary>
        /// UseOffsetTransform and UseRandomRotate are never both true, and both are false when
        /// useRandomTransform is on.
        /// </summary>
        public bool UseOffsetTransform => useRandomTransform == false && randomRotate == false;

        public bool UseRandomRotate => useRandomTransform == false && randomRotate;

        /// <summary>
        /// A prop counts as a trap either through its floor type or through its own isTrap flag.
        /// </summary>
        public bool IsTrap => floorType == FloorType.Trap || isTrap;
        
        /// <summary>
        /// Up and Down swap width and length; Left, Right and any other side return size unchanged,
        /// the same rule as FinalizeData.GetSizeBySide.
        /// </summary>
        public UnityEngine.Vector3Int GetSizeBySide(Side side)
        {
            switch (side)
            {
                case Side.Up:
                    return new UnityEngine.Vector3Int(size.y, size.x, size.z);
                case Side.Down:
                    return new UnityEngine.Vector3Int(size.y, size.x, size.z);
                case Side.Left:
                default:
                    return size;
            }
        }
    }

    [System.Serializable]
    public struct ThemeRuleTypeData
    {
        public ThemeRuleType themeRuleType;
        public string note;

        public ThemeRuleTypeData Clone()
        {
            var data = new ThemeRuleTypeData()
            {
                themeRuleType = this.themeRuleType,
                note = this.note,
            };

            return data;
        }
    }
}
