/*
 * Serializable data pairing each enemy ID with a list of mesh, material and shadow settings,
 * stored in one ScriptableObject asset.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace NORDEVEX
{
	[Serializable]
	public class SharedComponentAsset
	{
		public Mesh mesh;
		public Material material;
		public ShadowCastingMode castShadows;
		public bool receiveShadows;
	}

	[Serializable]
	public class SharedComponentAssetMapping
	{
		public EnemyID enemyID;
		public List<SharedComponentAsset> assets;
	}
	
	[CreateAssetMenu(menuName = "Database/SharedComponentAssetManifest")]
	public class SharedComponentAssetManifest : ScriptableObject
	{
		/// <summary>
		/// The asset has no lookup method, and nothing stops two mappings from sharing an enemyID.
		/// </summary>
		public List<SharedComponentAssetMapping> list;
	}
}
