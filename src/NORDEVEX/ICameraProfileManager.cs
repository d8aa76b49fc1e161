/*
 * Contract exposing a camera direction offset flag and an event that carries a camera profile.
 */
using System;

namespace NORDEVEX
{
	public interface ICameraProfileManager
	{
		bool UseCameraDirectionOffset { get; }
		event Action<VirtualCameraProfile> EventChangeCameraProfile;
	}
}
