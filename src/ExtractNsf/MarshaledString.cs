/*
 * Copies a managed string into unmanaged memory as UTF-16 with a trailing null and hands the
 * caller a raw char pointer to it through an out-parameter. It keeps the handle so that Dispose
 * can release the memory with FreeHGlobal, which means the caller's pointer is valid only until
 * this object is disposed.
 */
namespace msclr.interop
{
    using std;
    using System;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;

    internal unsafe class MarshaledString : context_node_base, IDisposable
    {
        /// <summary>
        /// Handle returned by StringToHGlobalUni, and the only reference that owns the allocation.
        /// </summary>
        private IntPtr _ip;

        unsafe public MarshaledString(char** _to_object, string _from_object)
        {
            IntPtr buffer = Marshal.StringToHGlobalUni(_from_object);
            this._ip = buffer;
            *_to_object = (char*) this._ip.ToPointer();
        }

        private void ReleaseOnDispose()
        {
            this.FreeString();
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.FreeString();
            }
            else
            {
                this.FreeString();
            }
        }

        private void FreeString()
        {
            // A zero handle means nothing was allocated, so FreeHGlobal is skipped.
            if (this._ip != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(this._ip);
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
