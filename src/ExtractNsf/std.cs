namespace std
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential, Size=8), NativeCppClass]
    internal struct exception_ptr
    {
        [SpecialName]
        public unsafe static void CopyFrom(exception_ptr* A_0, exception_ptr* A_1)
        {
            Module1.__ExceptionPtrCopy((void*) A_0, (void*) A_1);
        }

        [SpecialName]
        public unsafe static void Destroy(exception_ptr* A_0)
        {
            Module1.__ExceptionPtrDestroy((void*) A_0);
        }
    }
}
