using System;
using System.Drawing;
using System.Linq;
using NAudio.Wave;
using WaveformDataGenerator.Logic.Models;

namespace WaveformDataGenerator.Logic
{
    public class WaveFormRenderer
    {
        private const int ImageHeight = 200;

        /// <summary>
        /// Reads the audio file and keeps, per channel, one peak for every 1/peaksPerSecond of a
        /// second: the highest absolute sample value in that slice. A shorter last slice gives a
        /// peak too.
        /// </summary>
        public WaveformData GenerateWaveformData(string inputFile, int peaksPerSecond)
        {
            var result = new WaveformData();

            using (var reader = new AudioFileReader(inputFile))
            {
                var channelCount = reader.WaveFormat.Channels;
                var framesPerPeak = reader.WaveFormat.SampleRate / peaksPerSecond;
                var peaks = new float[channelCount];
                var frames = 0;

                for (var channel = 0; channel < channelCount; channel++)
                    result.Channels.Add(new Channel());

                //Samples arrive interleaved, one per channel for each frame.
                var buffer = new float[reader.WaveFormat.SampleRate * channelCount];
                int read;
                while ((read = reader.Read(buffer, 0, buffer.Length)) > 0)
                {
                    for (var i = 0; i < read; i++)
                    {
                        var channel = i % channelCount;
                        peaks[channel] = Math.Max(peaks[channel], Math.Abs(buffer[i]));

                        if (channel == channelCount - 1 && ++frames == framesPerPeak)
                        {
                            AddPeaks(result, peaks);
                            frames = 0;
                        }
                    }
                }

                if (frames > 0)
                    AddPeaks(result, peaks);
            }

            return result;
        }

        private static void AddPeaks(WaveformData data, float[] peaks)
        {
            for (var channel = 0; channel < peaks.Length; channel++)
            {
                data.Channels[channel].Peaks.Add(peaks[channel]);
                peaks[channel] = 0;
            }
        }

        /// <summary>
        /// Draws each peak as a vertical bar around the middle line. Without a width the image has
        /// one pixel column per peak; with a width the peaks are spread over that many columns,
        /// and each column shows the highest of its peaks.
        /// </summary>
        public Image RenderImage(float[] peaks, int? width)
        {
            var imageWidth = width ?? peaks.Length;
            var image = new Bitmap(imageWidth, ImageHeight);
            var middle = ImageHeight / 2f;

            using (var graphics = Graphics.FromImage(image))
            {
                graphics.Clear(Color.White);

                for (var x = 0; x < imageWidth; x++)
                {
                    var first = x * peaks.Length / imageWidth;
                    var last = Math.Max(first + 1, (x + 1) * peaks.Length / imageWidth);
                    var peak = new ArraySegment<float>(peaks, first, last - first).Max();

                    graphics.DrawLine(Pens.Black, x, middle - peak * middle, x, middle + peak * middle);
                }
            }

            return image;
        }
    }
}
