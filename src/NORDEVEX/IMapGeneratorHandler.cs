/*
 * Callbacks for map objects and props, each taking the GameObject plus a FloorPiece, MajorPiece or
 * PropData passed by in reference.
 */
using UnityEngine;

namespace NORDEVEX
{
	public interface IMapGeneratorHandler
	{
		void ProcessMapObject(GameObject gameObject, in FloorPiece majorPiece);
		void ProcessMapObject(GameObject gameObject, in MajorPiece floorPiece);
		void ProcessProp(GameObject gameObject, in PropData propData);
	}
}
