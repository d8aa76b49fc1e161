/*
 * Contract for enabling or disabling a feature instance.
 */
using UnityEngine;

namespace NORDEVEX
{
	public interface IFeatureManager
	{
		void Enable(IFeatureInstance featureInstance);
		void Disable(IFeatureInstance featureInstance);
	}
}
