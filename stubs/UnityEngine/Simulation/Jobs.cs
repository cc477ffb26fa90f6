// Stand-in for Unity's job system (Unity.Jobs, UnityEngine.Jobs): a scheduled job runs at once on the calling thread.
using System;
using UnityEngine;

namespace Unity.Jobs
{
    public interface IJob { void Execute(); }
    public interface IJobParallelFor { void Execute(int index); }

    public struct JobHandle
    {
        public bool IsCompleted => true;
        public void Complete() { }
    }

    public static class IJobExtensions
    {
        public static JobHandle Schedule<T>(this T jobData, JobHandle dependsOn = default) where T : struct, IJob
        {
            jobData.Execute();
            return default;
        }
    }

    public static class IJobParallelForExtensions
    {
        public static JobHandle Schedule<T>(this T jobData, int arrayLength, int innerloopBatchCount, JobHandle dependsOn = default) where T : struct, IJobParallelFor
        {
            // innerloopBatchCount is ignored and indices run in order from 0. Unity splits them
            // into batches across worker threads in no set order.
            for (int i = 0; i < arrayLength; i++) jobData.Execute(i);
            return default;
        }
    }
}

namespace UnityEngine.Jobs
{
    public struct TransformAccessArray : IDisposable
    {
        Transform[] transforms;

        public TransformAccessArray(Transform[] transforms) { this.transforms = transforms; }

        public int length => transforms != null ? transforms.Length : 0;
        public Transform this[int index] { get => transforms[index]; set => transforms[index] = value; }
        public void Dispose() { transforms = null; }
    }
}
