// Stand-in for Unity.Collections: NativeArray over a managed array of raw bytes.
using System;
using System.Runtime.InteropServices;

namespace Unity.Collections
{
    public enum Allocator { None = 1 }

    public struct NativeArray<T> : IDisposable where T : struct
    {
        readonly byte[] bytes;
        internal NativeArray(byte[] bytes) { this.bytes = bytes; }
        public NativeArray(T[] values, Allocator a) { bytes = MemoryMarshal.AsBytes(values.AsSpan()).ToArray(); }
        public int Length => bytes == null ? 0 : bytes.Length / Marshal.SizeOf<T>();
        public bool IsCreated => bytes != null;
        public T this[int i] => MemoryMarshal.Cast<byte, T>(bytes.AsSpan())[i];
        public T[] ToArray() => MemoryMarshal.Cast<byte, T>(bytes.AsSpan()).ToArray();
        public void CopyTo(T[] dst) => MemoryMarshal.Cast<byte, T>(bytes.AsSpan()).CopyTo(dst);
        /// <summary>
        /// Dispose does nothing in this stub, so IsCreated stays true; Unity's frees the memory and
        /// sets IsCreated false.
        /// </summary>
        public void Dispose() { }
        public static void Copy(NativeArray<T> src, int srcIndex, T[] dst, int dstIndex, int length) => MemoryMarshal.Cast<byte, T>(src.bytes.AsSpan()).Slice(srcIndex, length).CopyTo(dst.AsSpan(dstIndex));
        public static void Copy(NativeArray<T> src, T[] dst, int length) => Copy(src, 0, dst, 0, length);
    }
}
