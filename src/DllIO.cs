using System;
using System.Runtime.InteropServices;

namespace Tracker
{
    /// <summary>
    /// Copies managed arrays to and from unmanaged memory for the native libraries. The buffers
    /// from Array2IntPtr are never freed here; they belong to the caller.
    /// </summary>
    public class DllIO
    {
        public static IntPtr Array2IntPtr(float[] array)
        {
            // At least one element is allocated, so an empty array still gives a valid pointer.
            IntPtr p = Marshal.AllocHGlobal(sizeof(float) * Math.Max(array.Length, 1));
            Marshal.Copy(array, 0, p, array.Length);
            return p;
        }

        public static IntPtr Array2IntPtr(int[] array)
        {
            IntPtr p = Marshal.AllocHGlobal(sizeof(int) * Math.Max(array.Length, 1));
            Marshal.Copy(array, 0, p, array.Length);
            return p;
        }

        /// <summary>
        /// Copies count ints starting at p into a new array.
        /// </summary>
        public static int[] IntPrt2Int(IntPtr p, int count)
        {
            int[] array = new int[count];
            if (count > 0)
            {
                Marshal.Copy(p, array, 0, count);
            }
            return array;
        }
    }
}
