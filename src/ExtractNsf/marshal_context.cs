/*
 * Collects the unmanaged string copies made for native calls and frees them together. Each
 * marshal_as_* call builds a helper that allocates the copy and writes its address into a local.
 * The helper is appended to a list and the address is returned. Dispose walks the list and
 * disposes each helper, so every returned pointer is valid only until the context is disposed.
 */
namespace msclr.interop
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    internal unsafe class marshal_context : IDisposable
    {
        /// <summary>
        /// Holds every helper in creation order; entries that are not IDisposable are skipped at
        /// cleanup.
        /// </summary>
        internal readonly LinkedList<object> _clean_up_list = new LinkedList<object>();

        public marshal_context()
        {
        }

        public sbyte* marshal_as_char(string _from_object)
        {
            sbyte* _to_object;
            // The helper writes the UTF-8 buffer's address into the stack local through the
            // pointer argument; for example, "a.nsf" becomes a 6-byte null-terminated block.
            this._clean_up_list.AddLast(new NativeBuffer(&_to_object, _from_object));
            return _to_object;
        }

        public char* marshal_as_wchar(string _from_object)
        {
            char* _to_object;
            // Same pattern as marshal_as_char, but the copy is UTF-16 in an HGlobal allocation.
            this._clean_up_list.AddLast(new MarshaledString(&_to_object, _from_object));
            return _to_object;
        }

        private void CleanUp()
        {
            LinkedList<object>.Enumerator enumerator = this._clean_up_list.GetEnumerator();
            // For an empty list, MoveNext is false at once and nothing is disposed.
            if (enumerator.MoveNext())
            {
                do
                {
                    object current = enumerator.Current;
                    IDisposable disposable = current as IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }
                while (enumerator.MoveNext());
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Cleanup runs only on an explicit Dispose. With disposing false nothing is freed, and
            // the class declares no finalizer.
            if (disposing)
            {
                this.CleanUp();
            }
        }

        public class CleanUpToken
        {
            public CleanUpToken()
            {
            }
        }
    }
}
