/*
 * Advances each entity's playback frame (DisplayFrame.Value) through up to three consecutive
 * tracks whose end frames are stored cumulatively in tracks, so track i runs from tracks[i-1] (0
 * for track 0) to tracks[i]. Each update either seeks toward targetFrame or plays normally,
 * stepping by speed × fps × frame time, times a per-track speed when there are several tracks.
 * Setting targetTrack to differ from currentTrackId requests a jump, and the next update snaps the
 * frame to that track's start. In normal play, trackPolicies and wrapToBeginning decide whether a
 * track loops, hands over, freezes or restarts from track 0.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
	public partial class FrameControlSystem : SystemBase
	{
		/// <summary>
		/// Moves only forward toward targetFrame and clamps there, setting seekDone; a target
		/// behind the current frame is reached at once by the first clamp, and track policies are
		/// ignored while seeking.
		/// </summary>
		static void SeekFrame(ref FrameControlComponent frameControl, ref DisplayFrame df, float delta)
		{
			if (df.Value > frameControl.targetFrame)
			{
				df.Value = frameControl.targetFrame;
				frameControl.seekDone = true;
				return;
			}

			if (frameControl.currentTrackId != frameControl.targetTrack)
			{
				frameControl.currentTrackId = frameControl.targetTrack;
				// The +1 starts just past the previous track's end, e.g. target track 2 with
				// tracks[1] = 160 starts at 161.
				int frame = frameControl.targetTrack == 0 ? 0 : frameControl.tracks[frameControl.targetTrack - 1];
				df.Value = frame + 1;
			}

			// Move the frame here
			float currentSpeed = frameControl.trackCount > 1 && frameControl.currentTrackId < 3 ? frameControl.trackSpeeds[frameControl.currentTrackId] : 1;
			// trackSpeeds is read only for track ids 0 to 2 and only with more than one track;
			// otherwise the multiplier is 1.
			df.Value += frameControl.speed * frameControl.fps * delta * currentSpeed;

			// Check if we're there
			if (df.Value > frameControl.targetFrame)
			{
				df.Value = frameControl.targetFrame;
				frameControl.seekDone = true;
				return;
			}
		}

		protected override void OnUpdate()
		{
			var delta = Time.DeltaTime;
			this.Entities
				.ForEach((Entity entity, ref FrameControlComponent frameControl, ref DisplayFrame dfr) =>
				{
					// Zero speed pauses the entity completely, including seeking and track
					// switches.
					if (frameControl.speed == 0)
					{
						return;
					}
					if (frameControl.seekFrame)
					{
						SeekFrame(ref frameControl, ref dfr, delta);
						return;
					}

					// Update track
					if (frameControl.currentTrackId != frameControl.targetTrack)
					{
						frameControl.currentTrackId = frameControl.targetTrack;
						dfr.Value = frameControl.targetTrack == 0
							? 0
							: frameControl.tracks[frameControl.targetTrack - 1];
					}

					float frameDelta;
					if (frameControl.trackCount > 1 && frameControl.currentTrackId < 3)
						frameDelta = frameControl.speed * frameControl.fps * delta *
									 frameControl.trackSpeeds[frameControl.currentTrackId];
					else
						frameDelta = frameControl.speed * frameControl.fps * delta;

					// Move the frame here
					dfr.Value += frameDelta;

					// Check if we're there
					if (frameControl.trackCount > 1)
					{
						// Track 0 policy: 0 wraps the track onto itself (tracks[0] = 100, frame
						// 103 gives 3, floored at 1), a negative value -N loops back to frame N,
						// and a positive value hands over to track 1 at its end.
						if (frameControl.currentTrackId == 0)
						{
							// Jumping tracks
							if (frameControl.trackPolicies[0] == 0)
							{
								// Return to track beginning
								dfr.Value = math.max(1, math.fmod(dfr.Value, frameControl.tracks[0]));
							}
							else if (frameControl.trackPolicies[0] < 0)
							{
								// back to X frame 
								float backOffset = math.abs(frameControl.trackPolicies[0]);
								// Example: policy -20, tracks[0] = 100, frame 105 gives 85 fmod 80
								// = 5, so the frame becomes 25; frames still below 100 come out
								// unchanged.
								float loopedFrame = math.max(dfr.Value - backOffset, 0);
								float beginningLength = frameControl.tracks[0] - backOffset;
								float moved = math.fmod(loopedFrame, beginningLength);
								float offset = backOffset + moved;
								dfr.Value = offset;
							}
							else if (dfr.Value >= frameControl.tracks[0])
							{
								// Jumping to next track
								frameControl.currentTrackId++;
								// Matching targetTrack keeps the next update from treating this as
								// a jump request and snapping the frame to the track start.
								frameControl.targetTrack = frameControl.currentTrackId;
							}
						}
						else
						{
							var currentTrackId = frameControl.currentTrackId;

							// A positive trackPolicies[1] plays tracks 1 and 2 in order, then
							// holds the end of track 2 once currentTrackId reaches 3.
							if (frameControl.trackPolicies[1] > 0)
							{
								// Ending loop track
								if (currentTrackId >= 3)
								{
									// Last track > Freeze
									dfr.Value = frameControl.tracks[2];
									return;
								}

								// other tracks
								if (dfr.Value >= frameControl.tracks[currentTrackId])
								{
									// Jumping to next track
									frameControl.currentTrackId++;
									frameControl.targetTrack = frameControl.currentTrackId;
									return;
								}
							}

							if (frameControl.wrapToBeginning)
							{
								// wrap to the start of the first track
								int trackDuration = frameControl.tracks[currentTrackId];
								if (dfr.Value >= trackDuration)
								{
									dfr.Value = 1; // To avoid stutter
									frameControl.currentTrackId = 0;
									frameControl.targetTrack = 0;
								}
							}
							else
							{
								// Looping the track
								var lastTrackEnd = frameControl.tracks[currentTrackId - 1];
								// Loops inside the current track: tracks[0] = 100, tracks[1] =
								// 160, frame 165 gives 65 fmod 60 = 5, so frame 105.
								var loopedFrame = math.max(dfr.Value - lastTrackEnd, 0);
								var currentTrackLength = frameControl.tracks[currentTrackId] - lastTrackEnd;
								loopedFrame = math.max(1, math.fmod(loopedFrame, currentTrackLength));
								dfr.Value = loopedFrame + lastTrackEnd;
							}
						}
					}
				}).ScheduleParallel();
		}
	}
}
