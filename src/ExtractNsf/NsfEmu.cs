/*
 * Wraps a native NSF emulator object for managed callers. The constructor mallocs and constructs
 * the native object and turns on ignore_silence. Callers then Load a file, StartTrack, and call
 * Play repeatedly to fill sample buffers, reading TrackCount, Tell and Warning along the way.
 * Native calls report failure by returning a non-null error string, which each wrapper turns into
 * an Exception. Dispose and the finalizer both run DestroyEmulator.
 */
namespace ExtractNsf
{
    using msclr.interop;
    using System;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;

    public partial class NsfEmu : IDisposable
    {
        /// <summary>
        /// Owned pointer to the native emulator; it is null after DestroyEmulator.
        /// </summary>
        unsafe private Nsf_Emu* emu;

        public unsafe NsfEmu()
        {
            Nsf_Emu* memory = (Nsf_Emu*) Module1.malloc((uint) sizeof(Nsf_Emu));
            Nsf_Emu* instance = null;
            // Tracks whether the native constructor call completed. If that call throws, the
            // finally block frees the raw memory so it does not leak.
            bool constructed = false;
            try
            {
                if (memory != null)
                {
                    instance = Module1.Nsf_Emu_constructor(memory);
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
                    Module1.Nsf_Emu_delete(memory);
                }
            }
            this.emu = instance;
            // Set once, straight after construction, so it is in place before any file is loaded.
            instance->music.ignore_silence = true;
        }

        ~NsfEmu()
        {
            this.FinalizeEmulator();
        }

        private void FinalizeEmulator()
        {
            this.DestroyEmulator();
        }

        public unsafe int SampleRate
        {
            get
            {
                return this.emu->music.sample_rate;
            }
            set
            {
                // The native setter returns null on success; otherwise it returns a
                // null-terminated message, which is copied into the exception text.
                sbyte* error = Module1.Music_Emu_set_sample_rate((Music_Emu*) this.emu, value);
                if (error != null)
                {
                    throw new Exception(new string(error));
                }
            }
        }

        public unsafe double Gain
        {
            set
            {
                // Written straight into the native field with no range check.
                this.emu->music.gain = value;
            }
        }

        public unsafe int TrackCount
        {
            get
            {
                return this.emu->music.file.track_count;
            }
        }

        public unsafe int CurrentTrack
        {
            get
            {
                return this.emu->music.current_track;
            }
        }

        public unsafe string Warning
        {
            get
            {
                // Reinterprets the emulator pointer as its Gme_File base to reach the warning
                // slot.
                Gme_File* file = (Gme_File*) this.emu;
                sbyte* text = file->warning;
                // Clearing the slot means each warning is returned once; a second read gives null
                // until native code sets a new warning.
                file->warning = null;
                if (text == null)
                {
                    return null;
                }
                return new string(text);
            }
        }

        public unsafe int Tell
        {
            get
            {
                return Module1.Music_Emu_tell((Music_Emu*) this.emu);
            }
        }

        public unsafe void StartTrack(int trackNumber)
        {
            sbyte* error = Module1.Music_Emu_start_track((Music_Emu*) this.emu, trackNumber);
            if (error != null)
            {
                throw new Exception(new string(error));
            }
        }

        public unsafe void Load(string path)
        {
            using (marshal_context context = new marshal_context())
            {
                // The path is passed as UTF-8 through the context, and that buffer is freed when
                // the using block ends, after the load call has returned.
                sbyte* error = Module1.Gme_File_load_file((Gme_File*) this.emu, context.marshal_as_char(path));
                if (error != null)
                {
                    throw new Exception(new string(error));
                }
            }
        }

        public unsafe void Play(short[] buffer)
        {
            fixed (short* samples = buffer)
            {
                // buffer.Length is passed as a count of shorts. The fixed statement pins the array
                // so the GC cannot move it while native code writes into it.
                sbyte* error = Module1.Music_Emu_play((Music_Emu*) this.emu, buffer.Length, samples);
                if (error != null)
                {
                    throw new Exception(new string(error));
                }
            }
        }

        unsafe private void DestroyEmulator()
        {
            Nsf_Emu* current = this.emu;
            if (current != null)
            {
                // Runs the destructor and then releases the memory. Setting emu to null afterwards
                // makes a second call, such as the finalizer after Dispose, do nothing.
                Module1.Nsf_Emu_destructor(current);
                Module1.Nsf_Emu_delete(current);
            }
            this.emu = null;
        }

        [HandleProcessCorruptedStateExceptions]
        unsafe protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.DestroyEmulator();
            }
            else
            {
                this.DestroyEmulator();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            // Stops the finalizer from running DestroyEmulator a second time after an explicit
            // Dispose.
            GC.SuppressFinalize(this);
        }
    }
}
