/*
 * Declares a fixed 8-byte opaque value type for a native exception pointer. Its static helpers
 * copy one instance into another and destroy an instance, each forwarding the raw pointers to
 * Module1.
 */
namespace std
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential, Size=8), NativeCppClass]
    internal struct exception_ptr
    {
        [SpecialName]
        public unsafe static void CopyFrom(exception_ptr* to, exception_ptr* from)
        {
            Module1.__ExceptionPtrCopy(to, from);
        }

        [SpecialName]
        public unsafe static void Destroy(exception_ptr* pointer)
        {
            Module1.__ExceptionPtrDestroy(pointer);
        }
    }
}
