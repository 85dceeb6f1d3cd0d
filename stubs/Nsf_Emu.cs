// Stand-in for Game_Music_Emu's Gme_File, Music_Emu and Nsf_Emu: only the fields that ExtractNsf uses, at the
// native classes' offsets and size, and libgme's emulator, to which Module1 hands the emulation on.
using System;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Explicit)]
internal unsafe struct Gme_File
{
    [FieldOffset(0)] public IntPtr gme;
    [FieldOffset(8)] public int track_count;
    [FieldOffset(0x10)] public sbyte* warning;
}

[StructLayout(LayoutKind.Explicit)]
internal struct Music_Emu
{
    [FieldOffset(0)] public Gme_File file;
    [FieldOffset(0xb8)] public double gain;
    [FieldOffset(0xc0)] public int sample_rate;
    [FieldOffset(0xc4)] public int current_track;
    [FieldOffset(0xe0)] public bool ignore_silence;
}

[StructLayout(LayoutKind.Explicit, Size = 0x3d98)]
internal struct Nsf_Emu
{
    [FieldOffset(0)] public Music_Emu music;
}
