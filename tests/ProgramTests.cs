/*
 * Runs the console program end to end: each test writes a two-channel, one-second WAV into its own
 * temporary folder, starts the exe with options, then checks the exit code, the printed output and
 * the files left behind. Data files are decoded through Program's non-public static Deserialize,
 * so the tests follow whatever encoding Program uses. Because the WAV's slice peaks are known,
 * peak values, peak counts and bar heights can be predicted exactly.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using NAudio.Wave;
using WaveformDataGenerator.Logic.Models;
using Xunit;

namespace WaveformDataGenerator.Tests
{
    /// <summary>
    /// Program ends in Environment.Exit, so each test starts the built exe under mono, on a WAV
    /// that it writes, and reads the data file back through Program's own Deserialize.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own GUID-named folder,
        /// which Dispose removes with all its contents.
        /// </summary>
        private readonly string directory =
            Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        //One second at 8000 Hz, two channels; slice k of four has peak (k + 1) * 0.2 on the left
        //and half that on the right.
        private string WriteWave()
        {
            var file = Path.Combine(directory, "in.wav");
            using (var writer = new WaveFileWriter(file, WaveFormat.CreateIeeeFloatWaveFormat(8000, 2)))
            {
                for (var frame = 0; frame < 8000; frame++)
                {
                    // frame / 2000 picks slice k from 0 to 3. Odd frames are negated and halved,
                    // so the slice peak comes from even frames: frame 2000 gives 0.4 and frame
                    // 2001 gives -0.2, so the peak is 0.4.
                    var peak = (frame / 2000 + 1) * 0.2f * (frame % 2 == 0 ? 1 : -0.5f);
                    writer.WriteSample(peak);
                    writer.WriteSample(peak / 2);
                }
            }
            return file;
        }

        public void Dispose() => Directory.Delete(directory, true);

        private static (int exitCode, string output) Run(params string[] args)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WaveformDataGenerator.Console.exe");
            // Each argument is wrapped in quotes so temporary paths with spaces stay single
            // arguments.
            var info = new ProcessStartInfo("mono", string.Join(" ", new[] { exe }.Concat(args).Select(a => $"\"{a}\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (var process = Process.Start(info))
            {
                // Output is read to the end before waiting, so a full output pipe cannot stall the
                // child while the test waits for it to exit.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output);
            }
        }

        private WaveformData ReadData(string fileName)
        {
            // Program is looked up in the assembly that holds WaveformData.
            var deserialize = typeof(WaveformData).Assembly.GetType("WaveformDataGenerator.Console.Program")
                .GetMethod("Deserialize", BindingFlags.NonPublic | BindingFlags.Static);
            return (WaveformData)deserialize.Invoke(null, new object[] { File.ReadAllText(Path.Combine(directory, fileName)) });
        }

        [Fact]
        public void WritesPeaksOfEachChannelToTheDataFile()
        {
            // -s 4 at 8000 Hz gives 2000 frames per peak, exactly one slice, so each channel gets
            // four peaks.
            var (exitCode, output) = Run("-i", WriteWave(), "-s", "4", "-o", directory, "-d", "out");

            Assert.Equal(0, exitCode);
            Assert.Contains("Generated data for each channel.", output);
            var data = ReadData("out.dat");
            Assert.Equal(2, data.Channels.Count);
            Assert.Equal(Enumerable.Range(1, 4).Select(k => k * 0.2f), data.Channels[0].Peaks);
            Assert.Equal(Enumerable.Range(1, 4).Select(k => k * 0.2f / 2), data.Channels[1].Peaks);
        }

        [Fact]
        public void DefaultsToFivePeaksASecondAndKeepsAGivenDatExtension()
        {
            var (exitCode, _) = Run("-i", WriteWave(), "-o", directory, "-d", "named.dat");

            Assert.Equal(0, exitCode);
            // Without -s, five peaks from 8000 frames means 1600 frames per peak, with no shorter
            // last slice.
            Assert.Equal(5, ReadData("named.dat").Channels[0].Peaks.Count);
        }

        [Fact]
        public void RendersOnePngPerChannel()
        {
            var input = WriteWave();
            Assert.Equal(0, Run("-i", input, "-s", "4", "-o", directory, "-r", "-w", "40").exitCode);

            using (Bitmap left = new Bitmap(Path.Combine(directory, "channel-0.png")),
                right = new Bitmap(Path.Combine(directory, "channel-1.png")))
            {
                Assert.Equal(40, left.Width);
                Assert.Equal(40, right.Width);
                // Column 39 maps to peak index 3, the last slice. Left 0.8 draws rows 20 to 180
                // and right 0.4 draws rows 60 to 140 on the 200-pixel image, so the left bar has
                // more black pixels.
                Func<Bitmap, int> barHeight = image =>
                    Enumerable.Range(0, image.Height).Count(y => image.GetPixel(39, y).R == 0);
                Assert.True(barHeight(left) > barHeight(right));
            }

            // This run has no -w and overwrites the same PNGs, so the width equals the four peaks.
            var (exitCode, output) = Run("-i", input, "-s", "4", "-o", directory, "-r");

            Assert.Equal(0, exitCode);
            Assert.Contains("Rendered image for channel 1.", output);
            using (var image = new Bitmap(Path.Combine(directory, "channel-0.png")))
                Assert.Equal(4, image.Width);
        }

        [Fact]
        public void RefusesAMissingInputFileAndUnknownOptions()
        {
            var (exitCode, output) = Run("-i", Path.Combine(directory, "missing.wav"));

            Assert.Equal(1, exitCode);
            Assert.Contains("Input file does not exist.", output);
            Assert.Equal(1, Run("--unknown").exitCode);
        }

        [Fact]
        public void ReportsAnUnreadableAudioFileWithExitCodeTwo()
        {
            var input = Path.Combine(directory, "bad.wav");
            File.WriteAllText(input, "not audio");

            var (exitCode, output) = Run("-i", input, "-o", directory);

            // Exit code 2 marks a file that exists but cannot be read as audio, as opposed to the
            // argument errors that give 1.
            Assert.Equal(2, exitCode);
            Assert.Contains("Not a WAVE file", output);
        }
    }
}
