/*
 * Renders every track of an NSF file to its own WAV file. After the argument check, the emulator
 * gets the optional gain and a 44100 Hz rate before the file is loaded. Each track is then started
 * and played in 2048-sample buffers into a stereo writer until Tell reaches the duration times
 * 1000, and the path, sample count and any warning are printed. Any exception puts its message on
 * standard error and returns exit code 1.
 */
namespace ExtractNsf
{
    using System;
    using System.Globalization;
    using System.IO;

    public class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: ExtractNsf <file.nsf> <seconds> [gain]");
                return 1;
            }
            try
            {
                using (NsfEmu emu = new NsfEmu())
                {
                    double seconds = double.Parse(args[1], CultureInfo.InvariantCulture);
                    if (args.Length > 2)
                    {
                        emu.Gain = double.Parse(args[2], CultureInfo.InvariantCulture);
                    }
                    emu.SampleRate = 44100;
                    emu.Load(args[0]);
                    short[] buffer = new short[2048];
                    for (int track = 0; track < emu.TrackCount; track++)
                    {
                        emu.StartTrack(track);
                        // For song.nsf and track index 0 this gives song-01.wav beside the input,
                        // with a one-based number padded to two digits.
                        string path = Path.ChangeExtension(args[0], null) + "-" + (emu.CurrentTrack + 1).ToString("00") + ".wav";
                        using (WaveWriter wave = new WaveWriter(path, 44100))
                        {
                            wave.EnableStereo();
                            // Only whole buffers are written, so a file can run up to 2048 samples
                            // past the requested length.
                            while (emu.Tell < seconds * 1000)
                            {
                                emu.Play(buffer);
                                wave.Write(buffer);
                            }
                            wave.Close();
                            Console.WriteLine(path + ": " + wave.SampleCount + " samples");
                        }
                        string warning = emu.Warning;
                        if (warning != null)
                        {
                            Console.WriteLine("warning: " + warning);
                        }
                    }
                }
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
        }
    }
}
