// Stand-in for ExtractNsf's native half: the C runtime calls, Game_Music_Emu's Nsf_Emu, whose emulation is handed
// on to Debian's libgme0 (libgme.so.0), and the demo player's Wave_Writer, written here with .NET's files.
using System;
using System.IO;
using System.Runtime.InteropServices;

internal static unsafe class Module1
{
    private static readonly sbyte* outOfMemory = (sbyte*) Marshal.StringToHGlobalAnsi("Out of memory");

    [DllImport("libgme.so.0")] private static extern IntPtr gme_identify_extension(string extension);
    [DllImport("libgme.so.0")] private static extern IntPtr gme_new_emu(IntPtr type, int sampleRate);
    [DllImport("libgme.so.0")] private static extern void gme_delete(IntPtr emu);
    [DllImport("libgme.so.0")] private static extern sbyte* gme_load_file(IntPtr emu, sbyte* path);
    [DllImport("libgme.so.0")] private static extern int gme_track_count(IntPtr emu);
    [DllImport("libgme.so.0")] private static extern sbyte* gme_warning(IntPtr emu);
    [DllImport("libgme.so.0")] private static extern void gme_ignore_silence(IntPtr emu, int ignore);
    [DllImport("libgme.so.0")] private static extern sbyte* gme_start_track(IntPtr emu, int index);
    [DllImport("libgme.so.0")] private static extern sbyte* gme_play(IntPtr emu, int count, short* samples);
    [DllImport("libgme.so.0")] private static extern int gme_tell(IntPtr emu);

    // malloc
    internal static void* malloc(uint size)
    {
        // NativeMemory.Alloc throws OutOfMemoryException when it fails, whereas C malloc returns
        // null.
        return NativeMemory.Alloc(size);
    }

    // Nsf_Emu::operator delete
    internal static void Nsf_Emu_delete(void* block)
    {
        NativeMemory.Free(block);
    }

    // operator delete(void*, size_t)
    internal static void delete(void* block, uint size)
    {
        NativeMemory.Free(block);
    }

    // operator delete[]
    internal static void delete_array(void* block)
    {
        NativeMemory.Free(block);
    }

    // __ExceptionPtrCopy
    internal static void __ExceptionPtrCopy(void* to, void* from)
    {
        *((long*) to) = *((long*) from);
    }

    // __ExceptionPtrDestroy
    internal static void __ExceptionPtrDestroy(void* pointer)
    {
        *((long*) pointer) = 0;
    }

    // Nsf_Emu::Nsf_Emu
    internal static Nsf_Emu* Nsf_Emu_constructor(Nsf_Emu* emu)
    {
        *emu = default;
        emu->music.gain = 1.0;
        return emu;
    }

    // Nsf_Emu::~Nsf_Emu
    internal static void Nsf_Emu_destructor(Nsf_Emu* emu)
    {
        gme_delete(emu->music.file.gme);
    }

    // Music_Emu::set_sample_rate
    internal static sbyte* Music_Emu_set_sample_rate(Music_Emu* emu, int sampleRate)
    {
        emu->file.gme = gme_new_emu(gme_identify_extension("nsf"), sampleRate);
        if (emu->file.gme == IntPtr.Zero)
        {
            return outOfMemory;
        }
        emu->sample_rate = sampleRate;
        return null;
    }

    // Gme_File::load_file
    internal static sbyte* Gme_File_load_file(Gme_File* file, sbyte* path)
    {
        sbyte* error = gme_load_file(file->gme, path);
        file->track_count = gme_track_count(file->gme);
        sbyte* warning = gme_warning(file->gme);
        if (warning != null)
        {
            file->warning = warning;
        }
        return error;
    }

    // Music_Emu::start_track
    internal static sbyte* Music_Emu_start_track(Music_Emu* emu, int track)
    {
        gme_ignore_silence(emu->file.gme, emu->ignore_silence ? 1 : 0);
        sbyte* error = gme_start_track(emu->file.gme, track);
        if (error == null)
        {
            emu->current_track = track;
        }
        return error;
    }

    // Music_Emu::play
    internal static sbyte* Music_Emu_play(Music_Emu* emu, int count, short* samples)
    {
        sbyte* error = gme_play(emu->file.gme, count, samples);
        for (int i = 0; i < count; i++)
        {
            // The native Music_Emu applies its gain inside the emulation. This stub instead
            // multiplies each sample after libgme has produced it and clamps the result to the
            // 16-bit range, so a gain of 2 turns 20000 into 32767.
            samples[i] = (short) Math.Clamp(samples[i] * emu->gain, short.MinValue, short.MaxValue);
        }
        sbyte* warning = gme_warning(emu->file.gme);
        if (warning != null)
        {
            emu->file.warning = warning;
        }
        return error;
    }

    // Music_Emu::tell
    internal static int Music_Emu_tell(Music_Emu* emu)
    {
        return gme_tell(emu->file.gme);
    }

    // Wave_Writer::Wave_Writer
    internal static Wave_Writer* Wave_Writer_constructor(Wave_Writer* writer, int sampleRate, char* path)
    {
        FileStream file = new FileStream(new string(path), FileMode.Create);
        file.Write(new byte[44]);
        *writer = new Wave_Writer { file = GCHandle.ToIntPtr(GCHandle.Alloc(file)), sample_rate = sampleRate, chan_count = 1 };
        return writer;
    }

    // Wave_Writer::write
    internal static void Wave_Writer_write(Wave_Writer* writer, short* samples, int count)
    {
        ((FileStream) GCHandle.FromIntPtr(writer->file).Target).Write(new ReadOnlySpan<byte>(samples, count * 2));
        writer->sample_count += count;
    }

    // Wave_Writer::close
    internal static void Wave_Writer_close(Wave_Writer* writer)
    {
        if (writer->file == IntPtr.Zero)
        {
            return;
        }
        GCHandle handle = GCHandle.FromIntPtr(writer->file);
        int frame = writer->chan_count * 2;
        using (BinaryWriter header = new BinaryWriter((FileStream) handle.Target))
        {
            header.Seek(0, SeekOrigin.Begin);
            header.Write("RIFF"u8);
            header.Write(36 + writer->sample_count * 2);
            header.Write("WAVEfmt "u8);
            header.Write(16);
            header.Write((short) 1);
            header.Write((short) writer->chan_count);
            header.Write(writer->sample_rate);
            header.Write(writer->sample_rate * frame);
            header.Write((short) frame);
            header.Write((short) 16);
            header.Write("data"u8);
            header.Write(writer->sample_count * 2);
        }
        handle.Free();
        writer->file = IntPtr.Zero;
    }

    // Wave_Writer::~Wave_Writer
    internal static void Wave_Writer_destructor(Wave_Writer* writer)
    {
        Wave_Writer_close(writer);
    }
}
