/*
 * Contract giving a feature an integer unique ID and a feature type.
 */
using UnityEngine;

namespace NORDEVEX
{
	public interface IFeatureInstance
	{
		int GetUniqueID();
		FeatureType GetFeatureType();
	}
}
