/*
 * Encodes a managed string as null-terminated UTF-8, copies it into a block from
 * NativeMemory.Alloc, and passes the block's address back through an out-parameter. The object
 * keeps that pointer and releases it through Module1.delete_array when disposed.
 */
namespace msclr.interop
{
    using std;
    using System;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;
    using System.Text;

    internal unsafe class NativeBuffer : context_node_base, IDisposable
    {
        private unsafe sbyte* _ptr;

        unsafe public NativeBuffer(sbyte** _to_object, string _from_object)
        {
            // Appending "\0" before encoding puts the terminator inside the byte array, so the
            // copied block is a valid C string; for example, "ab" becomes the 3 bytes 0x61 0x62
            // 0x00.
            byte[] bytes = Encoding.UTF8.GetBytes(_from_object + "\0");
            this._ptr = (sbyte*) NativeMemory.Alloc((nuint) bytes.Length);
            Marshal.Copy(bytes, 0, (IntPtr) this._ptr, bytes.Length);
            *_to_object = this._ptr;
        }

        unsafe private void DisposeBuffer()
        {
            Module1.delete_array(this._ptr);
        }

        unsafe private void FinalizeBuffer()
        {
            Module1.delete_array(this._ptr);
        }

        [HandleProcessCorruptedStateExceptions]
        unsafe protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                Module1.delete_array(this._ptr);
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
