/*
 * Copies frame and track settings from the Inspector into a FrameControlComponent on the converted
 * entity. Scalars and flags are bound under their own names. The three int3/float3 track vectors
 * are bound per axis, so each lane x, y and z has its own binding. Convert copies every field as
 * authored, in declaration order, and adds one component to the entity.
 */
using System;
using UnityEngine;
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
	[DisallowMultipleComponent]
	public class FrameControlComponentAuthoring : MonoBehaviour
		, IConvertGameObjectToEntity
	{
		[Unity.Entities.RegisterBinding(typeof(FrameControlComponent), "fps")]
		public float fps;
		[Unity.Entities.RegisterBinding(typeof(FrameControlComponent), "speed")]
		public float speed;
		[Unity.Entities.RegisterBinding(typeof(FrameControlComponent), "trackCount")]
		public int trackCount;
		[Unity.Entities.RegisterBinding(typeof(FrameControlComponent), "currentTrackId")]
		public int currentTrackId;
		[Unity.Entities.RegisterBinding(typeof(FrameControlComponent), "targetTrack")]
		public int targetTrack;
		[Unity.Entities.RegisterBinding(typeof(FrameControlComponent), "wrapToBeginning")]
		public bool wrapToBeginning;
		[Unity.Entities.RegisterBinding(typeof(FrameControlComponent), "seekFrame")]
		public bool seekFrame;
		[Unity.Entities.RegisterBinding(typeof(FrameControlComponent), "targetFrame")]
		public short targetFrame;
		/// <summary>
		/// tracks, trackSpeeds and trackPolicies line up only by lane. For example, lane y of each
		/// vector is bound and copied alongside lane y of the other two.
		/// </summary>
		[Unity.Entities.RegisterBinding(typeof(FrameControlComponent), "tracks.x", true)]
		[Unity.Entities.RegisterBinding(typeof(FrameControlComponent), "tracks.y", true)]
		[Unity.Entities.RegisterBinding(typeof(FrameControlComponent), "tracks.z", true)]
		public int3 tracks;
		[Unity.Entities.RegisterBinding(typeof(FrameControlComponent), "trackSpeeds.x", true)]
		[Unity.Entities.RegisterBinding(typeof(FrameControlComponent), "trackSpeeds.y", true)]
		[Unity.Entities.RegisterBinding(typeof(FrameControlComponent), "trackSpeeds.z", true)]
		public float3 trackSpeeds;
		[Unity.Entities.RegisterBinding(typeof(FrameControlComponent), "trackPolicies.x", true)]
		[Unity.Entities.RegisterBinding(typeof(FrameControlComponent), "trackPolicies.y", true)]
		[Unity.Entities.RegisterBinding(typeof(FrameControlComponent), "trackPolicies.z", true)]
		public int3 trackPolicies;
		[Unity.Entities.RegisterBinding(typeof(FrameControlComponent), "seekDone")]
		public bool seekDone;

		public void Convert(Entity __entity, EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
		{
			// default leaves any component field not listed below at zero or false.
			FrameControlComponent __temp = default;
			__temp.fps = fps;
			__temp.speed = speed;
			__temp.trackCount = trackCount;
			__temp.currentTrackId = currentTrackId;
			__temp.targetTrack = targetTrack;
			__temp.wrapToBeginning = wrapToBeginning;
			__temp.seekFrame = seekFrame;
			__temp.targetFrame = targetFrame;
			__temp.tracks = tracks;
			__temp.trackSpeeds = trackSpeeds;
			__temp.trackPolicies = trackPolicies;
			__temp.seekDone = seekDone;
			// The component is added once, after every field is set, so the entity never carries a
			// half-filled value.
			__dstManager.AddComponentData(__entity, __temp);
		}
	}
}
