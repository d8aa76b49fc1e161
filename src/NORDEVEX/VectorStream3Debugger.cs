/*
 * Draws editor gizmos for a VectorStream3 asset: a sphere at each point and a line to the next, in
 * a flat or gradient color. When testRotation is set, a second stream adds look-at points with
 * their own path and a line from each point to its look-at. A separate sphere marks
 * Sample(process) to preview the interpolated position for a 0..1 progress.
 */
using UnityEngine;
using Unity.Mathematics;
using Unity.Entities;

namespace NORDEVEX
{
	public class VectorStream3Debugger : MonoBehaviour
	{
		[SerializeField]
		VectorStream3 _vectorStream3;

		[SerializeField]
		bool relative = true;
        
        [SerializeField]
        bool relativeRotation = true;
        
		[SerializeField]
		bool drawPoint = true;
		[SerializeField]
		Color pointColor = Color.black;
		[SerializeField, Range(0f, 0.05f)]
		float radiusPoint = 0.015f;
        
        [SerializeField]
        bool drawLine = true;
        [SerializeField]
        bool useGradientLine = true;
        [SerializeField]
        Gradient gradient;
        [SerializeField]
        Color lineColor = Color.red;
        [SerializeField]
        Color directionColor = Color.red;
        
        [SerializeField]
        bool testRotation = false;
        
        [SerializeField]
        VectorStream3 _vectorStream3LookAt;

		[SerializeField, Range(0f, 0.05f)]
		float radiusTestPoint = 0.015f;
		[SerializeField]
		Color colorPointTest = Color.cyan;
    	[SerializeField]
    	bool pointTest = false;
		[SerializeField,Range(0f, 1f)]
    	float process;

		void OnDrawGizmos()
		{
			if (_vectorStream3 == null) return;

			// The test point follows relativeRotation only, whatever relative is. When
			// relativeRotation is on, the Gizmos.matrix set here stays in force for the loop
			// below.
			if (pointTest)
			{
				Gizmos.color = colorPointTest;
				float3 v = _vectorStream3.Sample(process);
                
                if (!relativeRotation)
                {
                    float3 pos = transform.position;
                    v += pos;
                }
                else
                {
                    Gizmos.matrix = transform.localToWorldMatrix;
                }

                Gizmos.DrawSphere(v, radiusTestPoint);
			}
            
            var count = _vectorStream3.stream.Length;
            for(int i = 0; i < count; ++i) 
            {
                float3? lookAt = null;
                float3? lookAtNext = null;
                if (testRotation && _vectorStream3LookAt != null)
                {
                    // The look-at stream is indexed by the main stream's positions, so it needs at
                    // least count points.
                    lookAt = _vectorStream3LookAt.stream[i];
                    lookAtNext = _vectorStream3LookAt.stream[math.clamp(i + 1, 1, count-1)];
                }
                
                float3 point = _vectorStream3.stream[i];
                // The clamp makes the last point its own next point, so its segment has zero
                // length: with 4 points, i = 3 gives index 3.
                float3 pointNext = _vectorStream3.stream[math.clamp(i + 1, 1, count-1)];

                // Either shifts points by the object's position, ignoring rotation and scale, or
                // draws in the object's local space through Gizmos.matrix.
                if (relative)
                {
                    if (!relativeRotation)
                    {
                        float3 pos = transform.position;
                        point += pos;
                        pointNext += pos;
                        
                        if (testRotation && _vectorStream3LookAt != null)
                        {
                            lookAt += pos;
                            lookAtNext += pos;
                        }
                    }
                    else
                    {
                        Gizmos.matrix = transform.localToWorldMatrix;
                    }
                }

                // draw point
                if (drawPoint)
                {
                    Gizmos.color = pointColor;
                    Gizmos.DrawSphere(point, radiusPoint);
                    if (lookAt != null)
                        Gizmos.DrawSphere(lookAt.Value, radiusPoint);
                }
                
                if (drawLine)
                {
                    // i / (count - 1) spreads the gradient from 0 at the first point to 1 at the
                    // last; with 5 points, i = 2 samples 0.5.
                    if (!useGradientLine)
                        Gizmos.color = lineColor;
                    else
                        Gizmos.color = gradient.Evaluate((i * 1f) / (count - 1f));
                    Gizmos.DrawLine(point, pointNext);
                    if (lookAt != null)
                        Gizmos.DrawLine(lookAt.Value, lookAtNext.Value);
                }

                if (lookAt != null)
                {
                    // A line from each point to its look-at point shows the facing direction.
                    Gizmos.color = directionColor;
                    Gizmos.DrawLine(point, lookAt.Value);
                }
            }
		}
	}
}
