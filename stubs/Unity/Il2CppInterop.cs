// Stand-in for Il2CppInterop's runtime: the base of every interop object, with its native pointer.
using System;
using System.Threading;

namespace Il2CppInterop.Runtime.InteropTypes
{
    public class Il2CppObjectBase
    {
        private static long _lastPointer;

        /// <summary>A zero pointer takes a new one, so that each object has its own.</summary>
        public Il2CppObjectBase(IntPtr pointer)
        {
            Pointer = pointer != IntPtr.Zero ? pointer : new IntPtr(Interlocked.Increment(ref _lastPointer));
        }

        public IntPtr Pointer { get; }

        /// <summary>Here every object is managed, so no native object is ever collected under its wrapper.</summary>
        public bool WasCollected => false;
    }
}
