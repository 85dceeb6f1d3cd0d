namespace ExtractNsf
{
    using System;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;

    public class WaveWriter : IDisposable
    {
        unsafe private Wave_Writer* writer;

        ~WaveWriter()
        {
            this.FinalizeWriter();
        }

        private void FinalizeWriter()
        {
            this.DestroyWriter();
        }

        unsafe public void EnableStereo()
        {
            *((int*) ((byte*) this.writer + 20)) = 2;
        }

        public unsafe int SampleCount
        {
            get
            {
                return *((int*) ((byte*) this.writer + 8));
            }
        }

        public unsafe void Close()
        {
            Module1.pi(this.writer);
        }

        [HandleProcessCorruptedStateExceptions]
        unsafe protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.DestroyWriter();
            }
            else
            {
                this.DestroyWriter();
            }
        }

        unsafe private void DestroyWriter()
        {
            Wave_Writer* current = this.writer;
            if (current != null)
            {
                Module1.pj(current);
                Module1.delete((void*) current, 0x18);
            }
            this.writer = null;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
