/*
 * Binds the C runtime's memcmp, which compares count bytes of two arrays.
 */
using System.Runtime.InteropServices;

namespace RendaTor.WinAPI
{
    public static class NativeMethods
    {
        [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int memcmp(byte[] b1, byte[] b2, long count);
    }
}
