// Stand-in for Unity.Burst.SharedStatic<T> (Burst package): one zeroed native slot per context type pair, reached by reference through Data.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Unity.Burst
{
    public readonly unsafe struct SharedStatic<T> where T : struct
    {
        readonly void* _buffer;
        SharedStatic(void* buffer) { _buffer = buffer; }

        public ref T Data => ref Unsafe.AsRef<T>(_buffer);

        /// <summary>
        /// The alignment argument is ignored in this stub, whereas Burst's SharedStatic aligns the
        /// slot to it.
        /// </summary>
        public static SharedStatic<T> GetOrCreate<TContext>(uint alignment = 0) => new SharedStatic<T>(SharedStaticSlots.Get(typeof(TContext), null, Unsafe.SizeOf<T>()));
        public static SharedStatic<T> GetOrCreate<TContext, TSubContext>(uint alignment = 0) => new SharedStatic<T>(SharedStaticSlots.Get(typeof(TContext), typeof(TSubContext), Unsafe.SizeOf<T>()));
    }

    static unsafe class SharedStaticSlots
    {
        static readonly Dictionary<(Type, Type), IntPtr> Slots = new Dictionary<(Type, Type), IntPtr>();

        public static void* Get(Type context, Type subContext, int size)
        {
            lock (Slots)
            {
                if (!Slots.TryGetValue((context, subContext), out var ptr))
                    Slots.Add((context, subContext), ptr = (IntPtr)NativeMemory.AllocZeroed((nuint)Math.Max(size, 16)));
                return (void*)ptr;
            }
        }
    }
}
