/*
 * xUnit tests that call Program.Main in-process on NSF files copied from the data folder beside
 * the test assembly, capture its console output and parse the WAV files it writes. They check
 * per-track stereo output and its pitch, gain scaling, a single warning line, error messages with
 * exit code 1, an out-of-range track, and a writer left in mono.
 */
namespace ExtractNsf.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;
    using Xunit;

    public class ExtractNsfTests
    {
        private static string CopyToNewFolder(string name)
        {
            // The GUID gives each call a fresh folder, and the accented part puts non-ASCII
            // characters in every path the code under test handles.
            string folder = Path.Combine(Path.GetTempPath(), "ExtractNsf-été-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name);
            File.Copy(Path.Combine(AppContext.BaseDirectory, "data", name), path);
            return path;
        }

        /// <summary>
        /// Console writers are swapped for StringWriters, and the finally block restores them even
        /// if Main throws.
        /// </summary>
        private static (int Code, string Output, string Error) Run(params string[] args)
        {
            TextWriter output = Console.Out;
            TextWriter error = Console.Error;
            StringWriter newOutput = new StringWriter();
            StringWriter newError = new StringWriter();
            Console.SetOut(newOutput);
            Console.SetError(newError);
            try
            {
                return (Program.Main(args), newOutput.ToString(), newError.ToString());
            }
            finally
            {
                Console.SetOut(output);
                Console.SetError(error);
            }
        }

        /// <summary>
        /// Checks the fixed 44-byte header: the tags at offsets 0, 8 and 36, a RIFF size of length
        /// minus 8, a fmt size of 16, format 1 and a data size of length minus 44. It returns the
        /// channels, rate, bits and the native-endian samples after the header.
        /// </summary>
        private static (int Channels, int Rate, int Bits, short[] Data) ReadWav(string path)
        {
            byte[] file = File.ReadAllBytes(path);
            Assert.Equal("RIFF WAVEfmt data", Encoding.ASCII.GetString(file, 0, 4) + " " + Encoding.ASCII.GetString(file, 8, 8) + Encoding.ASCII.GetString(file, 36, 4));
            Assert.Equal((file.Length - 8, 16, 1, file.Length - 44), (BitConverter.ToInt32(file, 4), BitConverter.ToInt32(file, 16), BitConverter.ToInt16(file, 20), BitConverter.ToInt32(file, 40)));
            return (BitConverter.ToInt16(file, 22), BitConverter.ToInt32(file, 24), BitConverter.ToInt16(file, 34), MemoryMarshal.Cast<byte, short>(file.AsSpan(44)).ToArray());
        }

        /// <summary>
        /// Counts upward crossings of the left channel's mean. For left samples -5, 5, -5, 5 the
        /// mean is 0 and the count is 2.
        /// </summary>
        private static int RisingEdges(short[] stereo)
        {
            short[] left = stereo.Where((sample, i) => i % 2 == 0).ToArray();
            double middle = left.Average(sample => (double) sample);
            return Enumerable.Range(1, left.Length - 1).Count(i => left[i - 1] < middle && left[i] >= middle);
        }

        [Fact]
        public void ExtractsEveryTrackToStereoWav()
        {
            string nsf = CopyToNewFolder("song.nsf");
            var run = Run(nsf, "1");
            Assert.Equal(0, run.Code);
            string[] lines = run.Output.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(3, lines.Length);
            int[] hertz = new int[3];
            for (int track = 0; track < 3; track++)
            {
                string wav = Path.ChangeExtension(nsf, null) + "-0" + (track + 1) + ".wav";
                var sound = ReadWav(wav);
                Assert.Equal((2, 44100, 16), (sound.Channels, sound.Rate, sound.Bits));
                Assert.Equal(wav + ": " + sound.Data.Length + " samples", lines[track]);
                // One second of 44100 Hz stereo is 88200 samples, plus up to one 2048-sample
                // buffer of overshoot.
                Assert.InRange(sound.Data.Length, 44100 * 2, 44100 * 2 + 2048);
                // Data.Length counts interleaved samples, so 88200 samples with 440 edges gives
                // 440 * 88200 / 88200 = 440 Hz.
                hertz[track] = RisingEdges(sound.Data) * 44100 * 2 / sound.Data.Length;
            }
            Assert.InRange(hertz[0], 435, 445);
            Assert.InRange(hertz[1], hertz[0] * 2 - 5, hertz[0] * 2 + 5);
        }

        [Fact]
        public void GainScalesTheLevel()
        {
            string nsf = CopyToNewFolder("song.nsf");
            string wav = Path.ChangeExtension(nsf, null) + "-01.wav";
            // Both runs write the same -01.wav, so the second read sees the gain-2 output.
            Assert.Equal(0, Run(nsf, "1").Code);
            int peak = ReadWav(wav).Data.Max(sample => Math.Abs((int) sample));
            Assert.Equal(0, Run(nsf, "1", "2").Code);
            Assert.Equal(peak * 2, ReadWav(wav).Data.Max(sample => Math.Abs((int) sample)));
        }

        [Fact]
        public void WarningIsPrintedOnce()
        {
            var run = Run(CopyToNewFolder("fds.nsf"), "1");
            Assert.Equal(0, run.Code);
            // Main reads Warning after every track, and Single fails if the line appears zero
            // times or more than once.
            Assert.Single(run.Output.Split(Environment.NewLine), line => line == "warning: Uses unsupported audio expansion hardware");
        }

        [Fact]
        public void BadInputFailsWithItsMessage()
        {
            var run = Run(CopyToNewFolder("text.nsf"), "1");
            Assert.Equal((1, "Wrong file type for this emulator"), (run.Code, run.Error.Trim()));
            // No arguments takes the usage branch before any file is opened.
            run = Run();
            Assert.Equal((1, "usage: ExtractNsf <file.nsf> <seconds> [gain]"), (run.Code, run.Error.Trim()));
        }

        [Fact]
        public void StartTrackPastTheLastTrackThrows()
        {
            using (NsfEmu emu = new NsfEmu())
            {
                emu.SampleRate = 44100;
                emu.Load(CopyToNewFolder("song.nsf"));
                // song.nsf yields three tracks in the test above, so index 7 is past the last one.
                Assert.Equal("Invalid track", Assert.Throws<Exception>(() => emu.StartTrack(7)).Message);
            }
        }

        [Fact]
        public void WriterWithoutStereoWritesMonoWavOnDispose()
        {
            // The text.nsf folder only supplies a fresh path. The writer is never switched to
            // stereo or closed, so the header it checks comes from Dispose.
            string wav = Path.ChangeExtension(CopyToNewFolder("text.nsf"), "wav");
            using (WaveWriter writer = new WaveWriter(wav, 22050))
            {
                writer.Write(new short[100]);
            }
            var sound = ReadWav(wav);
            Assert.Equal((1, 22050, 100), (sound.Channels, sound.Rate, sound.Data.Length));
        }
    }
}
