namespace msclr.interop
{
    using std;
    using System;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;

    internal unsafe class NativeBuffer : context_node_base, IDisposable
    {
        private unsafe sbyte* _ptr;

        unsafe private void DisposeBuffer()
        {
            Module1.agt((void*) this._ptr);
        }

        unsafe private void FinalizeBuffer()
        {
            Module1.agt((void*) this._ptr);
        }

        [HandleProcessCorruptedStateExceptions]
        unsafe protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                Module1.agt((void*) this._ptr);
            }
            else
            {
                this.FinalizeBuffer();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
