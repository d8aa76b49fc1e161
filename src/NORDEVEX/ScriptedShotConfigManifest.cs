/*
 * Maps stream animation types to scripted shot settings. GetShotInfo returns null when no entry
 * matches and the first entry when several match.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
	[CreateAssetMenu(menuName = "Database/ScriptedShotConfigManifest")]
	public class ScriptedShotConfigManifest : ScriptableObject
	{
		public List<ScriptedShotInfo> shotInfos;

		/// <summary>
		/// GetShotInfo ignores this start and end range and searches shotInfos for any type.
		/// </summary>
		public StreamAnimationType shotTypeRangeStart = StreamAnimationType.BombScatterPatternMovement1;
		public StreamAnimationType shotTypeRangeEnd = StreamAnimationType.BombScatterPatternMovement6;
			
		public Nullable<ScriptedShotInfo> GetShotInfo(StreamAnimationType animationType)
		{
			var index = shotInfos.FindIndex(shotInfo => shotInfo.animationType == animationType);
			if (index < 0) return null;
			return shotInfos[index];
		}		
	}
}
