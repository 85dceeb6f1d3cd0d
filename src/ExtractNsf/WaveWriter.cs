/*
 * Wraps a native WAV file writer. The constructor allocates and constructs the native writer for a
 * path and sample rate, passing the path as UTF-16 only for that call. Callers then optionally
 * call EnableStereo, Write sample arrays, and Close. Dispose or the finalizer run DestroyWriter,
 * which destructs the native object, releases its memory and clears the pointer.
 */
namespace ExtractNsf
{
    using msclr.interop;
    using System;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;

    public class WaveWriter : IDisposable
    {
        unsafe private Wave_Writer* writer;

        public unsafe WaveWriter(string path, int sampleRate)
        {
            // The context frees the UTF-16 copy of the path when this block ends, after the native
            // constructor has returned.
            using (marshal_context context = new marshal_context())
            {
                Wave_Writer* memory = (Wave_Writer*) Module1.malloc((uint) sizeof(Wave_Writer));
                Wave_Writer* instance = null;
                bool constructed = false;
                try
                {
                    if (memory != null)
                    {
                        instance = Module1.Wave_Writer_constructor(memory, sampleRate, context.marshal_as_wchar(path));
                        constructed = true;
                    }
                    else
                    {
                        instance = null;
                        constructed = true;
                    }
                }
                finally
                {
                    if (!constructed)
                    {
                        // If the native constructor throws, the raw block is released with the
                        // same sized delete that DestroyWriter uses.
                        Module1.delete(memory, (uint) sizeof(Wave_Writer));
                    }
                }
                this.writer = instance;
            }
        }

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
            // Changes the native channel count to 2 in place; there is no error return.
            this.writer->chan_count = 2;
        }

        public unsafe int SampleCount
        {
            get
            {
                return this.writer->sample_count;
            }
        }

        public unsafe void Write(short[] samples)
        {
            fixed (short* data = samples)
            {
                // samples.Length is a count of 16-bit values, not bytes. Pinning keeps the array
                // in place for the native write.
                Module1.Wave_Writer_write(this.writer, data, samples.Length);
            }
        }

        public unsafe void Close()
        {
            Module1.Wave_Writer_close(this.writer);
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
                Module1.Wave_Writer_destructor(current);
                // Destructs and then releases the native writer. Clearing the pointer afterwards
                // makes a later Dispose or finalizer call do nothing.
                Module1.delete(current, (uint) sizeof(Wave_Writer));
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
