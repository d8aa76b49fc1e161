/*
 * Builds read-only position and angle curves from a manifest once at creation, one blob of float3
 * frames per charge line ID. Each frame it then moves every anchor that has a line and an
 * animation state. Anchors without a host advance their own frame counter by speed and sample both
 * curves. Hosted anchors map the host's DisplayFrame into their frame range and sample position
 * only.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Transforms;
using UnityEngine;
using static Unity.Mathematics.math;

namespace NORDEVEX{
	public partial class EntityAnchorSystem:SystemBase
	{
		/// <summary>
		/// Position curves from the manifest's anchor line list, keyed by the integer value of each
		/// chargeLineID.
		/// </summary>
		private NativeParallelHashMap<int, BlobAssetReference<NativeAnimationStream3Desc>> _stream3HashMap;
		/// <summary>
		/// Angle curves from the angle list, looked up with the same ID as the position curve, so a
		/// host-free anchor's line ID must be in both maps.
		/// </summary>
		private NativeParallelHashMap<int, BlobAssetReference<NativeAnimationStream3Desc>> _streamRotationHashMap;
		private NativeQueue<AbilityCommand> _commandQueue;
		
		private TaskMasterSystem _taskMasterSystem;

		protected override void OnCreate()
		{
			_taskMasterSystem = World.GetOrCreateSystem<TaskMasterSystem>();
			_commandQueue = new NativeQueue<AbilityCommand>(Allocator.Persistent);
			
			EnemyChargeLineDataManifest enemyChargeLineDataManifest = Resources.Load<EnemyChargeLineDataManifest>("Manifests/EnemyChargeLineDataManifest");
			
			int lineCount = enemyChargeLineDataManifest.anchorLinesList.Count;
			// Capacity equals the list count, and IDs must be unique within each list, since Add
			// does not accept a key already present.
			_stream3HashMap = new NativeParallelHashMap<int, BlobAssetReference<NativeAnimationStream3Desc>>(lineCount,Allocator.Persistent);
			foreach (var chargeLine in enemyChargeLineDataManifest.anchorLinesList)
			{
				int frameCount = chargeLine.lineStream3.stream.Length;
				BlobBuilder builder = new BlobBuilder(Allocator.Temp);
				// Each curve becomes a blob holding its frame count and a copy of every frame, so
				// Burst jobs can read it without managed arrays.
				ref NativeAnimationStream3Desc factory = ref builder.ConstructRoot<NativeAnimationStream3Desc>();
				factory.frameCount = frameCount;
				var arrayBuilder = builder.Allocate(ref factory.stream3, frameCount);
				
				float3[] stream3 = chargeLine.lineStream3.stream;
				for (int i = 0; i < frameCount; i++)
				{
					arrayBuilder[i] = stream3[i];
				}

				var res = builder.CreateBlobAssetReference<NativeAnimationStream3Desc>(Allocator.Persistent);
				_stream3HashMap.Add((int)chargeLine.chargeLineID, res);
				builder.Dispose();
			}
			
			int angleLineCount = enemyChargeLineDataManifest.angleList.Count;
			_streamRotationHashMap = new NativeParallelHashMap<int, BlobAssetReference<NativeAnimationStream3Desc>>(angleLineCount,Allocator.Persistent);
			foreach (var chargeLine in enemyChargeLineDataManifest.angleList)
			{
				int frameCount = chargeLine.lineStream3.stream.Length;
				BlobBuilder builder = new BlobBuilder(Allocator.Temp);
				ref NativeAnimationStream3Desc factory = ref builder.ConstructRoot<NativeAnimationStream3Desc>();
				factory.frameCount = frameCount;
				var arrayBuilder = builder.Allocate(ref factory.stream3, frameCount);
				
				float3[] stream3 = chargeLine.lineStream3.stream;
				for (int i = 0; i < frameCount; i++)
				{
					arrayBuilder[i] = stream3[i];
				}

				var res = builder.CreateBlobAssetReference<NativeAnimationStream3Desc>(Allocator.Persistent);
				_streamRotationHashMap.Add((int)chargeLine.chargeLineID, res);
				builder.Dispose();
			}
		}

		protected override void OnDestroy()
		{
			_stream3HashMap.Dispose();
			_commandQueue.Dispose();
			_streamRotationHashMap.Dispose();
		}

		protected override void OnUpdate()
		{
			var commandQueue = _commandQueue.AsParallelWriter();
			
			// Read on the main thread and passed in as a value, since the Burst job cannot use
			// UnityEngine.Time.
			float deltatime = UnityEngine.Time.smoothDeltaTime;
			// Local copies let the lambda capture the containers instead of the system instance.
			var stream3HashMap = _stream3HashMap;
			var streamRotationHashMap = _streamRotationHashMap;
			var displayFrameGroup = GetComponentDataFromEntity<DisplayFrame>(true);
			Entities.WithBurst().WithReadOnly(stream3HashMap).WithReadOnly(streamRotationHashMap).WithReadOnly(displayFrameGroup).ForEach((ref EntityAnchorComponent eac) => {
				
				if(eac.anchorStreamLineID == ChargeLineID.None || eac.animStateID == AnimStateID.none) return;//Anchor无动画，不执行逻辑
				
				//没有Host,从曲线上获取位置,否则跟随目标Entity的DisplayFrame
				if (eac.notDependOnHost)
				{
					SyncAnchorWithCurve(ref stream3HashMap,ref streamRotationHashMap,ref eac,deltatime);
				}
				else
				{
					if(eac.entityHost == Entity.Null) return;
					SyncAnchorWithHost(ref stream3HashMap,ref eac, ref displayFrameGroup);
				}

			}).ScheduleParallel();
		}

		/// <summary>
		/// Below frameRange.x the anchor samples the curve start, inside the range it follows the
		/// host frame, and at or past frameRange.y it samples the end. With range (10,30) and a
		/// 5-frame curve, host frame 20 gives curve frame 2 and host frame 40 gives frame 4. A host
		/// without DisplayFrame leaves anchorPos unchanged.
		/// </summary>
		private static void SyncAnchorWithHost(ref NativeParallelHashMap<int, BlobAssetReference<NativeAnimationStream3Desc>> stream3HashMap,
			ref EntityAnchorComponent eac,ref ComponentDataFromEntity<DisplayFrame> displayFrameGroup)
		{
			if (displayFrameGroup.TryGetComponent(eac.entityHost, out var displayFrame))
			{
				float3 sample = ChargeLineSample(ref stream3HashMap, eac.anchorStreamLineID, eac.frameRange.x, eac.frameRange);
				if (displayFrame.Value >= eac.frameRange.x && displayFrame.Value <= eac.frameRange.y)
					sample = ChargeLineSample(ref stream3HashMap, eac.anchorStreamLineID, displayFrame.Value, eac.frameRange);
				if (displayFrame.Value >= eac.frameRange.y)
					sample = ChargeLineSample(ref stream3HashMap, eac.anchorStreamLineID, eac.frameRange.y, eac.frameRange);

				eac.anchorPos = sample;
			}
		}

		private static void SyncAnchorWithCurve(ref NativeParallelHashMap<int, BlobAssetReference<NativeAnimationStream3Desc>> stream3HashMap,
			ref NativeParallelHashMap<int, BlobAssetReference<NativeAnimationStream3Desc>> streamHashMap,
			ref EntityAnchorComponent eac,float deltaTime)
		{
			ref var stream3Desc = ref stream3HashMap[(int)eac.anchorStreamLineID].Value;
			ref var streamDesc = ref streamHashMap[(int)eac.anchorStreamLineID].Value;
			
			// A speed of zero freezes the anchor at its current position and angle.
			if (eac.speed != 0)
			{
				// With speed 30 and a 0.02 s delta, the anchor moves 0.6 curve frames.
				eac.displayFrame += deltaTime * eac.speed;
				// Past the last frame the anchor is flagged completed and keeps the position from
				// its previous update.
				if (eac.displayFrame > stream3Desc.frameCount-1)
				{
					eac.completed = true;
					return;
				}
				
				//当前位置
				float3 nowPos = SyncPositionStreamDesc(ref stream3Desc,ref eac);
				eac.anchorPos = nowPos;
				
				//当前角度
				float3 nowAngle = SyncPositionStreamDesc(ref streamDesc,ref eac);
				eac.angle = nowAngle;
			}
		}

		private static float3 ChargeLineSample(ref NativeParallelHashMap<int, BlobAssetReference<NativeAnimationStream3Desc>> stream3HashMap, ChargeLineID chargeLineID, float displayFrame,float2 frameData)
		{
			ref var factory = ref stream3HashMap[(int)chargeLineID].Value;
			// remap is not clamped here, but callers only pass values within the range.
			float remap = math.remap(frameData.x, frameData.y, 0, factory.frameCount-1, displayFrame);
			var minFrame = max(0, (int) math.floor(remap));
			var maxFrame = min(factory.frameCount-1, minFrame + 1);
			// On the last frame both indices match, and the fraction is forced to 0 so unlerp does
			// not divide by zero. A remap of 2.25 blends frames 2 and 3 at 0.25.
			var lerp = minFrame == maxFrame ? 0 : math.unlerp(minFrame, maxFrame, remap);

			float3 sample1 = factory.stream3[minFrame];
			float3 sample2 = factory.stream3[maxFrame];
			return math.lerp(sample1,sample2,lerp);
		}
		
		private static float3 SyncPositionStreamDesc(ref NativeAnimationStream3Desc desc,ref EntityAnchorComponent eac)
		{
			// Clamping keeps the index inside the curve even for a negative or overshooting
			// counter.
			float remap = math.clamp(eac.displayFrame,0,desc.frameCount-1);
			var minFrame = max(0, (int) math.floor(remap));
			var maxFrame = min(desc.frameCount-1, minFrame + 1);
			var lerp = minFrame == maxFrame ? 0 : math.unlerp(minFrame, maxFrame, remap);

			float3 sample1 = desc.stream3[minFrame];
			float3 sample2 = desc.stream3[maxFrame];
			return math.lerp(sample1,sample2,lerp);
		}
	}
}
