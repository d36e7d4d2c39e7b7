/*
 * Stand-in for the parts of the Unity engine's job system API (Unity.Collections, Unity.Jobs,
 * Unity.Burst, Unity.Mathematics) that the project calls. NativeArray wraps a managed array, and a
 * job runs on the calling thread when it is scheduled, so every dependency holds and Complete
 * returns at once.
 */
using System;

namespace Unity.Collections
{
    public enum Allocator
    {
        Temp,
        TempJob,
        Persistent
    }

    public enum NativeArrayOptions
    {
        UninitializedMemory,
        ClearMemory
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ReadOnlyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class WriteOnlyAttribute : Attribute
    {
    }

    public struct NativeArray<T> : IDisposable where T : struct
    {
        private T[] _array;

        public NativeArray(T[] array, Allocator allocator)
        {
            _array = (T[]) array.Clone();
        }

        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
        {
            _array = new T[length];
        }

        public int Length => _array.Length;

        /// <summary>
        /// An index outside the array throws IndexOutOfRangeException, as the engine's safety
        /// checks do.
        /// </summary>
        public T this[int index]
        {
            get => _array[index];
            set => _array[index] = value;
        }

        public T[] ToArray() => (T[]) _array.Clone();

        public void Dispose()
        {
            _array = null;
        }
    }
}

namespace Unity.Jobs
{
    public interface IJob
    {
        void Execute();
    }

    public interface IJobParallelFor
    {
        void Execute(int index);
    }

    public struct JobHandle
    {
        public void Complete()
        {
        }
    }

    /// <summary>
    /// Jobs are passed by value, so a plain field that a job writes does not come back to the caller.
    /// </summary>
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
            for (int i = 0; i < arrayLength; i++) {
                jobData.Execute(i);
            }
            return default;
        }
    }
}

namespace Unity.Burst
{
    [AttributeUsage(AttributeTargets.Struct | AttributeTargets.Class | AttributeTargets.Method)]
    public sealed class BurstCompileAttribute : Attribute
    {
    }
}

namespace Unity.Mathematics
{
    public static class math
    {
        public static float pow(float x, float y) => MathF.Pow(x, y);
        public static double round(double x) => Math.Round(x);
    }
}
