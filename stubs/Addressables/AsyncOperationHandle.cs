// Stand-in for UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<T> and AsyncOperationHandle (Unity Addressables): a
// handle that is complete when made.
using System;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    // The operation behind handles; released handles become invalid, as after Addressables.Release.
    internal sealed class AsyncOp
    {
        public object result;
        public bool released;
    }

    public struct AsyncOperationHandle<TObject>
    {
        internal readonly AsyncOp op;

        internal AsyncOperationHandle(AsyncOp op) { this.op = op; }

        public bool IsValid() => op != null && !op.released;
        public bool IsDone => true;
        public TObject Result => IsValid() ? (TObject)op.result : throw new Exception("Attempting to use an invalid operation handle");
        public TObject WaitForCompletion() => IsValid() ? Result : default;
    }

    public struct AsyncOperationHandle
    {
        internal readonly AsyncOp op;

        internal AsyncOperationHandle(AsyncOp op) { this.op = op; }

        public AsyncOperationHandle<T> Convert<T>() => new AsyncOperationHandle<T>(op);
    }
}
