// Stand-in for the Wave_Writer of Game_Music_Emu's demo player, which no package holds: the fields of a
// 16-bit PCM WAV file writer, at the native class's offsets and size; Module1 holds its members.
using System;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Explicit, Size = 0x18)]
internal struct Wave_Writer
{
    [FieldOffset(0)] public IntPtr file;
    [FieldOffset(8)] public int sample_count;
    [FieldOffset(0xc)] public int sample_rate;
    [FieldOffset(0x14)] public int chan_count;
}
