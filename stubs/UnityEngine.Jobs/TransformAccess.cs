// Stand-in for UnityEngine.Jobs (Unity engine): transform jobs over a TransformAccessArray, run at once on the calling thread.
using System;
using System.Collections.Generic;
using Unity.Jobs;

namespace UnityEngine.Jobs
{
    public struct TransformAccess
    {
        readonly Transform t;
        internal TransformAccess(Transform t) { this.t = t; }
        public Vector3 position { get => t.position; set => t.position = value; }
        public Quaternion rotation { get => t.rotation; set => t.rotation = value; }
        public Vector3 localScale { get => t.localScale; set => t.localScale = value; }
    }

    public struct TransformAccessArray : IDisposable
    {
        List<Transform> transforms;

        /// <summary>
        /// desiredJobCount is ignored here. Unity uses it to split the work across jobs.
        /// </summary>
        public TransformAccessArray(Transform[] transforms, int desiredJobCount = -1) { this.transforms = new List<Transform>(transforms); }
        public int length => transforms?.Count ?? 0;
        public Transform this[int index] { get => transforms[index]; set => transforms[index] = value; }
        public void Dispose() => transforms = null;
    }

    public interface IJobParallelForTransform
    {
        void Execute(int index, TransformAccess transform);
    }

    public static class IJobParallelForTransformExtensions
    {
        public static JobHandle Schedule<T>(this T jobData, TransformAccessArray transforms, JobHandle dependsOn = default) where T : struct, IJobParallelForTransform
        {
            for (int i = 0; i < transforms.length; i++)
                if (transforms[i] != null) jobData.Execute(i, new TransformAccess(transforms[i]));
            return default;
        }
    }
}
