/*
 * Builds box-shaped rooms out of prefabs. GenerateRoom makes sure a shared "Room Container" object
 * exists, then adds a new room under it or reuses the last one. GenerateGround fills that room
 * with a grid of randomly picked ground tiles. GenerateWall rings the room with stacked wall
 * prefabs. Rooms are tracked in the rooms list, and index sets each new room's X offset.
 * ClearAllRoom destroys every tracked room and resets that counter.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    public class GenerateMap : MonoBehaviour
    {
        /// <summary>
        /// Room depth along Z. It sets how many ground rows are laid and the Z position of the far
        /// wall.
        /// </summary>
        public int          longs;
        /// <summary>
        /// Room width along X. It sets how many ground columns are laid, the X position of the
        /// right wall and the spacing between rooms.
        /// </summary>
        public int          width;
        /// <summary>
        /// Number of wall prefabs stacked on each wall column. Zero yields empty wall containers.
        /// </summary>
        public int          height;
        /// <summary>
        /// Grid step on X and Z. It is a divisor in the tile counts, so zero throws
        /// DivideByZeroException.
        /// </summary>
        public int          tileSize;
        public int          heightTileSize;
        public List<GameObject> rooms;
        public List<GameObject> groundPrefabs;
        public List<GameObject> wallPrefabs;
        /// <summary>
        /// Counts calls to GenerateRoom and places each new room at index * (width + 5) on X. For
        /// example, index 2 with width 10 gives X = 30.
        /// </summary>
        public int          index;

        GameObject roomContainer;

        private void Start()
        {
            // Start replaces any rooms set in the Inspector.
            rooms = new List<GameObject>();
        }

        private void Update() { }

        private void GenerateRoom()
        {
            if (roomContainer == null)
            {
                roomContainer          = new GameObject("Room Container");
                roomContainer.transform.position = Vector3.zero;
            }

            GameObject room;
            // A new room is made only when the list is empty or the last room already has
            // children. An empty last room is filled instead of adding another.
            if (rooms.Count == 0 || (rooms.Count > 0 && rooms[rooms.Count - 1].transform.childCount > 0))
            {
                var newRoom = new GameObject("Room " + index);
                newRoom.transform.position = new Vector3(index * (width + 5f), 0, 0);
                newRoom.transform.SetParent(roomContainer.transform);
                rooms.Add(newRoom);
            }

            // The last room in the list is the one to fill, whether new or reused.
            room = rooms[rooms.Count - 1];

            GenerateGround(room);
            GenerateWall(room);

            // Runs even when an empty room was reused, so the next new room's X offset still
            // advances.
            index++;
        }

        private void GenerateGround(GameObject room)
        {
            if (groundPrefabs.Count == 0)
                return;

            var groundContainer = new GameObject("Ground");
            groundContainer.transform.localPosition = Vector3.zero;
            // Parenting keeps the local position, so the ground sits at the room's origin.
            groundContainer.transform.SetParent(room.transform, false);

            // Integer division happens before FloorToInt, so partial tiles are dropped. For
            // example, width 10 with tileSize 3 gives 3 columns at X 0, 3 and 6.
            int countX = Mathf.FloorToInt(width / tileSize);
            int countY = Mathf.FloorToInt(longs / tileSize);

            for (var x = 0; x < countX; x++)
            {
                for (var y = 0; y < countY; y++)
                {
                    // A prefab is drawn for every tile, with Random.Range's int overload excluding
                    // Count, so any entry can appear.
                    int   selected  = Random.Range(0, groundPrefabs.Count);
                    var   position  = new Vector3(x * tileSize, 0, y * tileSize);
                    var   go        = Instantiate(groundPrefabs[selected], groundContainer.transform);
                    go.transform.localPosition = position;
                    go.transform.rotation      = Quaternion.identity;
                }
            }
        }

        private void GenerateWall(GameObject room)
        {
            if (wallPrefabs.Count == 0)
                return;

            var wallContainer = new GameObject("Wall");
            wallContainer.transform.localPosition = Vector3.zero;
            wallContainer.transform.SetParent(room.transform, false);

            int countX = Mathf.FloorToInt(width / tileSize);
            int countY = Mathf.FloorToInt(longs / tileSize);

            // North & South walls (along X axis)
            var wallUpContainer = new GameObject("WallUpContainer");
            wallUpContainer.transform.localPosition = Vector3.zero;
            wallUpContainer.transform.SetParent(wallContainer.transform, false);

            var wallDownContainer = new GameObject("WallDownContainer");
            wallDownContainer.transform.localPosition = Vector3.zero;
            wallDownContainer.transform.SetParent(wallContainer.transform, false);

            for (var x = 0; x < countX; x++)
            {
                // One prefab is picked per column, so every layer of that column, on both the near
                // and far wall, uses the same prefab.
                int selected = Random.Range(0, wallPrefabs.Count);
                for (var h = 0; h < height; h++)
                {
                    // The near wall sits at Z = 0 and the far wall at Z = longs, both local to the
                    // room. Layers rise by heightTileSize per step.
                    var posDown = new Vector3(x * tileSize, h * heightTileSize, 0);
                    var wDown   = Instantiate(wallPrefabs[selected], wallDownContainer.transform);
                    wDown.transform.localPosition = posDown;
                    wDown.transform.rotation      = Quaternion.identity;

                    var posUp = new Vector3(x * tileSize, h * heightTileSize, longs);
                    var wUp   = Instantiate(wallPrefabs[selected], wallUpContainer.transform);
                    wUp.transform.localPosition = posUp;
                    wUp.transform.rotation      = Quaternion.identity;
                }
            }

            // East & West walls (along Z axis)
            var wallRightContainer = new GameObject("WallRightContainer");
            wallRightContainer.transform.localPosition = Vector3.zero;
            wallRightContainer.transform.SetParent(wallContainer.transform, false);

            var wallLeftContainer = new GameObject("WallLeftContainer");
            wallLeftContainer.transform.localPosition = Vector3.zero;
            wallLeftContainer.transform.SetParent(wallContainer.transform, false);

            for (var z = 0; z < countY; z++)
            {
                int selected = Random.Range(0, wallPrefabs.Count);
                for (var h = 0; h < height; h++)
                {
                    // The left wall sits at X = 0 turned 90 degrees and the right wall at X =
                    // width turned -90 degrees, so the two face opposite ways.
                    var posLeft = new Vector3(0, h * heightTileSize, z * tileSize);
                    var wLeft   = Instantiate(wallPrefabs[selected], wallLeftContainer.transform);
                    wLeft.transform.localPosition = posLeft;
                    wLeft.transform.rotation      = Quaternion.Euler(0, 90, 0);

                    var posRight = new Vector3(width, h * heightTileSize, z * tileSize);
                    var wRight   = Instantiate(wallPrefabs[selected], wallRightContainer.transform);
                    wRight.transform.localPosition = posRight;
                    wRight.transform.rotation      = Quaternion.Euler(0, -90, 0);
                }
            }
        }

        private void ClearAllRoom()
        {
            if (rooms.Count > 0)
            {
                // Walks backwards, then empties the list and resets index so the next room starts
                // at X = 0 again. roomContainer itself is kept.
                for (var i = rooms.Count - 1; i >= 0; i--)
                    DestroyImmediate(rooms[i].gameObject);

                rooms.Clear();
                index = 0;
            }
        }
    }
}
